// The start: plays Unity's part for the game's scripts. It builds in code the objects a level would hold,
// runs the player loop, gives the input a player or a device would, and prints what the scripts do.
using System;
using UnityEngine;

public static class Program
{
	private const float Step = 0.02f;

	public static void Main(string[] args)
	{
		Cube();
	}

	private static void Run(float seconds)
	{
		for (int frame = 0; frame < (int)MathF.Round(seconds / Step); frame++)
		{
			PlayerLoop.Frame(Step);
		}
	}

	private static float AngleZ(Transform transform)
	{
		Vector3 right = transform.TransformDirection(Vector3.right);
		return Mathf.Atan2(right.y, right.x) * 57.29578f;
	}

	private static void Cube()
	{
		Console.WriteLine("== Cube");
		PlayerLoop.NewLevel();
		CubeRotator rotator = new GameObject("Cube").AddComponent<CubeRotator>();
		foreach (bool toggle in new[] { false, true, true })
		{
			if (toggle)
			{
				rotator.togglePauseRotation();
			}
			Run(1f);
			Console.WriteLine("cube angle: {0:F1}", AngleZ(rotator.transform));
		}
	}
}
