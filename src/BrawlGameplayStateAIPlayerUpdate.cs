/*
 * Plays the AI side's turn. OnEnter selects side 1's first unit and centres the camera on it if
 * needed. After an initial one-second delay, each update ticks the current unit's graph script
 * until that unit spends its attack move, then moves to the next index. Past the last unit the
 * turn passes back to the human side, and OnExit resets side 1's units.
 */
using UnityEngine;


public class BrawlGameplayStateAIPlayerUpdate : BrawlGameplayState, IBrawlGameplayState
{
    public bool m_ai_set_modal_active;
    private int m_CurrentEnemyIndex;
    private float m_AIPlayerDelayTimer;

    public BrawlGameplayStateAIPlayerUpdate(BrawlContext c)
        : base(c)
    {
    }


    /// <summary>
    /// Declared with new, so it runs when called through IBrawlGameplayState, which this class
    /// re-implements, not through a BrawlGameplayState reference.
    /// </summary>
    public new void OnEnter()
    {
		Context.brawlGameplay.CurrentPlayerId = 1;

        m_AIPlayerDelayTimer = 1.0f;
        m_CurrentEnemyIndex = 0;

        // pick first ai enemy
        if (BrawlScene.units[Context.brawlGameplay.CurrentPlayerId].Count > 0)
        {
            Unit unit = BrawlScene.units[Context.brawlGameplay.CurrentPlayerId][0];
            Context.brawlGameplay.OnTileWithUnitClicked(unit);

            // make sure it is centered for the user
            float lookAtDifMagnitude = PelvivioCamera.GetLookAtDifFromPlane(unit.transform.position).magnitude;
            // The camera moves only if the unit is more than 6 units from the current look-at
            // point.
            if (lookAtDifMagnitude > 6.0f)
            {
                PelvivioCamera.LookAtPositionOnPlane(unit.transform.position, 0.0f);
            }
        }

		Pelvivio.Messaging.SendMessage("OnTurnChange", new TurnChangeArguments<int>(Context.brawlGameplay.CurrentPlayerId));
        
		// check if any dead enemy is in the list
        Context.brawlScene.RemoveDeadUnits();
        
		Context.brawl.HideCharacterMarkers();
		Context.brawlGameplay.HideUI(false);

        Context.brawl.CheckEnemiesToSpawn();
    }
    public new void OnExit()
	{
		Context.brawl.ClearNaviUnitSelection();
		Context.brawlGameplay.ShowUI();

        // remove all states from units
        foreach (Unit unit in BrawlScene.units[Context.brawlGameplay.CurrentPlayerId])
		{
			unit.Reset();
		}
	}

	public new void OnUpdate()
	{
		if (Context.brawl.m_tut_block_ai_update)
		{
			return;
		}


		// An index past the end of the list, including an empty side, ends the AI turn.
		if (m_CurrentEnemyIndex >= BrawlScene.units[1].Count)
		{
			Context.brawlGameplay.ChangeState(BrawlGameplay.State.HumanPlayerUpdate);
			return;
		}


		UpdateAI();


	}

	private void UpdateAI()
    {
        // this should never happen, but gets called at reset
       if (BrawlScene.units[1].Count <= m_CurrentEnemyIndex)
        {
            return;
        }

        Unit unit = BrawlScene.units[1][m_CurrentEnemyIndex];

        if (Context.brawl.UnitsBusy())
        {
            // this unit is panning the camera
            return;
        }


        if (m_AIPlayerDelayTimer > 0)
        {
            m_AIPlayerDelayTimer -= Time.deltaTime;
        }
        else
        {

            Pelvivio.GraphScript.GraphScriptComponent gsc = unit.gameObject.GetComponent<Pelvivio.GraphScript.GraphScriptComponent>();

            gsc.Tick();
            // The same unit is ticked every frame until its attack move is spent.
            if (!unit._hasAttackMove)
            {
                m_CurrentEnemyIndex++;
            }
        }
    }
}
