/*
 * Types "Player" or "Enemy" into a UI Text one character at a time when the turn changes, then
 * clears it after a hold. Turn-change messages are ignored until a GuideOffFirstTime message
 * clears the static first_time_turn_change flag and shows its own message; Update drives typing
 * and the hold through the shared timer fields.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class TurnIndicator : MonoBehaviour {
	private const float _messageHold = 3f;			// How long messages hold after being displayed
	private const float _characterDelta = 0.2f;		// The seconds delta between display of charaters from a message
	
	private Text _label;
	
	private string _message = string.Empty;			// Message string to be displayed
	private int _messagePosition;					// The position of the message chararcter being displayed
	private float _characterTime;					// The timer that intrerpolates the message

	/// <summary>
	/// Static, so once cleared it stays false for every later instance.
	/// </summary>
	public static bool first_time_turn_change = true;
	
	void Awake() {
		_label = GetComponent<Text>();
		
		Pelvivio.Messaging.RegisterMessage("OnTurnChange", new Pelvivio.Messaging.MessageHandler(this._OnTurnChange));
		Pelvivio.Messaging.RegisterMessage("GuideOffFirstTime", new Pelvivio.Messaging.MessageHandler(this._OnFirstTimeTurnChange));
	}
	
	void DisplayMessage(Dictionary<string, Pelvivio.Messaging.MessageData> args) {
		// A player value of 0 shows "Player"; any other value shows "Enemy".
		_message = args["player"].Int == 0 ? "Player" : "Enemy";
		_messagePosition = 0;
		_characterTime = 0;
		_label.text = string.Empty;
	}

	private void _OnTurnChange(Dictionary<string, Pelvivio.Messaging.MessageData> args)
	{
		if(first_time_turn_change) return;
		DisplayMessage(args);
	}

	private void _OnFirstTimeTurnChange(Dictionary<string, Pelvivio.Messaging.MessageData> args)
	{
		first_time_turn_change = false;
		DisplayMessage(args);
	}
	
	void OnDestroy() {
		Pelvivio.Messaging.DeRegisterMessage("OnTurnChange", new Pelvivio.Messaging.MessageHandler(this._OnTurnChange));
		Pelvivio.Messaging.DeRegisterMessage("GuideOffFirstTime", new Pelvivio.Messaging.MessageHandler(this._OnFirstTimeTurnChange));
	}
	
	void Update() {
		// At 0.2 s per character, "Enemy" is fully shown after about 1 s; the timer then keeps
		// counting and the text is cleared once it passes 3 s, and on every frame after that.
		if (_messagePosition < _message.Length) {
			_characterTime += Time.deltaTime;
			if (_characterTime > _characterDelta) {
				_messagePosition++;
				_characterTime = 0;
				_label.text = _message.Substring(0, _messagePosition);
			}
		} else {
			_characterTime+=Time.deltaTime;
			if (_characterTime > _messageHold)
				_label.text = string.Empty;
		}
	}
}
