// Stand-in for the Unity engine (UnityEngine.RenderSettings): scene lighting values, held only.
namespace UnityEngine
{
    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }
}
