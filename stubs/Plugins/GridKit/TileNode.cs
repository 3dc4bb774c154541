// Stand-in for the tile-grid navigation kit (TileNode): one cell of the battle grid. Its neighbours (nodeLinks) come
// from its MapNav for the MapNav's current tilesLayout; it holds the units standing on it and answers range queries.
using System;
using System.Collections.Generic;
using UnityEngine;

public class TileNode : MonoBehaviour
{
	[Flags]
	public enum TileType
	{
		Normal = 1,
		Hole = 2,
		Obstacle = 4,
		Obstacle_Active = 8,
		Win = 16,
		Deployment_Player_Primary = 32,
		Deployment_Player_Secondary = 64,
		Deployment_Enemy = 128,
	}

	// Bumped whenever a TileNode is created or destroyed, so that MapNav gathers its nodes again.
	internal static int ms_Version;

	public TileType tileTypeMask = TileType.Normal;

	// Units standing on this tile (kept in step by NaviUnit.LinkWith).
	public List<NaviUnit> units = new List<NaviUnit>();

	// Spawn yaw in degrees, used when UseOverrideRotation is set.
	public bool UseOverrideRotation;
	public float OverrideRotation;

	// Obstacle data read by BrawlScene: the prefab to place, whether it explodes, its priming value or health.
	public GameObject _obstacle;
	public bool _explosive;
	public int _obstacleValue;
	public int _turnsOccupied;

	MapNav _mapnav;

	// Shown as a reachable target (set by ShowNeighbours and MapNav.ShowAllTileNodes).
	public bool IsVisible { get; internal set; }

	// The MapNav this tile belongs to: the nearest one up the parent chain.
	public MapNav mapnav
	{
		get
		{
			if (_mapnav == null)
			{
				Transform t = transform;
				while (t != null && _mapnav == null)
				{
					_mapnav = t.GetComponent<MapNav>();
					t = t.parent;
				}
			}
			return _mapnav;
		}
	}

	// The neighbours for the MapNav's current tilesLayout (read again after switching the layout).
	public TileNode[] nodeLinks
	{
		get
		{
			MapNav nav = mapnav;
			return nav != null ? nav.LinksOf(this) : new TileNode[0];
		}
	}

	void Awake()
	{
		ms_Version++;
	}

	void OnDestroy()
	{
		ms_Version++;
	}

	public void EnableCollider(bool enable)
	{
		Collider c = GetComponent<Collider>();
		if (c != null)
		{
			c.enabled = enable;
		}
	}

	// Breadth-first over nodeLinks (current layout), at most |radius| steps from this tile. Only tiles whose mask has
	// a flag of validNodesLayer are returned, and only they carry the spread further. The bools:
	// - checkIfUnitInWay: a tile with a unit on it is neither returned nor passed through (this tile itself excepted);
	// - includeSelf: this tile is returned too (first) when its mask has a flag of validNodesLayer;
	// - spreadOverAnyType: the spread also passes through tiles outside validNodesLayer (holes, obstacles), which
	//   are still not returned; so the radius is measured over the whole grid, as for an attack range.
	// A negative radius counts as its size. (RuleSystem passes -displacement inside `if (displacement < 0)`,
	// i.e. the pull distance as a positive number of steps.)
	public List<TileNode> GetAllInRange(int radius, TileType validNodesLayer, bool checkIfUnitInWay = true, bool includeSelf = false, bool spreadOverAnyType = false)
	{
		List<TileNode> result = new List<TileNode>();
		if (includeSelf && (tileTypeMask & validNodesLayer) != 0)
		{
			result.Add(this);
		}
		Func<TileNode, bool> enters = n => !(checkIfUnitInWay && n.units.Count > 0)
			&& (spreadOverAnyType || (n.tileTypeMask & validNodesLayer) != 0);
		foreach (KeyValuePair<TileNode, int> reached in Spread(Math.Abs(radius), enters))
		{
			if (reached.Key != this && (reached.Key.tileTypeMask & validNodesLayer) != 0)
			{
				result.Add(reached.Key);
			}
		}
		return result;
	}

	// The first unit on this tile whose tileLevel has a flag of level, or null.
	public NaviUnit GetUnitInLevel(TileType level)
	{
		foreach (NaviUnit u in units)
		{
			if (u != null && (u.tileLevel & level) != 0)
			{
				return u;
			}
		}
		return null;
	}

	// Shows or hides every tile within radius steps, whatever its type or units (used to hide a shown move range).
	public void ShowNeighbours(int radius, bool show)
	{
		foreach (TileNode n in GetAllInRange(radius, (TileType)(-1), false, false, true))
		{
			n.IsVisible = show;
		}
	}

	// Shows or hides the tiles in move range: GetAllInRange(radius, validNodesLayer, checkIfUnitInWay).
	public void ShowNeighbours(int radius, TileType validNodesLayer, bool show, bool checkIfUnitInWay)
	{
		foreach (TileNode n in GetAllInRange(radius, validNodesLayer, checkIfUnitInWay))
		{
			n.IsVisible = show;
		}
	}

	// Steps of the shortest way over nodeLinks (current layout, any tile type, units ignored); int.MaxValue when there
	// is none.
	public int TileCountTo(TileNode node)
	{
		int steps = StepsTo(node, int.MaxValue);
		return steps < 0 ? int.MaxValue : steps;
	}

	public bool IsDirectNeighbour(TileNode node)
	{
		return node != null && Array.IndexOf(nodeLinks, node) >= 0;
	}

	// Within radius steps over nodeLinks (current layout, any tile type, units ignored).
	public bool IsInRange(TileNode node, int radius)
	{
		return StepsTo(node, radius) >= 0;
	}

	// Breadth-first step count to node, or -1 when it is not within limit steps.
	int StepsTo(TileNode node, int limit)
	{
		foreach (KeyValuePair<TileNode, int> reached in Spread(limit, n => true))
		{
			if (reached.Key == node)
			{
				return reached.Value;
			}
		}
		return -1;
	}

	// Breadth-first over nodeLinks from this tile: every tile within limit steps that enters() lets in (and spreads
	// through), with its steps, in the order reached; this tile first, at 0.
	List<KeyValuePair<TileNode, int>> Spread(int limit, Func<TileNode, bool> enters)
	{
		Dictionary<TileNode, int> steps = new Dictionary<TileNode, int>();
		List<KeyValuePair<TileNode, int>> order = new List<KeyValuePair<TileNode, int>>();
		Queue<TileNode> queue = new Queue<TileNode>();
		steps[this] = 0;
		queue.Enqueue(this);
		while (queue.Count > 0)
		{
			TileNode current = queue.Dequeue();
			int d = steps[current];
			order.Add(new KeyValuePair<TileNode, int>(current, d));
			if (d >= limit)
			{
				continue;
			}
			foreach (TileNode n in current.nodeLinks)
			{
				if (n == null || steps.ContainsKey(n))
				{
					continue;
				}
				steps[n] = d + 1;
				if (enters(n))
				{
					queue.Enqueue(n);
				}
			}
		}
		return order;
	}
}
