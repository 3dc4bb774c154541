/*
 * Fires yes if the configured mouse button was pressed during the current frame and no otherwise.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsMouseButtonDown : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;

        // ----------------------------------------------------------------------------------------------
        private enum Fields
        {
            Button
        }

        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            // The Button node data value must be a boxed int. Unity numbers the buttons 0 for
            // left, 1 for right and 2 for middle.
            int button = (int)graph_context.GetNodeDataValues(this)[(int)Fields.Button];

            // GetMouseButtonDown is true only in the frame the press began, not while the button
            // is held.
            FireOutput(graph_context, (Input.GetMouseButtonDown(button)? m_Output_yes : m_Output_no)); 
        }

        // ----------------------------------------------------------------------------------------------
    }
}
