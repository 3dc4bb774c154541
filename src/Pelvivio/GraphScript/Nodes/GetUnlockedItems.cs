/*
 * Writes the player's unlocked items to out_unlocked_item_list and fires done.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetUnlockedItems : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_done = null;
        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_unlocked_item_list = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_out_unlocked_item_list.Length == 1,
                         "GetUnlockedItems node must have a variable connected to out_unlocked_item_list in {0}",
                          graph_context);

            // Whatever Player.UnlockedItems returns is stored as object[], the form Count, IsEmpty
            // and Foreach check for. Exactly one output connection is asserted, since only index 0
            // is written.
            object[] item_list = Player.UnlockedItems;

            m_Variables_out_unlocked_item_list[0].SetValue(graph_context, item_list);

            // Fire Output
            FireOutput (graph_context, m_Output_done);
        }
    }
}
