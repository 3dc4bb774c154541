using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Builds one Action per attack by running the rule steps in a fixed order; see ApplyRules for that
/// order.
/// </summary>
public class RuleSystem {
	///////////////////////
	// Helpers
	private static TileNode _addSpreadUnit(ref List<Unit> list, TileNode t, int playerSide) {
		// Only the first unit on a tile is considered, so a stacked unit is never spread to.
		if (t != null && t.units.Count > 0) {
			Unit u = (Unit)t.units[0];
			// all units spreaded should be part of the same faction
			if (u.playerSide == playerSide && !list.Contains(u) && !u.IsInHole()) {
				list.Add(u);
				return t;
			}
		}
		return null;
	}
	
	/////////////////////
	// Damage types
	private static void SPREAD(ref Action action, Unit spreader, Unit spread_from) {
		// The defender is always the first entry in action.units, whatever the spread does.
		action.units.Add(spread_from);

		// if it is an arcanist
		if (spreader._unitType.AttackChain > 0 && action.units.Count <= 1 && action.displacementNode == null) { // first spread is next or chain types
		
			TileNode start = null;
			// initial spread
			foreach (TileNode n in spread_from.node.nodeLinks) {
				// start keeps only the last neighbour's result, so a later link without a valid
				// unit resets it to null even if an earlier one matched.
				start = _addSpreadUnit(ref action.units, n, spread_from.playerSide);
			}			

			// chain
			if ((spreader._unitType.AttackChain - 1) > 0 && start != null) { // first chained spread
				// Each pass extends the chain from the last tile found; it stops early once no
				// neighbour of that tile yields a unit.
				for (int i = (spreader._unitType.AttackChain - 1); i > 0 && start != null; i--) {
					foreach (TileNode n in start.nodeLinks) {
						start = _addSpreadUnit(ref action.units, n, spread_from.playerSide);
					}
				}
			}	
			
			// finish spread actions
			action.spreadChain = action.units.Count > 1;
			
		}
	}
	
	private static Action ATTACK_DAMAGE(Unit aggressor) {
		return new Action() {
			physicalAction = aggressor._unitType.AttackDamage, 
			aggressor = aggressor.name.ToLower(),
			aggressorUnit = aggressor,
			electricalAction = aggressor._unitType.ElAttackDamage,
		};
	}
	
	private static void ATTACK_EFFECT(ref Action attack, Unit aggressor, Unit defender) {
		//apply actual attack effect
		if (aggressor.node != null && 
			defender.node != null && 
		    defender.node.IsDirectNeighbour(aggressor.node)) {
			// facing each others
			if (aggressor.transform.position.x > defender.transform.position.x
				&& aggressor.playerSide == (int)Brawl.PlayerId.PLAYER1) {
				// no apparent need to add any more effects
			}
			
		} else {
			// not facing each others
		}
	}
	private static void TIMED_EFFECT(ref Action attack, Unit aggressor) {
	}

	
	// This algorithm probably needs tweakings
	private static TileNode _getNode(TileNode from, TileNode to,
	                          float x, float z,
	                          int displacement) {		

		// If our displacement is negative, we should expect to go in a line away from the target
		if (displacement < 0) {
			// change layout
			MapNav.TilesLayout c_layout = from.mapnav.tilesLayout;
			// The layout is swapped to Square_8 so range lookups include diagonals, and it is
			// restored before returning.
			from.mapnav.tilesLayout = MapNav.TilesLayout.Square_8;

			// We could have issues if we don't have a node that is exactly in a straight line (Square_8 has issues)
			TileNode dest_tile = null;
			// When the attacker is a direct link of the defender, no tile is searched and null is
			// returned, so there is no pull.
			if (!from.nodeLinks.Contains(to)) {
				List<TileNode> targets = from.GetAllInRange(-displacement, TileNode.TileType.Normal);
				targets.AddRange(from.GetAllInRange(-displacement, TileNode.TileType.Hole, false));
				// Throws if neither range query returns a tile; targets[0] is taken even if it is
				// occupied.
				dest_tile = targets[0];
				for (int i=1; i<targets.Count; ++i) {
					float cur_dist = (dest_tile.transform.position - to.transform.position).sqrMagnitude;
					float new_dist = (targets[i].transform.position - to.transform.position).sqrMagnitude;
					// Hole tiles count as usable even when occupied, so a pull can drop a unit
					// into a hole.
					bool can_use_it = targets[i].units.Count == 0 || (targets[i].tileTypeMask & TileNode.TileType.Hole) == TileNode.TileType.Hole;
					if (can_use_it && new_dist < cur_dist) {
						dest_tile = targets[i];	
					}
				}
			}
						
			// return to before
			from.mapnav.tilesLayout = c_layout;
			return dest_tile;
		}
		
		Vector3 shifted_pos = new Vector3(from.transform.position.x + x, from.transform.position.y, from.transform.position.z + z);
		// The ray starts 100 units below the shifted point and casts upward for 500, so it hits
		// the tile collider whatever the tile height.
		shifted_pos.y -= 100;
		RaycastHit hit;
		if (Physics.Raycast(shifted_pos, Vector3.up, out hit, 500)) {
			return hit.collider.GetComponent<TileNode>();
		}
		return null;
	}
	
