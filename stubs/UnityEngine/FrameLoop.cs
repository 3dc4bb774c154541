// Not part of Unity: the frame loop that Unity's player runs internally, exposed so that the start program (host/)
// and the tests can drive it. It keeps the scene (every live GameObject and MonoBehaviour), runs one frame per Step
// (Time advances; pending Start calls, Update, coroutines, LateUpdate, end-of-frame coroutines, then the objects
// destroyed this frame go), and sends OnApplicationPause / OnApplicationQuit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class FrameLoop
	{
		static readonly List<GameObject> ms_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> ms_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> ms_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> ms_PendingDestroy = new List<KeyValuePair<Object, float>>();
		static readonly Stopwatch ms_Pace = new Stopwatch();

		// Length of a frame in (unscaled) game seconds.
		public static float FrameTime { get; } = 1f / 30f;

		// When true, Step sleeps so that frames pace at FrameTime in wall-clock time.
		public static bool RealTime { get; set; }

		internal static bool InEndOfFrame { get; private set; }

		public static void Step()
		{
			if (!ms_Pace.IsRunning)
				ms_Pace.Start();

			Time.Advance(FrameTime);

			RunStarts();

			foreach (MonoBehaviour mb in ms_Behaviours.ToArray())
			{
				if (!mb.ActiveAndEnabled)
					continue;
				if (!mb.m_Started)
					mb.DoStart();
				if (mb.ActiveAndEnabled)
					Messages.Send(mb, "Update");
			}

			ResumeCoroutines(false);

			foreach (MonoBehaviour mb in ms_Behaviours.ToArray())
			{
				if (mb.m_Started && mb.ActiveAndEnabled)
					Messages.Send(mb, "LateUpdate");
			}

			InEndOfFrame = true;
			try
			{
				ResumeCoroutines(true);
			}
			finally
			{
				InEndOfFrame = false;
			}

			DestroyDue();

			if (RealTime)
			{
				double wait = FrameTime - ms_Pace.Elapsed.TotalSeconds;
				if (wait > 0)
					Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			ms_Pace.Restart();
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
				Step();
		}

		// Steps until done() (checked before each frame) or maxFrames frames; sleeps ~1 ms a frame when not in
		// real time, so that replies from other threads (HTTP) can arrive.
		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				Step();
				if (!RealTime)
					Thread.Sleep(1);
			}
			return done();
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour mb in ms_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && (object)mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
					Messages.Send(mb, "OnApplicationPause", paused, true);
			}
		}

		// OnApplicationQuit to every live MonoBehaviour, then every object is destroyed (OnDisable, OnDestroy).
		public static void Quit()
		{
			foreach (MonoBehaviour mb in ms_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed)
					Messages.Send(mb, "OnApplicationQuit");
			}
			foreach (GameObject go in ms_Objects.ToArray())
			{
				if (!go.m_Destroyed && (object)go.transform.m_Parent == null)
					DestroyNow(go);
			}
			foreach (GameObject go in ms_Objects.ToArray())
				DestroyNow(go);
			ms_PendingDestroy.Clear();
			ms_Coroutines.Clear();
		}

		// For tests: every object goes at once without messages; the scene and Time start again.
		public static void Reset()
		{
			foreach (GameObject go in ms_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
					c.m_Destroyed = true;
			}
			foreach (MonoBehaviour mb in ms_Behaviours)
				mb.m_Destroyed = true;
			foreach (Coroutine c in ms_Coroutines)
				c.Stop();
			ms_Objects.Clear();
			ms_Behaviours.Clear();
			ms_Coroutines.Clear();
			ms_PendingDestroy.Clear();
			InEndOfFrame = false;
			Time.Reset();
		}

		internal static IEnumerable<GameObject> SceneObjects()
		{
			return ms_Objects.ToArray();
		}

		internal static void Register(GameObject go)
		{
			ms_Objects.Add(go);
			foreach (Component c in go.m_Components)
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb != null)
					ms_Behaviours.Add(mb);
			}
		}

		internal static void Register(MonoBehaviour mb)
		{
			ms_Behaviours.Add(mb);
		}

		internal static void AddCoroutine(Coroutine c)
		{
			ms_Coroutines.Add(c);
		}

		// Start for every active, enabled behaviour that has not started (again for ones added by a Start).
		static void RunStarts()
		{
			for (int round = 0; round < 100; round++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in ms_Behaviours.ToArray())
				{
					if (!mb.m_Started && mb.ActiveAndEnabled)
					{
						any = true;
						mb.DoStart();
					}
				}
				if (!any)
					break;
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in ms_Coroutines.ToArray())
			{
				if (c.m_Done)
					continue;
				MonoBehaviour owner = c.m_Owner;
				if ((object)owner == null || owner.m_Destroyed || (object)owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
				{
					c.Stop();
					continue;
				}
				if (c.Ready(endOfFrame))
					c.Advance();
			}
			ms_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			ms_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + (delay > 0f ? delay : 0f)));
		}

		static void DestroyDue()
		{
			if (ms_PendingDestroy.Count == 0)
				return;
			List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
			float now = Time.time;
			ms_PendingDestroy.RemoveAll(p =>
			{
				if (p.Value > now)
					return false;
				due.Add(p);
				return true;
			});
			foreach (KeyValuePair<Object, float> p in due)
				DestroyNow(p.Key);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed)
				return;
			GameObject go = obj as GameObject;
			if ((object)go != null)
			{
				DestroyGameObject(go);
				return;
			}
			Component c = obj as Component;
			if ((object)c != null)
			{
				DestroyComponent(c);
				return;
			}
			obj.m_Destroyed = true;
		}

		// OnDisable on the active subtree, then OnDestroy on what was awake; the object leaves its parent and the scene.
		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> all = new List<GameObject>();
			GameObject.CollectTree(go, all);
			foreach (GameObject g in all)
			{
				foreach (Component comp in g.m_Components.ToArray())
				{
					MonoBehaviour mb = comp as MonoBehaviour;
					if ((object)mb == null)
						continue;
					mb.DoDisable();
					mb.StopCoroutines();
				}
			}
			foreach (GameObject g in all)
			{
				if (g.m_Destroyed)
					continue;
				g.m_Destroyed = true;
				foreach (Component comp in g.m_Components.ToArray())
				{
					MonoBehaviour mb = comp as MonoBehaviour;
					if ((object)mb != null && mb.m_Awakened && !mb.m_Destroyed)
					{
						mb.StopCoroutines();
						Messages.Send(mb, "OnDestroy");
					}
					comp.m_Destroyed = true;
					if ((object)mb != null)
						ms_Behaviours.Remove(mb);
				}
				ms_Objects.Remove(g);
			}
			Transform t = go.transform;
			if ((object)t.m_Parent != null)
			{
				t.m_Parent.m_Children.Remove(t);
				t.m_Parent = null;
			}
		}

		static void DestroyComponent(Component c)
		{
			if (c is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb != null)
			{
				mb.DoDisable();
				mb.StopCoroutines();
				if (mb.m_Awakened)
					Messages.Send(mb, "OnDestroy");
				ms_Behaviours.Remove(mb);
			}
			c.m_Destroyed = true;
			if ((object)c.m_GameObject != null)
				c.m_GameObject.m_Components.Remove(c);
		}
	}

	// Engine messages (Awake, Update, OnDestroy, BroadcastMessage...): a method found by name on the runtime type or a
	// base type, whatever its access; an exception in it is logged and the frame goes on, as in Unity.
	internal static class Messages
	{
		sealed class Target
		{
			public MethodInfo method;
			public Type parameterType;
		}

		static readonly Dictionary<(Type, string, bool, Type), Target> ms_Cache = new Dictionary<(Type, string, bool, Type), Target>();

		internal static bool Send(MonoBehaviour mb, string name)
		{
			return Send(mb, name, null, false);
		}

		internal static bool Send(MonoBehaviour mb, string name, object arg, bool hasArg)
		{
			Target target = Lookup(mb.GetType(), name, arg, hasArg);
			if (target == null)
				return false;
			object[] args = null;
			if (target.parameterType != null)
			{
				Type pt = target.parameterType;
				args = new object[] { arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try
			{
				IEnumerator routine = target.method.Invoke(mb, args) as IEnumerator;
				if (routine != null && (object)mb.m_GameObject != null && mb.m_GameObject.activeInHierarchy)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}

		internal static MethodInfo Find(Type type, string name, object arg, bool hasArg)
		{
			Target target = Lookup(type, name, arg, hasArg);
			return target != null ? target.method : null;
		}

		// The method of that name with no parameter or one that takes the argument; searched from the runtime type
		// down to (not including) MonoBehaviour.
		static Target Lookup(Type type, string name, object arg, bool hasArg)
		{
			Type argType = hasArg && arg != null ? arg.GetType() : null;
			(Type, string, bool, Type) key = (type, name, hasArg, argType);
			Target found;
			lock (ms_Cache)
			{
				if (ms_Cache.TryGetValue(key, out found))
					return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				Target fallback = null;
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
						continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0)
					{
						if (!hasArg)
						{
							found = new Target { method = m };
							break;
						}
						fallback = fallback ?? new Target { method = m };
					}
					else if (ps.Length == 1 && hasArg)
					{
						Type pt = ps[0].ParameterType;
						if (argType == null || pt.IsAssignableFrom(argType))
						{
							found = new Target { method = m, parameterType = pt };
							break;
						}
					}
				}
				if (found == null)
					found = fallback;
			}
			lock (ms_Cache)
				ms_Cache[key] = found;
			return found;
		}
	}
}
