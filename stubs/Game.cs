// Stand-in for the game's blocks, settings and horde code: only the members that are called.
using System;
using System.Collections.Generic;
using LogLibrary;
using UnityEngine;

public class Block
{
	// The loaded blocks by type; type 0 is no block.
	public static List<Block> list = new List<Block> { null };

	public string blockName;
	public DynamicProperties Properties = new DynamicProperties();

	public static BlockValue GetBlockValue(string _blockName, bool _caseInsensitive)
	{
		return new BlockValue { type = Math.Max(0, list.FindIndex(block => string.Equals(block?.blockName, _blockName, _caseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))) };
	}
}

public struct BlockValue
{
	public int type;

	public Block Block => Block.list[type];
}

public class DynamicProperties
{
	public class PropertyTable
	{
		public Dictionary<string, object> Dict = new Dictionary<string, object>();
	}

	public class PropertyValues
	{
		public PropertyTable Dict = new PropertyTable();

		public string this[string _name] => (string)Dict.Dict[_name];
	}

	public PropertyValues Values = new PropertyValues();
	public Dictionary<string, DynamicProperties> Classes = new Dictionary<string, DynamicProperties>();

	public bool Contains(string _name)
	{
		return Values.Dict.Dict.ContainsKey(_name);
	}

	public bool GetBool(string _name)
	{
		return StringParsers.ParseBool(Values[_name], 0, -1, true);
	}
}

public static class StringParsers
{
	public static bool ParseBool(string _input, int _startIndex, int _endIndex, bool _ignoreCase)
	{
		string text = _input.Substring(_startIndex, (_endIndex < 0 ? _input.Length : _endIndex) - _startIndex);
		return string.Equals(text, "true", _ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
	}
}

public class GameManager
{
	public static GameManager Instance = new GameManager();

	public World World = new World();
}

public class World
{
	public ulong worldTime;
}

public class AIDirectorPlayerState { }

public class AIDirectorWanderingHordeComponent
{
	public ulong m_nextWanderingHordeTime;
	public int hordeTimeout;
	public int hordeRetryDelay;

	public void Tick(double _dt)
	{
		hordeTimeout = 28000;
		hordeRetryDelay = 6000;
	}

	public void ChooseNextWanderingHordeTime()
	{
		m_nextWanderingHordeTime = GameManager.Instance.World.worldTime + 72000;
		DisplayWanderingHordeTime();
	}

	public void DisplayWanderingHordeTime()
	{
		Log.Out("Next wandering horde at " + m_nextWanderingHordeTime);
	}
}

public class GameStageDefinition
{
	public class SpawnGroup
	{
		public double interval;
		public ulong duration;
		public int spawnCount;
	}

	public class Stage
	{
		public List<SpawnGroup> spawnGroups = new List<SpawnGroup>();

		public SpawnGroup GetSpawnGroup(int _index)
		{
			return _index < spawnGroups.Count ? spawnGroups[_index] : null;
		}
	}
}

public static class EntitySpawner
{
	// At the default difficulty the count stays.
	public static int ModifySpawnCountByGameDifficulty(int _count)
	{
		return _count;
	}
}

public class AIDirectorGameStagePartySpawner
{
	public World world;
	public GameStageDefinition.Stage stage;
	public GameStageDefinition.SpawnGroup spawnGroup;
	public int groupIndex;
	public double interval;
	public ulong nextStageTime;
	public int numToSpawn;
	public int spawnCount;

	public AIDirectorGameStagePartySpawner(World _world, GameStageDefinition.Stage _stage)
	{
		world = _world;
		stage = _stage;
	}

	public void SetupGroup()
	{
		spawnGroup = stage.GetSpawnGroup(groupIndex);
		numToSpawn = spawnGroup != null ? spawnGroup.spawnCount : 0;
	}
}

public class AIWanderingHordeSpawner
{
	public delegate void HordeArrivedDelegate();

	public int maxAlive;

	public AIWanderingHordeSpawner(World _world, HordeArrivedDelegate _onArrived, List<AIDirectorPlayerState> _players, int _gameStage, ulong _endTime, Vector3 _startPos, Vector3 _pitStopPos, Vector3 _endPos, int _partyLevel, bool _isNight)
	{
		maxAlive = 50;
	}
}
