/*
 * Finds paths over the occupied tiles of one map layer. The constructor wraps each tile in a
 * NavTile that records the indices of its orthogonal and diagonal neighbours. It then wires an
 * AStar search to three helpers: a half-Manhattan heuristic, a neighbour generator filtered by
 * MoveType, and a cost of 1 per step. GetPath sets the move type on the shared generator, runs the
 * search into a reused node list, and copies the result out as layer tile indices. The list and
 * the move type are fields, so each call overwrites the previous search's state.
 */
using Pelvivio.Search;
using System.Collections.Generic;


namespace Pelvivio.Map
{
    // --------------------------------------------------
    // A NavLayer implements block movement using a tile map, where each tile has up to 8 neighbours in
    // 8 directions, e.g.

    //     NNN
    //     NTN
    //     NNN

    // where, T is the target tile, N are neighbour tiles, and all other tiles are ignored for now.
    // Most of the work is done by the search class.

    public class NavLayer
    {
        // --------------------------------------------------
        public enum MoveType
        {
            EIGHT_WAY,      // all 8 kinds of actions, all tiles
            HV_ONLY,        // horizontal and vertical moves (not diagonal ones)
            D_ONLY          // diagonal moves only
        };

        /// <summary>
        /// One NavTile per layer tile, in the same order, so an index here is also a layer tile
        /// index. Only non-empty cells have tiles, so indices are not grid positions.
        /// </summary>
        private NavTile[] m_NavTiles;

        private Map.Asset.TileMapLayer m_MapLayer;

        private NeighbourGenerator m_NeighbourGenerator;
        private DistanceToGoalHeuristic m_DistanceToGoalCalculator;
        private MoveCost m_MoveCostCalculator = new MoveCost();
        private AStar m_Search;

        /// <summary>
        /// Cleared and then filled by AStar.Search on every CalculatePath; GetPath copies the
        /// result out.
        /// </summary>
        private List<Node> m_PathOfNodes = new List<Node>(20);

        // --------------------------------------------------
        public NavLayer(Map.Asset.TileMapLayer layer)
        {
            m_MapLayer = layer;
            // The helpers must exist before AStar, which takes them in its constructor. The
            // generator keeps this NavLayer and reads m_NavTiles only during a search, so the
            // tiles can be filled after it is created.
            m_DistanceToGoalCalculator = new DistanceToGoalHeuristic(m_MapLayer);
            m_NeighbourGenerator = new NeighbourGenerator(this);
            m_Search = new AStar(m_DistanceToGoalCalculator, m_NeighbourGenerator, m_MoveCostCalculator);

            // Each NavTile scans every tile in the layer, so construction is quadratic: 1,000
            // tiles means about a million comparisons.
            m_NavTiles = new NavTile[layer.TileCount];
            for (int tile_index = 0; tile_index < layer.TileCount; tile_index++)
            {
                m_NavTiles[tile_index] = new NavTile(tile_index, layer);
            }
        }

        // --------------------------------------------------
        private void CalculatePath(int from_node, int to_node, MoveType valid_move_type)
        {
            NavTile src = m_NavTiles[from_node];
            NavTile dst = m_NavTiles[to_node];

            // The move type lives on the shared generator, so it must be set before Search runs.
            m_NeighbourGenerator.ValidMoveType = valid_move_type;
            m_PathOfNodes.Clear();
            m_Search.Search(src, dst, m_PathOfNodes);
        }

        // --------------------------------------------------
        public int[] GetPath(int from_node, int to_node, MoveType valid_move_type)
        {
            // When start equals goal, that index is returned alone without running a search.
            if (from_node == to_node)
            {
                return new int[1] { to_node };
            }

            CalculatePath(from_node, to_node, valid_move_type);         // this updates m_PathOfNodes

            // When the search leaves the list empty, the result is an empty array.
            int[] tiles = new int[m_PathOfNodes.Count];
            for (int index = 0; index < tiles.Length; index++)
            {
                tiles[index] = ((NavTile)m_PathOfNodes[index]).LayerTileIndex;
            }
            return tiles;
        }

        // -------------------------------------------------------------
        public int FindTileIndexFromMapPosition(int x, int y)
        {
            // Linear scan over shared indices. x must be the X stored on the tile, which
            // TileMapLayer has already mirrored as map_width - x - 1. The result is -1 when no
            // tile is there, such as at an empty cell.
            for (int index = 0; index < m_NavTiles.Length; index++)
            {
                Map.Asset.Tile tile = m_MapLayer[index];
                if (tile.X == x && tile.Y == y)
                {
                    return index;
                }
            }
            return -1;
        }


        // ---------------------------------------------------------------------------------

        // Custom node type for nav graphs
        public class NavTile : Node
        {
            /// <summary>
            /// This tile's index in both the layer and m_NavTiles.
            /// </summary>
            private readonly int m_TileMapIndex;

            private int m_NeighbourCountHV = 0;
            private int m_NeighbourCountD = 0;
            /// <summary>
            /// Four slots each are enough because a layer holds at most one tile per grid cell.
            /// Each tile therefore has at most 4 orthogonal and 4 diagonal tiles one step away.
            /// </summary>
            private int[] m_NeighbourTileIndicesHV = new int[4];
            private int[] m_NeighbourTileIndicesD = new int[4];

            public NavTile(int tile_map_index, Map.Asset.TileMapLayer layer)
            {
                m_TileMapIndex = tile_map_index;
                AddNeighbours(layer);
            }

