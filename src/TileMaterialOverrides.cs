/*
 * Maps tile types to replacement materials, stored as two parallel serialized lists and copied
 * into a dictionary for lookup in Awake and after each SetOverride.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileMaterialOverrides : MonoBehaviour {
	public List<TileNode.TileType> m_OverrideTypes = new List<TileNode.TileType>();
	public List<Material> m_OverrideMaterials = new List<Material>();

	private Dictionary<TileNode.TileType, Material> m_Overrides = new Dictionary<TileNode.TileType, Material>();

	public void RebuildDictionary() {
		m_Overrides.Clear ();
		for (int i = 0; i < m_OverrideTypes.Count; ++i) {
			// Both lists are indexed by i, so m_OverrideMaterials must be at least as long as
			// m_OverrideTypes; a repeated type keeps its last entry's material.
			m_Overrides[m_OverrideTypes[i]] = m_OverrideMaterials[i];
		}
	}

	void Awake() {
		RebuildDictionary ();
	}

	public void SetOverride(TileNode.TileType tile_type, Material override_material) {
		int index = m_OverrideTypes.IndexOf (tile_type);
		if (index == -1) {
			m_OverrideTypes.Add (tile_type);
			m_OverrideMaterials.Add (override_material);
		} else {
			m_OverrideMaterials[index] = override_material;
		}
		RebuildDictionary ();
	}

	public Material GetOverride(TileNode.TileType tile_type) {
		Material override_material = null;
		// An unmapped type leaves the out value null, so null means no override.
		m_Overrides.TryGetValue(tile_type, out override_material);
		return override_material;
	}
}
