/*
 * Runs one turn-based grid battle. Awake builds a shared context, hands it to the scene, gameplay
 * and marker components, and subscribes to unit and item messages. Start loads the map, spawns
 * enemies and crew, then either waits briefly or enters preview. Update drives the gameplay state
 * machine once started, and it runs a requested turn commit a few frames later. Unit events feed
 * the move and loss counters that set the star score at level end. Static fields track units whose
 * death or hitreact must finish before UnitsBusy reports idle, and per-state tutorial flags let
 * gameplay events advance the active tutorial.
 */
using UnityEngine;
using System.Collections.Generic;
using Pelvivio;
using Pelvivio.Extensions;
using Pelvivio.Utils;

public class Brawl : MonoBehaviour, ITutorialGameplayObject
{
	public BrawlScene m_brawlScene;
	public BrawlGameplay m_brawlGameplay;
	public BrawlMarkers m_brawlMarkers;
	public PelvivioCamera m_camera;
	public GameObject continueScreen;
	public GameObject m_panelBrawl;
	public InventoryControl m_inventory;
	public GameObject _commitIcon;
	public GameObject m_SelectionEffect;
	public GameObject m_GridTapEffect;
	public GameObject m_SelectionAttackEffect;
	public GameObject m_ReviveEffect;
	public GameObject m_DeployEffect;
	
	/// <summary>
	/// Set only by TriggerLevelEnd. It makes later level-end calls return at once and stops Update
	/// from advancing gameplay.
	/// </summary>
	bool m_finished = false;
	bool m_started = false;
	/// <summary>
	/// Counted down by Update while m_started is false; only Start sets it, to 0.75 s, and only for
	/// levels numbered below 2.
	/// </summary>
	float m_startDelay = 0f;
	bool m_delayedCommitTurn = false;
	/// <summary>
	/// CommitTurn sets this to 2. Update lowers it by one per frame and commits when it is below 1,
	/// so the commit runs on the third started, unfinished Update after the request.
	/// </summary>
	int m_delayedCommitTurnCount = 0;

	GameObject _instantiatedObjectContainer;
    float _brawlStartTime;

	/// <summary>
	/// Raised for every BEGIN_MOVE and BEGIN_ATTACK event, with no side check; compared against the
	/// level's Par for a star.
	/// </summary>
	int TotalPlayerMoves = 0;
	/// <summary>
	/// Raised only when a PLAYER1 unit is knocked out; any value above zero costs the no-loss star.
	/// </summary>
	int TotalPlayerLoses = 0;

	/// <summary>
	/// The numeric values index BrawlScene.units and knocked_out_units and are compared with
	/// Unit.playerSide.
	/// </summary>
	public enum PlayerId
	{
		PLAYER1 = 0,
		ENEMY = 1,
		EXPLOSIONS = 2,
		OBSTACLES = 3,
	}

	/// <summary>
	/// Returns the list object held by BrawlScene itself, so adding or removing through it changes
	/// the board.
	/// </summary>
	public static List<Unit> GetUnits(int player)
	{
		return BrawlScene.units[player];
	}

	public static Brawl BrawlInstance { get; set; }
	
	public MapNav map { get; set; }

	/// <summary>
	/// Both read BrawlInstance, which Awake sets and OnDestroy clears; Map throws
	/// NullReferenceException when no brawl exists.
	/// </summary>
	public static MapNav Map { get { return BrawlInstance.map; } }

	public static bool IsActive { get { return BrawlInstance != null; } }

	protected BrawlContext Context;
	public TutorialStateMachine m_ActiveTutorial { get; set; }
	public TutorialStateCondition m_CurrentStateCondition { get; set; }
	/// <summary>
	/// Indexed by playerSide; only PLAYER1 (0) and ENEMY (1) knockouts are counted, which keeps the
	/// index inside the two slots.
	/// </summary>
	private int[] _nofCharactersDestroyed = new int[2];
	/// <summary>
	/// One "powerbomb" entry is added per message, so duplicates are kept.
	/// </summary>
	private List<string> _items_used = new List<string>();

	// Current selected unit.
	public Unit SelectedUnit { get; set; }

