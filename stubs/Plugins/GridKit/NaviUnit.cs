// Stand-in for the tile-grid navigation kit (NaviUnit and its delegates): a unit standing on a TileNode. It finds a
// path over the tiles it can stand on (breadth-first over nodeLinks in the MapNav's current layout) and walks it tile
// by tile over frames, raising the movement events, messages and hooks that the game's Unit and Brawl listen to.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public delegate void UnitEventDelegate(NaviUnit unit, Brawl.EventCode code);

public delegate void UnitMoveToNextNodeDelegate(NaviUnit unit, Transform lookAt, float blendTime);

public class NaviUnit : MonoBehaviour
{
	public MapNav mapnav;
	public TileNode node;
	public TileNode _previousNode;

	// The tile types this unit lives on: it stands only on tiles whose mask has one of these flags.
	public TileNode.TileType tileLevel = TileNode.TileType.Normal;

	public UnitEventDelegate onUnitEvent;

	// Raised at each step of a walk with the tile the unit heads for next.
	public event UnitMoveToNextNodeDelegate OnMoveToNextNode;

	// World units per second while walking.
	const float WalkSpeed = 4f;
	// Blend time handed to OnMoveToNextNode for turning towards the next tile.
	const float TurnBlendTime = 0.1f;
	// How long a walk waits for a tile on its path that another unit occupies, before it stops where it is.
	const float MaxDelay = 1f;

	int _walkId;
	bool _walking;

	// Places an already instantiated unit object on node: takes its NaviUnit component (a Unit in the game; a plain
	// NaviUnit is added when there is none), sets its MapNav, moves it to the tile and links it with the tile.
	// Also used to re-place a unit (Unit.TeleportTo): a walk in progress ends there. A unit placed for the first time
	// has that tile as its _previousNode until it moves (Brawl revives knocked-out units there).
	public static NaviUnit InitResourceUnit(GameObject unitFab, MapNav mapnav, TileNode node)
	{
		NaviUnit unit = unitFab.GetComponent<NaviUnit>();
		if (unit == null)
		{
			unit = unitFab.AddComponent<NaviUnit>();
		}
		if (unit._previousNode == null)
		{
			unit._previousNode = node;
		}
		unit.StopWalk();
		unit.mapnav = mapnav;
		if (node != null)
		{
			unit.transform.position = node.transform.position;
		}
		unit.LinkWith(node);
		return unit;
	}

	public virtual void Init(UnitEventDelegate callback)
	{
		onUnitEvent = callback;
	}

	// Moves this unit's link to node (null unlinks), keeping TileNode.units in step.
	public void LinkWith(TileNode target)
	{
		if (node != null)
		{
			node.units.Remove(this);
		}
		node = target;
		if (target != null)
		{
			if (!target.units.Contains(this))
			{
				target.units.Add(this);
			}
			if (mapnav == null)
			{
				mapnav = target.mapnav;
			}
		}
	}

	// Free of units (its own tile is not somewhere to move to: a knockback of 0 tiles lands nowhere), of one of this
	// unit's tile types, and neither a hole nor a static obstacle.
	public bool CanStandOn(TileNode target)
	{
		if (target == null)
		{
			return false;
		}
		if ((target.tileTypeMask & tileLevel) == 0)
		{
			return false;
		}
		if ((target.tileTypeMask & (TileNode.TileType.Hole | TileNode.TileType.Obstacle)) != 0)
		{
			return false;
		}
		foreach (NaviUnit u in target.units)
		{
			if (u != null)
			{
				return false;
			}
		}
		return true;
	}

	// True when MoveTo(target, n) would start a walk for any n > 0: there is a path over tiles this unit can stand on
	// and the unit moves at all. For a Unit the path is looked for in its MoveLayout (the layout Brawl.DoMoveUnit
	// switches to before MoveTo), so that the answer agrees with that MoveTo; otherwise in the current layout.
	public bool CanPathTo(TileNode target)
	{
		Unit u = this as Unit;
		if (u == null || u._unitType == null || node == null || node.mapnav == null)
		{
			return FindPath(target) != null;
		}
		if (u._unitType.MoveRange <= 0)
		{
			return false;
		}
		MapNav nav = node.mapnav;
		MapNav.TilesLayout layout = nav.tilesLayout;
		nav.tilesLayout = u._unitType.MoveLayout;
		bool found = FindPath(target) != null;
		nav.tilesLayout = layout;
		return found;
	}

