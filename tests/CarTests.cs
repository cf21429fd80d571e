/*
 * Runs AI cars past gates with a GameSessionManager in the scene. Driver presets load from JSON or
 * fall back to default lists. Gates log each car's time and speed until the last gate brakes it,
 * and a brake gate measures the stopping distance. Logs are read back from the .CarsData folder.
 */
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using static Program;
using Xunit;

public class CarTests : Level
{
	private static readonly string LogFolder = Application.dataPath + "/.CarsData";

	public CarTests()
	{
		new GameObject("Session").AddComponent<GameSessionManager>();
		// Deleting old logs lets Log find exactly one file per prefix, since Single throws on none
		// or several.
		if (Directory.Exists(LogFolder))
		{
			Directory.Delete(LogFolder, true);
		}
	}

	private static string Log(string prefix)
	{
		return File.ReadAllText(Directory.GetFiles(LogFolder, prefix + "*").Single());
	}

	[Fact]
	public void PresetsFallBackToDefaultDriversAsCopies()
	{
		File.WriteAllText(Application.dataPath + "/Resources/AIInputData/TestModelDrivers.json", "{\"AIDriversList\": [{}, {}, {}]}");
		AI4EdyVehiclePhysics own = Car("TestModel", 0f);
		AI4EdyVehiclePhysics first = Car("NoPresetModel", 0f);
		AI4EdyVehiclePhysics second = Car("NoPresetModel", 0f);

		Assert.True(AIDriversBehaviorsData.LoadDriversData(own));
		Assert.Equal(3, own.AI.AIDriversList.Count);
		Assert.True(AIDriversBehaviorsData.LoadDriversData(first));
		Assert.Equal(2, first.AI.AIDriversList.Count);
		// Clearing the first fallback list leaves the second at two, so each car gets its own
		// copy.
		first.AI.AIDriversList.Clear();
		Assert.True(AIDriversBehaviorsData.LoadDriversData(second));
		Assert.Equal(2, second.AI.AIDriversList.Count);

		AICarItem item = new AICarItem { AIDriversList = second.AI.AIDriversList };
		Assert.Same(item.AIDriversList, AIDriversBehaviorsData.CreateInputData(item).AIDriversList);
	}

	[Fact]
	public void GatesLogEachCarAndTheLastGateStopsItAndWritesTheLog()
	{
		AI4EdyVehiclePhysics front = Car("Front", 0f);
		AI4EdyVehiclePhysics back = Car("Back", -20f);
		Gate("A", 50f);
		Gate("B", 40f).Trigger100KM = true;
		Gate("C", 150f).lastTrigger = true;
		// With the stub's acceleration of 8 from rest, distance is 4t². The car placed at 0
		// reaches the gate at 150 after about 6.12 s, while the one at -20 must cover 170, about
		// 6.52 s. So only the front car has stopped here, and no log exists yet.
		Run(6.3f);

		Assert.Equal(2, front.DrageRaceMode);
		Assert.Equal(0, back.DrageRaceMode);
		Assert.False(Directory.Exists(LogFolder));
		Run(0.4f);
		Assert.Equal(2, back.DrageRaceMode);
		AllCarsTests.Trigger[] log = JsonMapper.ToObject<AllCarsTests.Trigger[]>(Log("20"));
		Assert.Equal(new[] { "A", "B", "C" }, log.Select(t => t.TriggerName));
		AllCarsTests.CarsTrigger[] gate = log[0].carsTriggers;
		Assert.Equal(new[] { "Front", "Back" }, gate.Select(c => c.CarModelName));
		Assert.True(gate[0].CarTime > 3f && gate[0].CarTime < gate[1].CarTime);
		Assert.True(gate[0].CarSpeed > 90f && gate[0].CarSpeed < gate[1].CarSpeed);
		Assert.Equal(new[] { "Front", "Back" }, log[2].carsTriggers.Select(c => c.CarModelName));
		Assert.True(log[2].carsTriggers[0].CarSpeed > gate[0].CarSpeed);

		AllCarsTests.CarsTrigger[] speed = log[1].carsTriggers;
		// Only the set of cars at the speed gate is checked, not their order, with each logged
		// between 100 and 110.
		Assert.Equal(new[] { "Back", "Front" }, speed.Select(c => c.CarModelName).OrderBy(n => n));
		Assert.All(speed, c => Assert.True(c.CarSpeed >= 100f && c.CarSpeed < 110f));
	}

	[Fact]
	public void BrakeTestMeasuresTheStopAndTheButtonWritesIt()
	{
		AI4EdyVehiclePhysics car = Car("Braker", 0f);
		Gate("Brake", 0f).ApplyBrakeON = 100f;
		// At 8 per second², 100 km/h (27.8 m/s) comes after about 3.47 s, between the checks at
		// 3.4 and 3.6. Braking at 10 then takes about 38.6 m, inside the asserted 30 to 50.
		Run(3.4f);
		Assert.Equal(0, car.DrageRaceMode);
		Run(0.2f);
		Assert.Equal(2, car.DrageRaceMode);
		Run(4f);

		GUILayout.Click("Save To JSON");
		PlayerLoop.Frame(Step);
		JsonData brake = JsonMapper.ToObject(Log("Brake"))[0];
		Assert.Equal("Braker", (string)brake["CarModelName"]);
		Assert.InRange((double)brake["BrakeDistance"], 30.0, 50.0);
	}
}