	/// <summary>
	/// Cleared on each ATTACK or MOVETO event; while true, UnitsBusy reports busy.
	/// </summary>
	public static bool UnitIsAttacking = false;

	/// <summary>
	/// A knocked-out unit is waited on in two stages; see UnitsBusy for how it moves between these
	/// fields.
	/// </summary>
	private static Unit UnitWaitingForDeath;
	private static Unit UnitWaitingForDeath2;
	private static Unit UnitWaitingOnHitreact;
	public static bool PowerBombActive = false;

    // Use this for initialization
    public void Awake()
	{
		BrawlInstance = this;
		// The context must exist before the three OnAwake calls, which each receive it.
		Context = new BrawlContext(this, m_brawlScene, m_brawlGameplay, m_brawlMarkers);
		ResetTutorialParams();
		
		m_brawlScene.OnAwake(Context);
		m_brawlGameplay.OnAwake(Context);
		m_brawlMarkers.OnAwake(Context);

		// Register for unit state changes.
		Messaging.RegisterMessage("UnitMoving", _UnitMoving);
		Messaging.RegisterMessage("UnitStopped", _UnitStopped);
		Messaging.RegisterMessage("UnitHitreactStart", _UnitHitreactStart);
		Messaging.RegisterMessage("UnitHitreactStop", _UnitHitreactStop);
		Messaging.RegisterMessage("powerbomb", _OnPowerBomb);
		Messaging.RegisterMessage("TriggerDefeatScreen", _OnTriggerDefeatScreen);
		Messaging.RegisterMessage("TriggerRevive", _OnTriggerRevive);

		// Create container for instantiated objects.
		_instantiatedObjectContainer = new GameObject("Brawl - objects");
		// Parenting the container to this object makes Unity destroy every spawned effect along
		// with the brawl.
		_instantiatedObjectContainer.transform.parent = transform;

        SceneManager.Instance.CurBrawl = this;
	}

	// Use this for initialization
	public void Start()
	{
        Messaging.SendMessage("RefreshDeckSprites", new RefreshDeckSpritesArguments<bool>(true));

        Level level = Player.CurrentLevel;

        _brawlStartTime = Time.time;
        // Input stays blocked while the map loads and units spawn, and is turned back on once both
        // sides are placed.
        Context.brawlGameplay.InputAllowed = false;
        
        map = Context.brawlScene.LoadBrawlMap(level);
		Context.brawlScene.SpawnEnemies(level);
		Context.brawlScene.SpawnCrew(level);

		Context.brawlGameplay.InputAllowed = true;

		// Runs after spawning because it averages positions taken from BrawlScene.units.
		CenterCameraOnScene();
		UnitIsMoving = false;
		
		// Levels numbered below 2 skip Preview: Update waits out m_startDelay, sends
		// OnBrawlPreviewExit and goes straight to HumanPlayerUpdate.
		if (Player.CurrentLevel.LevelNumber < 2)
		{
			m_started = false;
			m_startDelay = 0.75f;
		}
		else
		{
			m_started = true;
			Context.brawlGameplay.ChangeState(BrawlGameplay.State.Preview);
		}
    }

	void OnDestroy()
	{
        if (SceneManager.Instance != null)
            SceneManager.Instance.CurBrawl = null;

        // Remove message handlers.
        Messaging.DeRegisterMessage("UnitMoving", _UnitMoving);
		Messaging.DeRegisterMessage("UnitStopped", _UnitStopped);
		Messaging.DeRegisterMessage("UnitHitreactStart", _UnitHitreactStart);
		Messaging.DeRegisterMessage("UnitHitreactStop", _UnitHitreactStop);

		Messaging.DeRegisterMessage("powerbomb", _OnPowerBomb);
		Messaging.DeRegisterMessage("TriggerDefeatScreen", _OnTriggerDefeatScreen);
		Messaging.DeRegisterMessage("TriggerRevive", _OnTriggerRevive);

		// Buffs and gear are per battle, so they are cleared for every crew member on the roster
		// when the brawl is torn down.
		foreach(string strID in Player.CrewRoster)
		{
			CrewMemberInstance cM = Player.GetCrewMember(strID);
			cM.ClearBuffs();
			cM.ClearGear();
		}

        AudioController.ACInstance.StopAllBrawlLoops();

		// Clearing the instance makes IsActive false and stops static helpers from reaching this
		// destroyed object.
		BrawlInstance = null;

		continueScreen.SetActive(false);
		gameObject.SetActive(false);
	}

