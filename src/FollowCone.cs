/*
 * Holds a reference to one car's AI4EdyVehiclePhysics, set when the car is built.
 */
using UnityEngine;

public class FollowCone : MonoBehaviour
{
	public AI4EdyVehiclePhysics a4evp;
}
