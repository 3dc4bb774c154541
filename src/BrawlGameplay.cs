/*
 * Runs the battle as a state machine. OnAwake maps each State value to a state object, and
 * UpdateGameState first runs shared checks (tutorial click, movement and revive timers, busy
 * units) before handing the frame to the current state's OnUpdate. It also turns taps into tile
 * raycasts, selects units of the side to move, starts attacks on other units, and shows or hides
 * UI elements. Resign and Win switch to the end states.
 */
using UnityEngine;
using System.Collections.Generic;


public class BrawlGameplay : MonoBehaviour
{
	

	/// <summary>
	/// Keys into m_StateMap; OnAwake maps every value.
	/// </summary>
	public enum State : byte
	{
		Empty = 0,
		Preview,
		HumanPlayerUpdate,
		AIPlayerUpdate,
		Win,
		Lose,
        ContinueScreen,
	};

    public class StateHolder
    {
        private State m_State;
        public State State
        {
            get { return m_State; }
            set { m_State = value; }
        }
    };

    /// <summary>
    /// Static and shared by every instance; a fresh holder starts at Empty (value 0), and OnAwake
    /// replaces it.
    /// </summary>
    private static StateHolder m_State = new StateHolder();

	public GameObject PanelBrawl;
	public GameObject PanelPreview;

	public GameObject DeployMenuPrefab;
	public GameObject DeployMenuItemPrefab;
    public GameObject PreviewFightButton;

	public bool TutorialIsActive { get; set; }
	public bool InputAllowed { get; set; }

    public bool ForceSelectNextPlayerUnit { get; set; }
    public bool UnitStoppedWithDelay { get; set; }
    public float LastTimeUnitStopped { get; set; }
	public int CurrentPlayerId { get; set; }
    public float ReviveAllTimer { get; set; }


	private BrawlContext Context;
	private Dictionary<State, IBrawlGameplayState> m_StateMap;
	

	private Vector3 m_MouseDownPosition;


    /// <summary>
    /// Must run before any state call, since m_StateMap is null until then.
    /// </summary>
    public void OnAwake(BrawlContext c)
	{
		Context = c;
		m_State = new StateHolder();

		m_StateMap = new Dictionary<State, IBrawlGameplayState>
			() {
			{ State.Empty, new BrawlGameplayState(Context)},
			{ State.Preview, new BrawlGameplayStatePreview(Context)},
			{ State.HumanPlayerUpdate, new BrawlGameplayStateHumanPlayerUpdate(Context)},
			{ State.AIPlayerUpdate, new BrawlGameplayStateAIPlayerUpdate(Context)},
			{ State.Win, new BrawlGameplayStateWin(Context)},
			{ State.Lose, new BrawlGameplayStateLoose(Context)},
            { State.ContinueScreen, new BrawlGameplayStateContinueScreen(Context) }
		};

        TutorialIsActive = false;
		InputAllowed = false;
		ForceSelectNextPlayerUnit = false;
        UnitStoppedWithDelay = false;
        LastTimeUnitStopped = 0;
		CurrentPlayerId = 0;
        ReviveAllTimer = 0f;

        // Hides every UIHideable child at once, without animation.
        HideUI( false );
    }

	public void OnDestroy()
	{
		// Only exits the current state; nothing is entered.
		m_StateMap[m_State.State].OnExit();
	}

	public IBrawlGameplayState GetCurrentState ()
	{
		return m_StateMap[m_State.State];
	}

	public void ChangeState(State next)
	{
        Debug.Log( "BrawlGameplay ChangeState, current: " + m_State.State + " next: "+next );

        // Exit runs before enter and the stored state changes last, so during the new state's
        // OnEnter, CheckState still reports the old state.
        m_StateMap[m_State.State].OnExit();
        m_StateMap[next].OnEnter();

        m_State.State = next;
	}

	public bool CheckState(State comp)
	{
		return m_State.State == comp;
	}

	public void OnPreviewFightButtonPress()
	{
		// The cast assumes the current state is Preview when the fight button is pressed.
		BrawlGameplayStatePreview state = (BrawlGameplayStatePreview)m_StateMap[m_State.State];
		state.OnStartExitTransition();

		Level level = Player.CurrentLevel;
		PelvivioMetrics.TrackLevelStart(level.LevelNumber, level.Id);
	}

    public void OnPreviewMapButtonPress()
    {
        SoundPlayer.Play("1percent_gui_bar_general_touch", SoundLoopType.Once);
        Pelvivio.Messaging.SendMessage("activate_state_map", null);
    }


    private bool UpdatePreState()
	{
		// While a click-anywhere tutorial step is active, the whole frame is consumed; releasing
		// the left button advances the tutorial.
		if (TutorialIsActive && Context.brawl.m_tut_cond_click_anywhere)
		{
			if (Input.GetMouseButtonUp(0))
			{
				Context.brawl.m_ActiveTutorial.OnStateConditionMet();
			}
			return true;
		}

        // check if any unit has finished its move animation
        UpdateUnitMovedTimer();

        UpdateReviveAllTimer();

		// Busy units block state updates, except while an inventory drag is active.
		if (Context.brawl.UnitsBusy() && !InventoryControl.IsDragActive)
		{
			return true;
		}

        return false;
	}

