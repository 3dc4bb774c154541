using Pelvivio;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

// Used for triggering events on GameObjects via a
// space-delimited list in message.
public class SendGameMessage : MonoBehaviour
{
	public string _message;

	public void Send()
	{
		Pelvivio.Debug.Assert(_message != null);

		// Each space-separated word is sent as its own message. Doubled spaces yield empty words,
		// which are sent too.
		string[] msgs = _message.Split(' ');
		foreach (string msg in msgs)
		{
			Messaging.SendMessage(gameObject.CreateNamespacedMessage(msg));
		}
	}
}
