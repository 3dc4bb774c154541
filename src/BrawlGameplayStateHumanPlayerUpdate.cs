/*
 * Runs the human player's turn. On entry it makes side 0 the current player, selects that side's
 * first unit and frames it with the camera, announces the turn change and turns input on. Each
 * frame, OnUpdate either handles a pending forced selection or reads a touch, which becomes a
 * selection or a move order. The state hands over to the AI state once no player unit can still
 * attack or move. A move order clears InputAllowed, so taps are ignored until other code sets it
 * again. OnExit clears the navigation selection and resets the current side's units.
 */
using UnityEngine;

/*
 * Handles what happens when human player has control.
 * */

public class BrawlGameplayStateHumanPlayerUpdate : BrawlGameplayState, IBrawlGameplayState
{
	public BrawlGameplayStateHumanPlayerUpdate(BrawlContext c) : base(c)
	{

	}
	public void OnEnter()
	{
		// A level number of -1 gives false here, so the brawl panel is shown only when the level
		// has a real number.
		bool is_story_level = (Player.CurrentLevel.LevelNumber != -1);

		Context.brawlGameplay.PanelBrawl.SetActive(is_story_level);
		Context.brawlGameplay.PanelPreview.SetActive(false);
		Context.brawlGameplay.CurrentPlayerId = 0;

		if(BrawlScene.units[Context.brawlGameplay.CurrentPlayerId].Count > 0)
		{
			Unit firstUnit = BrawlScene.units[Context.brawlGameplay.CurrentPlayerId][0];
			Context.brawlGameplay.OnTileWithUnitClicked(firstUnit, false, false);

			float difFromPlane = PelvivioCamera.GetLookAtDifFromPlane(firstUnit.transform.position).magnitude;
			// The camera is recentred only when the unit is more than 6 units from the look-at
			// point on the plane, so a unit already near the view does not cause a jump.
			if(difFromPlane > 6.0f)
			{
				PelvivioCamera.LookAtPositionOnPlane(firstUnit.transform.position, 0.0f, false);
			}
		}

		Pelvivio.Messaging.SendMessage("OnTurnChange", new TurnChangeArguments<int>(Context.brawlGameplay.CurrentPlayerId));

		Context.brawlMarkers.ShowCharacterMarkers();
		Context.brawlGameplay.InputAllowed = true;
		Context.brawl.m_inventory.SetShopButtonEnabled(false);
		Context.brawlGameplay.ShowUI(true);

		foreach(Unit u in BrawlScene.units[0])
		{
			u.RemoveHealthRegenTimer();
		}
	}

	public void OnExit()
	{
		Context.brawl.ClearNaviUnitSelection();

		foreach(Unit u in BrawlScene.units[Context.brawlGameplay.CurrentPlayerId])
		{
			u.Reset();
		}
	}

	public void OnUpdate()
	{
		if(Context.brawlGameplay.InputAllowed)
		{
			// A forced selection uses up the whole frame, so touch input and the auto-end check
			// wait for the next update.
			if(Context.brawlGameplay.ForceSelectNextPlayerUnit)
			{
				SelectFirstPlayerUnitWithActions();
				Context.brawlGameplay.ForceSelectNextPlayerUnit = false;
			}
			else
			{
				HandleInput();
				if(CheckAutoEndTurn())
				{
					Context.brawlGameplay.ChangeState(BrawlGameplay.State.AIPlayerUpdate);
				}
			}
		}
	}

	void HandleInput()
	{
		Vector3 world_pos;
		TileNode node = null;
		bool touchDetected = Context.brawlGameplay.CheckTouchInput(out world_pos, out node, true);

		if(touchDetected)
		{
			if(node != null)
			{
				OnTileNodeClick(node);
			}
			else
			{
				OnNoTileHitClick(world_pos);
			}
		}
	}

