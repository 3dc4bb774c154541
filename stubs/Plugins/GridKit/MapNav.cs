// Stand-in for the tile-grid navigation kit (MapNav): the grid container on a playfield. It gathers the TileNodes
// under it and links them as neighbours by layout from their positions.
//
// Layout conventions:
// - Tiles sit on the X/Z plane (y is ignored). The spacing is the smallest X/Z distance between two tiles; the row
//   spacing is the smallest Z difference between two rows (the same as the spacing on a square grid, spacing*0.866
//   on a grid laid out as real hexes). Grid cell of a tile: row = round((z - minZ) / rowSpacing),
//   column = floor((x - minX) / spacing + 0.25), so tiles of odd rows that sit half a tile to the right land in the
//   same column as the tile left of them.
// - Square_4: the 4 orthogonal neighbours (E, N, W, S). Square_8: those plus the 4 diagonals (NE, NW, SW, SE).
// - Hex: "odd-r" offset rows: rows run along X, rows are counted from the lowest Z, and odd rows count as shifted half
//   a tile towards +X. Neighbours of (column c, row r): (c+1, r), (c-1, r); on an even row (c, r±1) and (c-1, r±1);
//   on an odd row (c+1, r±1) and (c, r±1).
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNav : MonoBehaviour
{
	public enum TilesLayout { Hex, Square_4, Square_8 }

	// The neighbour graph that every range and path query uses; callers switch it temporarily.
	public TilesLayout tilesLayout = TilesLayout.Square_4;

	// Unity layer of the tile colliders.
	public int tilesLayer;

	TileNode[] _nodesCache;
	int _nodesVersion = -1;

	// Grid built from the tile positions, rebuilt when the tile set changes or a tile moves.
	Dictionary<long, TileNode> _cells;
	Dictionary<TileNode, int[]> _coords;
	Dictionary<TileNode, Vector3> _builtPositions;
	Dictionary<TileNode, TileNode[]>[] _links;
	int _gridVersion = -1;

	static readonly TileNode[] NoLinks = new TileNode[0];

	static readonly int[][] Square4 = { new[] { 1, 0 }, new[] { 0, 1 }, new[] { -1, 0 }, new[] { 0, -1 } };
	static readonly int[][] Square8 = { new[] { 1, 0 }, new[] { 0, 1 }, new[] { -1, 0 }, new[] { 0, -1 },
		new[] { 1, 1 }, new[] { -1, 1 }, new[] { -1, -1 }, new[] { 1, -1 } };
	static readonly int[][] HexEven = { new[] { 1, 0 }, new[] { 0, 1 }, new[] { -1, 1 }, new[] { -1, 0 }, new[] { -1, -1 }, new[] { 0, -1 } };
	static readonly int[][] HexOdd = { new[] { 1, 0 }, new[] { 1, 1 }, new[] { 0, 1 }, new[] { -1, 0 }, new[] { 0, -1 }, new[] { 1, -1 } };

	// The TileNodes under this MapNav (inactive ones included), gathered again from the children when null or stale
	// (a TileNode was added or destroyed since).
	public TileNode[] nodesCache
	{
		get
		{
			if (_nodesCache == null || _nodesVersion != TileNode.ms_Version || HasDestroyedNode())
			{
				_nodesVersion = TileNode.ms_Version;
				_nodesCache = GetComponentsInChildren<TileNode>(true);
			}
			return _nodesCache;
		}
	}

	public TileNode this[int idx]
	{
		get { return nodesCache[idx]; }
	}

	// Marks every tile as shown (a reachable target) or hidden.
	public void ShowAllTileNodes(bool show)
	{
		foreach (TileNode n in nodesCache)
		{
			if (n != null)
			{
				n.IsVisible = show;
			}
		}
	}

	bool HasDestroyedNode()
	{
		for (int i = 0; i < _nodesCache.Length; ++i)
		{
			if (_nodesCache[i] == null)
			{
				return true;
			}
		}
		return false;
	}

	// The neighbours of a tile for the current tilesLayout.
	internal TileNode[] LinksOf(TileNode tile)
	{
		if (tile == null)
		{
			return NoLinks;
		}
		EnsureGrid(tile);
		if (!_coords.ContainsKey(tile))
		{
			return NoLinks;
		}
		Dictionary<TileNode, TileNode[]> cache = _links[(int)tilesLayout];
		TileNode[] links;
		if (!cache.TryGetValue(tile, out links))
		{
			links = ComputeLinks(tile, tilesLayout);
			cache[tile] = links;
		}
		return links;
	}

	void EnsureGrid(TileNode tile)
	{
		TileNode[] nodes = nodesCache;
		bool stale = _cells == null || _gridVersion != _nodesVersion || !_coords.ContainsKey(tile);
		if (!stale)
		{
			Vector3 built = _builtPositions[tile];
			Vector3 now = tile.transform.position;
			stale = Math.Abs(built.x - now.x) > 0.001f || Math.Abs(built.z - now.z) > 0.001f;
		}
		if (stale)
		{
			BuildGrid(nodes);
		}
	}

	void BuildGrid(TileNode[] nodes)
	{
		_gridVersion = _nodesVersion;
		_cells = new Dictionary<long, TileNode>();
		_coords = new Dictionary<TileNode, int[]>();
		_builtPositions = new Dictionary<TileNode, Vector3>();
		_links = new Dictionary<TileNode, TileNode[]>[3];
		for (int i = 0; i < _links.Length; ++i)
		{
			_links[i] = new Dictionary<TileNode, TileNode[]>();
		}

		List<TileNode> tiles = new List<TileNode>();
		List<Vector3> positions = new List<Vector3>();
		foreach (TileNode n in nodes)
		{
			if (n != null)
			{
				tiles.Add(n);
				positions.Add(n.transform.position);
			}
		}
		if (tiles.Count == 0)
		{
			return;
		}

		float minX = float.MaxValue, minZ = float.MaxValue;
		float spacing = float.MaxValue, rowSpacing = float.MaxValue;
		for (int i = 0; i < positions.Count; ++i)
		{
			minX = Math.Min(minX, positions[i].x);
			minZ = Math.Min(minZ, positions[i].z);
			for (int j = i + 1; j < positions.Count; ++j)
			{
				float dx = positions[i].x - positions[j].x;
				float dz = positions[i].z - positions[j].z;
				float d = (float)Math.Sqrt(dx * dx + dz * dz);
				if (d > 0.0001f && d < spacing)
				{
					spacing = d;
				}
			}
		}
		if (spacing == float.MaxValue)
		{
			spacing = 1f;
		}
		for (int i = 0; i < positions.Count; ++i)
		{
			for (int j = i + 1; j < positions.Count; ++j)
			{
				float dz = Math.Abs(positions[i].z - positions[j].z);
				if (dz > spacing * 0.1f && dz < rowSpacing)
				{
					rowSpacing = dz;
				}
			}
		}
		if (rowSpacing == float.MaxValue)
		{
			rowSpacing = spacing;
		}

		for (int i = 0; i < tiles.Count; ++i)
		{
			int c = (int)Math.Floor((positions[i].x - minX) / spacing + 0.25f);
			int r = (int)Math.Round((positions[i].z - minZ) / rowSpacing);
			_coords[tiles[i]] = new[] { c, r };
			_builtPositions[tiles[i]] = positions[i];
			long key = Key(c, r);
			if (!_cells.ContainsKey(key))
			{
				_cells[key] = tiles[i];
			}
		}
	}

	TileNode[] ComputeLinks(TileNode tile, TilesLayout layout)
	{
		int[] cr = _coords[tile];
		int[][] offsets;
		switch (layout)
		{
			case TilesLayout.Square_8: offsets = Square8; break;
			case TilesLayout.Hex: offsets = (cr[1] % 2 == 0) ? HexEven : HexOdd; break;
			default: offsets = Square4; break;
		}
		List<TileNode> links = new List<TileNode>();
		foreach (int[] o in offsets)
		{
			TileNode n;
			if (_cells.TryGetValue(Key(cr[0] + o[0], cr[1] + o[1]), out n) && n != tile)
			{
				links.Add(n);
			}
		}
		return links.ToArray();
	}

	static long Key(int c, int r)
	{
		return ((long)c << 32) ^ (uint)r;
	}
}
