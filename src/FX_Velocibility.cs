using UnityEngine;

//This script calculates the velocity of the character to determine whether
//or not it is moving. If it isn't moving, then the effect is hidden.

public class FX_Velocibility : MonoBehaviour {

	public float distance;
	public float multiplier = 10.0f;
	public bool local = false;
	
	private Vector3 oldPos;
	private float visible;
	
	private Vector3 thisOldPos;
	private Vector3 thisPos;

	void Awake () {
		oldPos = GetComponent<Rigidbody>().position;
		thisOldPos = oldPos;
	}

	void Update () {
		thisPos = GetComponent<Rigidbody>().position;
		// Both old positions hold the same value, so this is this frame's travel distance times
		// multiplier.
		distance = Vector3.Distance(thisPos - thisOldPos, oldPos - thisOldPos)*multiplier;
		visible =  Mathf.Clamp01(distance);
	
		// With multiplier 10, the effect shows only after moving at least 0.1 units in one frame.
		if (visible==1) {
			GetComponent<Renderer>().enabled = true;
		} else {
			GetComponent<Renderer>().enabled = false;
		}
		thisOldPos = GetComponent<Rigidbody>().position;
		oldPos = GetComponent<Rigidbody>().position;
	}
}
