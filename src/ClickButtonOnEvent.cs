/*
 * Invokes a UI button's onClick listeners whenever the named message arrives, optionally only the
 * first time. Start registers only when m_event is non-empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ClickButtonOnEvent : MonoBehaviour {

    public string           m_event;
    public UnityEngine.UI.Button m_button;
    public bool             m_trigger_once;
    /// <summary>
    /// Set only after a successful invoke, so a missing button does not use up the single trigger.
    /// </summary>
    private bool            m_is_triggered;

    void Start()
    {
        if (m_event != System.String.Empty)
        {
            Pelvivio.Messaging.RegisterMessage(m_event, OnEventReceive);
        }
    }

    void OnDestroy()
    {
        Pelvivio.Messaging.DeRegisterMessage(m_event, OnEventReceive);
    }

    private void OnEventReceive(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
        if (m_trigger_once && m_is_triggered)
        {
            return;
        }
        
        if (m_button == null)
        {
            Debug.LogWarning("ClickButtonOnEvent has no button registred for event: " + m_event);
            return;
        }

        // Calls the onClick listeners directly instead of simulating a pointer click.
        m_button.onClick.Invoke();
        m_is_triggered = true;
    }
}
