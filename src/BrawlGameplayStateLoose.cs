/*
 * Shows the continue screen on entry; exit and update do nothing.
 */
using UnityEngine;

public class BrawlGameplayStateLoose : BrawlGameplayState, IBrawlGameplayState {
	public BrawlGameplayStateLoose (BrawlContext c) : base(c)
	{
	
	}
	public void OnEnter()
	{
		Context.brawl.continueScreen.SetActive(true);
	}

	public void OnExit()
	{

	}

	public void OnUpdate()
	{
		
	}
}
