/*
 * On Awake, activates exactly one of two named hat children, chosen with roughly even odds.
 */
using UnityEngine;

public class random_hat : MonoBehaviour {
  void Awake() {
    bool showFirst = Random.Range(0f, 1f) > 0.5f;
  
    transform.FindChild("prison_guard_hat01_MSH").gameObject.SetActive(showFirst);
    transform.FindChild("prison_guard_hat02_MSH").gameObject.SetActive(!showFirst);
  }
}
