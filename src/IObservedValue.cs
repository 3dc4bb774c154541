using UnityEngine;


// Every value type that is to be used in the state machine itself needs to implement IObservedValue and provide
// a global template method that can be used by the Brawl model for template methods on get/setting values.
public interface IObservedValue
{
    /// <summary>
    /// Observers receive the owning value, a context, and the previous and new values boxed as
    /// object.
    /// </summary>
    void AddObserver(OnValueChangedGeneric observer);
    void RemoveObserver(OnValueChangedGeneric observer);
    /// <summary>
    /// Returns the current value boxed, for callers that don't know its type.
    /// </summary>
    object GetValueRaw();
}

// Generifed delegate for any observed value. The parameters are the owning value, an additional context to pass to solve any potential
// ordering problems (registering of the delegate and what should actually be done when the value changes. It is encouraged to use the
// context parameters for all state machine dependent information (states/links/etc) while using a static member function for whatever
// needs to be done when the value changes.
public delegate void OnValueChangedGeneric(IObservedValue value, object context, object previous_value, object new_value);
