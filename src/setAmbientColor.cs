using UnityEngine;

public class setAmbientColor : MonoBehaviour {
	
	public Color ambLight;
	public float ambIntensity=0.5f;
	
	// Use this for initialization
	void Start () {
		// Sets the scene-wide ambient light once at Start; later field changes are not applied.
		RenderSettings.ambientLight = ambLight;
		RenderSettings.ambientIntensity = ambIntensity;
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
