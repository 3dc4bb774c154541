/*
 * Shows this renderer with roughly even odds when the object is created.
 */
using UnityEngine;

public class randomHair : MonoBehaviour {
  void Awake() {
    GetComponent<Renderer>().enabled = Random.Range(0f, 1f) > 0.5f;
  }
}