	void _UnitMoving(Dictionary<string, Messaging.MessageData> args)
	{
		// Movement and hitreact share one flag, so UnitsBusy stays true until the matching stop
		// message arrives.
		UnitIsMoving = true;
		Context.brawlGameplay.UnitStoppedWithDelay = false;
    }

	void _UnitStopped(Dictionary<string, Messaging.MessageData> args)
	{
		UnitIsMoving = false;
		// Records when the unit stopped so gameplay can time what follows.
		Context.brawlGameplay.LastTimeUnitStopped = Time.time;
	}

	void _UnitHitreactStart(Dictionary<string, Messaging.MessageData> args)
	{
		UnitIsMoving = true;
		Context.brawlGameplay.UnitStoppedWithDelay = false;
	}

	void _UnitHitreactStop(Dictionary<string, Messaging.MessageData> args)
	{
		UnitIsMoving = false;
		Context.brawlMarkers.ShowCharacterMarkers ();
		// Only set while the tutorial is waiting on the BrawlAnyHitreact condition.
		if(m_tut_cond_any_hitreact)
		{
			m_ActiveTutorial.OnStateConditionMet();
		}
	}

	void _OnTriggerDefeatScreen(Dictionary<string, Messaging.MessageData> args)
	{
		continueScreen.SetActive(false);
		TriggerLevelEnd(false);
	}

	void _OnTriggerRevive(Dictionary<string, Messaging.MessageData> args)
	{
		TriggerReviveAllFromRound();
	}
	
	public void TriggerLevelEnd(bool win)
	{
		if (m_finished)
		{
			return;
		}

        Level curLevel = Player.CurrentLevel;
        // Elapsed time is reported in whole milliseconds; for example, 12.5 s gives 12500.
        int timeForLevel = (int)((Time.time - _brawlStartTime) * 1000.0f);

		PelvivioMetrics.TrackLevelEnd(curLevel.LevelNumber, timeForLevel, win);

		if (win)
		{
			// Stars start at 1 for a win, plus one for no crew losses and one for moves at or
			// under par. For example, 0 losses and 5 moves at par 6 give 3 stars, while 1 loss and
			// 8 moves give 1 star.
			int eligible_stars = 1;
			
			if (TotalPlayerLoses == 0)
				eligible_stars++;
			
			if (TotalPlayerMoves <= curLevel.Par)
				eligible_stars++;
			
			Player.SetScore(curLevel.LevelNumber, eligible_stars);
		}
		
		Context.brawlScene.RemoveDeadUnits();

		// Set after scoring and cleanup so that repeated defeat or win triggers cannot score the
		// level twice.
		m_finished = true;
		
		Messaging.SendMessage(win?"on_player_wins":"on_player_loses", null);
	}
	
	/// <summary>
	/// Brings every knocked-out PLAYER1 unit back to the node it held before. Each one is put back
	/// on the board and queued in units_to_revive, and FinishReviveAllFromRound later completes the
	/// revive.
	/// </summary>
	public void TriggerReviveAllFromRound()
	{
		bool revived = false;
		
		Context.brawlGameplay.ChangeState(BrawlGameplay.State.ContinueScreen);
		
		Context.brawlGameplay.ReviveAllTimer = 3f;
		
	    foreach (Unit unit in BrawlScene.knocked_out_units[0])
		{
			unit.TeleportTo(unit._previousNode);
			
			if (m_ReviveEffect != null)
				this.InstantiateObject(m_ReviveEffect, unit.transform.position, unit.transform.rotation, _instantiatedObjectContainer, true);
			
			// Clearing pending waits on a revived unit keeps UnitsBusy from reporting busy for a
			// unit that will no longer die or react.
			if (UnitWaitingForDeath == unit)
				UnitWaitingForDeath = null;
			
			if (UnitWaitingForDeath2 == unit)
				UnitWaitingForDeath2 = null;
			
			if (UnitWaitingOnHitreact == unit)
				UnitWaitingOnHitreact = null;
			
			BrawlScene.units[0].Add(unit);
			BrawlScene.units_to_revive.Add(unit);
			
			revived = true;
		}
		
		// The list is cleared after the loop because it cannot change while it is being
		// enumerated; the flag only skips clearing a list that is already empty.
		if(revived)
			BrawlScene.knocked_out_units[0].Clear();
		
		continueScreen.SetActive(false);
	}
	
