// Stand-in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour): components on a GameObject; the
// MonoBehaviour lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) is run by FrameLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		// The GameObject that AddComponent is building a component for; a component made by a plain `new` has none.
		[ThreadStatic]
		internal static GameObject ms_PendingOwner;

		internal GameObject m_GameObject;

		public Component()
		{
			m_GameObject = ms_PendingOwner;
		}

		public Transform transform
		{
			// A component that has been destroyed still returns its GameObject's transform here,
			// whereas Unity throws a MissingReferenceException.
			get { return (object)m_GameObject != null ? m_GameObject.transform : null; }
		}

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		internal override string GetName()
		{
			return (object)m_GameObject != null ? m_GameObject.name : base.GetName();
		}

		internal override void SetName(string value)
		{
			if ((object)m_GameObject != null)
				m_GameObject.name = value;
			else
				base.SetName(value);
		}

		public T GetComponent<T>()
		{
			return (object)m_GameObject != null ? m_GameObject.GetComponent<T>() : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return (object)m_GameObject != null ? m_GameObject.GetComponentsInChildren<T>(includeInactive) : new T[0];
		}
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				EnabledChanged();
			}
		}

		internal virtual void EnabledChanged()
		{
		}

		internal bool ActiveAndEnabled
		{
			get { return m_Enabled && !m_Destroyed && (object)m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awakened;
		internal bool m_Started;
		internal bool m_EnableSent;
		internal List<Coroutine> m_Coroutines;

		public MonoBehaviour()
		{
		}

		// Runs the routine to its first yield now; FrameLoop resumes it.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// A null routine is only logged here and gives null, whereas Unity's StartCoroutine
			// throws a NullReferenceException.
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			// Making a MonoBehaviour with a plain new logs nothing in this stub, unlike Unity,
			// which warns that this is not allowed.
			if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			if (m_Coroutines == null)
				m_Coroutines = new List<Coroutine>();
			m_Coroutines.Add(c);
			FrameLoop.AddCoroutine(c);
			c.Advance();
			return c;
		}

		// Calls the IEnumerator method of that name (whatever its access) and starts it.
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Messages.Find(GetType(), methodName, null, false);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { null };
			IEnumerator routine = (IEnumerator)m.Invoke(this, args);
			return StartCoroutine(routine);
		}

		public void StopAllCoroutines()
		{
			StopCoroutines();
		}

		internal void StopCoroutines()
		{
			if (m_Coroutines == null)
				return;
			foreach (Coroutine c in m_Coroutines.ToArray())
				c.Stop();
			m_Coroutines.Clear();
		}

		internal override void EnabledChanged()
		{
			if (m_Destroyed || (object)m_GameObject == null || !m_Awakened || !m_GameObject.activeInHierarchy)
				return;
			if (m_Enabled)
				DoEnable();
			else
				DoDisable();
		}

		internal void DoAwake()
		{
			if (m_Awakened || m_Destroyed)
				return;
			m_Awakened = true;
			Messages.Send(this, "Awake");
		}

		internal void DoEnable()
		{
			if (m_EnableSent || m_Destroyed)
				return;
			m_EnableSent = true;
			Messages.Send(this, "OnEnable");
		}

		internal void DoDisable()
		{
			if (!m_EnableSent)
				return;
			m_EnableSent = false;
			Messages.Send(this, "OnDisable");
		}

		internal void DoStart()
		{
			if (m_Started || m_Destroyed)
				return;
			m_Started = true;
			Messages.Send(this, "Start");
		}
	}
}
