/*
 * Pluggable search strategies over Node: heuristic cost to the goal, cost of one move, and
 * neighbour generation into a caller-supplied collection.
 */
namespace Pelvivio.Search
{
	public interface HeuristicCalculator
	{
		float Calculate(Node from, Node goal);
	}
	public interface MoveCostCalculator
	{
		float Calculate(Node from, Node to);
	}
	public interface NeighbourGenerator
	{
		int GetMaximumNeighbours();
		void Generate(Node from, System.Collections.Generic.ICollection<Node> to);
	}
}
