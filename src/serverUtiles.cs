/*
 * Appends every item of the array to the list, in order.
 */
using System.Collections.Generic;

public static class serverUtiles
{
	public static void AddRange<T>(List<T> list, T[] items)
	{
		list.AddRange(items);
	}
}
