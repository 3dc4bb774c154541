/*
 * Sets the renderer material's main texture tiling to scaleX, scaleY once at start.
 */
using UnityEngine;

public class uvScaleOffset : MonoBehaviour {
	
	public float scaleX = 1.0f;	
	public float scaleY= 1.0f;	

	// Use this for initialization
	void Start () {
		GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(scaleX, scaleY));
	}
}
