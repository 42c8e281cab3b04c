/*
 * Applies Harmony patches to the game's wandering-horde code. A mod entry point registers every
 * patch class in the assembly. Two transpilers swap literal constants in IL and need no config.
 * Two prefixes replace their target methods outright, using random values drawn between minimum
 * and maximum settings that WHConfig reads from properties of a block named WHConfigBlock. Those
 * prefixes parse the settings as integers, so they expect the block and its keys to exist when
 * they run.
 */
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using LogLibrary;

public class WanderingHordeFrequency : IModApi
{
	public void InitMod(Mod _modInstance)
	{
		Debug.Log( " Loading Patch: " + GetType().ToString() );

		// Suppress stack traces for ordinary log and warning messages; errors keep theirs.
		Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
		Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);

		Harmony harmony = new Harmony(GetType().ToString());
		// PatchAll applies every class in this assembly that carries [HarmonyPatch] attributes, so
		// adding a nested patch class is enough to activate it; the Harmony id is this type's
		// name.
		harmony.PatchAll( Assembly.GetExecutingAssembly() );
	}
}

public static class WHConfig
{
	/// <summary>
	/// Returns false when the config block is absent (type 0) or lacks the property; otherwise
	/// returns the property parsed as a bool.
	/// </summary>
	public static bool CheckFeatureStatus( string strFeature )
	{
		BlockValue blockValue = Block.GetBlockValue( "WHConfigBlock", false );
		if (blockValue.type == 0)
			return false;
		bool result = false;
		if( blockValue.Block.Properties.Contains( strFeature ) )
			result = blockValue.Block.Properties.GetBool( strFeature );
		return result;
	}
	/// <summary>
	/// Looks inside a named property class and matches the key case-insensitively; if several keys
	/// differ only by case, the last one iterated decides. A missing block, class or key gives
	/// false.
	/// </summary>
	public static bool CheckFeatureStatus( string strClass, string strFeature )
	{
		BlockValue blockValue = Block.GetBlockValue( "WHConfigBlock", false );
		if (blockValue.type == 0)
			return false;
		bool result = false;
		if( blockValue.Block.Properties.Classes.ContainsKey( strClass ) )
		{
			DynamicProperties properties = blockValue.Block.Properties.Classes[strClass];
			foreach (KeyValuePair<string, object> item in properties.Values.Dict.Dict)
			{
				if (string.Equals(item.Key, strFeature, StringComparison.OrdinalIgnoreCase))
					result = StringParsers.ParseBool(properties.Values[item.Key], 0, -1, true);
			}
		}
		return result;
	}
	/// <summary>
	/// Unlike the bool lookup, the key match here is case-sensitive and returns on the first hit; a
	/// missing block, class or key yields an empty string.
	/// </summary>
	public static string GetPropertyValue( string strClass, string strFeature )
	{
		BlockValue blockValue = Block.GetBlockValue( "WHConfigBlock", false );
		if (blockValue.type == 0)
			return String.Empty;
		string result = String.Empty;
		if( blockValue.Block.Properties.Classes.ContainsKey( strClass ) )
		{
			DynamicProperties properties = blockValue.Block.Properties.Classes[strClass];
			foreach (KeyValuePair<string, object> item in properties.Values.Dict.Dict)
			{
				if (item.Key == strFeature)
					return item.Value.ToString();
			}
		}
		return result;
	}
}

class Solnorio_AIDirectorWanderingHordeComponent_Patch
{
	private static string AdvFeatureClass = "WHConfigLoad";
	private static string Feature = "WHConfigLoad";

	public class Solnorio_AIDirectorWanderingHordeComponent_Logger
	{
		/// <summary>
		/// Off by default, so the Tick transpiler's messages appear only if this flag is set before
		/// patching runs.
		/// </summary>
		public static bool blDisplayLog = false;
		public static void Log( string strMessage )
		{
			if (blDisplayLog)
				Debug.Log(strMessage);
		}
    }