	void OnNoTileHitClick(Vector3 pos)
	{
		// let tutorial know
		Pelvivio.Messaging.SendMessage("BrawlTileClicked", null);

		if(Context.brawl.SelectedUnit != null)
		{
			Context.brawlMarkers.ShowCharacterMarkers();
		}
	}

	void OnTileNodeClick(TileNode tile_node)
	{
		// Taps made while units are busy are dropped and send no tutorial message.
		if(Context.brawl.UnitsBusy() || tile_node == null)
		{
			return;
		}

		Context.brawl.ShowGridTapEffect(tile_node);

		// During the tutorial's move-to-offset step, tapping a unit's tile does not select that
		// unit.
		if(!Context.brawl.m_tut_player_move_to_offset)
		{
			foreach(NaviUnit nu in tile_node.units)
			{
				Context.brawlGameplay.OnTileWithUnitClicked((Unit)nu, false, false);
			}
		}

		if(!tile_node.IsVisible && tile_node.units.Count == 0)
		{
			Context.brawlMarkers.ShowCharacterMarkers();
		}

		bool CommandToMoveWasGiven = false;

		if(Context.brawl.SelectedUnit != null)
		{
			// no moving player units onto tiles that are not visible
			if(
				(Context.brawl.SelectedUnit.playerSide == 0) 
				&& !tile_node.IsVisible 
				)
			{
				return;
			}

			bool allow = true;

			if(Context.brawl.m_tut_player_move_to_offset)
			{
				Vector3 delta = tile_node.transform.position - Context.brawl.SelectedUnit.transform.position;
				// The move is allowed only if the tap lands near the tutorial's pointer offset
				// from the unit. For example, with an offset of (1,0,0) and a tile 1.2 units to
				// the right, dist is 0.2, which is within 0.3, so the move goes ahead.
				float dist = (delta - Context.brawl.m_tut_pointer_offset).magnitude;

				if(dist > 0.3f)
				{
					allow = false;
				}
			}

			if(allow)
			{
				// state condition got met
				if(Context.brawl.m_tut_cond_select_player)
				{
					Context.brawl.m_ActiveTutorial.OnStateConditionMet();
				}

				if(Brawl.DoMoveUnit(Context.brawl.SelectedUnit, tile_node))
				{
					Context.brawl.SelectedUnit.HideCharacterMarker();

					if(Context.brawlGameplay.CurrentPlayerId == 0)
					{
						Pelvivio.Messaging.SendMessage("BrawlStartMove", null);
						CommandToMoveWasGiven = true;

						Context.brawl.ShowSelectionEffect(null);
					}

					// Input stays off after an accepted move, so OnUpdate skips both input and the
					// auto-end check until InputAllowed is set again.
					Context.brawlGameplay.InputAllowed = false;
				}
			}

		}

		// no move was given
		if(!CommandToMoveWasGiven)
		{
			Pelvivio.Messaging.SendMessage("BrawlTileClicked", null);
		}
	}

	/// <summary>
	/// Returns true only when no unit is busy, side 0 has at least one unit, and CanNotAttackOrMove
	/// holds for every one of them. For example, with two units where one is exhausted and one can
	/// still move, it returns false.
	/// </summary>
	bool CheckAutoEndTurn()
	{
		if(Context.brawl.UnitsBusy())
		{
			return false;
		}

		if(BrawlScene.units[0].Count <= 0) // no player units to use
		{
			return false;
		}

		// check if any unit has actions left
		foreach(Unit u in BrawlScene.units[0])
		{
			if(!Context.brawlGameplay.CanNotAttackOrMove(u)) // if only one unit has actions left, stop checking
			{
				return false;
			}
		}

		return true;
	}

	public void SelectFirstPlayerUnitWithActions()
	{
		foreach(Unit u in BrawlScene.units[0])
		{
			// Selects the first unit in list order that has _hasAttackMove set. If no unit has it,
			// nothing is selected.
			if(u._hasAttackMove)
			{
				Context.brawlGameplay.OnTileWithUnitClicked(u, false, true);
				break;
			}
		}
	}
}
