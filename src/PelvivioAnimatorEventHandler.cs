/*
 * Relays animation events and completion notices to subscribers, passing itself, the event name
 * and a string/int payload. Raising an event with no subscribers does nothing.
 */
using UnityEngine;


public class PelvivioAnimatorEventHandler {
  public struct Event {
    public string String;
    public int Int;
    
    public Event(string aS, int aI) {
      String = aS;
      Int = aI;
    }
  }

  public delegate void OnAnimationEventEvent( PelvivioAnimatorEventHandler event_handler, string anim_event, Event args );
  public event OnAnimationEventEvent OnAnimationEvent;
  public event OnAnimationEventEvent OnAnimationCompletedEvent;

  public void EventHandler( string anim_event, Event args ) {
    if ( OnAnimationEvent != null ) {
      OnAnimationEvent( this, anim_event, args );
    }
  }

  public void CompletionHandler( string anim_event, Event args ) {
    if ( OnAnimationCompletedEvent != null ) {
      OnAnimationCompletedEvent( this, anim_event, args );
    }
  }

}
