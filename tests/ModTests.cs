/*
 * Runs the loaded mod's patches against the stub game classes and checks their effect on settings,
 * horde timing and spawning. ModFixture loads the mod once and keeps its console output. xUnit
 * builds a new ModTests for each test, and its constructor reloads blocks.xml and resets worldTime
 * to 5000, so a test that replaces the blocks or moves time does not affect the others. Capture
 * redirects Console.Out around an action to read what patched code prints, and Chosen pulls the
 * random values it reports out of that text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

// Loads the mod once, as the example does, before any test is entered.
public class ModFixture
{
	/// <summary>
	/// Four levels above the test binary, into the mod's build output, where the DLL and its Config
	/// folder are expected.
	/// </summary>
	public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../src/bin/Debug/net48");
	public readonly string LoadOutput = ModTests.Capture(() => Program.LoadMod(Folder));
}

public class ModTests : IClassFixture<ModFixture>
{
	readonly ModFixture mod;

	public ModTests(ModFixture _mod)
	{
		mod = _mod;
		Program.LoadBlocks(XElement.Load(Path.Combine(ModFixture.Folder, "Config/blocks.xml")));
		GameManager.Instance.World.worldTime = 5000;
	}

	public static string Capture(Action _action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		_action();
		Console.SetOut(console);
		return output.ToString();
	}

	static int Chosen(string _output, string _what, int _min, int _max)
	{
		// Reads the number after, for example, "Chosen Random Hours: "; _max is exclusive, so
		// Hours with 6 and 12 accepts 6 to 11. With no match the group is empty and int.Parse
		// throws FormatException.
		int value = int.Parse(Regex.Match(_output, "Chosen Random " + _what + ": (\\d+)").Groups[1].Value);
		Assert.InRange(value, _min, _max - 1);
		return value;
	}

	[Fact]
	public void LoadLogsSwitchesOffStackTracesAndAppliesAllPatches()
	{
		Assert.Contains(" Loading Patch: WanderingHordeFrequency", mod.LoadOutput);
		Assert.Equal(StackTraceLogType.None, Application.GetStackTraceLogType(LogType.Log));
		Assert.Equal(StackTraceLogType.None, Application.GetStackTraceLogType(LogType.Warning));
		// Counts the methods patched by every Harmony instance, expected to be four after loading.
		Assert.Equal(4, Harmony.GetAllPatchedMethods().Count());
	}

	[Fact]
	public void SettingsAreReadFromTheBlock()
	{
		Assert.Equal("12", WHConfig.GetPropertyValue("WHConfigLoad", "WHHoursMax"));
		// The name in lower case finds nothing, and a missing value comes back as an empty string.
		Assert.Equal("", WHConfig.GetPropertyValue("WHConfigLoad", "whhoursmax"));

		Program.LoadBlocks(XElement.Parse("<blocks><block name='WHConfigBlock'><property name='On' value='True' />"
			+ "<property class='C'><property name='Night' value='true' /></property></block></blocks>"));
		Assert.True(WHConfig.CheckFeatureStatus("On"));
		Assert.False(WHConfig.CheckFeatureStatus("Off"));
		// The two-part lookup is expected to find Night under class C even when spelled NIGHT.
		Assert.True(WHConfig.CheckFeatureStatus("C", "NIGHT"));
		Assert.False(WHConfig.CheckFeatureStatus("Other", "Night"));
	}

	[Fact]
	public void WithoutTheBlockLookupsFallBackAndNoHordeTimeIsChosen()
	{
		Program.LoadBlocks(new XElement("blocks"));
		Assert.False(WHConfig.CheckFeatureStatus("On"));
		Assert.False(WHConfig.CheckFeatureStatus("WHConfigLoad", "WHHoursMin"));
		Assert.Equal("", WHConfig.GetPropertyValue("WHConfigLoad", "WHHoursMin"));
		Assert.Throws<FormatException>(() => new AIDirectorWanderingHordeComponent().ChooseNextWanderingHordeTime());
	}

	[Fact]
	public void NextHordeComesWithinTheSetHours()
	{
		AIDirectorWanderingHordeComponent director = new AIDirectorWanderingHordeComponent();
		string output = Capture(() => director.ChooseNextWanderingHordeTime());
		// Each chosen hour adds 1000 to worldTime 5000; for example, 7 hours gives 12000.
		Assert.Equal(5000 + (ulong)Chosen(output, "Hours", 6, 12) * 1000, director.m_nextWanderingHordeTime);
		Assert.Contains("Next wandering horde at " + director.m_nextWanderingHordeTime, output);
	}

	[Fact]
	public void TickUsesTheShorterTimings()
	{
		AIDirectorWanderingHordeComponent director = new AIDirectorWanderingHordeComponent();
		director.Tick(1);
		// The stub sets 28000 and 6000, so these values prove the patch replaced them.
		Assert.Equal(24000, director.hordeTimeout);
		Assert.Equal(500, director.hordeRetryDelay);
	}

	[Fact]
	public void GroupsAreMultipliedUntilTheyRunOut()
	{
		GameStageDefinition.Stage stage = new GameStageDefinition.Stage();
		stage.spawnGroups.Add(new GameStageDefinition.SpawnGroup { interval = 2, duration = 3, spawnCount = 4 });
		stage.spawnGroups.Add(new GameStageDefinition.SpawnGroup { spawnCount = 6 });
		AIDirectorGameStagePartySpawner spawner = new AIDirectorGameStagePartySpawner(GameManager.Instance.World, stage) { spawnCount = 7 };

		int factor = Chosen(Capture(() => spawner.SetupGroup()), "Zombies", 2, 4);
		// The factor is 2 or 3. nextStageTime is 5000 + 3 × 1000 = 8000, numToSpawn is 4 times the
		// factor, and the preset spawnCount of 7 is reset to 0.
		Assert.Equal(new object[] { 2.0, 8000UL, 4 * factor, 0 }, new object[] { spawner.interval, spawner.nextStageTime, spawner.numToSpawn, spawner.spawnCount });

		spawner.groupIndex = 1;
		factor = Chosen(Capture(() => spawner.SetupGroup()), "Zombies", 2, 4);
		// A group with duration 0 gives nextStageTime 0 rather than the current world time.
		Assert.Equal(new object[] { 0UL, 6 * factor }, new object[] { spawner.nextStageTime, spawner.numToSpawn });

		spawner.groupIndex = 2;
		// Index 2 is past both groups, so the patched code reports that the groups are done.
		Assert.Contains("groups done (2)", Capture(() => spawner.SetupGroup()));
	}

	[Fact]
	public void HordeSpawnerKeepsUpTo5000Alive()
	{
		Vector3 position = new Vector3();
		// The stub constructor fixes maxAlive at 50; the patch raises it to 5000.
		Assert.Equal(5000, new AIWanderingHordeSpawner(GameManager.Instance.World, null, new List<AIDirectorPlayerState>(), 1, 0, position, position, position, 1, false).maxAlive);
	}
}
