// Stand-in for iTween (the tweening plug-in): a real tween over frames. The static calls add an iTween component to
// the target that moves, rotates or scales its transform from the current value to the target one over "time" game
// seconds (or distance / "speed"), with the easing asked for, then sends the "oncomplete" message (by method name, any
// access) to "oncompletetarget" (default: the target) with "oncompleteparams", and removes itself. Keys handled:
// position / x / y / z / path / orienttopath (MoveTo), rotation / x / y / z (RotateTo), amount / x / y / z (RotateAdd),
// scale / x / y / z (ScaleTo), time, speed, easetype, looptype (none, loop), oncomplete, oncompletetarget,
// oncompleteparams.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeOutQuad,
		easeInOutQuad,
		easeInOutSine,
		easeOutExpo
	}

	const float DefaultTime = 1.0f;
	const EaseType DefaultEaseType = EaseType.easeOutExpo;

	string m_Type;
	string m_Method;
	Hashtable m_Args;
	bool m_Started;
	bool m_Done;
	float m_Time;
	float m_Elapsed;
	EaseType m_EaseType;
	string m_LoopType;
	Vector3 m_From;
	Vector3 m_To;
	Vector3[] m_Path;
	float m_PreviousEased;

	#region Static calls

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashtable = new Hashtable(args.Length / 2);
		if (args.Length % 2 != 0)
		{
			UnityEngine.Debug.LogError("iTween.Hash: an odd number of arguments");
			return null;
		}
		for (int i = 0; i < args.Length; i += 2)
		{
			hashtable.Add(args[i], args[i + 1]);
		}
		return hashtable;
	}

	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, "move", "to", args);
	}

	public static void RotateTo(GameObject target, Hashtable args)
	{
		Launch(target, "rotate", "to", args);
	}

	public static void RotateTo(GameObject target, Vector3 rotation, float time)
	{
		Launch(target, "rotate", "to", Hash("rotation", rotation, "time", time));
	}

	public static void RotateAdd(GameObject target, Hashtable args)
	{
		Launch(target, "rotate", "add", args);
	}

	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, "scale", "to", args);
	}

	/// <summary>Removes the target's tweens without completing them (no oncomplete).</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in TweensOn(target))
		{
			tween.Dispose();
		}
	}

	static void Launch(GameObject target, string type, string method, Hashtable args)
	{
		Hashtable cleaned = new Hashtable();
		if (args != null)
		{
			foreach (DictionaryEntry entry in args)
			{
				cleaned[entry.Key is string ? ((string)entry.Key).ToLowerInvariant() : entry.Key] = entry.Value;
			}
		}
		// As iTween does: a new tween of the same kind replaces the one running on the object.
		foreach (iTween running in TweensOn(target))
		{
			if (running.m_Type == type && running.m_Method == method)
			{
				running.Dispose();
			}
		}
		iTween tween = target.AddComponent<iTween>();
		tween.m_Type = type;
		tween.m_Method = method;
		tween.m_Args = cleaned;
	}

	static List<iTween> TweensOn(GameObject target)
	{
		List<iTween> tweens = new List<iTween>();
		if (target != null)
		{
			foreach (iTween tween in target.GetComponentsInChildren<iTween>(true))
			{
				if (tween.gameObject == target && !tween.m_Done)
				{
					tweens.Add(tween);
				}
			}
		}
		return tweens;
	}

	#endregion

	#region Tween

	void Update()
	{
		if (m_Done || m_Args == null)
		{
			return;
		}
		if (!m_Started)
		{
			Begin();
		}

		m_Elapsed += Time.deltaTime;
		if (m_Elapsed < m_Time)
		{
			Apply(m_Elapsed / m_Time);
		}
		else
		{
			Complete();
		}
	}

	/// <summary>Takes the start values from the transform as it is when the tween starts.</summary>
	void Begin()
	{
		m_Started = true;
		m_EaseType = ReadEaseType();
		m_LoopType = m_Args.ContainsKey("looptype") ? m_Args["looptype"].ToString().ToLowerInvariant() : "none";

		Transform t = transform;
		float distance;
		if (m_Type == "move")
		{
			m_From = t.position;
			if (m_Args.ContainsKey("path"))
			{
				List<Vector3> path = new List<Vector3>();
				path.Add(m_From);
				foreach (object point in (IEnumerable)m_Args["path"])
				{
					path.Add(point is Transform ? ((Transform)point).position : (Vector3)point);
				}
				m_Path = path.ToArray();
				m_To = m_Path[m_Path.Length - 1];
				distance = 0;
				for (int i = 1; i < m_Path.Length; ++i)
				{
					distance += (m_Path[i] - m_Path[i - 1]).magnitude;
				}
			}
			else
			{
				m_To = ReadTarget("position", m_From, null);
				distance = (m_To - m_From).magnitude;
			}
		}
		else if (m_Type == "rotate" && m_Method == "to")
		{
			m_From = t.eulerAngles;
			m_To = ReadTarget("rotation", m_From, tr => tr.eulerAngles);
			distance = (m_To - m_From).magnitude;
		}
		else if (m_Type == "rotate")
		{
			m_From = Vector3.zero;
			m_To = ReadTarget("amount", Vector3.zero, null);
			distance = m_To.magnitude;
		}
		else
		{
			m_From = t.localScale;
			m_To = ReadTarget("scale", m_From, tr => tr.localScale);
			distance = (m_To - m_From).magnitude;
		}

		if (m_Args.ContainsKey("speed"))
		{
			float speed = Convert.ToSingle(m_Args["speed"]);
			m_Time = speed > 0 ? distance / speed : 0;
		}
		else
		{
			m_Time = m_Args.ContainsKey("time") ? Convert.ToSingle(m_Args["time"]) : DefaultTime;
		}
	}

	/// <summary>The target value: the whole vector under key (a Vector3 or a Transform), then any x, y, z.</summary>
	Vector3 ReadTarget(string key, Vector3 current, Func<Transform, Vector3> fromTransform)
	{
		Vector3 value = current;
		if (m_Args.ContainsKey(key))
		{
			object given = m_Args[key];
			if (given is Transform)
			{
				value = fromTransform != null ? fromTransform((Transform)given) : ((Transform)given).position;
			}
			else
			{
				value = (Vector3)given;
			}
		}
		if (m_Args.ContainsKey("x")) value.x = Convert.ToSingle(m_Args["x"]);
		if (m_Args.ContainsKey("y")) value.y = Convert.ToSingle(m_Args["y"]);
		if (m_Args.ContainsKey("z")) value.z = Convert.ToSingle(m_Args["z"]);
		return value;
	}

	EaseType ReadEaseType()
	{
		if (!m_Args.ContainsKey("easetype"))
		{
			return DefaultEaseType;
		}
		object given = m_Args["easetype"];
		if (given is EaseType)
		{
			return (EaseType)given;
		}
		EaseType ease_type;
		if (Enum.TryParse(given.ToString(), true, out ease_type))
		{
			return ease_type;
		}
		UnityEngine.Debug.LogWarning("iTween stand-in: ease type " + given + " not handled, using " + DefaultEaseType);
		return DefaultEaseType;
	}

	void Apply(float percentage)
	{
		float eased = Ease(percentage);
		Transform t = transform;
		if (m_Type == "move")
		{
			if (m_Path != null)
			{
				Vector3 ahead;
				t.position = PointOnPath(eased, out ahead);
				if (m_Args.ContainsKey("orienttopath") && (bool)m_Args["orienttopath"] && ahead != t.position)
				{
					t.LookAt(ahead);
				}
			}
			else
			{
				t.position = m_From + (m_To - m_From) * eased;
			}
		}
		else if (m_Type == "rotate" && m_Method == "to")
		{
			t.eulerAngles = new Vector3(Clerp(m_From.x, m_To.x, eased), Clerp(m_From.y, m_To.y, eased), Clerp(m_From.z, m_To.z, eased));
		}
		else if (m_Type == "rotate")
		{
			t.Rotate(m_To * (eased - m_PreviousEased), Space.Self);
			m_PreviousEased = eased;
		}
		else
		{
			t.localScale = m_From + (m_To - m_From) * eased;
		}
	}

	/// <summary>The point at this fraction of the path's length, and the path point after it.</summary>
	Vector3 PointOnPath(float fraction, out Vector3 ahead)
	{
		float length = 0;
		for (int i = 1; i < m_Path.Length; ++i)
		{
			length += (m_Path[i] - m_Path[i - 1]).magnitude;
		}
		float wanted = length * fraction;
		for (int i = 1; i < m_Path.Length; ++i)
		{
			float segment = (m_Path[i] - m_Path[i - 1]).magnitude;
			if (wanted <= segment || i == m_Path.Length - 1)
			{
				ahead = m_Path[i];
				float f = segment > 0 ? Mathf.Clamp01(wanted / segment) : 1.0f;
				return m_Path[i - 1] + (m_Path[i] - m_Path[i - 1]) * f;
			}
			wanted -= segment;
		}
		ahead = m_Path[m_Path.Length - 1];
		return ahead;
	}

	void Complete()
	{
		Apply(1.0f);
		if (m_LoopType == "loop")
		{
			m_Elapsed = 0;
			m_PreviousEased = 0;
		}
		else
		{
			Dispose();
		}
		SendOnComplete();
	}

	void Dispose()
	{
		m_Done = true;
		Destroy(this);
	}

	/// <summary>As GameObject.SendMessage: the method on every script of the target object; it is not required.</summary>
	void SendOnComplete()
	{
		string method_name = m_Args.ContainsKey("oncomplete") ? m_Args["oncomplete"] as string : null;
		if (method_name == null)
		{
			return;
		}
		GameObject target = m_Args.ContainsKey("oncompletetarget") ? m_Args["oncompletetarget"] as GameObject : gameObject;
		if (target == null)
		{
			return;
		}
		object parameter = m_Args.ContainsKey("oncompleteparams") ? m_Args["oncompleteparams"] : null;
		foreach (MonoBehaviour script in target.GetComponentsInChildren<MonoBehaviour>())
		{
			if (script.gameObject != target || script is iTween)
			{
				continue;
			}
			for (Type type = script.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
			{
				MethodInfo method = FindMessageMethod(type, method_name);
				if (method != null)
				{
					try
					{
						method.Invoke(script, method.GetParameters().Length == 0 ? null : new object[] { parameter });
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					break;
				}
			}
		}
	}

	static MethodInfo FindMessageMethod(Type type, string name)
	{
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		foreach (MethodInfo method in type.GetMethods(flags))
		{
			if (method.Name == name && method.GetParameters().Length <= 1)
			{
				return method;
			}
		}
		return null;
	}

	#endregion

	#region Easing

	float Ease(float t)
	{
		if (t <= 0)
		{
			return 0;
		}
		if (t >= 1)
		{
			return 1;
		}
		switch (m_EaseType)
		{
			case EaseType.easeOutQuad:
				return -t * (t - 2);
			case EaseType.easeInOutQuad:
				t *= 2;
				if (t < 1)
				{
					return 0.5f * t * t;
				}
				t -= 1;
				return -0.5f * (t * (t - 2) - 1);
			case EaseType.easeInOutSine:
				return -0.5f * ((float)Math.Cos(Math.PI * t) - 1);
			case EaseType.easeOutExpo:
				return 1 - (float)Math.Pow(2, -10 * t);
			default:
				return t;
		}
	}

	/// <summary>An angle between start and end along the shorter way round, as iTween rotates.</summary>
	static float Clerp(float start, float end, float value)
	{
		if (end - start < -180)
		{
			return start + ((360 - start) + end) * value;
		}
		if (end - start > 180)
		{
			return start - ((360 - end) + start) * value;
		}
		return start + (end - start) * value;
	}

	#endregion
}
