// Stand-in for the Unity engine (UnityEngine.GameObject): components, active state (OnEnable/OnDisable on the
// subtree), Find, GetComponent(s)(InChildren), AddComponent, BroadcastMessage. Every GameObject is in the scene that
// FrameLoop keeps.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		int m_Layer;

		public GameObject(string name) : this(name, typeof(Transform), true)
		{
		}

		internal GameObject(string name, Type transformType, bool register)
		{
			this.name = name;
			m_Transform = (Transform)ConstructComponent(transformType);
			m_Components.Add(m_Transform);
			if (register)
				FrameLoop.Register(this);
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public int layer
		{
			get { return m_Layer; }
			set { m_Layer = value; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
						return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed)
				return;
			m_ActiveSelf = value;
			SyncTree();
		}

		// After the active state of this subtree may have changed: Awake (first time) and OnEnable on what became
		// active, OnDisable (and its coroutines stop) on what became inactive.
		internal void SyncTree()
		{
			List<GameObject> all = new List<GameObject>();
			CollectTree(this, all);
			foreach (GameObject g in all)
				g.SyncActivation();
		}

		internal void SyncActivation()
		{
			if (m_Destroyed)
				return;
			bool active = activeInHierarchy;
			foreach (Component c in m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || mb.m_Destroyed)
					continue;
				if (active)
				{
					if (!activeInHierarchy)
						break;
					mb.DoAwake();
					if (mb.m_Enabled && activeInHierarchy)
						mb.DoEnable();
				}
				else
				{
					mb.DoDisable();
					mb.StopCoroutines();
				}
			}
		}

		internal static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
				CollectTree(child.m_GameObject, list);
		}

		// The active object with that name, or at that path ("a/b": b under a; "/a/b": a is a root).
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject g in FrameLoop.SceneObjects())
			{
				if (g.m_Destroyed || !g.activeInHierarchy)
					continue;
				Transform t = g.m_Transform;
				bool match = true;
				for (int i = parts.Length - 1; i >= 0; i--)
				{
					if ((object)t == null || t.m_GameObject.name != parts[i])
					{
						match = false;
						break;
					}
					t = t.m_Parent;
				}
				if (match && (!rooted || (object)t == null))
					return g;
			}
			return null;
		}

		// An object named after the type with the mesh components that exist in this stand-in (found by name, so
		// that only the parts written so far are added).
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			AddIfDefined(go, "UnityEngine.MeshFilter");
			if (!AddIfDefined(go, "UnityEngine.MeshRenderer"))
				AddIfDefined(go, "UnityEngine.Renderer");
			AddIfDefined(go, "UnityEngine.MeshCollider");
			return go;
		}

		static bool AddIfDefined(GameObject go, string typeName)
		{
			Type t = typeof(GameObject).Assembly.GetType(typeName);
			if ((object)t == null || t.IsAbstract || !typeof(Component).IsAssignableFrom(t))
				return false;
			if ((object)go.GetComponentOfType(t) == null)
				go.AddComponent(t);
			return true;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
			{
				if (c is T)
					return (T)(object)c;
			}
			return default(T);
		}

		internal Component GetComponentOfType(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		// Self first, then the children depth first; only active objects.
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy)
				return default(T);
			return FindInChildren<T>(this);
		}

		static T FindInChildren<T>(GameObject go)
		{
			if (!go.m_ActiveSelf)
				return default(T);
			T found = go.GetComponent<T>();
			if (found != null)
				return found;
			foreach (Transform child in go.m_Transform.m_Children)
			{
				found = FindInChildren<T>(child.m_GameObject);
				if (found != null)
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			if (includeInactive || activeInHierarchy)
				CollectInChildren(this, includeInactive, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.m_ActiveSelf)
				return;
			foreach (Component c in go.m_Components)
			{
				if (c is T)
					found.Add((T)(object)c);
			}
			foreach (Transform child in go.m_Transform.m_Children)
				CollectInChildren(child.m_GameObject, includeInactive, found);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		// Awake and OnEnable run now when the object is active; Start runs before the component's first Update.
		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
				throw new ArgumentException("AddComponent: '" + componentType + "' is not a component type that can be added.");
			if (m_Destroyed)
				return null;

			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_Transform))
					return m_Transform;
				ReplaceTransform(componentType);
				return m_Transform;
			}

			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (req.m_Type0 != null && (object)GetComponentOfType(req.m_Type0) == null)
					AddComponent(req.m_Type0);
			}

			Component c = ConstructComponent(componentType);
			InitSerializedFields(c);
			m_Components.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				FrameLoop.Register(mb);
				if (activeInHierarchy)
				{
					mb.DoAwake();
					if (mb.m_Enabled && activeInHierarchy)
						mb.DoEnable();
				}
			}
			return c;
		}

		internal Component ConstructComponent(Type type)
		{
			GameObject previous = Component.ms_PendingOwner;
			Component.ms_PendingOwner = this;
			Component c;
			try
			{
				c = (Component)Activator.CreateInstance(type, true);
			}
			catch (TargetInvocationException e)
			{
				System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
			finally
			{
				Component.ms_PendingOwner = previous;
			}
			c.m_GameObject = this;
			return c;
		}

		// A UI object's Transform becomes a RectTransform (same place in the hierarchy, same local values).
		void ReplaceTransform(Type transformType)
		{
			Transform old = m_Transform;
			Transform t = (Transform)ConstructComponent(transformType);
			t.CopyLocalFrom(old);
			t.m_Parent = old.m_Parent;
			if ((object)t.m_Parent != null)
				t.m_Parent.m_Children[t.m_Parent.m_Children.IndexOf(old)] = t;
			t.m_Children.AddRange(old.m_Children);
			foreach (Transform child in t.m_Children)
				child.m_Parent = t;
			old.m_Children.Clear();
			old.m_Parent = null;
			old.m_Destroyed = true;
			m_Components[m_Components.IndexOf(old)] = t;
			m_Transform = t;
		}

		// Objects that Unity loads from a scene or prefab have their serialised strings, arrays, lists and
		// [Serializable] objects set (never null); a component added here gets the same, since there are no prefabs.
		static void InitSerializedFields(Component c)
		{
			InitSerializedFields(c, c.GetType(), 0);
		}

		static void InitSerializedFields(object obj, Type type, int depth)
		{
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField), true) == null)
						continue;
					Type ft = f.FieldType;
					object value = f.GetValue(obj);
					if (value == null)
					{
						if (ft == typeof(string))
							value = "";
						else if (ft.IsArray && ft.GetArrayRank() == 1)
							value = Array.CreateInstance(ft.GetElementType(), 0);
						else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
							value = Activator.CreateInstance(ft);
						else if (depth < 7 && IsPlainSerializable(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
						{
							value = Activator.CreateInstance(ft, true);
							InitSerializedFields(value, ft, depth + 1);
						}
						else
							continue;
						f.SetValue(obj, value);
					}
				}
			}
		}

		static bool IsPlainSerializable(Type t)
		{
			if (!t.IsClass || t.IsAbstract || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t))
				return false;
			// Engine value classes (UnityEvent, AnimationCurve) are serialised by Unity too.
			if (t.Assembly == typeof(GameObject).Assembly)
				return true;
			return !t.IsGenericType && t.GetCustomAttribute(typeof(SerializableAttribute), false) != null;
		}

		// Calls the method of that name (any access) on every MonoBehaviour of this object and its active children; unless
		// options is DontRequireReceiver, a message that nothing receives is logged as an error (so for SendMessage too).
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = 0)
		{
			List<MonoBehaviour> targets = new List<MonoBehaviour>();
			CollectInChildren(this, false, targets);
			DeliverMessage(targets, methodName, parameter, options);
		}

		// Calls the method of that name (any access) on every MonoBehaviour of this object.
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = 0)
		{
			List<MonoBehaviour> targets = new List<MonoBehaviour>();
			foreach (Component c in m_Components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb != null)
					targets.Add(mb);
			}
			DeliverMessage(targets, methodName, value, options);
		}

		void DeliverMessage(List<MonoBehaviour> targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (MonoBehaviour mb in targets)
			{
				if (mb.m_Destroyed)
					continue;
				if (Messages.Send(mb, methodName, value, true))
					received = true;
			}
			if (!received && options != SendMessageOptions.DontRequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
	}
}
