using System;
using UnityEngine;

/// <summary>
/// Debug output filtered by Core's DebugLevel; exceptions count as errors. With no Core, everything
/// is logged.
/// </summary>
public static class DebugUtils
{
	private static bool Shows(DebugLevel level)
	{
		return Core.Instance == null || Core.Instance.DebugLevel >= level;
	}

	public static void Log(string message)
	{
		if (Shows(DebugLevel.All)) Debug.Log(message);
	}

	public static void LogWarning(string message)
	{
		if (Shows(DebugLevel.WarningsAndErrors)) Debug.LogWarning(message);
	}

	public static void LogError(string message)
	{
		if (Shows(DebugLevel.ErrorsOnly)) Debug.LogError(message);
	}

	public static void LogException(Exception exception)
	{
		if (Shows(DebugLevel.ErrorsOnly)) Debug.LogException(exception);
	}
}