	/// <summary>
	/// Applies a ConsumePizza update, restores the health bar and resets each queued unit, then
	/// hands control back to the human player.
	/// </summary>
	public void FinishReviveAllFromRound()
	{
		Player.ApplyUserUpdateAction( new UserModelActions.ConsumePizza() );
		
		foreach (Unit unit in BrawlScene.units_to_revive)
		{
			unit.ShowHealthBar();
			unit.Reset();
		}
		
		Context.brawlGameplay.ChangeState(BrawlGameplay.State.HumanPlayerUpdate);
	}

	public void CommitTurn()
	{
		m_delayedCommitTurn = true;
		m_delayedCommitTurnCount = 2;
	}

	/// <summary>
	/// Swaps between the human and AI update states; in any other state, such as Win or
	/// ContinueScreen, it does nothing.
	/// </summary>
	public void DoCommitTurn()
	{
		if(Context.brawlGameplay.CheckState(BrawlGameplay.State.HumanPlayerUpdate))
		{
			Context.brawlGameplay.ChangeState(BrawlGameplay.State.AIPlayerUpdate);
		}
		else if (Context.brawlGameplay.CheckState(BrawlGameplay.State.AIPlayerUpdate))
		{
			Context.brawlGameplay.ChangeState(BrawlGameplay.State.HumanPlayerUpdate);
		}
	}

	void _OnPowerBomb(Dictionary<string, Messaging.MessageData> args)
	{
		_items_used.Add ("powerbomb");
	}


	// Update is called once per frame
	public void Update()
	{
		if (m_started == false)
		{
			if (m_startDelay > 0f)
			{
				m_startDelay -= Time.deltaTime;
			}
			else
			{
				Messaging.SendMessage("OnBrawlPreviewExit", null);
				Context.brawlGameplay.ChangeState(BrawlGameplay.State.HumanPlayerUpdate);
				m_started = true;
			}
		}
		else 
		{
			if (m_finished == false) 
			{
				// Gameplay state is advanced before the pending commit is checked, so the commit
				// sees this frame's state.
				Context.brawlGameplay.UpdateGameState();
				if (m_delayedCommitTurn && m_delayedCommitTurnCount < 1)
				{
					DoCommitTurn();
					m_delayedCommitTurn = false;
				}
				else if (m_delayedCommitTurn)
				{
					m_delayedCommitTurnCount--;
				}
			}
		}
	}
	
	/// <summary>
	/// Player units are weighted by 1.5 but counted once in the divisor. For example, one crew unit
	/// at x=2 and one enemy at x=4 give (3+4)/2 = 3.5.
	/// </summary>
	void CenterCameraOnScene()
	{
		Vector3 center;
		center = new Vector3();
		
		foreach(Unit unit in BrawlScene.units[0]) {			
			center += unit.transform.position * 1.5f;
		}
		
		foreach(Unit unit in BrawlScene.units[1]) {			
			center += unit.transform.position;
		}
		
		center /= BrawlScene.units[0].Count + BrawlScene.units[1].Count;
		
		PelvivioCamera.LookAtPositionOnPlane (center, 0, false);
		// Zoom is set to half of the maximum orthographic size.
		PelvivioCamera.ActiveCamera.orthographicSize = PelvivioCamera.MaxOrthographic/2;
	}

	public static void Resign()
	{
		BrawlInstance.Context.brawlGameplay.Resign();
	}
	
	public static void Win()
	{
		BrawlInstance.Context.brawlGameplay.Win();
	}
	
	public static bool PlayerWon { get { return BrawlInstance.Context.brawlGameplay.CheckState(BrawlGameplay.State.Win); } }
	
	public bool UnitIsMoving { get; set; }
	
