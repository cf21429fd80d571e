/*
 * Holds two strings for a car: its model name and a readable label.
 */
using UnityEngine;

public class CarOwner : MonoBehaviour
{
	public string CarModelName;

	public string CarReadableName;
}
