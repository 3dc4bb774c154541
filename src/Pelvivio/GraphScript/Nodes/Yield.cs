/*
 * Delays its output: yield adds the node to OpenNodes, and the next Tick fires yielded without
 * re-adding it, unlike Timer's unfinished case.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
	internal class Yield : Node
	{
		// output node lists
		private Receiver[] m_Output_yielded;

		public Yield() : base()
		{
		}

		internal override void Tick(GraphInstance.Context graph_context)
		{
			FireOutput(graph_context, m_Output_yielded);
		}

		internal void Input_yield(GraphInstance.Context graph_context)
		{
			graph_context.OpenNodes.Add(this);
		}
	}
}
