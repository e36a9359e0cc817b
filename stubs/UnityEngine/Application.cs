// Stand-in for the Unity engine (UnityEngine): the platform settings the host sets, logging, time and the device.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get; set; }
		public static bool isWebPlayer { get; set; }
		public static string absoluteURL { get; set; } = "";
		public static string srcValue { get; set; } = "";
		public static int targetFrameRate { get; set; } = -1;
		public static int loadedLevel { get; internal set; } = -1;
		public static string loadedLevelName { get; internal set; } = "";

		// Not Unity's: the addresses OpenURL was asked to open (nothing is opened).
		public static List<string> openedURLs = new List<string>();

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
			openedURLs.Add(url);
		}

		public static void LoadLevel(int index)
		{
			EngineHost.QueueLoad(index, false);
		}

		public static void LoadLevelAdditive(string name)
		{
			int index = EngineHost.SceneIndex(name);
			if (index < 0)
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered");
			else
				EngineHost.QueueLoad(index, true);
		}
	}

	public static class Debug
	{
		public static bool isDebugBuild { get; set; }

		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public static class Time
	{
		public static float time
		{
			get { return (float)EngineHost.now; }
		}

		public static float deltaTime { get; internal set; }
	}

	public static class Screen
	{
		public static int width
		{
			// Fixed at 800 by 600 in this stub, whatever the window; Unity reports the current
			// screen or window size.
			get { return 800; }
		}

		public static int height
		{
			get { return 600; }
		}

		public static bool fullScreen { get; set; }
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}

	public static class SystemInfo
	{
		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static string deviceModel
		{
			// Always "PC" here; Unity reports the model of the device that runs the player.
			get { return "PC"; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		public readonly float min;
		public readonly float max;

		public RangeAttribute(float min, float max)
		{
			this.min = min;
			this.max = max;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
