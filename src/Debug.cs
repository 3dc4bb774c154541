/// <summary>
/// Logging for the global-namespace scripts: forwards to UnityEngine.Debug. LogBraroza and LogRini
/// are the log channels of two developers; they print like Log.
/// </summary>
public static class Debug
{
	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void LogBraroza(string message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void LogRini(string message)
	{
		UnityEngine.Debug.Log(message);
	}
}
