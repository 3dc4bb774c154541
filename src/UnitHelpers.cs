/*
 * Static queries over lists of battle units (lowest health, tile type, random pick, most same-side
 * neighbours, closest free attack tile), plus turning a unit's "mesh" child to face a point. The
 * searches return null when nothing qualifies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UnitHelpers
{
	public static Unit FindWeakestUnit(List<Unit> units)
	{
		Unit weakest = null;
		int low = int.MaxValue;
		
		int n = units.Count;
		for (int i = 0; i < n; ++i) {
			Unit unit = units[i];
			
			// Strict less-than keeps the first unit on ties, and an empty list returns null.
			if (unit._unitType.Health.HealthExact < low) {
				low = unit._unitType.Health.HealthExact;
				weakest = unit;
			}
		}
			
		return weakest;
	}
	
	public static Unit FindUnitOnTileType(List<Unit> units, TileNode.TileType tile_type)
	{
		int n = units.Count;
		Unit found = null;
		for (int i = 0; i < n; ++i) {
			Unit unit = units[i];
			
			// Every bit of tile_type must be set in the node's mask, so a combined flag needs all
			// its types; the first match wins.
			if ((unit.node.tileTypeMask & tile_type) == tile_type) {
				found = unit;
				break;
			}
		}
		
		return found;
	}
	
	public static Unit GetRandomUnit(List<Unit> units)
	{
		// Unity's integer Random.Range excludes its max, so the index stays within 0..Count-1.
		return units.Count > 0 ? units[Random.Range(0, units.Count)] : null;
	}	
	
	public static Unit FindUnitWithMostNeighbouringUnits(List<Unit> units)
	{
		Unit best = null;
		int most = 0;

		int n = units.Count;
		for (int i = 0; i < n; ++i) {
			Unit unit = units[i];
			int neighbour_count = 0;
			
			for (int j = 0, m = unit.node.nodeLinks.Length; j < m; ++j) {
				TileNode node = unit.node.nodeLinks[j];
				
				// Neighbours are counted by the side of the list's first unit, not of the unit
				// being scored, and only the first unit on each linked node is checked.
				if (node != null && node.units.Count > 0 && ((Unit)node.units[0]).playerSide == units[0].playerSide) {
					neighbour_count++;
				}
			}
			
			// Because the count starts at zero and the test is strict, a list where no unit has a
			// qualifying neighbour returns null, and ties keep the earlier unit.
			if (neighbour_count > most) {
				most = neighbour_count;
				best = unit;
			}
		}
		
		return best;
	}
	
	public static void UnitLookAt(NaviUnit unit, Transform look_at_point, float blend_time = 0.1f)
	{
		if (unit is Unit && ((Unit)unit)._unitType.MoveRange == 0) {
			return;
		}
		
		if (blend_time <= 0)
		{
			Transform mesh = unit.transform.FindChild("mesh");
			
			if (mesh != null) {
				mesh.LookAt(look_at_point);
				mesh.eulerAngles = new Vector3(0, mesh.eulerAngles.y, 0);
			}
		}
		else
		{
			Transform mesh = unit.transform.FindChild("mesh");
			
			if (mesh != null) {
				// LookAt is applied and then undone only to read the target yaw. Pitch and roll
				// are zeroed, and the tween rotates from the original angles.
				Vector3 origEulerAngles = mesh.eulerAngles;
				mesh.LookAt(look_at_point);
				Vector3 destEulerAngles = new Vector3(0, mesh.eulerAngles.y, 0);
				mesh.eulerAngles = origEulerAngles;
				
				Hashtable hashTable = iTween.Hash("rotation", destEulerAngles,
					"easetype", iTween.EaseType.easeInOutSine,
					"time", blend_time);
				
				iTween.RotateTo(mesh.gameObject, hashTable);
			}
		}
	}
	
	/**
	 * Finds the closest attack range tile node from an unit to another (it is assumed they are already in attack range).
	 */
	public static TileNode GetClosestAttackRangeTileNodeFromUnitToUnit(Unit from_unit, Unit to_unit, MapNav map)
	{
		if (to_unit == null) {
			return null;
		}
		
		TileNode closest_tile = null;
		int closest_tile_count = int.MaxValue;
		
		MapNav.TilesLayout temp_layout = map.tilesLayout;
		// Tiles are gathered under the mover's move layout, and the map's previous layout is
		// restored before returning.
		from_unit.SwitchMapLayout(from_unit._unitType.MoveLayout);
		List<TileNode> tile_nodes_in_range = to_unit.node.GetAllInRange(from_unit._unitType.AttackRange, TileNode.TileType.Normal, true, false, true);
		
		int m = tile_nodes_in_range.Count;
		for (int k = 0; k < m; ++k) {
			TileNode tile = tile_nodes_in_range[k];
			
			if (tile.units.Count == 0 && from_unit.CanPathTo(tile)) {
				int tile_count = from_unit.node.TileCountTo(tile);
				
				if (tile_count < closest_tile_count) {
					closest_tile = tile;
					closest_tile_count = tile_count;
				}
			}
		}
		
		from_unit.SwitchMapLayout(temp_layout);
		return closest_tile;
	}
}
