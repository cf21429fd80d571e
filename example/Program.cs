// The start: plays Unity's part for the game's scripts. It builds in code the objects a level would hold,
// runs the player loop, gives the input a player or a device would, and prints what the scripts do.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using EasyWeb;
using UnityEngine;

/// <summary>
/// Each scenario below calls PlayerLoop.NewLevel before it builds its objects, and Main runs them
/// in a fixed order.
/// </summary>
public static class Program
{
	/// <summary>
	/// This is the length of a frame in seconds, so Run(1f) is 50 frames and Run(2f) is 100.
	/// </summary>
	internal const float Step = 0.02f;

	public static void Main(string[] args)
	{
		Cube();
		DragStrip();
		BrakeTest();
		VolumesAndBoost();
		Steering();
		Bundles();
		if (args.Length > 0)
		{
			// The Uri constructor throws UriFormatException unless the argument is an absolute
			// URL, so Fetch runs only when one is given.
			Fetch(new Uri(args[0]));
		}
	}

	internal static void Run(float seconds)
	{
		// The frame count is seconds / Step rounded to the nearest whole number, so a float
		// quotient a hair under a whole number still gets its last frame.
		for (int frame = 0; frame < (int)MathF.Round(seconds / Step); frame++)
		{
			PlayerLoop.Frame(Step);
		}
	}

	internal static float AngleZ(Transform transform)
	{
		// This finds the direction the local x axis points in the world and takes its angle in the
		// xy plane, in degrees in (-180, 180]; for a transform turned 90° about z, right becomes
		// (0, 1, 0) and Atan2(1, 0) times 57.29578 gives 90.
		Vector3 right = transform.TransformDirection(Vector3.right);
		return Mathf.Atan2(right.y, right.x) * 57.29578f;
	}

	private static void Cube()
	{
		Console.WriteLine("== Cube");
		PlayerLoop.NewLevel();
		CubeRotator rotator = new GameObject("Cube").AddComponent<CubeRotator>();
		// The angle is printed after each second: first with no toggle, then after one toggle,
		// then after a second one.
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
	internal static AI4EdyVehiclePhysics Car(string model, float z)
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
		// Parenting keeps the world place, so the hit object would stay at the origin without this
		// line; the body stays at the origin too, with a local offset of -z.
		hit.transform.position = root.transform.position;
		hit.AddComponent<BoxCollider>();
		bool loaded = AIDriversBehaviorsData.LoadDriversData(driver);
		Console.WriteLine("{0}: drivers loaded {1}, {2} drivers", model, loaded, driver.AI.AIDriversList.Count);
		return driver;
	}

	internal static AllCarsTests Gate(string name, float z)
	{
		GameObject gate = new GameObject(name);
		gate.transform.position = new Vector3(0f, 0f, z);
		BoxCollider box = gate.AddComponent<BoxCollider>();
		// This is a trigger box 20 wide, 10 high and 4 deep along z, centred at the gate's z,
		// which is the axis the cars drive along.
		box.isTrigger = true;
		box.size = new Vector3(20f, 10f, 4f);
		return gate.AddComponent<AllCarsTests>();
	}

	private static void PrintNewestLog()
	{
		// This picks the file with the latest write time; GetFiles throws if the folder is
		// missing, and Last throws if it holds no files.
		FileInfo log = new DirectoryInfo(Application.dataPath + "/.CarsData").GetFiles().OrderBy(f => f.LastWriteTimeUtc).Last();
		Console.WriteLine(log.Name + ": " + File.ReadAllText(log.FullName));
	}

