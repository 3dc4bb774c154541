/*
 * State for the ContinueScreen value; its enter, exit and update all do nothing.
 */
using UnityEngine;

public class BrawlGameplayStateContinueScreen : BrawlGameplayState, IBrawlGameplayState
{
    public BrawlGameplayStateContinueScreen(BrawlContext c)
       : base(c)
    {
    }

    public new void OnEnter()
    {
        
    }
	
    public new void OnExit()
    {
        
    }

    public new void OnUpdate()
    {
        
    }
}
