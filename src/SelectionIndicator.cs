/*
 * Puts a marker at a world point plus offset, or parents it to a transform with the offset as
 * local position; it starts hidden from Start.
 */
using UnityEngine;

public class SelectionIndicator : MonoBehaviour {
	public Vector3 offset = Vector3.zero;
	
	// Use this for initialization
	void Start () {
		Hide ();
	}
	public void Hide() {
        transform.parent = null;
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Passing false keeps the current parent, so the marker stays attached while inactive.
	/// </summary>
	public void Hide(bool unlink) {
		if (unlink) {
			transform.parent = null;
		}
		gameObject.SetActive(false);
	}
	
	public void Show(Vector3 pos) {
		transform.position = pos + offset;
		gameObject.SetActive(true);
	}
	
	public void Show (Transform follow) {
		transform.parent = follow;
		transform.localPosition = offset;
		gameObject.SetActive(true);
	}
}
