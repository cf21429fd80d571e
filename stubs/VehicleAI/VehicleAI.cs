// Stand-in for the AI driver of the vehicle-physics plug-in (AIInputParams, AI4EdyVehiclePhysics): it drives
// the car's Rigidbody along the car's forward, at full throttle, or braking to a stop with DrageRaceMode 2.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AIInputParams
{
	public class AIDriverBehaviour
	{
	}

	public List<AIDriverBehaviour> AIDriversList = new List<AIDriverBehaviour>();
}

public class AI4EdyVehiclePhysics : MonoBehaviour
{
	private const float Acceleration = 8f;
	private const float TopSpeed = 70f;
	private const float Deceleration = 10f;

	public AIInputParams AI = new AIInputParams();

	public int DrageRaceMode;

	private void FixedUpdate()
	{
		float speed = Vector3.Dot(rigidbody.velocity, transform.forward);
		speed = DrageRaceMode == 2 ? Math.Max(0f, speed - Deceleration * Time.deltaTime) : Math.Min(TopSpeed, speed + Acceleration * Time.deltaTime);
		rigidbody.velocity = transform.forward * speed;
	}
}
