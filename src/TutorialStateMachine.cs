using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a tutorial: the TutorialState components on this object and its children, one after the
/// other in hierarchy order. A state is left once its condition has been met (OnStateConditionMet),
/// it has lasted MinTimeInState and DelayAfterConditionMet has passed since the condition was met.
/// The gameplay objects that take part (those in the scene when it starts, and any that register
/// with RegisterGameplayObject later) are told when the tutorial starts, at every state change and
/// when it ends. After the last state the tutorial ends and this object is destroyed.
/// </summary>
public class TutorialStateMachine : MonoBehaviour
{
	private List<ITutorialGameplayObject> m_GameplayObjects = new List<ITutorialGameplayObject>();
	private TutorialState[] m_States;
	private int m_StateIndex = -1;
	private bool m_Running = false;
	private float m_TimeInState;
	private float m_TimeSinceConditionMet;

	private TutorialState CurrentState
	{
		get { return (m_Running && m_StateIndex < m_States.Length) ? m_States[m_StateIndex] : null; }
	}

	public void RegisterGameplayObject(ITutorialGameplayObject gameplay_object)
	{
		if (gameplay_object == null || m_GameplayObjects.Contains(gameplay_object))
		{
			return;
		}
		m_GameplayObjects.Add(gameplay_object);

		// Joining a running tutorial: catch up with its start and its current state.
		if (m_Running)
		{
			gameplay_object.OnTutorialStart(this);
			if (CurrentState != null)
			{
				gameplay_object.OnTutorialStateChange(CurrentState);
			}
		}
	}

	/// <summary>
	/// The current state's condition to continue is satisfied: the tutorial moves on to the next
	/// state once the state's times allow.
	/// </summary>
	public void OnStateConditionMet()
	{
		TutorialState state = CurrentState;
		if (state != null && !state.GetConditionMet())
		{
			state.SetConditionMet(true);
			m_TimeSinceConditionMet = 0.0f;
		}
	}

	void Start()
	{
		m_States = GetComponentsInChildren<TutorialState>(true);
		// The gameplay objects of the loaded scenes take part without being named to the tutorial.
		foreach (Object found in FindObjectsOfType(typeof(MonoBehaviour)))
		{
			RegisterGameplayObject(found as ITutorialGameplayObject);
		}
		m_Running = true;

		foreach (ITutorialGameplayObject gameplay_object in m_GameplayObjects.ToArray())
		{
			gameplay_object.OnTutorialStart(this);
		}

		EnterState(0);
	}

	void Update()
	{
		TutorialState state = CurrentState;
		if (state == null)
		{
			return;
		}

		m_TimeInState += Time.deltaTime;
		if (state.GetConditionMet())
		{
			m_TimeSinceConditionMet += Time.deltaTime;
			if (m_TimeInState >= state.MinTimeInState && m_TimeSinceConditionMet >= state.DelayAfterConditionMet)
			{
				state.Exit();
				EnterState(m_StateIndex + 1);
			}
		}
	}

	void OnDestroy()
	{
		EndTutorial();
	}

	private void EnterState(int index)
	{
		m_StateIndex = index;
		if (index >= m_States.Length)
		{
			EndTutorial();
			Destroy(gameObject);
			return;
		}

		TutorialState state = m_States[index];
		m_TimeInState = 0.0f;
		m_TimeSinceConditionMet = 0.0f;
		state.SetConditionMet(false);
		state.Enter();

		foreach (ITutorialGameplayObject gameplay_object in m_GameplayObjects.ToArray())
		{
			gameplay_object.OnTutorialStateChange(state);
		}
	}

	private void EndTutorial()
	{
		if (!m_Running)
		{
			return;
		}
		m_Running = false;

		foreach (ITutorialGameplayObject gameplay_object in m_GameplayObjects.ToArray())
		{
			gameplay_object.OnTutorialEnd();
		}
	}
}
