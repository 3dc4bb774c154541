/*
 * Reads how many of one inventory item the player has available, writes the number to
 * out_item_count, then fires done.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetInventoryItemCount : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_done = null;
        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_item_count = null;
        Variable[] m_Variables_in_item_id = null;

        // ----------------------------------------------------------------------------------------------
        private enum Fields
        {
            ItemId
        }

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            // Exactly one out_item_count connection is expected, since only index 0 is written.
            Debug.Assert(m_Variables_out_item_count.Length == 1,
                         "GetInventoryItemCount node must have a variable connected to out_item_count in {0}",
                          graph_context);

            // A connected in_item_id variable overrides the ItemId node data field. Either value
            // must be a string or null for the cast to succeed.
            string item_id = (string)((m_Variables_in_item_id.Length > 0)
                                    ? m_Variables_in_item_id[0].GetValue(graph_context) 
                                    : graph_context.GetNodeDataValues(this)[(int)Fields.ItemId]);

            // The count comes from Player.InventoryAvailableItemCount and is stored as a boxed
            // int.
            int item_count = Player.InventoryAvailableItemCount(item_id);

            m_Variables_out_item_count[0].SetValue(graph_context, item_count);

            // Fire Output
            FireOutput (graph_context, m_Output_done);
        }
    }
}
