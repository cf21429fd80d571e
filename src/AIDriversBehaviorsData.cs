/*
 * Holds a list of AI driver behaviours as a ScriptableObject, either wrapping an AICarItem's list
 * or loading one from Resources and handing it to a car's AI. Loading tries an asset for the
 * specific car before falling back to a shared default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AIDriversBehaviorsData : ScriptableObject
{
	public List<AIInputParams.AIDriverBehaviour> AIDriversList = new List<AIInputParams.AIDriverBehaviour>();

	public static AIDriversBehaviorsData CreateInputData(AICarItem aiCar)
	{
		AIDriversBehaviorsData data = ScriptableObject.CreateInstance(typeof(AIDriversBehaviorsData)) as AIDriversBehaviorsData;
		data.AIDriversList = aiCar.AIDriversList;
		return data;
	}

	private static string getCarName(AI4EdyVehiclePhysics car)
	{
		CarOwner carOwner = car.GetComponent<CarOwner>();
		if (carOwner)
		{
			return carOwner.CarModelName;
		}
		return car.name;
	}

	public static bool LoadDriversData(AI4EdyVehiclePhysics aiCar)
	{
		// The asset path uses the car's model name, or its object name when it has no CarOwner;
		// for model "X" the path is "AIInputData/XDrivers".
		AIDriversBehaviorsData data = Resources.Load("AIInputData/" + getCarName(aiCar) + "Drivers", typeof(AIDriversBehaviorsData)) as AIDriversBehaviorsData;
		if (data == null)
		{
			data = Resources.Load("AIInputData/DefaultDrivers", typeof(AIDriversBehaviorsData)) as AIDriversBehaviorsData;
		}
		if (data)
		{
			// The car's AI gets the list of an instantiated copy, not of the loaded asset itself.
			AIDriversBehaviorsData copy = UnityEngine.Object.Instantiate(data) as AIDriversBehaviorsData;
			aiCar.AI.AIDriversList = copy.AIDriversList;
			return true;
		}
		return false;
	}
}