            public int LayerTileIndex { get { return m_TileMapIndex; } }
            public int NeighbourCountD { get { return m_NeighbourCountD; } }
            public int NeighbourCountHV { get { return m_NeighbourCountHV; } }
            public int GetNeighbourD(int index) { return m_NeighbourTileIndicesD[index]; }
            public int GetNeighbourHV(int index) { return m_NeighbourTileIndicesHV[index]; }

            private void AddNeighbours(Map.Asset.TileMapLayer layer)
            {
                m_NeighbourCountHV = 0;
                m_NeighbourCountD = 0;

                // Look in layer for nearby tiles
                Map.Asset.Tile src_tile = layer[m_TileMapIndex];
                for (int index = 0; index < layer.TileCount; index++)
                {
                    Map.Asset.Tile dst_tile = layer[index];
                    // Reference comparison on Tile objects skips the source tile itself.
                    if (src_tile != dst_tile)
                    {
                        // Adjacency tests
                        int dy = UnityEngine.Mathf.Abs(dst_tile.Y - src_tile.Y);
                        int dx = UnityEngine.Mathf.Abs(dst_tile.X - src_tile.X);

                        // Example: from (3,3), the tile at (4,4) is diagonal, (3,4) is orthogonal,
                        // and (5,3) is ignored.
                        if (dy == 1 && dx == 1)
                        {
                            m_NeighbourTileIndicesD[m_NeighbourCountD] = index;
                            m_NeighbourCountD++;
                        }
                        else if (dy == 1 && dx == 0 || dy == 0 && dx == 1)
                        {
                            m_NeighbourTileIndicesHV[m_NeighbourCountHV] = index;
                            m_NeighbourCountHV++;
                        }
                    }
                }
            }
        }

        // -------------------------------------------------------------------------------------
        // Custom implementation of the move cost calculator. Right now, each move actions costs the same
        private class MoveCost : MoveCostCalculator
        {
            public MoveCost() : base() { }

            /// <summary>
            /// Every step costs 1, diagonal or not, so a path's cost equals its step count.
            /// </summary>
            public float Calculate(Node from, Node to) { return 1.0f; }
        }

        // -------------------------------------------------------------------------------------

        private class DistanceToGoalHeuristic : HeuristicCalculator
        {
            private Map.Asset.TileMapLayer m_Layer;

            public DistanceToGoalHeuristic(Map.Asset.TileMapLayer layer) : base()
            {
                m_Layer = layer;
            }

            // Manhattan distance
            public float Calculate(Node from, Node to)
            {
                // Both nodes are NavTiles taken from this layer's m_NavTiles.
                var from_nav_tile = from as NavTile;
                var to_nav_tile = to as NavTile;

                // Get tile coords
                Map.Asset.Tile tile_1 = m_Layer[from_nav_tile.LayerTileIndex];
                Map.Asset.Tile tile_2 = m_Layer[to_nav_tile.LayerTileIndex];
                int dx = UnityEngine.Mathf.Abs(tile_2.X - tile_1.X);
                int dy = UnityEngine.Mathf.Abs(tile_2.Y - tile_1.Y);

                float tile_width = 1.0f;
                // Half the Manhattan distance: (0,0) to (3,4) gives 3.5. With unit step costs, any
                // path needs at least max(dx, dy) steps, and max(dx, dy) is never less than (dx +
                // dy) / 2. So this estimate never exceeds the true step count for any move type.
                return (dx + dy) * (0.5f) / tile_width;
            }
        }

        // -------------------------------------------------------------------------------------
        // Custom implementation of the neighbour generator to expand the a-star search
        private class NeighbourGenerator : Search.NeighbourGenerator
        {
            private NavLayer m_NavLayer;

            /// <summary>
            /// Set by CalculatePath before each search and read by Generate.
            /// </summary>
            public MoveType ValidMoveType;

            public NeighbourGenerator(NavLayer nav_layer) : base()
            {
                m_NavLayer = nav_layer;
            }

            public int GetMaximumNeighbours()
            {
                // At most 4 orthogonal plus 4 diagonal neighbours.
                return 8;
            }

            public void Generate(Node from, ICollection<Node> to)
            {
                var from_nav_tile = from as NavTile;
                // EIGHT_WAY adds orthogonal neighbours before diagonal ones. A value outside the
                // three cases adds nothing.
                switch (ValidMoveType)
                {
                    case NavLayer.MoveType.HV_ONLY:
                        for (int index = 0; index < from_nav_tile.NeighbourCountHV; index++)
                        {
                            // Neighbour entries are tile indices, turned back into NavTiles
                            // through the outer layer's private array, which a nested class can
                            // read.
                            to.Add(m_NavLayer.m_NavTiles[from_nav_tile.GetNeighbourHV(index)]);
                        }
                        break;

                    case NavLayer.MoveType.D_ONLY:
                        for (int index = 0; index < from_nav_tile.NeighbourCountD; index++)
                        {
                            to.Add(m_NavLayer.m_NavTiles[from_nav_tile.GetNeighbourD(index)]);
                        }
                        break;

                    case NavLayer.MoveType.EIGHT_WAY:
                        for (int index = 0; index < from_nav_tile.NeighbourCountHV; index++)
                        {
                            to.Add(m_NavLayer.m_NavTiles[from_nav_tile.GetNeighbourHV(index)]);
                        }
                        for (int index = 0; index < from_nav_tile.NeighbourCountD; index++)
                        {
                            to.Add(m_NavLayer.m_NavTiles[from_nav_tile.GetNeighbourD(index)]);
                        }
                        break;
                }
            }
        }
    }
}
