/*
 * Keeps an overlay positioned over a world Transform by projecting Target plus LocalWorldOffset
 * through PelvivioCamera.ActiveCamera each frame. Messages drive its visibility: a modal change
 * hides it unless the modal override is on, and the UI hide and show messages switch it directly.
 * While hidden, it is parked at a far position and Update stops following the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverlayLockToTarget : MonoBehaviour
{
    private Transform Target;

    public Vector3 LocalWorldOffset = Vector3.zero;

    private bool m_hidden;
    /// <summary>
    /// The far position is used to move the overlay out of sight while it is hidden.
    /// </summary>
    private Vector3 m_hidden_pos;

    private bool m_modal_override;

    void Start()
    {
        m_hidden_pos = new Vector3(-5000f, -5000f, -5000f);
        Pelvivio.Messaging.RegisterMessage("ModalActiveUpdated", _OnModalActiveUpdated);
        Pelvivio.Messaging.RegisterMessage("HealthBarModalOverrideEnabled", _SetModalOverrideEnabled);
        Pelvivio.Messaging.RegisterMessage("HealthBarModalOverrideDisabled", _SetModalOverrideDisabled);
        Pelvivio.Messaging.RegisterMessage("BrawlHideUI", _OnHideUI);
        Pelvivio.Messaging.RegisterMessage("BrawlShowUI", _OnShowUI);
    }

    public void SetTarget(Transform t)
    {
        Target = t;
    }
    
    private void _OnModalActiveUpdated(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        ModalUpdated();
    }

    /// <summary>
    /// Hides only when a modal is active and the override is off; every other case shows. Show just
    /// clears the flag, and the next Update moves the overlay back onto its target.
    /// </summary>
    private void ModalUpdated()
    {
        if (!m_modal_override && ModalActive.State)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    private void _SetModalOverrideEnabled(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        SetModalOverride(true);
    }

    private void _SetModalOverrideDisabled(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        SetModalOverride(false);
    }

    /// <summary>
    /// Re-evaluates at once, so toggling the override takes effect without waiting for the next
    /// modal change.
    /// </summary>
    public void SetModalOverride(bool set)
    {
        m_modal_override = set;
        ModalUpdated();
    }


    /// <summary>
    /// Deregisters the same five handlers registered in Start, so a destroyed overlay stops
    /// receiving these messages.
    /// </summary>
    void OnDestroy()
    {
        Pelvivio.Messaging.DeRegisterMessage("ModalActiveUpdated", _OnModalActiveUpdated);
        Pelvivio.Messaging.DeRegisterMessage("HealthBarModalOverrideEnabled", _SetModalOverrideEnabled);
        Pelvivio.Messaging.DeRegisterMessage("HealthBarModalOverrideDisabled", _SetModalOverrideDisabled);
        Pelvivio.Messaging.DeRegisterMessage("BrawlHideUI", _OnHideUI);
        Pelvivio.Messaging.DeRegisterMessage("BrawlShowUI", _OnShowUI);
    }

    /// <summary>
    /// BrawlHideUI hides the overlay even with the override on, and a later modal update with no
    /// modal active shows it again.
    /// </summary>
    private void _OnHideUI(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        Hide();
    }

    private void _OnShowUI(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        Show();
    }

    private void Hide()
    {
        transform.position = m_hidden_pos;
        m_hidden = true;
    }

    private void Show()
    {
        m_hidden = false;
    }

    private void LockToTarget()
    {
        // With no target or no active camera, the overlay stays where it is.
        if (Target != null && PelvivioCamera.ActiveCamera != null)
        {
            Vector3 target_pos = Target.position;
            target_pos += LocalWorldOffset;
            // The screen-space pixel point from the camera is assigned directly as the overlay's
            // position.
            Vector3 local_pos = PelvivioCamera.ActiveCamera.WorldToScreenPoint(target_pos);
            transform.position = local_pos;
        }
    }

    void Update()
    {
        if (!m_hidden)
        {
            LockToTarget();
        }
    }
}
