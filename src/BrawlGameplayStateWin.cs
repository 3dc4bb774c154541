/*
 * Waits 0.75 s after entry, then ends the level as a win exactly once.
 */
using UnityEngine;

public class BrawlGameplayStateWin : BrawlGameplayState, IBrawlGameplayState {
	float m_winDelay;
	bool m_triggeredEnd;
	public BrawlGameplayStateWin (BrawlContext c) : base(c)
	{
	
	}

	public void OnEnter()
	{
		m_winDelay = 0.75f;
		m_triggeredEnd = false;
	}

	public void OnExit()
	{
	}

	public void OnUpdate()
	{
		if(m_winDelay > 0.0f)
		{
			m_winDelay -= Time.deltaTime;
		}
		else
		{
			// The flag stops TriggerLevelEnd from firing again on later frames.
			if(!m_triggeredEnd)
			{
				Context.brawl.TriggerLevelEnd(true);
				m_triggeredEnd = true;
			}
		}
	}
}
