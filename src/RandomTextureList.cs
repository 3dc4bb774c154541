/*
 * On Awake, puts a random texture from texList into the renderer material's _MainTex. An empty
 * list assigns null, and the integer Random.Range can pick any index.
 */
using UnityEngine;

public class RandomTextureList : MonoBehaviour {
	public Texture[] texList;
	private Texture newTex;

	void Awake () {
		if (texList.Length != 0) {
			newTex = texList[Random.Range(0, texList.Length)];
		} else {
			newTex = null;
		}
		if (GetComponent<Renderer>()) {
			GetComponent<Renderer>().material.SetTexture("_MainTex", newTex);
		}
	}
}
