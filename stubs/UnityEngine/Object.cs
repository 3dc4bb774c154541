// Stand-in for the Unity engine (UnityEngine.Object): name, instance id, "fake null" for destroyed objects, Destroy at
// the end of the frame, Instantiate that clones a GameObject with its children and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int ms_NextInstanceID;

		int m_InstanceID;
		string m_Name;
		internal bool m_Destroyed;
		internal bool m_DontDestroyOnLoad;

		public Object()
		{
			m_InstanceID = NewInstanceID();
		}

		static int NewInstanceID()
		{
			return System.Threading.Interlocked.Increment(ref ms_NextInstanceID);
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			// The name of a destroyed object still reads here as it last was (or as empty if it
			// was never set), unlike Unity, which throws a MissingReferenceException when code
			// reads a property of an Object that has been destroyed.
			return m_Name ?? "";
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// A destroyed object compares equal to null, as in Unity.
		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_Destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
				return xNull && yNull;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		// Goes at the end of the current frame (FrameLoop.Step).
		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		// Goes at the end of the first frame whose game time reaches now + t.
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			FrameLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj))
				return;
			FrameLoop.DestroyNow(obj);
		}

		// There are no scene loads that unload objects here; the flag is only kept.
		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
				return;
			target.m_DontDestroyOnLoad = true;
			Component c = target as Component;
			if ((object)c != null && (object)c.gameObject != null)
				c.gameObject.m_DontDestroyOnLoad = true;
		}

		// The components (or GameObjects) of the type on the GameObjects that are active in the scene.
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in FrameLoop.SceneObjects())
			{
				if (go.m_Destroyed || !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
						found.Add(c);
				}
			}
			return found.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, false, default(Vector3), default(Quaternion));
		}

		internal Object CloneBare()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = NewInstanceID();
			copy.m_Destroyed = false;
			copy.m_DontDestroyOnLoad = false;
			return copy;
		}
	}

	// Instantiate: a GameObject (or a Component's GameObject) is cloned with its children and components; the fields
	// that Unity would serialise are copied, references into the cloned hierarchy are pointed at the clones, arrays,
	// lists and [Serializable] objects are copied. Any other Object is a field copy of the original.
	internal static class Cloner
	{
		static readonly Assembly ms_EngineAssembly = typeof(Object).Assembly;

		sealed class Context
		{
			public readonly Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			public readonly Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
		}

		internal static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (!original)
				throw new ArgumentException("The Object you want to instantiate is null.");

			Component component = original as Component;
			GameObject go = (object)component != null ? component.gameObject : original as GameObject;
			if ((object)go == null)
			{
				Object copy = original.CloneBare();
				copy.name = original.name + "(Clone)";
				CopyFields(original, copy, new Context());
				return copy;
			}

			Context ctx = new Context();
			GameObject clone = CloneTree(go, null, ctx);
			foreach (KeyValuePair<Object, Object> pair in ctx.map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, ctx);
			}

			clone.name = go.name + "(Clone)";
			Transform t = clone.transform;
			t.localPosition = placed ? position : go.transform.position;
			t.localRotation = placed ? rotation : go.transform.rotation;
			t.localScale = go.transform.localScale;

			List<GameObject> all = new List<GameObject>();
			GameObject.CollectTree(clone, all);
			foreach (GameObject g in all)
				FrameLoop.Register(g);
			foreach (GameObject g in all)
				g.SyncActivation();

			return (object)component != null ? ctx.map[component] : clone;
		}

		static GameObject CloneTree(GameObject src, Transform parent, Context ctx)
		{
			GameObject dst = new GameObject(src.name, src.transform.GetType(), false);
			dst.m_ActiveSelf = src.m_ActiveSelf;
			dst.layer = src.layer;
			ctx.map[src] = dst;
			ctx.map[src.transform] = dst.transform;
			dst.transform.CopyLocalFrom(src.transform);
			if ((object)parent != null)
				dst.transform.AttachTo(parent);

			foreach (Component c in src.m_Components.ToArray())
			{
				if (c is Transform || c.m_Destroyed)
					continue;
				Component cc = dst.ConstructComponent(c.GetType());
				Behaviour b = c as Behaviour;
				if ((object)b != null)
					((Behaviour)cc).m_Enabled = b.m_Enabled;
				dst.m_Components.Add(cc);
				ctx.map[c] = cc;
			}

			foreach (Transform child in src.transform.m_Children.ToArray())
				CloneTree(child.gameObject, dst.transform, ctx);
			return dst;
		}

		// Engine base types keep their state in fields that cloning sets up itself.
		static bool IsCoreType(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(Transform) || t == typeof(RectTransform) || t == typeof(GameObject);
		}

		static void CopyFields(object src, object dst, Context ctx)
		{
			for (Type t = src.GetType(); (object)t != null && t != typeof(object); t = t.BaseType)
			{
				if (IsCoreType(t))
					continue;
				bool engineType = t.Assembly == ms_EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Stand-in types keep all their state; a game type gets what Unity serialises, the rest keeps
					// what its constructor set (or, for a plain field copy, what the original had).
					if (!engineType && !IsSerialized(f))
						continue;
					if (f.IsInitOnly && !engineType)
						continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), ctx, 0));
				}
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && f.GetCustomAttribute(typeof(SerializeField), true) == null)
				return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal))
				return true;
			if (typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.Assembly == ms_EngineAssembly && !t.IsInterface)
				return true;
			if (depth > 0)
				return false;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			return IsSerializableClass(t);
		}

		static bool IsSerializableClass(Type t)
		{
			return !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
				&& t.GetCustomAttribute(typeof(SerializableAttribute), false) != null
				&& !(t.IsGenericType);
		}

		static object CopyValue(object v, Context ctx, int depth)
		{
			if (v == null)
				return null;
			Object o = v as Object;
			if ((object)o != null)
			{
				Object mapped;
				return ctx.map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type)
				return v;

			object done;
			if (!t.IsValueType && ctx.copies.TryGetValue(v, out done))
				return done;
			if (depth > 10)
				return v;

			Array a = v as Array;
			if (a != null)
			{
				if (a.Rank != 1)
					return v;
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				ctx.copies[v] = na;
				for (int i = 0; i < a.Length; i++)
					na.SetValue(CopyValue(a.GetValue(i), ctx, depth + 1), i);
				return na;
			}
			if (t.IsGenericType)
			{
				Type def = t.GetGenericTypeDefinition();
				if (def == typeof(List<>))
				{
					IList src = (IList)v;
					IList nl = (IList)Activator.CreateInstance(t);
					ctx.copies[v] = nl;
					foreach (object e in src)
						nl.Add(CopyValue(e, ctx, depth + 1));
					return nl;
				}
				if (def == typeof(Dictionary<,>))
				{
					IDictionary src = (IDictionary)v;
					IDictionary nd = (IDictionary)Activator.CreateInstance(t);
					ctx.copies[v] = nd;
					foreach (DictionaryEntry e in src)
						nd[CopyValue(e.Key, ctx, depth + 1)] = CopyValue(e.Value, ctx, depth + 1);
					return nd;
				}
			}
			bool engineType = t.Assembly == ms_EngineAssembly;
			if (t.IsValueType)
			{
				if (engineType || t.GetCustomAttribute(typeof(SerializableAttribute), false) == null)
					return v;
				object boxed = ms_MemberwiseClone.Invoke(v, null);
				CopyFields(v, boxed, ctx);
				return boxed;
			}
			if (engineType || IsSerializableClass(t))
			{
				object copy = ms_MemberwiseClone.Invoke(v, null);
				ctx.copies[v] = copy;
				CopyNested(v, copy, ctx, depth + 1);
				return copy;
			}
			return v;
		}

		// A copied [Serializable] object: its fields are copied in turn (the non-serialised ones stay a plain copy).
		static void CopyNested(object src, object dst, Context ctx, int depth)
		{
			for (Type t = src.GetType(); (object)t != null && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == ms_EngineAssembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engineType && !IsSerialized(f))
						continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), ctx, depth));
				}
			}
		}

		static readonly MethodInfo ms_MemberwiseClone =
			typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
