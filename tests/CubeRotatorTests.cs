/*
 * Checks that CubeRotator turns about z by speed times deltaTime: 50 over two 0.1 s frames gives
 * 10 degrees, a paused frame adds none, and resuming adds 5.
 */
using UnityEngine;
using static Program;
using Xunit;

public class CubeRotatorTests : Level
{
	[Fact]
	public void TurnsBySpeedEachFrameAndPausesOnToggle()
	{
		CubeRotator rotator = new GameObject("Cube").AddComponent<CubeRotator>();
		rotator.speed = 50f;
		PlayerLoop.Frame(0.1f);
		PlayerLoop.Frame(0.1f);
		Assert.Equal(10f, AngleZ(rotator.transform), 3);

		rotator.togglePauseRotation();
		PlayerLoop.Frame(0.1f);
		Assert.Equal(10f, AngleZ(rotator.transform), 3);

		rotator.togglePauseRotation();
		PlayerLoop.Frame(0.1f);
		Assert.Equal(15f, AngleZ(rotator.transform), 3);
	}
}
