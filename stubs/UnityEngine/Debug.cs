// Stand-in for the Unity engine (UnityEngine.Debug, LogType): logging prints to the console (Console.Out), warnings
// and errors with a prefix.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }

        public static void LogWarning(object message) { Write(LogType.Warning, message); }

        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix;
            switch (type)
            {
                case LogType.Warning: prefix = "Warning: "; break;
                case LogType.Error: prefix = "Error: "; break;
                case LogType.Exception: prefix = "Exception: "; break;
                default: prefix = ""; break;
            }
            // Errors and exceptions also go to standard output here, not to Unity's Console window
            // or player log.
            Console.Out.WriteLine(prefix + text);
        }
    }
}
