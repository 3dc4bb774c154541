/*
 * Entry node whose Tick fires the start output whenever the graph ticks it.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Start : Node
    {
		// output node lists
		private Receiver[] m_Output_start;

        public Start() : base()
        {
        }

		internal override void Tick(GraphInstance.Context graph_context)
		{
			FireOutput(graph_context, m_Output_start);
		}
    }
}
