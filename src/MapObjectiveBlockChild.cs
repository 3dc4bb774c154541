/*
 * Receives the completion fraction broadcast by MapObjectiveBlock through Complete.
 */
using UnityEngine;

public class MapObjectiveBlockChild : MonoBehaviour {
	void Complete(float val) {
	}

	void Update() {
	}
}