	/// <summary>
	/// Advances the death tracking as a side effect. A knocked-out unit moves to the second stage
	/// once it starts waiting for death and is dropped when that wait ends, so busy covers the
	/// whole span.
	/// </summary>
	public bool UnitsBusy() {
		if(UnitWaitingForDeath != null && UnitWaitingForDeath.IsWaitingForDeath()) {
			UnitWaitingForDeath2 = UnitWaitingForDeath;
			UnitWaitingForDeath = null;
		}
		if(UnitWaitingForDeath2 != null && !UnitWaitingForDeath2.IsWaitingForDeath()) {
			UnitWaitingForDeath2 = null;
		}
		if(UnitWaitingOnHitreact != null && !UnitWaitingOnHitreact.IsInHitreact()) {
			UnitWaitingOnHitreact = null;
		}
		
		return UnitIsAttacking || BrawlInstance.UnitIsMoving || 
			InventoryControl.IsDragActive || PowerBombActive ||
			UnitWaitingForDeath != null || UnitWaitingForDeath2 != null || UnitWaitingOnHitreact != null;
	}

	/// <summary>
	/// Moves only when the unit has move actions left, the target differs from its node, the target
	/// holds no units and is reachable. The return value is true whenever these checks pass, even
	/// if MoveTo fails.
	/// </summary>
	public static bool DoMoveUnit (Unit unit, TileNode target_node)
	{
		bool clicked_on_nav = false;
		if(unit._currentMoveActions > 0 && target_node != null && target_node != unit.node && target_node.units.Count == 0 && unit.CanPathTo(target_node))
		{
			TileNode current_node = unit.node;
			//Hide AttackRange
			unit.SwitchMapLayout (unit._unitType.MoveLayout);
			if(unit.MoveTo (target_node, unit._unitType.MoveRange))
			{
				// Resets the occupancy count on the node just entered.
				target_node._turnsOccupied = 0;

				unit.SwitchMapLayout (unit._unitType.MoveLayout);
				// Hides the move-range tiles around the node the unit left.
				current_node.ShowNeighbours (unit._unitType.MoveRange, false);
				BrawlInstance.Context.brawlMarkers.HideAttackRangeMarkers ();
			}
			clicked_on_nav = true;
		}
		return clicked_on_nav;
	}
	
	public void ShowGridTapEffect(TileNode tile)
	{
		if (m_GridTapEffect != null)
			this.InstantiateObject(m_GridTapEffect, tile.transform.position, Quaternion.identity, _instantiatedObjectContainer, true);
	}
	
	/// <summary>
	/// With no tile, the effect appears at SelectedUnit, so a unit must be selected.
	/// </summary>
	public void ShowSelectionEffect(TileNode tile = null)
	{
		if (m_SelectionEffect != null)
			this.InstantiateObject(m_SelectionEffect, (tile == null ? SelectedUnit.transform.position : tile.transform.position), Quaternion.identity, _instantiatedObjectContainer, true);
	}
		
	public void ShowSelectionAttackEffect(Unit unit_clicked)
	{
		if (m_SelectionAttackEffect != null)
			this.InstantiateObject(m_SelectionAttackEffect, unit_clicked.transform.position, Quaternion.identity, _instantiatedObjectContainer, true);
	}

	public enum EventCode
	{
		BEGIN_MOVE,
		BEGIN_ATTACK,
		HITREACT,
		KNOCKED_OUT,
		ATTACKED,
		MOVETO,
		ATTACK
	}
	
	/// <summary>
	/// With a unit selected, its range tiles are hidden and it is unpicked; with none, every tile
	/// node is hidden.
	/// </summary>
	public void ClearNaviUnitSelection() 
	{
		Context.brawlMarkers.HideAttackRangeMarkers ();
		if(SelectedUnit!=null)
		{
			SelectedUnit.SwitchMapLayout (SelectedUnit._unitType.MoveLayout);
			SelectedUnit.node.ShowNeighbours (SelectedUnit._unitType.MoveRange, false);
			SelectedUnit.OnUnPicked();
			SelectedUnit = null;
		} else {
			map.ShowAllTileNodes(false);
		}
	}
	
