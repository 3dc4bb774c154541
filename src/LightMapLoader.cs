/*
 * On Awake, in the editor as well as in play, replaces the scene's lightmaps with one LightmapData
 * per listed texture. Each texture goes into the lightmapFar slot at its list index. Unused assets
 * are then unloaded.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
class LightMapLoader : MonoBehaviour 
{
    public List<Texture2D> _lightMap;

    void Awake()
    {
        // Cleared first, so a null list leaves the scene with no lightmaps.
        LightmapSettings.lightmaps = new LightmapData[0];

        if (_lightMap != null)
        {
            LightmapData[] data = new LightmapData[_lightMap.Count];
            for (int i = 0; i < _lightMap.Count; i++)
            {
                data[i] = new LightmapData();
                data[i].lightmapFar = _lightMap[i];
            }
            LightmapSettings.lightmaps = data;
        }
        Resources.UnloadUnusedAssets();
    }
    
    
}  
