using System;
using UnityEngine;
using Xunit;

// The scene is shared state: tests run one at a time, each in a fresh level.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Level
{
	protected const float Step = 0.02f;

	protected Level()
	{
		PlayerLoop.NewLevel();
	}

	protected static void Run(float seconds)
	{
		for (int frame = 0; frame < (int)MathF.Round(seconds / Step); frame++)
		{
			PlayerLoop.Frame(Step);
		}
	}

	// The angle about z, in degrees, that the transform turns its right axis by.
	protected static float AngleZ(Transform transform)
	{
		Vector3 right = transform.TransformDirection(Vector3.right);
		return Mathf.Atan2(right.y, right.x) * 57.29578f;
	}
}
