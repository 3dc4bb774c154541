/*
 * Shows a confirm panel only when an OnCommitTurn message has player set to 1; it registers before
 * hiding itself so it still hears messages while inactive.
 */
using Pelvivio;
using System.Collections.Generic;
using UnityEngine;

public class CommitConfirmScreen : MonoBehaviour
{
    void Awake()
    {
        Messaging.RegisterMessage("OnCommitTurn", _OnCommitTurn);
        gameObject.SetActive(false);
    }
    void OnDestroy()
    {
        Messaging.DeRegisterMessage("OnCommitTurn", _OnCommitTurn);
    }

    private void _OnCommitTurn(Dictionary<string, Messaging.MessageData> args)
    {
        gameObject.SetActive(args["player"].Int == 1);
    }
}
