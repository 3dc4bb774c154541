/*
 * Each frame, sets a Button on the same object non-interactable while ModalActive.State is true,
 * and interactable otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisableInteractionOnModalActive : MonoBehaviour
{
	public DisableInteractionOnModalActive() : base() { }

	void Update()
	{
		Button b = gameObject.GetComponent<Button>();
		if (b != null)
		{
			b.interactable = !ModalActive.State;
		}
	}
}
