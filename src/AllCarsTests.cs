/*
 * Test triggers that record each car's time since session start and forward speed in km/h. An
 * instance works in one of three modes: on collision, when a car reaches Speedlimit, or when a car
 * reaches ApplyBrakeON, which also switches the car to stop mode and measures its braking
 * distance. Each instance keeps its own log. The instance flagged lastTrigger gathers the logs of
 * all instances, sorted by object name, and writes them as JSON under the data folder. Brake
 * results are saved from an on-screen button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;

public class AllCarsTests : MonoBehaviour
{
	public class CarsTrigger
	{
		public string CarIndex;

		public string CarModelName;

		public string CarReadableName;

		public double CarTime;

		public double CarSpeed;
	}

	public class Trigger
	{
		public string TriggerName;

		public CarsTrigger[] carsTriggers;
	}

	public class CarBrake
	{
		public string CarModelName;

		public string CarReadableName;

		public double BrakeDistance;

		internal Vector3 BrakePosition;

		internal Vector3 StopPosition;

		internal Transform CarTrans;
	}

	public bool lastTrigger;

	public bool Trigger100KM;

	public float ApplyBrakeON;

	public float Speedlimit = 100f;

	private List<CarOwner> allCars;

	private List<CarsTrigger> carsTriggers = new List<CarsTrigger>();

	private List<CarBrake> CarBrakes = new List<CarBrake>();

	private float CurrentTime => Time.timeSinceLevelLoad - GameSessionManager.Current.gameStartTime;

	/// <summary>
	/// The cars are recounted from the scene on each access, so cars spawned or destroyed change
	/// when the final log is written.
	/// </summary>
	private static int CarsCount => UnityEngine.Object.FindObjectsOfType(typeof(CarOwner)).Length;

	/// <summary>
	/// Both speed modes find cars by polling in Update, so the collider is removed and
	/// OnTriggerEnter no longer fires.
	/// </summary>
	private void Start()
	{
		if (Trigger100KM)
		{
			UnityEngine.Object.Destroy(collider);
		}
		if (ApplyBrakeON > 0f)
		{
			UnityEngine.Object.Destroy(collider);
		}
	}

	private void Update()
	{
		if (Trigger100KM)
		{
			// The car list is filled once, in the first frame that finds any cars; until then
			// Update returns early.
			if (allCars == null)
			{
				CarOwner[] cars = UnityEngine.Object.FindObjectsOfType(typeof(CarOwner)) as CarOwner[];
				if (cars.Length > 0)
				{
					allCars = new List<CarOwner>();
					serverUtiles.AddRange(allCars, cars);
				}
			}
			if (allCars == null)
			{
				return;
			}
			for (int i = 0; i < allCars.Count; i++)
			{
				CarOwner carOwner = allCars[i];
				// The speed is the velocity component along the car's forward axis, converted from
				// m/s to km/h. For example, 27.78 m/s straight ahead gives 100 km/h, and reversing
				// gives a negative value.
				float speed = Vector3.Dot(carOwner.rigidbody.velocity, carOwner.transform.forward) * 3.6f;
				if (speed >= Speedlimit)
				{
					LogCarTrigger(name, carOwner.CarModelName, carOwner.CarReadableName, speed);
					// Each car is logged once: it is removed from the list, and the index steps
					// back so the car shifted into this slot is not skipped.
					allCars.RemoveAt(i);
					i--;
				}
			}
		}
		if (ApplyBrakeON > 0f)
		{
			if (allCars == null)
			{
				CarOwner[] cars = UnityEngine.Object.FindObjectsOfType(typeof(CarOwner)) as CarOwner[];
				if (cars.Length > 0)
				{
					allCars = new List<CarOwner>();
					serverUtiles.AddRange(allCars, cars);
				}
			}
			if (allCars == null)
			{
				return;
			}
			for (int j = 0; j < allCars.Count; j++)
			{
				CarOwner carOwner = allCars[j];
				float speed = Vector3.Dot(carOwner.rigidbody.velocity, carOwner.transform.forward) * 3.6f;
				if (speed >= ApplyBrakeON)
				{
					ApplyCarBrake(carOwner.transform);
					CarBrakes.Add(new CarBrake
					{
						CarModelName = carOwner.CarModelName,
						CarReadableName = carOwner.CarReadableName,
						CarTrans = carOwner.transform,
						BrakePosition = carOwner.transform.position,
						StopPosition = Vector3.zero
					});
					LogCarTrigger(name, carOwner.CarModelName, carOwner.CarReadableName, speed);
					allCars.RemoveAt(j);
					j--;
				}
			}
			for (int k = 0; k < CarBrakes.Count; k++)
			{
				// A zero StopPosition marks a braking car that is still moving. Once it falls
				// under 1 km/h, its position is stored and the straight-line distance from where
				// braking began becomes BrakeDistance.
				if (CarBrakes[k].StopPosition == Vector3.zero)
				{
					float speed = Vector3.Dot(CarBrakes[k].CarTrans.rigidbody.velocity, CarBrakes[k].CarTrans.forward) * 3.6f;
					if (speed < 1f)
					{
						CarBrakes[k].StopPosition = CarBrakes[k].CarTrans.position;
						CarBrakes[k].BrakeDistance = Vector3.Distance(CarBrakes[k].BrakePosition, CarBrakes[k].StopPosition);
						Debug.LogError(CarBrakes[k].CarReadableName + "    Stopped !!!!!!!!!");
					}
				}
			}
		}
	}

	private void LogCarTrigger(string triggerName, string carModelName, string carReadableName, float speed)
	{
		carsTriggers.Add(new CarsTrigger
		{
			CarIndex = triggerName,
			CarModelName = carModelName,
			CarReadableName = carReadableName,
			CarTime = CurrentTime,
			CarSpeed = speed
		});
		// Only the trigger marked last writes the file, and only once it has logged all cars in the
		// scene.
		if (lastTrigger && carsTriggers.Count == CarsCount)
		{
			writeLogToJson();
		}
	}

	private void writeLogToJson()
	{
		List<AllCarsTests> triggers = new List<AllCarsTests>();
		serverUtiles.AddRange(triggers, UnityEngine.Object.FindObjectsOfType(typeof(AllCarsTests)) as AllCarsTests[]);
		// Names compare as strings, so "Trigger10" sorts before "Trigger2".
		triggers.Sort((x, y) => x.name.CompareTo(y.name));
		Trigger[] log = new Trigger[triggers.Count];
		for (int i = 0; i < log.Length; i++)
		{
			log[i] = new Trigger
			{
				TriggerName = triggers[i].name,
				carsTriggers = triggers[i].carsTriggers.ToArray()
			};
		}
		string json = JsonMapper.ToJson(log);
		string path = Application.dataPath + "/.CarsData";
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		string file = path + "/" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
		File.WriteAllText(file, json);
		Debug.Log("Cars JSON data written to (" + file + ").");
	}

	private void writeBrakeLogToJson()
	{
		string json = JsonMapper.ToJson(CarBrakes);
		string path = Application.dataPath + "/.CarsData";
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		string file = path + "/" + DateTime.Now.ToString("Brake yyyy-MM-dd_HH-mm-ss") + ".txt";
		File.WriteAllText(file, json);
		Debug.Log("Cars JSON data written to (" + file + ").");
	}

	private void OnTriggerEnter(Collider collision)
	{
		// The collider is expected two levels below the car root; a collider without a grandparent
		// is ignored.
		Transform car = collision.transform.parent?.parent;
		if (car == null)
		{
			return;
		}
		CarOwner carOwner = car.GetComponent<CarOwner>();
		if (carOwner != null)
		{
			float speed = Vector3.Dot(car.rigidbody.velocity, car.forward) * 3.6f;
			LogCarTrigger(name, carOwner.CarModelName, carOwner.CarReadableName, speed);
			// At the final trigger the car is switched into stop mode, the same as ApplyCarBrake.
			if (lastTrigger)
			{
				FollowCone followCone = car.GetComponent<FollowCone>();
				if (followCone != null && followCone.a4evp != null)
				{
					followCone.a4evp.DrageRaceMode = 2;
				}
			}
		}
	}

	/// <summary>
	/// Cars without a FollowCone, or whose FollowCone has no vehicle, are logged but keep driving.
	/// </summary>
	private void ApplyCarBrake(Transform car)
	{
		if (car == null)
		{
			return;
		}
		CarOwner carOwner = car.GetComponent<CarOwner>();
		if (carOwner != null)
		{
			FollowCone followCone = car.GetComponent<FollowCone>();
			if (followCone != null && followCone.a4evp != null)
			{
				followCone.a4evp.DrageRaceMode = 2;
			}
		}
	}

	private void OnGUI()
	{
		// The button is shown only in brake mode. Pressed before every car stops, it saves
		// unfinished entries with BrakeDistance 0.
		if (ApplyBrakeON > 0f && GUILayout.Button("Save To JSON"))
		{
			writeBrakeLogToJson();
		}
	}
}