	private void UpdatePostState()
	{
		// semi-hack
		var debugText = GameObject.Find("txt_debug");
		if (debugText != null)
		{
			debugText.GetComponent<UnityEngine.UI.Text>().text = "Current State: " + m_State.State;
		}
	}

	public void UpdateGameState()
	{
		if (UpdatePreState())
		{
            return;
        }

        m_StateMap[m_State.State].OnUpdate();

        UpdatePostState();
	}

    private void UpdateUnitMovedTimer()
    {
        // Sets the flag once no unit is moving and more than 0.3 seconds have passed since
        // LastTimeUnitStopped.
        if (!Context.brawl.UnitIsMoving && !UnitStoppedWithDelay && (Time.time - LastTimeUnitStopped > 0.3))
        {
            UnitStoppedWithDelay = true;
        }
    }

    private void UpdateReviveAllTimer()
    {
        // Counts down only while positive, so the revive finish fires once, on the frame the timer
        // crosses zero.
        if (ReviveAllTimer > 0.0f)
        {
            ReviveAllTimer -= Time.deltaTime;
            Debug.Log("ReviveAllTimer : " + ReviveAllTimer);

            if (ReviveAllTimer <= 0.0f)
            {
                Context.brawl.FinishReviveAllFromRound();
            }
        }
    }

    /// <summary>
    /// True only if the unit has no move actions left and can't attack any unit of the other side.
    /// </summary>
    public bool CanNotAttackOrMove(Unit u)
    {
        // can move?
        if (u._currentMoveActions > 0)
        {
            return false;
        }

        // is there an enemy in range to attack?
        int playersideToCheck = (u.playerSide == 1) ? 0 : 1;
        // Sides are 0 and 1; any side other than 1 checks side 1's units.
        List<Unit> units = BrawlScene.units[playersideToCheck];

        foreach (Unit unit in units)
        {
            if( u.CanAttack(unit, false) )
                return false;
        }
        return true;
    }

	//
	// mode
	//
	public void OnTileWithUnitClicked(Unit unit_clicked, bool fakeClick = false, bool forcedClick = false)
	{
        // check some things first
        if (!forcedClick && Context.brawl.UnitsBusy())
        {
            return;
        }
        // Null units, units without a type and dead units are ignored; the busy check above is
        // skipped for forced clicks.
        if (unit_clicked == null)
        {
            return;
        }
        if (unit_clicked._unitType == null)
        {
            return;
        }
        if (unit_clicked._unitType.Health.IsDead)
        {
            return;
        }

        // A unit of the side whose turn it is gets selected, but only while it still has its
        // attack move.
        if (unit_clicked.playerSide == CurrentPlayerId)
		{
            if (!unit_clicked._hasAttackMove)
            {
                return;
            }

            Context.brawl.map.ShowAllTileNodes(false);
            Context.brawlMarkers.HideAttackRangeMarkers();

            if (Context.brawl.m_tut_cond_select_player)
            {
                Context.brawl.m_ActiveTutorial.OnStateConditionMet();
            }

            if (Context.brawl.SelectedUnit != null)
			{
				Context.brawl.SelectedUnit.OnUnPicked();
			}

			Context.brawl.SelectedUnit = unit_clicked;
            
            Debug.Log(">>>>>>>>>>>>>>>>> OnTileWithUnitClicked, unit: " + Context.brawl.SelectedUnit);
            
            Context.brawlMarkers.ShowCharacterMarkers();

		    // Layouts, markers and tile highlights are shown only for the human side (0); AI units
		    // are still selected.
		    if (CurrentPlayerId == 0)
            {
                Context.brawl.SelectedUnit.SwitchMapLayout(Context.brawl.SelectedUnit._unitType.AttackLayout);
                Context.brawlMarkers.ShowMoveRangeMarkers(Context.brawl.SelectedUnit);

                // add move layout if this unit can move still
                if (unit_clicked._currentMoveActions > 0)
                {
                    // The move layout is applied after the attack layout, and only for a unit with
                    // move actions left.
                    Context.brawl.SelectedUnit.SwitchMapLayout(Context.brawl.SelectedUnit._unitType.MoveLayout);
                    Context.brawl.SelectedUnit.node.ShowNeighbours(Context.brawl.SelectedUnit._unitType.MoveRange, Context.brawl.SelectedUnit.tileLevel, true, true);
                }

		        // selected effect
		        Context.brawl.ShowSelectionEffect(null);

		        // unit event
		        Context.brawl.SelectedUnit.OnPicked(fakeClick);
				Pelvivio.Messaging.SendMessage("BrawlUnitClicked", null);
            }
        }
		else if (Context.brawl.SelectedUnit != null && !Context.brawl.m_tut_cond_select_player)
		{
			// With a unit selected, clicking a unit of another side tries an attack, except during
			// the select-player tutorial step.
			if ( !Context.brawl.SelectedUnit._hasAttackMove )
            {
                return;
            }
                
            // ok, attack the unit right away
            if (Context.brawl.SelectedUnit.CanAttack(unit_clicked, false) && Context.brawl.SelectedUnit.Attack(unit_clicked, false))
			{
                // Input is blocked as soon as Attack returns true.
                InputAllowed = false;

                Brawl.UnitIsAttacking = true;
                Context.brawl.ShowSelectionAttackEffect(unit_clicked);

				// look directs units at each other
				UnitHelpers.UnitLookAt(Context.brawl.SelectedUnit, unit_clicked.transform, 0.1f);
				UnitHelpers.UnitLookAt(unit_clicked, Context.brawl.SelectedUnit.transform, 0.1f);

				Pelvivio.Messaging.SendMessage("BrawlStartAttack", null);
			}
            else if (Context.brawl.SelectedUnit.CanAttack(unit_clicked, false))
            {
                // The target is attackable but Attack returned false, so it is only marked.
                Pelvivio.Messaging.SendMessage("BrawlSelectAttack", null);

                Context.brawl.ShowSelectionAttackEffect(unit_clicked);
                Context.brawlMarkers.ShowCharacterMarkers();
            }
            else
			{
				// Not attackable: input stays allowed so another tap can be made.
				InputAllowed = true;
			}
		}

        // A selected unit whose attack move is spent is deselected after any click.
        if (Context.brawl.SelectedUnit != null && !Context.brawl.SelectedUnit._hasAttackMove)
        {
            Context.brawl.ClearNaviUnitSelection();
            Context.brawlMarkers.ShowCharacterMarkers();
        }
    }

