// Stand-in for the Unity engine (UnityEngine.Screen): the size in pixels of the screen that Camera projects
// onto (Input.mousePosition and touches are in these pixels): 1280x720.
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }
}
