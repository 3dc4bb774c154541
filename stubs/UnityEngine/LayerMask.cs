// Stand-in for the Unity engine (UnityEngine.LayerMask): layer names. Unity's built-in layers are named here;
// the project's own layers (its Tags and Layers settings, not part of src) are named by the host or a test
// through SetLayerName. An unknown name gives -1, as in Unity.
using System;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly string[] ms_Names = CreateNames();

        private static string[] CreateNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            return names;
        }

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < ms_Names.Length; i++)
            {
                if (ms_Names[i] != null && ms_Names[i] == layerName) return i;
            }
            return -1;
        }

        // Not in Unity: names a user layer (8..31), as the editor's Tags and Layers settings would.
        public static void SetLayerName(int layer, string name)
        {
            if (layer < 8 || layer > 31) throw new ArgumentOutOfRangeException("layer", "user layers are 8 to 31");
            ms_Names[layer] = name;
        }
    }
}