	private static void DragStrip()
	{
		Console.WriteLine("== Drag strip");
		PlayerLoop.NewLevel();
		// The item takes the list object of a new AIInputParams, not a copy, and then gets one
		// more default behaviour added.
		AICarItem item = new AICarItem { AIDriversList = new AIInputParams().AIDriversList };
		item.AIDriversList.Add(new AIInputParams.AIDriverBehaviour());
		Console.WriteLine("asset from an AI car item: {0} drivers", AIDriversBehaviorsData.CreateInputData(item).AIDriversList.Count);
		// AddComponent runs Awake at once, so GameSessionManager.Current is set before any car is
		// built.
		new GameObject("Session").AddComponent<GameSessionManager>();
		// The Rally starts 20 units behind the GT3.
		AI4EdyVehiclePhysics[] cars = { Car("GT3", 0f), Car("Rally", -20f) };
		Gate("Gate 1 (100 m)", 100f);
		Gate("Gate 2 (400 m)", 400f).lastTrigger = true;
		Gate("Gate 100 km/h", 50f).Trigger100KM = true;
		// There is no frame limit here: the loop ends only when every car's z reaches 420, which
		// is 20 past the 400 m gate.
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
		// The do-while runs at least one frame, and it stops only when every car is in mode 2 and
		// its speed is exactly zero.
		do
		{
			PlayerLoop.Frame(Step);
		}
		while (cars.Any(c => c.DrageRaceMode != 2 || c.rigidbody.velocity.magnitude > 0f));
		// Click marks the text, and the next GUILayout.Button call for it returns true once, so
		// one more frame is run before the newest log is read.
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
		// The Wizard is created first so that its Awake sets Current before any audio object
		// exists; 0.3 and 0.8 differ from the profile default of 1.
		wizard.Profile.MusicVolume = 0.3f;
		wizard.Profile.SFXVolume = 0.8f;
		Sound("Music").AddComponent<ControlAudioVolume>().audioType = ControlAudioVolume.AudioType.Music;
		Sound("SFX").AddComponent<ControlAudioVolume>().audioType = ControlAudioVolume.AudioType.SFX;
		Sound("Music (Java)").AddComponent<ControlAudioVolumeJava>().audioType = AudioTypeJava.Music;
		Sound("SFX (Java)").AddComponent<ControlAudioVolumeJava>().audioType = AudioTypeJava.SFX;
		new GameObject("Audio on start").AddComponent<AdjustAudioOnStart>();
		// After one frame each source's volume is printed; a source still at 1 was left unchanged.
		PlayerLoop.Frame(Step);
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
		{
			Console.WriteLine("{0} volume: {1}", source.name, source.volume);
		}

		Camera camera = new GameObject("Main Camera").AddComponent<Camera>();
		// Without a clip named NosEffect, Play finds no state and IsPlaying answers false.
		camera.gameObject.AddComponent<Animation>().AddClip(new AnimationClip(), "NosEffect");
		ApplyBoosteffect boost = new GameObject("Boost").AddComponent<ApplyBoosteffect>();
		boost.Boost(camera);
		Console.WriteLine("boost: NosEffect playing " + camera.animation.IsPlaying("NosEffect"));
		Run(1f);
		boost.Booststop();
		Console.WriteLine("boost stopped: NosEffect playing " + camera.animation.IsPlaying("NosEffect"));
	}

	// The receiver of the wheel's double tap.
	private class Horn : MonoBehaviour
	{
		private void Honk()
		{
			Console.WriteLine("double tap: honk");
		}
	}

	// As NGUI does: the touch position, then the message to the touched object.
	internal static void Touch(UISteering wheel, string message, object value, float x, float y)
	{
		// The position is set before the message so that the handler reads the new touch point.
		UICamera.lastTouchPosition = new Vector2(x, y);
		wheel.gameObject.SendMessage(message, value);
		PlayerLoop.Frame(Step);
	}

	private static void Steering()
	{
		Console.WriteLine("== Steering wheel");
		PlayerLoop.NewLevel();
		UICamera.currentCamera = new GameObject("UI Camera").AddComponent<Camera>();
		UISteering wheel = new GameObject("Steering").AddComponent<UISteering>();
		wheel.target = new GameObject("Wheel").transform;
		// The wheel's centre is at (100, 100); every drag below stays on a circle of radius 50
		// around it.
		wheel.target.position = new Vector3(100f, 100f, 0f);
		UIWidget knob = new GameObject("Knob").AddComponent<UIWidget>();
		wheel.widgetsToFade = new[] { wheel.target.gameObject.AddComponent<UIWidget>(), knob };
		wheel.widgetsToCenter = new[] { knob.transform };
		wheel.centerOnPress = false;
		wheel.doubleTapMessageTarget = new GameObject("Horn").AddComponent<Horn>().gameObject;
		// Honk is private, and the stub's SendMessage finds non-public methods as well.
		wheel.doubleTabMethodeName = "Honk";
		Run(2f);
		Console.WriteLine("widgets faded, alpha {0}", knob.color.a);

		// The press is at (100, 150), the point of the circle at 0°, straight above the centre.
		Touch(wheel, "OnPress", true, 100f, 150f);
		foreach (int angle in new[] { 10, 20, 30, 40, 50, 60, 70, 80, 90, 70, 50, 30, 10, -10, -30 })
		{
			float radians = angle * MathF.PI / 180f;
			Vector2 previous = UICamera.lastTouchPosition;
			// Angles go clockwise from straight up: 90 gives (150, 100) and -30 gives (75, about
			// 143.3).
			float x = 100f + 50f * MathF.Sin(radians);
			float y = 100f + 50f * MathF.Cos(radians);
			// The drag value is the change since the previous touch point, as NGUI gives it.
			Touch(wheel, "OnDrag", new Vector2(x - previous.x, y - previous.y), x, y);
			Console.WriteLine("drag to {0,3} deg: position.x {1:F3}, wheel angle {2:F1}", angle, wheel.position.x, AngleZ(wheel.target));
		}
		Touch(wheel, "OnPress", false, 100f, 150f);
		Console.WriteLine("released: position.x {0:F3}, wheel angle {1:F1}", wheel.position.x, AngleZ(wheel.target));

		Run(1f);
		wheel.centerOnPress = true;
		// Two presses at the same point follow each other, so the tap count is printed while the
		// second press is still held.
		Touch(wheel, "OnPress", true, 300f, 60f);
		Touch(wheel, "OnPress", false, 300f, 60f);
		Touch(wheel, "OnPress", true, 300f, 60f);
		Console.WriteLine("taps {0}, knob centred at {1}", wheel.tapCount, knob.transform.position);
		Touch(wheel, "OnPress", false, 300f, 60f);
		Run(2f);
		Console.WriteLine("widgets faded, alpha {0}", knob.color.a);
		wheel.Disable();
		Console.WriteLine("disabled: wheel active {0}", wheel.gameObject.activeSelf);
	}

