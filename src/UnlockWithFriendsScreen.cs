/*
 * Unlock plays the gate_unlock animation and the gate_cleared sound, then hides this screen; it
 * does nothing when the referenced object has no Animator.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnlockWithFriendsScreen : MonoBehaviour
{
    public GameObject m_UnlockAnimator;

    public void Unlock()
    {
        Animator unlockAnimator = m_UnlockAnimator.GetComponent<Animator>();
        if (unlockAnimator != null) 
        {
            unlockAnimator.Play("gate_unlock");
            AudioController.PlaySound("gate_cleared", SoundLoopType.Once, 1.0f);
            gameObject.SetActive(false);
        }
    }
}
