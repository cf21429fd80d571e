// The start: plays Unity's part for the game's scripts. It builds in code the objects a level would hold,
// runs the player loop, gives the input a player or a device would, and prints what the scripts do.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Program
{
	private const float Step = 0.02f;

	public static void Main(string[] args)
	{
		Cube();
		DragStrip();
		BrakeTest();
		VolumesAndBoost();
	}

	private static void Run(float seconds)
	{
		for (int frame = 0; frame < (int)MathF.Round(seconds / Step); frame++)
		{
			PlayerLoop.Frame(Step);
		}
	}

	private static float AngleZ(Transform transform)
	{
		Vector3 right = transform.TransformDirection(Vector3.right);
		return Mathf.Atan2(right.y, right.x) * 57.29578f;
	}

	private static void Cube()
	{
		Console.WriteLine("== Cube");
		PlayerLoop.NewLevel();
		CubeRotator rotator = new GameObject("Cube").AddComponent<CubeRotator>();
		foreach (bool toggle in new[] { false, true, true })
		{
			if (toggle)
			{
				rotator.togglePauseRotation();
			}
			Run(1f);
			Console.WriteLine("cube angle: {0:F1}", AngleZ(rotator.transform));
		}
	}

	// A car as the drag strip holds it: the root with its driver, and a child whose child holds the collider.
	private static AI4EdyVehiclePhysics Car(string model, float z)
	{
		GameObject root = new GameObject(model);
		root.transform.position = new Vector3(0f, 0f, z);
		CarOwner owner = root.AddComponent<CarOwner>();
		owner.CarModelName = model;
		owner.CarReadableName = model + " (z " + z + ")";
		root.AddComponent<Rigidbody>();
		AI4EdyVehiclePhysics driver = root.AddComponent<AI4EdyVehiclePhysics>();
		root.AddComponent<FollowCone>().a4evp = driver;
		GameObject body = new GameObject(model + " body");
		body.transform.parent = root.transform;
		GameObject hit = new GameObject(model + " hit");
		hit.transform.parent = body.transform;
		hit.transform.position = root.transform.position;
		hit.AddComponent<BoxCollider>();
		bool loaded = AIDriversBehaviorsData.LoadDriversData(driver);
		Console.WriteLine("{0}: drivers loaded {1}, {2} drivers", model, loaded, driver.AI.AIDriversList.Count);
		return driver;
	}

	private static AllCarsTests Gate(string name, float z)
	{
		GameObject gate = new GameObject(name);
		gate.transform.position = new Vector3(0f, 0f, z);
		BoxCollider box = gate.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(20f, 10f, 4f);
		return gate.AddComponent<AllCarsTests>();
	}

	private static void PrintNewestLog()
	{
		FileInfo log = new DirectoryInfo(Application.dataPath + "/.CarsData").GetFiles().OrderBy(f => f.LastWriteTimeUtc).Last();
		Console.WriteLine(log.Name + ": " + File.ReadAllText(log.FullName));
	}

	private static void DragStrip()
	{
		Console.WriteLine("== Drag strip");
		PlayerLoop.NewLevel();
		AICarItem item = new AICarItem { AIDriversList = new AIInputParams().AIDriversList };
		item.AIDriversList.Add(new AIInputParams.AIDriverBehaviour());
		Console.WriteLine("asset from an AI car item: {0} drivers", AIDriversBehaviorsData.CreateInputData(item).AIDriversList.Count);
		new GameObject("Session").AddComponent<GameSessionManager>();
		AI4EdyVehiclePhysics[] cars = { Car("GT3", 0f), Car("Rally", -20f) };
		Gate("Gate 1 (100 m)", 100f);
		Gate("Gate 2 (400 m)", 400f).lastTrigger = true;
		Gate("Gate 100 km/h", 50f).Trigger100KM = true;
		while (cars.Any(c => c.transform.position.z < 420f))
		{
			PlayerLoop.Frame(Step);
		}
		Console.WriteLine("after the last gate, stop mode: " + string.Join(", ", cars.Select(c => c.name + " " + c.DrageRaceMode)));
		PrintNewestLog();
	}

	private static void BrakeTest()
	{
		Console.WriteLine("== Brake test");
		PlayerLoop.NewLevel();
		new GameObject("Session").AddComponent<GameSessionManager>();
		AI4EdyVehiclePhysics[] cars = { Car("GT3", 0f), Car("Rally", -20f) };
		Gate("Brake at 100 km/h", 0f).ApplyBrakeON = 100f;
		do
		{
			PlayerLoop.Frame(Step);
		}
		while (cars.Any(c => c.DrageRaceMode != 2 || c.rigidbody.velocity.magnitude > 0f));
		GUILayout.Click("Save To JSON");
		PlayerLoop.Frame(Step);
		PrintNewestLog();
	}

	private static GameObject Sound(string name)
	{
		GameObject sound = new GameObject(name);
		sound.AddComponent<AudioSource>();
		return sound;
	}

	private static void VolumesAndBoost()
	{
		Console.WriteLine("== Saved volumes and boost");
		PlayerLoop.NewLevel();
		WizardManager wizard = new GameObject("Wizard").AddComponent<WizardManager>();
		wizard.Profile.MusicVolume = 0.3f;
		wizard.Profile.SFXVolume = 0.8f;
		Sound("Music").AddComponent<ControlAudioVolume>().audioType = ControlAudioVolume.AudioType.Music;
		Sound("SFX").AddComponent<ControlAudioVolume>().audioType = ControlAudioVolume.AudioType.SFX;
		Sound("Music (Java)").AddComponent<ControlAudioVolumeJava>().audioType = AudioTypeJava.Music;
		Sound("SFX (Java)").AddComponent<ControlAudioVolumeJava>().audioType = AudioTypeJava.SFX;
		new GameObject("Audio on start").AddComponent<AdjustAudioOnStart>();
		PlayerLoop.Frame(Step);
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
		{
			Console.WriteLine("{0} volume: {1}", source.name, source.volume);
		}

		Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
		camera.gameObject.AddComponent<Animation>().AddClip(new AnimationClip(), "NosEffect");
		ApplyBoosteffect boost = new GameObject("Boost").AddComponent<ApplyBoosteffect>();
		boost.Boost(camera);
		Console.WriteLine("boost: NosEffect playing " + camera.animation.IsPlaying("NosEffect"));
		Run(1f);
		boost.Booststop();
		Console.WriteLine("boost stopped: NosEffect playing " + camera.animation.IsPlaying("NosEffect"));
	}
}
