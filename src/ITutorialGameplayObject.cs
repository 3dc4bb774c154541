using UnityEngine;

// This interface must be implemented by any gameplay object that needs to interface with the tutorial system. 
// Each gameplay object that is mentioned in the tutorial system in some way needs to implement this interface 
// and register with the TutorialStateMachine::RegisterGameplayObject function.
public interface ITutorialGameplayObject
{
	// The tutorial can start, and is pointing out this particular gameplay object. The game may wish to manipulate UI, etc.
	void OnTutorialStart(TutorialStateMachine tut);
	
	// The tutorial is over. UI should be returned to a normal, non-tutorial state, and the tutorial system will decommit itself.
	void OnTutorialEnd();
	/// <summary>
	/// Called whenever the tutorial moves to another state, so the object can adjust to it.
	/// </summary>
	void OnTutorialStateChange(TutorialState state);
}
