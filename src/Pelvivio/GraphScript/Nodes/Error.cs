/*
 * Reports the message stored in the node data through Debug.Assert with a false condition, then
 * fires out so the graph carries on.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Error : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_out = null;
        
        // ----------------------------------------------------------------------------------------------
        private enum Fields
        {
            ErrorText
        }

        // ----------------------------------------------------------------------------------------------
        internal void Input_in(GraphInstance.Context graph_context)
        {
            // ErrorText is the first and only node data value.
            Debug.Assert(false, "GraphScript Error Node: {0}", graph_context.GetNodeDataValues(this)[(int)Fields.ErrorText]);
            FireOutput(graph_context, m_Output_out);
        }
    }
}