	[HarmonyPatch(typeof(AIDirectorWanderingHordeComponent))]
	[HarmonyPatch("Tick")]
	public class Solnorio_WanderingHorde_Patch
	{
		static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			Solnorio_AIDirectorWanderingHordeComponent_Logger.Log("Patching Tick");
			var codes = new List<CodeInstruction>(instructions);
			// Each 28000 literal met before the first 6000 becomes 24000; the first 6000 becomes
			// 500 and the loop stops, so later instructions, including any later 28000, stay
			// unchanged. Operands are boxed ints, hence the ToString comparison.
			for (int i = 0; i < codes.Count; i++)
			{
				if( codes[i].opcode == OpCodes.Ldc_I4 )
				{
					if( codes[i].operand.ToString() == "28000" )
					{
						codes[i].operand = 24000;
						Solnorio_AIDirectorWanderingHordeComponent_Logger.Log("Adjusting 28000 to 24000");
					}
					if (codes[i].operand.ToString() == "6000")
					{
						codes[i].operand = 500;
						Solnorio_AIDirectorWanderingHordeComponent_Logger.Log("Adjusting 6000 to 500");
						break;
					}
				}
			}
			Solnorio_AIDirectorWanderingHordeComponent_Logger.Log("Done With Patching Tick");
			return codes.AsEnumerable();
		}
    }

	[HarmonyPatch(typeof(AIDirectorWanderingHordeComponent))]
	[HarmonyPatch("ChooseNextWanderingHordeTime")]
	public class Solnorio_ChooseNextWanderingHordeTimePatch
	{
		/// <summary>
		/// Returning false skips the game's own method, so this prefix must set the next horde time
		/// and refresh its display itself.
		/// </summary>
		public static bool Prefix( AIDirectorWanderingHordeComponent __instance, ref ulong ___m_nextWanderingHordeTime )
		{
			System.Random rand = new System.Random();

			int wh_hours_min = Int32.Parse(WHConfig.GetPropertyValue(AdvFeatureClass, "WHHoursMin"));
			int wh_hours_max = Int32.Parse(WHConfig.GetPropertyValue(AdvFeatureClass, "WHHoursMax"));
			// Random.Next excludes its upper bound: WHHoursMin 2 and WHHoursMax 5 give 2, 3 or 4.
			// It throws if the maximum is below the minimum.
			int hordeHours = rand.Next(wh_hours_min, wh_hours_max);			

			Log.Out("Chosen Random Hours: " + hordeHours.ToString());
			// For example, 3 chosen at worldTime 10000 gives 13000.
			___m_nextWanderingHordeTime = GameManager.Instance.World.worldTime + (ulong)hordeHours * 1000;
			__instance.DisplayWanderingHordeTime();
			return false;
		}
    }

	[HarmonyPatch(typeof(AIDirectorGameStagePartySpawner))]
	[HarmonyPatch("SetupGroup")]
	public class Solnorio_AIDirectorGameStagePartySpawner_Patch
    {
		/// <summary>
		/// Both branches return false, so the original SetupGroup never runs; this reproduces its
		/// field setup but multiplies the spawn count by a random factor.
		/// </summary>
		private static bool Prefix( AIDirectorGameStagePartySpawner __instance,
			ref GameStageDefinition.SpawnGroup ___spawnGroup,
			ref GameStageDefinition.Stage ___stage,
			ref double ___interval,
			ref ulong ___nextStageTime,
			ref World ___world,
			ref int ___numToSpawn,
			ref int ___spawnCount )
		{
			System.Random rand = new System.Random();

			int wh_zombies_min = Int32.Parse(WHConfig.GetPropertyValue(AdvFeatureClass, "WHZombiesMin"));
			int wh_zombies_max = Int32.Parse(WHConfig.GetPropertyValue(AdvFeatureClass, "WHZombiesMax"));
			// The maximum is exclusive here too, so WHZombiesMin 1 and WHZombiesMax 4 give a
			// factor of 1 to 3.
			int hordeZombies = rand.Next(wh_zombies_min, wh_zombies_max);			

			Log.Out("Chosen Random Zombies: " + hordeZombies.ToString());
			___spawnGroup = ___stage.GetSpawnGroup(__instance.groupIndex);
			if (___spawnGroup != null)
			{
				___interval = ___spawnGroup.interval;
				// A duration of 0 or less leaves nextStageTime at 0; a duration of 60 gives
				// worldTime + 60000.
				___nextStageTime = ___spawnGroup.duration > 0 ? ___world.worldTime + ___spawnGroup.duration * 1000 : 0;
				// A difficulty-adjusted count of 4 with a factor of 3 makes numToSpawn 12.
				___numToSpawn = EntitySpawner.ModifySpawnCountByGameDifficulty(___spawnGroup.spawnCount) * hordeZombies;
				___spawnCount = 0;
				return false;
			}
			else
			{
				// When the stage has no group at this index, only a message is logged and no spawn
				// fields change.
				Log.Out("AIDirectorGameStagePartySpawner: groups done ({0})", __instance.groupIndex);
				return false;
			}
		}
    }
}

public class Solnorio_AIWanderingHordeSpawnerPatch
{
	[HarmonyPatch(typeof(AIWanderingHordeSpawner))]
	[HarmonyPatch(MethodType.Constructor)]
	[HarmonyPatch(new Type[] { typeof(World),
            typeof(AIWanderingHordeSpawner.HordeArrivedDelegate),
            typeof(List<AIDirectorPlayerState>),
            typeof(int),
            typeof(ulong),
            typeof(Vector3),
            typeof(Vector3),
            typeof(Vector3),
            typeof(int),
            typeof(bool) })]
	public class Solnorio_AIWanderingHordeSpawner_Patch
	{
		static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			Debug.Log("Patching ResetPartyLevel()");
			var codes = new List<CodeInstruction>(instructions);
			for (int i = 0; i < codes.Count; i++)
			{
				// The scan covers the whole constructor with no early exit, so every short-form
				// load of 50 is rewritten.
				if (codes[i].opcode == OpCodes.Ldc_I4_S)
				{
					if (codes[i].operand.ToString() == "50")
					{
						// 5000 does not fit the short form's signed byte operand, so the opcode
						// changes to the long form too.
						codes[i].opcode = OpCodes.Ldc_I4;
						codes[i].operand = 5000;
						Debug.Log("Adjusting 50 to 5000");
					}
				}
			}
			Debug.Log("Done With Patching ResetPartyLevel()");
			return codes.AsEnumerable();
		}
    }
}
