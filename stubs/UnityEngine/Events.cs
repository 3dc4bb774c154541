// Stand-in for the Unity engine (UnityEngine.Events: UnityAction, UnityEvent): events that hold
// runtime listeners and really call them, in the order they were added, on Invoke.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners, kept per event object outside its fields: Instantiate copies an event with its
        // component, and, as in Unity, the copy starts without the original's runtime listeners.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> ms_Calls =
            new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        protected void AddCall(Delegate call)
        {
            if (call != null)
                Calls.Add(call);
        }

        // Runtime listeners only; the stand-in has no persistent (inspector) listeners.
        public void RemoveAllListeners()
        {
            Calls.Clear();
        }

        // A copy, so that a listener may add or remove listeners while the event runs.
        protected Delegate[] GetCalls()
        {
            return Calls.ToArray();
        }

        private List<Delegate> Calls
        {
            get { return ms_Calls.GetValue(this, e => new List<Delegate>()); }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }

        public void Invoke()
        {
            foreach (Delegate call in GetCalls())
                ((UnityAction)call)();
        }
    }
}
