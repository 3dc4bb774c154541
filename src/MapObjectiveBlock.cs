/*
 * Tracks outstanding objective ids. On each ObjectiveComplete message it removes the finished one
 * and broadcasts a completion fraction through Complete to this object and its children.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapObjectiveBlock : MonoBehaviour {

	private int _initialCount;
	private List<int> _objectives = new List<int>();

	void Awake() {
		Pelvivio.Messaging.RegisterMessage("ObjectiveComplete", _OnObjectiveComplete);
		UpdateCompletion();
	}

	void OnDestroy() {
		Pelvivio.Messaging.DeRegisterMessage("ObjectiveComplete", _OnObjectiveComplete);
	}

	void _OnObjectiveComplete(Dictionary<string, Pelvivio.Messaging.MessageData> args) 
	{
		int objective = args["objective"].Int;
		if(_objectives.Contains(objective))
			_objectives.Remove(objective);
		UpdateCompletion();
	}

	void UpdateCompletion() {
		// The fraction is 1 minus remaining over initial: 4 initial with 1 left gives 0.75.
		gameObject.BroadcastMessage("Complete", 1f - (float)_objectives.Count/_initialCount, SendMessageOptions.DontRequireReceiver);
	}
}
