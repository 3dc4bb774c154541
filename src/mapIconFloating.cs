/*
 * Bobs and sways a map icon each frame using accumulated time. Local z oscillates by hoverReach
 * around hoverOffset with a cosine. Rotation about z swings by rotationReach degrees around -90
 * with a sine.
 */
using UnityEngine;

public enum localTrans{World, Local};
public enum hoverState {Off, Sin, Cos};

public class mapIconFloating : MonoBehaviour {
	
	public float hoverSpeed = 1.0f;
	public float rotationSpeed = 1.0f;
	public float hoverReach = 0.045f;
	public float rotationReach= 10.0f;
	public float hoverOffset = 0.4f;

	private float elapsed;

	void Update() {
		elapsed += Time.deltaTime;
		
		float hover = hoverReach * Mathf.Cos(hoverSpeed*elapsed);
		float roto = rotationReach * Mathf.Sin(rotationSpeed*elapsed);
 		
		transform.localPosition = new Vector3(0, 0, hoverOffset+hover);
		transform.localEulerAngles = new Vector3(0, -90, -90+roto);
	}
}