	public void OnUnitEvent(NaviUnit navi_unit, EventCode eventCode) 
	{
		Unit unit = (Unit)navi_unit;
		
		if(eventCode == EventCode.BEGIN_ATTACK)
		{
			TotalPlayerMoves++;
			// An attack uses up all remaining moves, while a move costs one.
			unit._currentMoveActions = 0;
		}
		else if(eventCode == EventCode.BEGIN_MOVE)
		{
			TotalPlayerMoves++;
			unit.HideCharacterMarker();
			unit._currentMoveActions--;
		}
		else if(eventCode == EventCode.HITREACT)
		{
			// UnitsBusy then reports busy until this unit leaves hitreact.
			UnitWaitingOnHitreact = unit;
		}
		else if(eventCode == EventCode.ATTACK || eventCode == EventCode.MOVETO)
		{
			if(eventCode == EventCode.MOVETO && m_tut_player_move_to_offset && unit.playerSide == (int)PlayerId.PLAYER1)
			{
				m_ActiveTutorial.OnStateConditionMet();
			}
			if(eventCode == EventCode.ATTACK)
			{
				// Explosion units keep their attack flag after an ATTACK event.
				if(unit.playerSide != (int)PlayerId.EXPLOSIONS)
					unit._hasAttackMove = false;

				if(m_tut_cond_player_attack && unit.playerSide == (int)PlayerId.PLAYER1)
				{
					m_ActiveTutorial.OnStateConditionMet();
				}
				if(m_tut_cond_enemy_attack && unit.playerSide == (int)PlayerId.ENEMY)
				{
					m_ActiveTutorial.OnStateConditionMet();
				}
			}
			// On the player's turn, a unit that can still attack is reselected; otherwise gameplay
			// is told to pick the next player unit.
			if(Context.brawlGameplay.CurrentPlayerId == (int)PlayerId.PLAYER1)
			{
				if(unit._hasAttackMove)
				{
					Context.brawlGameplay.OnTileWithUnitClicked(unit, true, false);
				}
				else
				{
					Context.brawlGameplay.ForceSelectNextPlayerUnit = true;
				}
			}
			// Input is re-enabled and the attacking flag is cleared for both ATTACK and MOVETO.
			Context.brawlGameplay.InputAllowed = true;
			UnitIsAttacking = false;
		}
		else if (eventCode == EventCode.KNOCKED_OUT)
		{
			int side = unit.playerSide;
			
			// Remove from board.
			BrawlScene.units[side].Remove(unit);
			
			if(unit.playerSide == (int)PlayerId.PLAYER1)
			{
				TotalPlayerLoses++;
			}
			
			// Add to knocked out list.
			BrawlScene.knocked_out_units[side].Add(unit);
			
			unit.HideHealthBar();
			
			UnitWaitingForDeath = unit;
			
			// Only PLAYER1 and ENEMY knockouts are counted and framed by the camera; explosions
			// and obstacles are not.
			if(unit.playerSide <= (int)PlayerId.ENEMY)
			{
				_nofCharactersDestroyed[side]++;
				
				// try to focus camera on the vanquished
				PelvivioCamera.LookAtPositionOnPlane( unit.transform.position, 0, false );
			}
		}
	}

	public void OnFirstTurnStart()
	{
		Context.brawlMarkers.ShowCharacterMarkers ();
	}

	public void RemoveDeadUnits()
	{
	}

	public void CheckEnemiesToSpawn()
	{
		Context.brawlScene.CheckEnemiesToSpawn();
	}


	public void HideCharacterMarkers()
	{
		// Only the player and enemy lists are walked, so explosion and obstacle units keep their
		// markers.
		foreach (Unit unit in BrawlScene.units[0]) 
		{
			unit.HideCharacterMarker();
		}
		foreach (Unit unit in BrawlScene.units[1]) 
		{
			unit.HideCharacterMarker();
		}
	}

	public void TriggerUIAudio(string AudioEvent)
	{
		Messaging.SendMessage("on_ui_event", new UIEventArguments<string>(AudioEvent));
	}

	public void HideBrawlGUIPanel()
	{
		Context.brawlGameplay.PanelBrawl.SetActive(false);
	}

