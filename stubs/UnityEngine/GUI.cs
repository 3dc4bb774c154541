// Stand-in for the Unity engine (UnityEngine.GUI): immediate-mode GUI, nothing is drawn. A button reports a
// click only when a test has queued one for its text with Click (not in Unity); each queued click is used once.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static readonly List<string> s_PendingClicks = new List<string>();

        public static bool changed { get; set; }

        public static bool Button(Rect position, string text)
        {
            return s_PendingClicks.Remove(text);
        }

        // Not in Unity: the next GUI.Button drawn with this text returns true.
        public static void Click(string text)
        {
            s_PendingClicks.Add(text);
        }
    }
}
