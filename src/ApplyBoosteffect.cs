/*
 * Plays and stops a "NosEffect" animation on a given camera during a boost; the component disables
 * itself on Awake, so its Update does not run.
 */
using UnityEngine;

public class ApplyBoosteffect : MonoBehaviour
{
	private Camera camera;

	private float inPeriod;

	private float outPeriod;

	private float waitPeriod;

	private float oldFieldOfView;

	private float amount;

	private void Awake()
	{
		enabled = false;
	}

	private void Update()
	{
	}

	public void Boost(Camera camera)
	{
		if (camera.animation)
		{
			AnimationState animationState = camera.animation["NosEffect"];
			if (animationState != null)
			{
				camera.animation.Play("NosEffect");
			}
		}
		this.camera = camera;
	}

	/// <summary>
	/// Stops the animation on the camera passed to the last Boost call, so Boost must be called
	/// first.
	/// </summary>
	public void Booststop()
	{
		if (camera.animation)
		{
			AnimationState animationState = camera.animation["NosEffect"];
			if (animationState != null)
			{
				camera.animation.Stop("NosEffect");
			}
		}
	}
}
