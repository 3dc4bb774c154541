/*
 * Holds one tutorial step's inspector settings and a condition-met flag read and written through
 * its accessors. Enter and Exit fire the UnityEvents wired to it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TutorialState : MonoBehaviour
{
	public float MinTimeInState = 0.2f;
	public TutorialStateCondition ConditionToContinue;
	public float DelayAfterConditionMet;

	public bool GetConditionMet()
	{
		return m_ConditionMet;
	}

	public void SetConditionMet(bool met)
	{
		m_ConditionMet = met;
	}

	private bool m_ConditionMet = false;

	public UnityEvent OnEnter;
	public UnityEvent OnExit;

	public void Enter()
	{
		OnEnter.Invoke();
	}

	public void Exit()
	{
		OnExit.Invoke();
	}
}
