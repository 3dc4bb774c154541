// Stand-in for the Unity engine (UnityEngine.Gizmos): nothing is drawn; every line drawn is recorded, with
// the colour set at the time, in Gizmos.Lines until Gizmos.Clear() (not in Unity) empties it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Gizmos
    {
        public struct Line
        {
            public Vector3 from;
            public Vector3 to;
            public Color color;

            public Line(Vector3 from, Vector3 to, Color color) { this.from = from; this.to = to; this.color = color; }
        }

        public static readonly List<Line> Lines = new List<Line>();

        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            Lines.Add(new Line(from, to, color));
        }

        public static void Clear()
        {
            Lines.Clear();
        }
    }
}