	// Finds the shortest path to target (current layout, tiles this unit can stand on) and walks at most maxMoves
	// steps of it over the next frames. False (and nothing raised) when there is no path or maxMoves < 1.
	public bool MoveTo(TileNode target, int maxMoves)
	{
		if (maxMoves < 1)
		{
			return false;
		}
		List<TileNode> path = FindPath(target);
		if (path == null)
		{
			return false;
		}
		if (path.Count > maxMoves)
		{
			path.RemoveRange(maxMoves, path.Count - maxMoves);
		}

		int id = ++_walkId;
		_walking = true;
		if (onUnitEvent != null)
		{
			onUnitEvent(this, Brawl.EventCode.BEGIN_MOVE);
		}
		Pelvivio.Messaging.SendMessage("UnitMoving");
		OnMovementStarted();
		StartCoroutine(Walk(path, id));
		return true;
	}

	protected virtual void OnMovementStarted()
	{
	}

	protected virtual void OnMovementDelayed()
	{
	}

	protected virtual void OnMovementStopped()
	{
	}

	IEnumerator Walk(List<TileNode> path, int id)
	{
		foreach (TileNode next in path)
		{
			// Another unit on the way: wait a little for it to leave, else stop here.
			float waited = 0f;
			bool delayed = false;
			while (Occupied(next))
			{
				if (!delayed)
				{
					delayed = true;
					OnMovementDelayed();
				}
				if (waited >= MaxDelay)
				{
					break;
				}
				waited += Time.deltaTime;
				yield return null;
				if (id != _walkId)
				{
					yield break;
				}
			}
			if (Occupied(next))
			{
				break;
			}

			if (OnMoveToNextNode != null)
			{
				OnMoveToNextNode(this, next.transform, TurnBlendTime);
			}
			_previousNode = node;
			LinkWith(next);

			Vector3 to = next.transform.position;
			while (true)
			{
				Vector3 delta = to - transform.position;
				float distance = delta.magnitude;
				float step = WalkSpeed * Time.deltaTime;
				if (distance <= step || distance < 0.0001f)
				{
					transform.position = to;
					break;
				}
				transform.position = transform.position + delta * (step / distance);
				yield return null;
				if (id != _walkId)
				{
					yield break;
				}
			}
		}

		_walking = false;
		// The message and MOVETO go out even if the hook throws: they unblock the battle (Brawl.UnitsBusy, input).
		try
		{
			OnMovementStopped();
		}
		finally
		{
			Pelvivio.Messaging.SendMessage("UnitStopped");
			if (onUnitEvent != null)
			{
				onUnitEvent(this, Brawl.EventCode.MOVETO);
			}
		}
	}

	// Ends a walk in progress where it is (the unit is being re-placed): stopped hook and message, no MOVETO.
	void StopWalk()
	{
		_walkId++;
		if (_walking)
		{
			_walking = false;
			try
			{
				OnMovementStopped();
			}
			finally
			{
				Pelvivio.Messaging.SendMessage("UnitStopped");
			}
		}
	}

	bool Occupied(TileNode tile)
	{
		foreach (NaviUnit u in tile.units)
		{
			if (u != null && u != this)
			{
				return true;
			}
		}
		return false;
	}

	// Breadth-first over nodeLinks from node to target through tiles this unit can stand on; the tiles after node, or
	// null when there is no path (or target is node).
	List<TileNode> FindPath(TileNode target)
	{
		if (node == null || target == null || target == node || !CanStandOn(target))
		{
			return null;
		}
		Dictionary<TileNode, TileNode> cameFrom = new Dictionary<TileNode, TileNode>();
		Queue<TileNode> queue = new Queue<TileNode>();
		cameFrom[node] = null;
		queue.Enqueue(node);
		while (queue.Count > 0)
		{
			TileNode current = queue.Dequeue();
			foreach (TileNode n in current.nodeLinks)
			{
				if (n == null || cameFrom.ContainsKey(n) || !CanStandOn(n))
				{
					continue;
				}
				cameFrom[n] = current;
				if (n == target)
				{
					List<TileNode> path = new List<TileNode>();
					for (TileNode t = target; t != node; t = cameFrom[t])
					{
						path.Add(t);
					}
					path.Reverse();
					return path;
				}
				queue.Enqueue(n);
			}
		}
		return null;
	}
}
