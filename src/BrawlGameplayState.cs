/*
 * Base state with empty enter, exit and update, also used for Empty.
 */
using UnityEngine;

public class BrawlGameplayState : IBrawlGameplayState
{
	protected BrawlContext Context;
	public BrawlGameplayState(BrawlContext c)
	{
		Context = c;
	}

	public void OnEnter()
	{
	}

	public void OnExit()
	{
	}

	public void OnUpdate()
	{
	}
}
