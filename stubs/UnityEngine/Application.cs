// Stand-in for the Unity engine (UnityEngine.Application, SystemLanguage): platform facts and settings.
// persistentDataPath comes from UNITY_PERSISTENT_DATA_PATH (default <temp>/game-data, created when read);
// isPlaying is true unless a test sets it; scenes are not part of this build, so a level load only logs its name.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Italian = 21,
        Spanish = 34,
        Swedish = 35,
        Unknown = 42
    }

    public static class Application
    {
        static bool ms_IsPlaying = true;
        static int ms_TargetFrameRate = -1;

        // Settable so that code with an editor (not playing) branch can be tried.
        public static bool isPlaying
        {
            get { return ms_IsPlaying; }
            set { ms_IsPlaying = value; }
        }

        public static bool isEditor { get { return false; } }

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Path.GetTempPath(), "game-data");
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        public static int targetFrameRate
        {
            get { return ms_TargetFrameRate; }
            set { ms_TargetFrameRate = value; }
        }

        public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
        {
            Debug.Log("Application.LoadLevelAdditiveAsync: " + levelName + " (scenes are not part of this build; nothing loaded)");
            return new AsyncOperation(true);
        }
    }
}
