// Stand-in for the Unity engine (UnityEngine.Random): one shared generator; Range(int, int) excludes max,
// Range(float, float) includes both ends, as in Unity.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random ms_Generator = new System.Random();

        // A float in [0, 1], both ends included.
        public static float value { get { return (float)((double)NextUInt() / uint.MaxValue); } }

        public static float Range(float min, float max) { return min + (max - min) * value; }

        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (min < max) return (int)(min + NextLong((long)max - min));
            // As in Unity, a reversed range gives a value in (max, min].
            return (int)(min - NextLong((long)min - max));
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        private static uint NextUInt()
        {
            byte[] bytes = new byte[4];
            ms_Generator.NextBytes(bytes);
            return BitConverter.ToUInt32(bytes, 0);
        }

        private static long NextLong(long count) { return ms_Generator.NextInt64(count); }
    }
}
