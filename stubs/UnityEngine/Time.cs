// Stand-in for the Unity engine (UnityEngine.Time): game time advanced by FrameLoop.Step, scaled by timeScale.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch ms_Clock = Stopwatch.StartNew();
		static float ms_TimeScale = 1f;
		static double ms_Time;

		// Scaled game time at the start of this frame, in seconds.
		public static float time { get; internal set; }

		// Scaled length of the last frame (FrameLoop.FrameTime * timeScale).
		public static float deltaTime { get; internal set; }

		public static int frameCount { get; internal set; }

		// Wall-clock seconds since the process started, as in Unity.
		public static float realtimeSinceStartup
		{
			get { return (float)ms_Clock.Elapsed.TotalSeconds; }
		}

		public static float timeScale
		{
			get { return ms_TimeScale; }
			set { ms_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance(float frameTime)
		{
			frameCount++;
			deltaTime = frameTime * ms_TimeScale;
			ms_Time += (double)frameTime * ms_TimeScale;
			time = (float)ms_Time;
		}

		internal static void Reset()
		{
			ms_Time = 0;
			time = 0f;
			deltaTime = 0f;
			frameCount = 0;
			ms_TimeScale = 1f;
		}
	}
}
