/*
 * On Awake, sends the AudioUnlock message with no payload.
 */
using UnityEngine;
using UnityEngine.UI;
using Pelvivio;

public class UnlockScreen : MonoBehaviour
{
	void Awake()
	{
		Pelvivio.Messaging.SendMessage("AudioUnlock", null );
	}
}