    public bool CheckTouchInput(out Vector3 outTouchPos, out TileNode outTileHit, bool onlyFilterTiles)
    {
        outTouchPos = Vector3.zero;
        outTileHit = null;
        
        // Nothing is reported while a modal is up, with more than one touch, or on any frame
        // without a left-button release.
        if (ModalActive.State)
            return false;

        // Multitouch is ONLY used for testing currently
        const int ALLOWED_NUM_OF_TOUCHES = 1;
        if (BrawlTouch.GetTouchCount() > ALLOWED_NUM_OF_TOUCHES)
            return false;

        // The press position is remembered so a release can tell a tap from a drag.
        if (Input.GetMouseButtonDown(0))
        {
            m_MouseDownPosition = Input.mousePosition;
        }

        if (!Input.GetMouseButtonUp(0))
        {
            return false;
        }

        Ray ray = PelvivioCamera.ActiveCamera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        bool released = false;
        if (!PelvivioUtils.IsInputOverGameObject())
        {
            Vector3 deltaPos = m_MouseDownPosition - Input.mousePosition;
            // A release within 30 pixels of the press (900 squared) counts as a tap. A longer
            // drag, or a release over UI, returns false.
            if (deltaPos.sqrMagnitude < 900f)
            {
                released = true;

                bool success = false;
                if (onlyFilterTiles)
                {
                    // Casts up to 500 units, optionally limited to the tiles layer through a
                    // one-bit layer mask.
                    success = Physics.Raycast(ray, out hit, 500.0f, 1 << Context.brawl.map.tilesLayer);
                }
                else
                {
                    success = Physics.Raycast(ray, out hit, 500.0f);
                }

                if (success)
                {
                    // Reports the hit object's transform position, not the exact hit point; the
                    // tile is set only when that object is on the tiles layer.
                    outTouchPos = hit.collider.transform.position;
                    if (hit.collider.gameObject.layer == Context.brawl.map.tilesLayer)
                    {
                        outTileHit = hit.collider.gameObject.GetComponent<TileNode>();
                    }
                }
            }
        }

        return released;
    }

	public void HideUI(bool animate = true)
	{
		// Passing true includes inactive children.
		var playerUI = transform.GetComponentsInChildren<UIHideable>( true );
		foreach (var obj in playerUI)
		{
			if (animate)
			{
				obj.AnimateHide();
			}
			else
			{
				obj.Hide();
			}
		}
	}

    public void ShowUI(bool animate = true)
    {
        var playerUI = transform.GetComponentsInChildren<UIHideable>(true);
        foreach (var obj in playerUI)
		{
            // Only sets each element's animate flag and calls its CheckState, rather than showing
            // elements directly.
            obj.m_animate = animate;
            obj.CheckState();
        }
    }

    public void Resign()
    {
        // Ignored in Preview and when already lost.
        if (m_State.State != State.Preview && m_State.State != State.Lose)
        {
            // Restores normal time scale before entering the end state.
            Time.timeScale = 1.0f;
            ChangeState(State.Lose);
        }
		
    }

    public void Win()
    {
        // Time scale is reset even when already in Win.
        Time.timeScale = 1.0f;
		
		if (m_State.State != State.Win)
        {
            ChangeState(State.Win);
        }
    }
}
