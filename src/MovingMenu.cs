using UnityEngine;

public class MovingMenu : MonoBehaviour {


	public Camera Cam;

	public GameObject BoxToFollow;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{


		if (BoxToFollow != null) {

			// The result is in pixels, with z holding the distance from the camera in world units.
			Vector3 localBoxPosition = Cam.WorldToScreenPoint(BoxToFollow.transform.position);

			transform.position = localBoxPosition;
		}
	}
}
