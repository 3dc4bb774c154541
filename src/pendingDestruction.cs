using UnityEngine;

public class pendingDestruction : MonoBehaviour {
	
	public float timeToLive;
	
	void Awake () {
		// timeToLive is read once in Awake, so changing it afterwards does not move the destroy
		// time.
		Destroy(gameObject, timeToLive);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
}
