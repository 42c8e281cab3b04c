// Stand-in for Unity and for the game's logging, IModApi and Mod: only the members that are called.
using System;

namespace UnityEngine
{
	public enum LogType { Log, Warning }

	public enum StackTraceLogType { ScriptOnly, None }

	/// <summary>
	/// Unlike Unity's Vector3, this stub holds no x, y and z.
	/// </summary>
	public struct Vector3 { }

	public static class Debug
	{
		public static void Log(object _message)
		{
			Console.WriteLine(_message);
		}
	}

	public static class Application
	{
		static readonly StackTraceLogType[] stackTraceLogTypes = new StackTraceLogType[2];

		public static void SetStackTraceLogType(LogType _logType, StackTraceLogType _stackTraceType)
		{
			stackTraceLogTypes[(int)_logType] = _stackTraceType;
		}

		public static StackTraceLogType GetStackTraceLogType(LogType _logType)
		{
			return stackTraceLogTypes[(int)_logType];
		}
	}
}

namespace LogLibrary
{
	public static class Log
	{
		public static void Out(string _message)
		{
			Console.WriteLine(_message);
		}

		public static void Out(string _format, params object[] _args)
		{
			Console.WriteLine(_format, _args);
		}
	}
}

public interface IModApi
{
	void InitMod(Mod _modInstance);
}

public class Mod { }
