// Stand-in for the Unity engine (UnityEngine.Coroutine, YieldInstruction, CustomYieldInstruction, WaitForSeconds,
// WaitForEndOfFrame, AsyncOperation): a coroutine is a stack of IEnumerators that FrameLoop resumes when what it
// waits for is over (next frame, game seconds, end of frame, another coroutine, an AsyncOperation, a nested routine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// Scaled game time (Time.time), as in Unity.
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// A wait written as an IEnumerator: the coroutine goes on when keepWaiting turns false.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		bool m_IsDone;

		internal AsyncOperation(bool isDone)
		{
			m_IsDone = isDone;
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			Routine,
			Operation,
			IsDone
		}

		internal readonly MonoBehaviour m_Owner;
		readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		Wait m_Wait;
		int m_YieldFrame;
		float m_ResumeTime;
		object m_WaitObject;
		PropertyInfo m_IsDoneProperty;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			m_Owner = owner;
			m_Stack.Push(routine);
		}

		internal void Stop()
		{
			m_Done = true;
			m_Stack.Clear();
		}

		// Whether what the coroutine yielded is over (checked in the coroutine phase of a frame, or at its end).
		internal bool Ready(bool endOfFrame)
		{
			if (m_Done)
				return false;
			switch (m_Wait)
			{
				case Wait.EndOfFrame:
					return endOfFrame && Time.frameCount >= m_YieldFrame;
				case Wait.NextFrame:
					return !endOfFrame && Time.frameCount > m_YieldFrame;
				case Wait.Seconds:
					return !endOfFrame && Time.frameCount > m_YieldFrame && Time.time >= m_ResumeTime;
				case Wait.Routine:
					return !endOfFrame && ((Coroutine)m_WaitObject).m_Done;
				case Wait.Operation:
					return !endOfFrame && ((AsyncOperation)m_WaitObject).isDone;
				case Wait.IsDone:
					return !endOfFrame && (bool)m_IsDoneProperty.GetValue(m_WaitObject);
			}
			return false;
		}

		// Runs the routine up to its next yield that waits.
		internal void Advance()
		{
			while (!m_Done)
			{
				if (m_Stack.Count == 0)
				{
					m_Done = true;
					break;
				}
				IEnumerator top = m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Stop();
					break;
				}
				if (m_Done)
					break;
				if (!more)
				{
					m_Stack.Pop();
					continue;
				}
				if (SetWait(top.Current))
					return;
			}
			if ((object)m_Owner != null && m_Owner.m_Coroutines != null)
				m_Owner.m_Coroutines.Remove(this);
		}

		// False when the yielded value is a nested routine that is pushed and run at once.
		bool SetWait(object yielded)
		{
			m_YieldFrame = Time.frameCount;
			m_WaitObject = yielded;
			if (yielded == null)
			{
				m_Wait = Wait.NextFrame;
				return true;
			}
			WaitForSeconds seconds = yielded as WaitForSeconds;
			if (seconds != null)
			{
				m_Wait = Wait.Seconds;
				m_ResumeTime = Time.time + seconds.m_Seconds;
				return true;
			}
			if (yielded is WaitForEndOfFrame)
			{
				m_Wait = Wait.EndOfFrame;
				if (FrameLoop.InEndOfFrame)
					m_YieldFrame = Time.frameCount + 1;
				return true;
			}
			if (yielded is Coroutine)
			{
				m_Wait = Wait.Routine;
				return true;
			}
			if (yielded is AsyncOperation)
			{
				m_Wait = Wait.Operation;
				return true;
			}
			IEnumerator nested = yielded as IEnumerator;
			if (nested != null)
			{
				m_Stack.Push(nested);
				return false;
			}
			PropertyInfo isDone = yielded.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
			if (isDone != null && isDone.PropertyType == typeof(bool) && isDone.GetIndexParameters().Length == 0)
			{
				m_Wait = Wait.IsDone;
				m_IsDoneProperty = isDone;
				return true;
			}
			m_Wait = Wait.NextFrame;
			return true;
		}
	}
}
