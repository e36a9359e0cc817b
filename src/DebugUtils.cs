using UnityEngine;

public static class DebugUtils
{
	// Messages may hold braces, so they are formatted only when arguments are given.
	public static void Log(string format, params object[] args)
	{
		Debug.Log(Format(format, args));
	}

	public static void LogError(string format, params object[] args)
	{
		Debug.LogError(Format(format, args));
	}

	private static string Format(string format, object[] args)
	{
		return (args == null || args.Length == 0) ? format : string.Format(format, args);
	}
}
