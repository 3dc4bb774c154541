// Stand-in for the Unity engine (UnityEngine.LightmapSettings, LightmapData): the scene's lightmaps, held only.
namespace UnityEngine
{
    public sealed class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
    }

    public static class LightmapSettings
    {
        static LightmapData[] s_Lightmaps = new LightmapData[0];

        // Unity copies the array both ways.
        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])s_Lightmaps.Clone(); }
            set { s_Lightmaps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
        }
    }
}
