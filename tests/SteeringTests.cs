/*
 * Drives UISteering with touches on a wheel that turns a target transform and centres and fades
 * one knob widget. It checks that dragging round the centre turns the wheel, that a quick second
 * press sends the double-tap message, and that the knob fades after release.
 */
using System;
using UnityEngine;
using static Program;
using Xunit;

public class SteeringTests : Level
{
	/// <summary>
	/// Counts Honk calls received as the double-tap message.
	/// </summary>
	public class Receiver : MonoBehaviour
	{
		public int taps;

		private void Honk()
		{
			taps++;
		}
	}

	private readonly UISteering wheel;
	private readonly UIWidget knob;

	public SteeringTests()
	{
		UICamera.currentCamera = new GameObject("UI Camera").AddComponent<Camera>();
		wheel = new GameObject("Steering").AddComponent<UISteering>();
		wheel.target = new GameObject("Wheel").transform;
		knob = new GameObject("Knob").AddComponent<UIWidget>();
		wheel.widgetsToFade = new[] { knob };
		wheel.widgetsToCenter = new[] { knob.transform };
		wheel.centerOnPress = false;
		Run(1f);
	}

	// Drags round the centre, from straight up, in steps of 10 degrees to the given angle.
	private void DragRound(int to)
	{
		Touch(wheel, "OnPress", true, 0f, 50f);
		// to must be a multiple of 10, or the loop never ends.
		for (int angle = 0; angle != to;)
		{
			angle += to > 0 ? 10 : -10;
			float radians = angle * MathF.PI / 180f;
			Vector2 previous = UICamera.lastTouchPosition;
			// Points lie on a circle of radius 50 with angle 0 straight up, so positive angles go
			// clockwise towards +x. Each drag delta is the step from the last touch position.
			Vector2 point = new Vector2(50f * MathF.Sin(radians), 50f * MathF.Cos(radians));
			Touch(wheel, "OnDrag", new Vector2(point.x - previous.x, point.y - previous.y), point.x, point.y);
		}
		Run(0.2f);
	}

	[Fact]
	public void DragRoundTurnsTheWheelAndReleaseResetsIt()
	{
		DragRound(90);
		// A drag of 90 degrees gives position.x 0.5 and the target -90 about z, and -60 below
		// gives -1/3 and 60. So x follows the angle over 180, and the target turns the opposite
		// way.
		Assert.Equal(0.5f, wheel.position.x, 3);
		Assert.Equal(-90f, AngleZ(wheel.target), 1);
		Touch(wheel, "OnPress", false, 0f, 50f);
		Assert.Equal(0f, wheel.position.x);
		Assert.Equal(0f, AngleZ(wheel.target), 3);

		Run(1f);
		DragRound(-60);
		Assert.Equal(-1f / 3f, wheel.position.x, 3);
		Assert.Equal(60f, AngleZ(wheel.target), 1);
	}

	[Fact]
	public void SecondPressWithinTheWindowSendsTheDoubleTap()
	{
		Receiver receiver = new GameObject("Horn").AddComponent<Receiver>();
		wheel.doubleTapMessageTarget = receiver.gameObject;
		wheel.doubleTabMethodeName = "Honk";
		wheel.centerOnPress = true;
		Touch(wheel, "OnPress", true, 30f, 40f);
		Assert.Equal(new Vector3(30f, 40f, 0f), knob.transform.position);
		Touch(wheel, "OnPress", false, 30f, 40f);
		// Waiting the whole window makes the next press count as a first tap again.
		Run(wheel.doubleTapTimeWindow);
		Touch(wheel, "OnPress", true, 30f, 40f);
		Assert.Equal(0, receiver.taps);

		Touch(wheel, "OnPress", false, 30f, 40f);
		Touch(wheel, "OnPress", true, 30f, 40f);
		Assert.Equal(1, receiver.taps);
		Assert.Equal(1, wheel.tapCount);
	}

	[Fact]
	public void WidgetsFadeOutAfterTheDelay()
	{
		Touch(wheel, "OnPress", true, 0f, 50f);
		Run(0.2f);
		Assert.Equal(1f, knob.color.a);
		Touch(wheel, "OnPress", false, 0f, 50f);
		Run(wheel.fadeOutDelay - 0.1f);
		Assert.Equal(1f, knob.color.a);
		Run(0.7f);
		Assert.Equal(wheel.fadeOutAlpha, knob.color.a, 3);
	}
}
