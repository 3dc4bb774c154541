/*
 * Fires yes when ModalActive.State reports a modal window open and no otherwise; the node reads no
 * variables.
 */
using UnityEngine;

using Pelvivio;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsModalWindowOpen : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;


        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            // The state is read at the moment of the call.
            bool is_a_modal_open = ModalActive.State;

            FireOutput(graph_context, ((is_a_modal_open)? m_Output_yes : m_Output_no));
        }

        // ----------------------------------------------------------------------------------------------
    }
}
