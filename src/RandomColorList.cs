using UnityEngine;
using System;

/// <summary>
/// Chooses one tint from tintList, either by an editor preview index or at random at runtime.
/// </summary>
public class RandomColorList : MonoBehaviour {
	[HideInInspector]
	public int toggle;
	private int previewIndex;
	
	[HideInInspector]
	public string preview;
	
	public string note;
	public string colorSlot;
	private Color previousColor;
	public Color[] tintList;
	private Color newColor;
	public string id;
	
	
	public void Preview(int toggle) {
		Debug.Log(toggle);
		previewIndex = toggle;
		OnValidate();
	}

	void OnValidate() { 
		// Applies only while the inspector GUI reports a change.
		if (GUI.changed) {
			if (tintList.Length != 0) {
				// previewIndex must lie within tintList. Preview does not range-check it.
				newColor = tintList[previewIndex];
			} else {
				newColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
			}
			// This checks to see if a renderer is attached and a material is being used before setting a static color
			// This saves a lot of grief when editing prefabs rather than permanently assigning the material
			if (GetComponent<Renderer>()) {
				if (GetComponent<Renderer>().sharedMaterial) {
					// In the editor the change goes to the shared material, so every object using
					// that material takes the colour.
					GetComponent<Renderer>().sharedMaterial.color = newColor;
				}
			}
		}
	}

	void Awake () {
		id = this.GetInstanceID().ToString();
		if (tintList.Length != 0) {
			newColor = tintList[UnityEngine.Random.Range(0, tintList.Length)];
		} else {
			newColor = new Color(0.5f, 0.5f, 0.5f, 1.0f);
		}

		// This checks to see if a renderer is attached before setting a dynamic color for the instance of the object only
		if (GetComponent<Renderer>()) {
			// A non-empty colorSlot names a shader colour property, prefixed with an underscore.
			if (colorSlot != String.Empty) {
				// .material makes a per-instance copy, so other objects sharing the material are
				// unaffected.
				GetComponent<Renderer>().material.SetColor("_" + colorSlot, newColor);
			} else {
				GetComponent<Renderer>().material.color = newColor;
			}
		}
	}
}
