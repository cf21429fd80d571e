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

	private static int CarsCount => UnityEngine.Object.FindObjectsOfType(typeof(CarOwner)).Length;

	private void Start()
	{
		// Speed-threshold and brake modes poll every car in Update instead of using a trigger, so
		// the collider is removed.
		if (Trigger100KM)
		{
			UnityEngine.Object.Destroy(base.collider);
		}
		if (ApplyBrakeON > 0f)
		{
			UnityEngine.Object.Destroy(base.collider);
		}
	}

	private void Update()
	{
		if (Trigger100KM)
		{
			// The car list is filled once, on the first frame on which any CarOwner exists. Until
			// then Update returns early.
			if (allCars == null)
			{
				CarOwner[] array = UnityEngine.Object.FindObjectsOfType(typeof(CarOwner)) as CarOwner[];
				if (array.Length > 0)
				{
					allCars = new List<CarOwner>();
					serverUtiles.AddRange(allCars, array);
				}
			}
			if (allCars == null)
			{
				return;
			}
			for (int i = 0; i < allCars.Count; i++)
			{
				CarOwner carOwner = allCars[i];
				// Forward speed in km/h: the velocity component along the car's facing times 3.6.
				// Reversing gives a negative value.
				float num = Vector3.Dot(carOwner.rigidbody.velocity, carOwner.transform.forward) * 3.6f;
				// Each car is logged once and then removed from the list. The index is stepped
				// back so the next car is not skipped.
				if (num >= Speedlimit)
				{
					LogCarTrigger(name, carOwner.CarModelName, carOwner.CarReadableName, num);
					allCars.RemoveAt(i);
					i--;
				}
			}
		}
		if (ApplyBrakeON > 0f)
		{
			if (allCars == null)
			{
				CarOwner[] array2 = UnityEngine.Object.FindObjectsOfType(typeof(CarOwner)) as CarOwner[];
				if (array2.Length > 0)
				{
					allCars = new List<CarOwner>();
					serverUtiles.AddRange(allCars, array2);
				}
			}
			if (allCars == null)
			{
				return;
			}
			for (int j = 0; j < allCars.Count; j++)
			{
				CarOwner carOwner2 = allCars[j];
				float num2 = Vector3.Dot(carOwner2.rigidbody.velocity, carOwner2.transform.forward) * 3.6f;
				// When a car reaches ApplyBrakeON km/h it is switched to stop mode, and its
				// position is stored as the brake start.
				if (num2 >= ApplyBrakeON)
				{
					ApplyCarBreak(carOwner2.transform);
					CarBrakes.Add(new CarBrake
					{
						CarModelName = carOwner2.CarModelName,
						CarReadableName = carOwner2.CarReadableName,
						CarTrans = carOwner2.transform,
						BrakePosition = carOwner2.transform.position,
						StopPosition = Vector3.zero
					});
					LogCarTrigger(name, carOwner2.CarModelName, carOwner2.CarReadableName, num2);
					allCars.RemoveAt(j);
					j--;
				}
			}
			for (int k = 0; k < CarBrakes.Count; k++)
			{
				// A zero StopPosition means the car is still rolling. Once it is set, that car's
				// distance is final.
				if (!(CarBrakes[k].StopPosition != Vector3.zero))
				{
					float num3 = Vector3.Dot(CarBrakes[k].CarTrans.rigidbody.velocity, CarBrakes[k].CarTrans.forward) * 3.6f;
					// Below 1 km/h the car counts as stopped. The distance is straight-line, from
					// the brake point to that position.
					if (num3 < 1f)
					{
						CarBrakes[k].StopPosition = CarBrakes[k].CarTrans.position;
						CarBrakes[k].BrakeDistance = Vector3.Distance(CarBrakes[k].BrakePosition, CarBrakes[k].StopPosition);
						Debug.LogError(CarBrakes[k].CarReadableName + "    Stopped !!!!!!!!!");
					}
				}
			}
		}
	}

	private void LogCarTrigger(string CarId, string CarName, string carReadableName, float cSpeed)
	{
		carsTriggers.Add(new CarsTrigger
		{
			CarIndex = CarId,
			CarModelName = CarName,
			CarReadableName = carReadableName,
			CarTime = (double)CurrentTime,
			CarSpeed = (double)cSpeed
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
		List<AllCarsTests> list = new List<AllCarsTests>();
		serverUtiles.AddRange(list, UnityEngine.Object.FindObjectsOfType(typeof(AllCarsTests)) as AllCarsTests[]);
		// Sorted by object name so the trigger order in the JSON stays the same between runs.
		list.Sort((AllCarsTests x, AllCarsTests y) => x.name.CompareTo(y.name));
		Trigger[] array = new Trigger[list.Count];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = new Trigger
			{
				TriggerName = list[i].name,
				carsTriggers = list[i].carsTriggers.ToArray()
			};
		}
		string json = JsonMapper.ToJson(array);
		string path = Application.dataPath + "/.CarsData";
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		// The file is named by local time to the second, so two writes in the same second
		// overwrite each other.
		string text = path + "/" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt";
		File.WriteAllText(text, json);
		Debug.Log("Cars JSON data written to (" + text + ").");
	}

	private void writeBrakeLogToJson()
	{
		string json = JsonMapper.ToJson(CarBrakes);
		string path = Application.dataPath + "/.CarsData";
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		string text = path + "/" + DateTime.Now.ToString("Brake yyyy-MM-dd_HH-mm-ss") + ".txt";
		File.WriteAllText(text, json);
		Debug.Log("Cars JSON data written to (" + text + ").");
	}

	private void OnTriggerEnter(Collider collision)
	{
		// Expects the hit collider to sit two levels below the car root that holds CarOwner and
		// the rigidbody.
		Transform transform = collision.transform.parent?.parent;
		if (transform == null)
		{
			return;
		}
		CarOwner carOwner = transform.GetComponent<CarOwner>();
		if (!(carOwner == null))
		{
			float speed = Vector3.Dot(transform.rigidbody.velocity, transform.transform.forward) * 3.6f;
			LogCarTrigger(name, carOwner.CarModelName, carOwner.CarReadableName, speed);
			// At the final trigger the car is switched into stop mode, the same as ApplyCarBreak.
			if (lastTrigger)
			{
				FollowCone component = transform.GetComponent<FollowCone>();
				if (!(component == null) && !(component.a4evp == null))
				{
					component.a4evp.DrageRaceMode = 2;
				}
			}
		}
	}

	private void ApplyCarBreak(Transform car)
	{
		if (car == null)
		{
			return;
		}
		CarOwner carOwner = car.GetComponent<CarOwner>();
		if (!(carOwner == null))
		{
			FollowCone component = car.GetComponent<FollowCone>();
			if (!(component == null) && !(component.a4evp == null))
			{
				component.a4evp.DrageRaceMode = 2;
			}
		}
	}

	private void OnGUI()
	{
		if (ApplyBrakeON > 0f && GUILayout.Button("Save To JSON"))
		{
			writeBrakeLogToJson();
		}
	}
}