	public void ShowBrawlGUIPanel()
	{
		Context.brawlGameplay.PanelBrawl.SetActive(true);
	}

	/// <summary>
	/// OnTutorialStateChange clears all of these and then sets at most one, which matches the
	/// state's continue condition.
	/// </summary>
	public bool m_tut_cond_click_anywhere { get; set; }
	public bool m_tut_cond_select_player { get; set; }
	public bool m_tut_player_move_to_offset { get; set; }
	public bool m_tut_cond_enemy_attack { get; set; }
	public bool m_tut_cond_player_attack { get; set; }
	public bool m_tut_cond_any_hitreact { get; set; }
	public bool m_tut_block_ai_update { get; set; }

	public Vector3 m_tut_pointer_offset { get; set; }

	//
	// ITutorialGameplayObject Required Interface
	//
	public void OnTutorialStart(TutorialStateMachine tut)
	{
		Context.brawlGameplay.TutorialIsActive = true;
		m_ActiveTutorial = tut;
	}
	
	public void OnTutorialEnd()
	{
		m_ActiveTutorial = null;

		Context.brawlGameplay.TutorialIsActive = false;

		Context.brawlMarkers.HideTutorialPointer ();

		ResetTutorialParams();
	}
	
	/// <summary>
	/// The new state must be a BrawlTutorialState. The pointer sits 0.3 units above the first
	/// player unit, and further out by BrawlPlayerMovementOffset when pointing at a movement
	/// target. For example, a unit at (1,0,2) with offset (2,0,0) gives (3,0.3,2).
	/// </summary>
	public void OnTutorialStateChange(TutorialState new_state)
	{
		BrawlTutorialState state = new_state as BrawlTutorialState;
		
		m_CurrentStateCondition = state.ConditionToContinue;

		ResetTutorialParams();

		m_tut_block_ai_update = state.BrawlBlockAiUpdate;
		m_tut_pointer_offset = state.BrawlPlayerMovementOffset;

		if(state.BrawlPointAtPlayer || state.BrawlPointAtMovementOffset)
		{
			Vector3 marker_offset = new Vector3(0,0.3f,0);
			if(state.BrawlPointAtPlayer)
			{
				if(BrawlScene.units[(int)PlayerId.PLAYER1].Count > 0)
					marker_offset = marker_offset + BrawlScene.units[(int)PlayerId.PLAYER1][0].transform.position;
			}
			else if(state.BrawlPointAtMovementOffset)
			{
				marker_offset = marker_offset + BrawlScene.units[(int)PlayerId.PLAYER1][0].transform.position + state.BrawlPlayerMovementOffset;
			}
			Context.brawlMarkers.ShowTutorialPointer(marker_offset);
		}
		else
		{
			Context.brawlMarkers.HideTutorialPointer();
		}

		// Conditions not listed here leave every flag false, so no gameplay event calls
		// OnStateConditionMet.
		switch(m_CurrentStateCondition)
		{
			case TutorialStateCondition.BrawlClickAnywhere:
				m_tut_cond_click_anywhere = true;
				break;
			case TutorialStateCondition.BrawlSelectPlayer:
				m_tut_cond_select_player = true;
				break;
			case TutorialStateCondition.BrawlPlayerMoveToOffset:
				m_tut_player_move_to_offset = true;
				break;
			case TutorialStateCondition.BrawlEnemyAttack:
				m_tut_cond_enemy_attack = true;
				break;
			case TutorialStateCondition.BrawlPlayerAttack:
				m_tut_cond_player_attack = true;
				break;
			case TutorialStateCondition.BrawlAnyHitreact:
				m_tut_cond_any_hitreact = true;
				break;
		}
	}

	/// <summary>
	/// m_tut_pointer_offset is not cleared here; OnTutorialStateChange overwrites it for each new
	/// state.
	/// </summary>
	private void ResetTutorialParams()
	{
		m_tut_block_ai_update = false;
		
		m_tut_cond_click_anywhere = false;
		m_tut_cond_select_player = false;
		m_tut_player_move_to_offset = false;
		m_tut_cond_enemy_attack = false;
		m_tut_cond_player_attack = false;
		m_tut_cond_any_hitreact = false;
	}
}
