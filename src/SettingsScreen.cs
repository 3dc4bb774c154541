/*
 * Registers for ShowSettings in Awake, then starts hidden; each message flips the panel between
 * active and inactive, and OnDestroy removes the handler again.
 */
using UnityEngine;
using System.Collections.Generic;

public class SettingsScreen : MonoBehaviour {
	void Awake()
	{
		Pelvivio.Messaging.RegisterMessage("ShowSettings", new Pelvivio.Messaging.MessageHandler(this._OnShowSettings));
		gameObject.SetActive(false);
	}
	
    void _OnShowSettings(Dictionary<string, Pelvivio.Messaging.MessageData> args)
    {
		gameObject.SetActive(!gameObject.activeInHierarchy);	
	}
	
	void OnDestroy() {
		Pelvivio.Messaging.DeRegisterMessage("ShowSettings", new Pelvivio.Messaging.MessageHandler(this._OnShowSettings));
	}
}
