/*
 * Interactive grid demo for the A* search. Awake builds a MapWidth by MapHeight grid of Tile
 * nodes, each with a quad instance, and points the static neighbour generator at this map. Each
 * frame, Update raycasts the mouse onto the grid. The user paints obstacles or clears tiles with
 * the mouse buttons, sets start and goal with S and G, and presses Space to run the shared AStar,
 * which colours open, closed and path tiles. Tiles are repainted from Tile.Colour, so hover and
 * ClearVisualPath show the current m_Type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Pelvivio.Search;

public class AStarTest : MonoBehaviour {
  /// <summary>
  /// Every step costs 1, whether straight or diagonal.
  /// </summary>
  private class MoveCost : MoveCostCalculator {
    public float Calculate( Node from, Node to ) {
      return 1;
    }
  }

  private class DistanceToGoalHeuristic : HeuristicCalculator {
    public float m_TileSize = 1.0f;
    /// <summary>
    /// Manhattan distance scaled by half a tile. From (2,3) to (5,7) with m_TileSize 1 this gives
    /// dx 3, dy 4 and a score of (3+4)/2 = 3.5. Both nodes must be Tiles, or the casts yield null.
    /// </summary>
    public float Calculate( Node from, Node to ) {
      Tile tile_from = from as Tile;
      Tile tile_to = to as Tile;

      float dx = Mathf.Abs( tile_to.m_X - tile_from.m_X );
      float dy = Mathf.Abs( tile_to.m_Y - tile_from.m_Y );

      float score = (dx+dy) / (2.0f * m_TileSize);

      return score;
    }
  }

  private class NeighbourGenerator : Pelvivio.Search.NeighbourGenerator {
    public AStarTest Map;

    public int GetMaximumNeighbours() {
      return 8;
    }

    /// <summary>
    /// Scans the 3x3 block around the tile, clamped to the grid edges, so a corner tile has at most
    /// 3 candidates. The tile itself and obstacles are skipped, and Map must be set before any
    /// search runs.
    /// </summary>
    public void Generate( Node from, System.Collections.Generic.ICollection<Node> to ) {
      Tile tile = from as Tile;
      int x1 = Mathf.Max(tile.m_X - 1, 0);
      int x2 = Mathf.Min(tile.m_X + 1, Map.MapWidth - 1 );
      int y1 = Mathf.Max(tile.m_Y - 1, 0 );
      int y2 = Mathf.Min(tile.m_Y + 1, Map.MapHeight - 1 );

      for ( int y = y1; y <= y2; ++y ) {
        for ( int x = x1; x <= x2; ++x ) {
          Tile next = Map.GetTile(x,y);
          if ( next != tile && next.m_Type != Tile.TileType.Obstacle ) {
            to.Add( next );
          }
        }
      }
    }
  }

  private class Tile : Node {
    public enum TileType {
      Clear,
      Obstacle,
      Start,
      Goal,
    }

    public TileType m_Type;
    public GameObject m_Tile;
    public int m_X, m_Y;

    /// <summary>
    /// The default branch only shows for values outside the enum.
    /// </summary>
    public Color Colour {
      get {
        switch ( m_Type ) {
          case TileType.Clear:
            return Color.white;
          case TileType.Goal:
            return Color.green;
          case TileType.Obstacle:
            return Color.blue;
          case TileType.Start:
            return Color.cyan;
          default:
            return Color.yellow;
        }
      }
      set {
      }
    }

    public override string ToString() {
      return string.Format("[Tile {0},{1}: Type={2} - {3}]", m_X, m_Y, m_Type, m_Score.m_F);
    }
  }

  Tile[] m_Map;
  /// <summary>
  /// Row-major lookup: (3,2) on a 40-wide map is index 2*40+3 = 83. There is no bounds check.
  /// </summary>
  private Tile GetTile(int x, int y) {
    return m_Map[y*MapWidth+x];
  }

  public int MapWidth = 40;
  public int MapHeight = 40;

  // Use this for initialization
  void Awake () {
    m_Map = new Tile[MapWidth * MapHeight];

    // The generator is static and shared, so the last instance to run Awake decides which map
    // every search uses.
    m_NeighbourGenerator.Map = this;

    // The AStar is created once and reused by every instance, since the field is static.
    if ( m_Search == null ) {
      m_Search = new AStar(
        m_DistanceToGoalCalculator,
        m_NeighbourGenerator,
        m_MoveCostCalculator
      );
    }

    GameObject quad = (GameObject)Resources.Load("SimpleQuad");

    for ( int y = 0; y < MapHeight; ++y ) {
      for ( int x = 0; x < MapWidth; ++x ) {
        Tile tile = new Tile();
        m_Map[y*MapWidth+x] = tile;

        tile.m_X = x;
        tile.m_Y = y;
        // Tile x is centred at x - MapWidth/2 + 0.5, so with 40 tiles tile 0 sits at -19.5 and the
        // grid is centred on the origin. The 90 degree X rotation lays the quad flat in the XZ
        // plane.
        tile.m_Tile = (GameObject)GameObject.Instantiate(quad, new Vector3( x - MapWidth/2.0f + 0.5f, 0,  y - MapHeight/2.0f + 0.5f ), Quaternion.Euler( new Vector3( 90, 0, 0) ) );
        tile.m_Tile.transform.parent = gameObject.transform;

        tile.m_Tile.GetComponent<Renderer>().material.color = Color.white;
      }
    }
  }

  Tile GetTileMouseOver() {
    Ray ray = Camera.main.ScreenPointToRay ( Input.mousePosition );
    RaycastHit hit_info;
    if ( Physics.Raycast( ray, out hit_info ) ) {
      // Inverts the placement from Awake. With MapWidth 40, a hit at x -19.7 gives (int)0.3 = 0.
      // This only holds while the grid sits at the world origin.
      int tile_x = (int)(hit_info.point.x + MapWidth/2.0f);
      int tile_y = (int)(hit_info.point.z + MapHeight/2.0f);
      return GetTile(tile_x,tile_y);
    }
    return null;
  }

  static NeighbourGenerator m_NeighbourGenerator = new NeighbourGenerator();
  static DistanceToGoalHeuristic m_DistanceToGoalCalculator = new DistanceToGoalHeuristic();
  static MoveCost m_MoveCostCalculator = new MoveCost();
  static AStar m_Search = null;
  /// <summary>
  /// The tile currently tinted red by hover, restored to its type colour once the mouse leaves it.
  /// </summary>
  Tile m_LastMouseOverTile;
  Tile m_Start, m_Goal;

  List<Node> m_Path = new List<Node>(500);
  /// <summary>
  /// Snapshots from the last search, kept so ClearVisualPath can repaint exactly those tiles.
  /// </summary>
  Node[] m_OpenNodes, m_ClosedNodes;

  /// <summary>
  /// Repaints every tile coloured by the last search back to its type colour, leaving start and
  /// goal as they are.
  /// </summary>
  void ClearVisualPath() {
    if ( m_OpenNodes != null ) {
      foreach ( Tile tile in m_OpenNodes ) {
        if ( tile != m_Start && tile != m_Goal ) {
          tile.m_Tile.GetComponent<Renderer>().material.color = tile.Colour;
        }
      }
    }

    if ( m_ClosedNodes != null ) {
      foreach ( Tile tile in m_ClosedNodes ) {
        if ( tile != m_Start && tile != m_Goal ) {
          tile.m_Tile.GetComponent<Renderer>().material.color = tile.Colour;
        }
      }
    }
    
    foreach ( Tile tile in m_Path ) {
      if ( tile != m_Start && tile != m_Goal ) {
        tile.m_Tile.GetComponent<Renderer>().material.color = tile.Colour;
      }
    }
  }

  // Update is called once per frame
  void Update () {
    Tile mouse_over = GetTileMouseOver();
    if ( mouse_over != null ) {
      if ( Input.GetMouseButton(0) ) {
        // Painting over the start or goal drops that reference, so a search never runs from an
        // overwritten tile.
        if ( mouse_over == m_Goal ) {
          m_Goal = null;
        }
        if ( mouse_over == m_Start ) {
          m_Start = null;
        }

        mouse_over.m_Type = Tile.TileType.Obstacle;
        mouse_over.m_Tile.GetComponent<Renderer>().material.color = mouse_over.Colour;
      }
      else if ( Input.GetMouseButton(1) ) {
        if ( mouse_over == m_Goal ) {
          m_Goal = null;
        }
        if ( mouse_over == m_Start ) {
          m_Start = null;
        }

        mouse_over.m_Type = Tile.TileType.Clear;
        mouse_over.m_Tile.GetComponent<Renderer>().material.color = mouse_over.Colour;
      }
      else {
        // Hover highlight, undone by the restore below once the mouse moves to another tile.
        mouse_over.m_Tile.GetComponent<Renderer>().material.color = Color.red;
      }

      if ( Input.GetKeyUp(KeyCode.S) ) {
        mouse_over.m_Type = Tile.TileType.Start;
        if ( mouse_over == m_Goal ) {
          m_Goal = null;
        }
        // Keeps a single start: the previous one is demoted to Clear and repainted.
        if ( m_Start != null && m_Start != mouse_over ) {
          m_Start.m_Type = Tile.TileType.Clear;
          m_Start.m_Tile.GetComponent<Renderer>().material.color = m_Start.Colour;
        }
        m_Start = mouse_over;
        m_Start.m_Tile.GetComponent<Renderer>().material.color = m_Start.Colour;
      }

      if ( Input.GetKeyUp(KeyCode.G) ) {
        mouse_over.m_Type = Tile.TileType.Goal;
        if ( mouse_over == m_Start ) {
          m_Start = null;
        }
        if ( m_Goal != null && m_Goal != mouse_over ) {
          m_Goal.m_Type = Tile.TileType.Clear;
          m_Goal.m_Tile.GetComponent<Renderer>().material.color = m_Goal.Colour;
        }
        m_Goal = mouse_over;
        m_Goal.m_Tile.GetComponent<Renderer>().material.color = m_Goal.Colour;
      }
    }

    if ( m_LastMouseOverTile != mouse_over ) {
      if ( m_LastMouseOverTile != null ) {
        m_LastMouseOverTile.m_Tile.GetComponent<Renderer>().material.color = m_LastMouseOverTile.Colour;
      }
      m_LastMouseOverTile = mouse_over;
    }

    if ( Input.GetKeyUp ( KeyCode.Escape ) ) {
      ClearVisualPath();
    }

    if ( Input.GetKeyUp( KeyCode.T ) ) {
      PelvivioPriorityQueue<int>.Test();
    }

    // Needs both endpoints. The path list is cleared first because Search appends to it and adds
    // nothing when no path is found.
    if ( Input.GetKeyUp( KeyCode.Space ) && m_Start != null && m_Goal != null ) {
			ClearVisualPath();

      m_Path.Clear();
      m_Search.Search( m_Start, m_Goal, m_Path );

      m_OpenNodes = m_Search.GetOpenNodes();
      {
        foreach ( Tile tile in m_OpenNodes ) {
          if ( tile != m_Start && tile != m_Goal ) {
            tile.m_Tile.GetComponent<Renderer>().material.color = Color.magenta;
          }
        }
      }

      m_ClosedNodes = m_Search.GetClosedNodes();
      {
        foreach ( Tile tile in m_ClosedNodes ) {
          if ( tile != m_Start && tile != m_Goal ) {
            tile.m_Tile.GetComponent<Renderer>().material.color = Color.grey;
          }
        }
      }

      // The path excludes the start tile, since reconstruction stops at the node with no parent.
      foreach ( Tile tile in m_Path ) {
        if ( tile != m_Start && tile != m_Goal ) {
          tile.m_Tile.GetComponent<Renderer>().material.color = Color.black;
        }
      }
    }
  }
}
