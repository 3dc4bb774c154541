// Stand-in for the Unity engine (UnityEngine.GUI): immediate-mode GUI, nothing is drawn, so no button is clicked.
namespace UnityEngine
{
    public static class GUI
    {
        public static bool changed { get; }

        public static bool Button(Rect position, string text)
        {
            return false;
        }
    }
}
