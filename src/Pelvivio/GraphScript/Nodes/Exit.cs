/*
 * Ends a flow path: its in input does nothing and fires no output.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Exit : Node
    {
        // ----------------------------------------------------------------------------------------------
        internal void Input_in(GraphInstance.Context graph_context)
        {
        }
    }
}
