using System;
using System.Collections.Generic;
using UnityEngine;

public class AIDriversBehaviorsData : ScriptableObject
{
	public List<AIInputParams.AIDriverBehaviour> AIDriversList = new List<AIInputParams.AIDriverBehaviour>();

	public static AIDriversBehaviorsData CreateInputData(AICarItem aiCar)
	{
		AIDriversBehaviorsData aIDriversBehaviorsData = ScriptableObject.CreateInstance(typeof(AIDriversBehaviorsData)) as AIDriversBehaviorsData;
		aIDriversBehaviorsData.AIDriversList = aiCar.AIDriversList;
		return aIDriversBehaviorsData;
	}

	private static string getCarName(AI4EdyVehiclePhysics car)
	{
		CarOwner component = car.GetComponent<CarOwner>();
		if ((bool)component)
		{
			return component.CarModelName;
		}
		return car.name;
	}

	public static bool LoadDriversData(AI4EdyVehiclePhysics aiCar)
	{
		// Looks for a preset named after the car model, for example "AIInputData/GT3Drivers", and
		// falls back to DefaultDrivers.
		AIDriversBehaviorsData aIDriversBehaviorsData = Resources.Load("AIInputData/" + getCarName(aiCar) + "Drivers", typeof(AIDriversBehaviorsData)) as AIDriversBehaviorsData;
		if (aIDriversBehaviorsData == null)
		{
			aIDriversBehaviorsData = (Resources.Load("AIInputData/DefaultDrivers", typeof(AIDriversBehaviorsData)) as AIDriversBehaviorsData);
		}
		if ((bool)aIDriversBehaviorsData)
		{
			// The asset is instantiated so the car gets a copy, and runtime edits do not change
			// the loaded resource.
			AIDriversBehaviorsData aIDriversBehaviorsData2 = UnityEngine.Object.Instantiate(aIDriversBehaviorsData) as AIDriversBehaviorsData;
			aiCar.AI.AIDriversList = aIDriversBehaviorsData2.AIDriversList;
			return true;
		}
		// Returns false only when neither the per-car preset nor the default preset exists.
		return false;
	}
}
