// Stand-in for the Unity engine (UnityEngine.Time): game time advanced by FrameLoop.Step, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_TimeScale = 1f;
		static double s_Time;

		// Scaled game time at the start of this frame, in seconds.
		public static float time { get; internal set; }

		// Scaled length of the last frame (FrameLoop.FrameTime * timeScale).
		public static float deltaTime { get; internal set; }

		public static int frameCount { get; internal set; }

		// Wall-clock seconds since the process started, as in Unity.
		public static float realtimeSinceStartup
		{
			get { return (float)s_Clock.Elapsed.TotalSeconds; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float frameTime)
		{
			frameCount++;
			deltaTime = frameTime * s_TimeScale;
			s_Time += (double)frameTime * s_TimeScale;
			time = (float)s_Time;
		}

		internal static void Reset()
		{
			s_Time = 0;
			time = 0f;
			deltaTime = 0f;
			frameCount = 0;
			s_TimeScale = 1f;
		}
	}
}
