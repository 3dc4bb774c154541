/*
 * Counts open modals in a static stack shared by all instances. Enabling an instance or setting
 * State true pushes an entry; disabling or setting false pops one. State is true while any entry
 * remains, and each change broadcasts "ModalActiveUpdated".
 */
using UnityEngine;
using System.Collections.Generic;

public class ModalActive : MonoBehaviour 
{
    private static Stack<bool> ms_State = new Stack<bool>();
    private static bool m_active_override = false;

    public static bool State
    {
        get 
        {
            return ms_State.Count > 0;
        }

        set
        {
            if(value)
            {
                ms_State.Push(value);
                SendUpdate();
            }
            else
            {
                // Each false must match an earlier push; popping an empty Stack throws
                // InvalidOperationException.
                ms_State.Pop();
                SendUpdate();
            }
        }
    }

    void OnEnable()
    {
        ms_State.Push(true);
        SendUpdate();
    }

    void OnDisable()
    {
        ms_State.Pop();
        SendUpdate();
    }

    static void SendUpdate()
    {

        Pelvivio.Messaging.SendMessage("ModalActiveUpdated", null);
    }
}
