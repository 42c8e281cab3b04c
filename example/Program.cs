// The example host does the game's part: it loads the given mod folder and runs the horde code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Needs the mod folder as the first argument; LoadMod has to finish first so the patches
	/// installed by InitMod are in place when Run calls the game code.
	/// </summary>
	public static void Main(string[] args)
	{
		LoadMod(args[0]);
		Run();
	}

	/// <summary>
	/// Blocks are read before any DLL is loaded, so their properties can already be read from
	/// InitMod. Each type in each DLL that implements IModApi is created with its parameterless
	/// constructor and gets a new Mod.
	/// </summary>
	public static void LoadMod(string _folder)
	{
		LoadBlocks(XElement.Load(Path.Combine(_folder, "Config", "blocks.xml")));
		foreach (string file in Directory.GetFiles(_folder, "*.dll"))
		{
			foreach (Type type in Assembly.LoadFrom(file).GetTypes())
			{
				if (typeof(IModApi).IsAssignableFrom(type))
					((IModApi)Activator.CreateInstance(type)).InitMod(new Mod());
			}
		}
		// Printed after InitMod, so it shows what the mod set; the tests expect None for both.
		Console.WriteLine("Stack traces of Log and Warning messages: {0}, {1}", Application.GetStackTraceLogType(LogType.Log), Application.GetStackTraceLogType(LogType.Warning));
	}

	// Replaces the loaded blocks; a property with a class attribute becomes a property class.
	public static void LoadBlocks(XElement _config)
	{
		// Slot 0 is the null entry for no block, so the first block element gets type 1, and an
		// unknown name, which GetBlockValue maps to 0, resolves to null.
		Block.list = new List<Block> { null };
		foreach (XElement element in _config.Descendants("block"))
		{
			Block block = new Block { blockName = (string)element.Attribute("name") };
			LoadProperties(element, block.Properties);
			Block.list.Add(block);
		}
	}

	static void LoadProperties(XElement _element, DynamicProperties _properties)
	{
		foreach (XElement property in _element.Elements("property"))
		{
			string className = (string)property.Attribute("class");
			// A plain property stores its value under its name, and a repeated name overwrites the
			// earlier value.
			if (className == null)
				_properties.Values.Dict.Dict[(string)property.Attribute("name")] = (string)property.Attribute("value");
			else
			{
				// A class property gets a fresh nested table, replacing any table of the same
				// name, and is filled recursively. For example, class C holding Night=true becomes
				// Classes["C"] with Night set.
				_properties.Classes[className] = new DynamicProperties();
				LoadProperties(property, _properties.Classes[className]);
			}
		}
	}

	// Entered after InitMod, so that Mono compiles the game code into it as patched.
	[MethodImpl(MethodImplOptions.NoInlining)]
	static void Run()
	{
		World world = GameManager.Instance.World;
		world.worldTime = 10000;
		AIDirectorWanderingHordeComponent director = new AIDirectorWanderingHordeComponent();
		director.ChooseNextWanderingHordeTime();
		director.Tick(1);
		Console.WriteLine("Tick: horde timeout {0}, retry delay {1}", director.hordeTimeout, director.hordeRetryDelay);

		Vector3 position = new Vector3();
		Console.WriteLine("Horde spawner: at most {0} alive", new AIWanderingHordeSpawner(world, null, new List<AIDirectorPlayerState>(), 1, 0, position, position, position, 1, false).maxAlive);

		GameStageDefinition.Stage stage = new GameStageDefinition.Stage();
		stage.spawnGroups.Add(new GameStageDefinition.SpawnGroup { interval = 2, duration = 1, spawnCount = 4 });
		stage.spawnGroups.Add(new GameStageDefinition.SpawnGroup { interval = 5, spawnCount = 6 });
		AIDirectorGameStagePartySpawner partySpawner = new AIDirectorGameStagePartySpawner(world, stage);
		// SetupGroup reads the group at groupIndex and gives null past the end, which ends the
		// loop; with these two groups it prints 0 and 1 and stops at 2.
		for (partySpawner.SetupGroup(); partySpawner.spawnGroup != null; partySpawner.groupIndex++, partySpawner.SetupGroup())
			Console.WriteLine("Group {0}: interval {1}, next stage time {2}, {3} to spawn", partySpawner.groupIndex, partySpawner.interval, partySpawner.nextStageTime, partySpawner.numToSpawn);
	}
}
