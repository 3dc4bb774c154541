/*
 * Shows or hides its own GameObject by whether Facebook is attached, re-evaluates this on each
 * login message, and routes the login and invite buttons to PelvivioFacebook.
 */
using UnityEngine;
using System.Collections.Generic;
using static PelvivioFacebook;
using Pelvivio;

public class PelvivioFacebookGUIHelper : MonoBehaviour
{
    public bool ActivateWhenFacebookOnline = true;

    private void OnFacebookLoginSuccessful(Dictionary<string, Messaging.MessageData> args)
    {
        // After a login, an object with the flag set appears and one with the flag cleared hides.
        gameObject.SetActive(ActivateWhenFacebookOnline);
    }

    void Awake () 
    {
        // With the flag set the object is active only while Facebook is attached; with it cleared,
        // only while detached.
        if (ActivateWhenFacebookOnline) 
        {
            gameObject.SetActive(PelvivioFacebook.FacebookAttached);
        }
        else
        {
            gameObject.SetActive(!PelvivioFacebook.FacebookAttached);
        }

        // The handler is registered here and removed in OnDestroy, so messages stop reaching it
        // once the object is destroyed.
        Pelvivio.Messaging.RegisterMessage("FacebookLoginSuccessful", OnFacebookLoginSuccessful);
    }

    void OnDestroy() {
        Pelvivio.Messaging.DeRegisterMessage("FacebookLoginSuccessful", OnFacebookLoginSuccessful);  
    }

    public void OnButtonLoginToFacebook() {
        PelvivioFacebook.LoginToFacebook();
    }

    public void OnButtonInviteFriends() {

        // Without a Facebook connection, the invite button falls back to starting a login.
        if (PelvivioFacebook.FacebookAttached) {
            PelvivioFacebook.InviteFriends();
        }
        else {
            PelvivioFacebook.LoginToFacebook();
        }
    }
}
