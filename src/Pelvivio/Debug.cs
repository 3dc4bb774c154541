namespace Pelvivio
{
	/// <summary>
	/// Assertions and logging for the Pelvivio code. A failed assertion logs an error and returns:
	/// callers go on after it.
	/// </summary>
	public static class Debug
	{
		public static void Assert(bool condition)
		{
			if (!condition)
			{
				UnityEngine.Debug.LogError("Assertion failed");
			}
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				UnityEngine.Debug.LogError("Assertion failed: " + message);
			}
		}

		public static void Assert(bool condition, string format, params object[] args)
		{
			if (!condition)
			{
				UnityEngine.Debug.LogError("Assertion failed: " + string.Format(format, args));
			}
		}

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
	}
}