	private static void Bundles()
	{
		Console.WriteLine("== Asset bundles");
		PlayerLoop.NewLevel();
		new GameObject("Manager").AddComponent<Manager>();
		bool done = false;
		// The callback only sets done; the loop after it waits at most 100 frames, two seconds of
		// game time.
		AssetBundleManager.Load("placeholder", () => done = true);
		for (int frame = 0; !done && frame < 100; frame++)
		{
			PlayerLoop.Frame(Step);
		}
		WWW www = AssetBundleManager.Get("placeholder");
		Console.WriteLine("done called {0}; bundle {1}, error {2}", done, www.assetBundle != null, www.error ?? "none");
		AssetBundleManager.Unload("placeholder");
		Console.WriteLine("unloaded: still cached {0}", AssetBundleManager.bundles.ContainsKey("placeholder"));
	}

	// Calls Update as a frame would until the step is over.
	private static void UpdateUntil(TransportStream stream, Func<bool> over)
	{
		// This waits at most 1000 rounds of 10 ms, so about ten seconds or more, and it checks
		// over before every Update, the first one included.
		for (int frame = 0; frame < 1000 && !over(); frame++)
		{
			Thread.Sleep(10);
			stream.Update();
		}
	}

	private static void Fetch(Uri uri)
	{
		Console.WriteLine("== Fetch " + uri);
		TransportStream stream = new TransportStream();
		try
		{
			IPAddress address = null;
			bool resolved = false;
			// Both the success and the failure callback set resolved, so address staying null
			// means failure or a timeout.
			stream.ResolveAsync(uri.Host, (c, s, a) => { address = a; resolved = true; }, (c, s) => resolved = true, null);
			UpdateUntil(stream, () => resolved);
			if (address == null)
			{
				Console.WriteLine("could not resolve " + uri.Host);
				return;
			}
			using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			socket.Connect(address, uri.Port);
			stream.Start(socket, uri);
			StringBuilder response = new StringBuilder();
			string closed = null;
			// HTTP/1.0 with Connection: close makes the server close after its answer, which ends
			// the read.
			byte[] request = Encoding.ASCII.GetBytes("GET " + uri.PathAndQuery + " HTTP/1.0\r\nHost: " + uri.Host + "\r\nConnection: close\r\n\r\n");
			stream.WriteAsync(request, 0, request.Length, (c, s) => Console.WriteLine("request written"), (c, s) => Console.WriteLine("write failed"), null, null);
			stream.ReadAsync((c, s, data) => response.Append(Encoding.UTF8.GetString(data)), (c, s) => Console.WriteLine("read until the server closed"), (c, s) => Console.WriteLine("read failed"), null, null);
			stream.CloseAsync((c, s) => closed = "closed", (c, s) => closed = "close failed", null);
			// The wait ends once either close callback has set closed, or when UpdateUntil runs
			// out of rounds.
			UpdateUntil(stream, () => closed != null);
			Console.WriteLine(response);
			Console.WriteLine(closed);
		}
		finally
		{
			// This also runs on the early return when the host could not be resolved.
			stream.Dispose();
		}
	}
}
