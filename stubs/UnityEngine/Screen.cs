// Stand-in for the Unity engine (UnityEngine.Screen): the size in pixels of the screen that Camera projects
// onto (Input.mousePosition and touches are in these pixels); 1280x720 unless the host or a test sets another.
namespace UnityEngine
{
    public static class Screen
    {
        private static int s_Width = 1280;
        private static int s_Height = 720;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
        }
    }
}
