/*
 * Generic A* search over Node objects, with the heuristic, neighbour generation and move cost
 * supplied by three calculators. Search seeds the queue with the start, repeatedly takes the best
 * node and expands its neighbours. Scores and parent links are written directly on the nodes, so
 * one node set can't serve two searches at once. m_OpenSet tracks the same nodes as the queue for
 * membership tests. The open and closed sets stay readable after a search through GetOpenNodes and
 * GetClosedNodes.
 */
using System;
using System.Collections.Generic;

namespace Pelvivio.Search {
  public abstract class Node : IComparable<Node> {
    internal Node m_Parent;
    internal AStar.Score m_Score = new AStar.Score(0,0); // the score for progressing from start to here
                                                         // in the search when we push something on,
                                                         // set this!

    protected Node() {
    }

    /// <summary>
    /// Null counts as smaller; otherwise ordering is left to the scores.
    /// </summary>
    public int CompareTo( Node other ) {
      if ( other == null ) {
        return 1;
      }

      return m_Score.CompareTo(other.m_Score);
    }
  }

  public class AStar {
    internal class Score : IComparable<Score> {
      internal Score( float g, float h ) {
        Set(g,h);
      }

      internal void Set( float g, float h ) {
        m_G = g;
        m_F = g+h;
      }

      internal float m_G; // best cost from start to here
      internal float m_F; // sum of g and corresponding heuristic

      /// <summary>
      /// Reversed comparison on F: a lower F returns a positive value.
      /// </summary>
      public int CompareTo( Score other ) {
        if ( other == null ) {
          return 1;
        }

        return other.m_F.CompareTo(m_F);
      }
    }

    /// <summary>
    /// Walks parent links back from the goal, then reverses. For A to B to C, it adds C then B and
    /// yields B, C, so the start is excluded. It appends rather than replaces.
    /// </summary>
    private void ReconstructPath( Node current_node, List<Node> out_path ) {
      while ( current_node.m_Parent != null ) {
        out_path.Add( current_node );
        current_node = current_node.m_Parent;
      }
      out_path.Reverse();
    }

    public Node[] GetOpenNodes() {
      Node[] open = new Node[m_OpenSet.Count];
      m_OpenSet.CopyTo(open);
      return open;
    }

    public Node[] GetClosedNodes() {
      Node[] closed = new Node[m_Closed.Count];
      m_Closed.CopyTo(closed);
      return closed;
    }

    public void Search( Node start, Node goal, List<Node> out_path ) {
      m_Open.Clear();
      m_OpenSet.Clear();
      m_Closed.Clear();

      // Preallocate neighbour memory
      int maxNeighbours = m_NeighbourGenerator.GetMaximumNeighbours();
      // The neighbour buffer is reused across searches and reallocated only when the generator's
      // maximum changes.
      if ( m_Neighbours == null || m_Neighbours.Capacity != maxNeighbours ) {
        m_Neighbours = new List<Node>(maxNeighbours);
      }

      // The start gets G 0 and F equal to its heuristic. Its null parent is what ends path
      // reconstruction.
      start.m_Score.Set(0, m_HeuristicCalculator.Calculate( start, goal ));
      start.m_Parent = null;
      m_Open.Enqueue( start );
      m_OpenSet.Add(start);

      // Caps the loop at 10000 expansions. If the cap is hit or the open set empties, the method
      // returns with no path.
      int safety = 10000;
      while ( m_OpenSet.Count != 0 && safety > 0 ) { // Open Set nonempty
        --safety;

        // a ← node in Open having the lowest f_score[] value
        Node node = m_Open.Dequeue();
        m_OpenSet.Remove(node);

        // if a = b
        if ( node == goal ) {
          // Returning here leaves the open and closed sets as they stood when the goal was
          // reached.
          ReconstructPath(goal,out_path);
          return;
        }

        m_Closed.Add(node);

        m_Neighbours.Clear();
        m_NeighbourGenerator.Generate( node, m_Neighbours );

        int neighbourCount = m_Neighbours.Count;
        for ( int i = 0; i < neighbourCount; ++i ) {
          Node neighbour = m_Neighbours[i];
          // Nodes already expanded are skipped for good.
          if ( m_Closed.Contains(neighbour) ) {
            continue;
          }
          float tentative_gScore = node.m_Score.m_G + m_MoveCostCalculator.Calculate( node, neighbour );

          // On a first visit, the score and parent come from the current node.
          if ( !m_OpenSet.Contains(neighbour) ) {
            neighbour.m_Score.Set(tentative_gScore, m_HeuristicCalculator.Calculate( neighbour, goal ));
            m_Open.Enqueue( neighbour );
            m_OpenSet.Add(neighbour);
            neighbour.m_Parent = node;
          }
          else if ( tentative_gScore < neighbour.m_Score.m_G ) {
            neighbour.m_Parent = node;
            neighbour.m_Score.Set( tentative_gScore, m_HeuristicCalculator.Calculate( neighbour, goal  ) );
            // The score changed in place, so the queue is rebuilt from the open set to order by
            // the lowered F.
            m_Open.Clear();
            foreach ( Node openNode in m_OpenSet ) {
              m_Open.Enqueue(openNode);
            }
          }
        }
      }
    }

    public AStar( HeuristicCalculator heuristic_calculator, NeighbourGenerator neighbour_generator, MoveCostCalculator move_cost_calculator ) {
      m_HeuristicCalculator = heuristic_calculator;
      m_NeighbourGenerator = neighbour_generator;
      m_MoveCostCalculator = move_cost_calculator;
    }

    HashSet<Node> m_Closed = new HashSet<Node>();
    PelvivioPriorityQueue<Node> m_Open = 
      new PelvivioPriorityQueue<Node>( 1000 );
    HashSet<Node> m_OpenSet = new HashSet<Node>();

    readonly HeuristicCalculator m_HeuristicCalculator;
    readonly NeighbourGenerator m_NeighbourGenerator;
    readonly MoveCostCalculator m_MoveCostCalculator;

    List<Node> m_Neighbours;
  }
}
