// Stand-in for the Unity engine (UnityEngine.LightmapSettings, LightmapData): the scene's lightmaps, held only.
namespace UnityEngine
{
    public sealed class LightmapData
    {
        public Texture2D lightmapFar { get; set; }
    }

    public static class LightmapSettings
    {
        static LightmapData[] ms_Lightmaps = new LightmapData[0];

        // Unity copies the array both ways.
        public static LightmapData[] lightmaps
        {
            get { return (LightmapData[])ms_Lightmaps.Clone(); }
            set { ms_Lightmaps = value == null ? new LightmapData[0] : (LightmapData[])value.Clone(); }
        }
    }
}