	private static void POSITIONAL_ATTACK(ref Action attack, Unit aggressor, Unit defender) {		
		Vector3 apos = aggressor.transform.position;
		Vector3 dpos = defender.transform.position;
	
		float dsp = aggressor._unitType.AttackDisplacement;
	
		TileNode dest_tile = null;
		// A gap under 0.5 counts as the same column, so there is no shift on that axis. For
		// example, with a displacement of 1 and the defender 2 to the right, the shift is +1.
		float xshift = Mathf.Abs(apos.x - dpos.x) < 0.5 ? 0 : (dpos.x > apos.x ? dsp : -dsp);
		float zshift = Mathf.Abs(apos.z - dpos.z) < 0.5 ? 0 : (dpos.z > apos.z ? dsp : -dsp);
		dest_tile = _getNode(defender.node, aggressor.node,
		                            xshift, zshift, 
		                            aggressor._unitType.AttackDisplacement);
		// A blocked landing tile leaves displacementNode null, and the attack then has no
		// knockback.
		if (dest_tile != null && (defender.CanStandOn(dest_tile) || (dest_tile.tileTypeMask & TileNode.TileType.Hole) == TileNode.TileType.Hole )) { 
			attack.displacementNode = dest_tile;
		}
		
	}
		

	
	
	// Method of describing an action
	public class Action {
		public float physicalAction;
		public float physicalTime;
		public string aggressor;
		public Unit aggressorUnit;
		public float electricalAction;
		public float electicalTime;
		public TileNode displacementNode;
		public bool spreadChain;
		public List<Unit> units = new List<Unit>();
	}
	
	/////////////////////////
	// Applies the rules to both attacker and defender
	public static Action ApplyRules(Unit aggressor, Unit defender, bool explosion = false) {		
			// Returns null when the attack is not allowed, so callers must check for it.
			if (aggressor.CanAttack(defender, explosion)) {
				Action a = ATTACK_DAMAGE(aggressor);				
				ATTACK_EFFECT(ref a, aggressor, defender);
				TIMED_EFFECT(ref a, aggressor);
				// Displacement must be settled before SPREAD, because any displacement turns
				// spreading off.
				POSITIONAL_ATTACK(ref a, aggressor, defender);
				SPREAD(ref a, aggressor, defender);
				if (!explosion) {
					// Explosions skip the shield reduction.
					MITIGATE_DAMAGE(ref a, defender);
				}
				return a;
			}
		return null;
	}
	
	private static void MITIGATE_DAMAGE(ref Action attack, Unit defender) {
		if (attack.physicalAction != 0 && defender._unitType.PhysicalShield != 0) {
		    // The result can go negative if the shield is larger than the damage, since it is not
		    // clamped.
		    attack.physicalAction -= defender._unitType.PhysicalShield;
		}
	}
}
