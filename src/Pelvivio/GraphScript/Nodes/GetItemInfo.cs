/*
 * Looks up an item by the id in in_item_name, writes key strings for its description and title,
 * and fires got. An unknown or missing id fires not_found instead. It mirrors GetCrewInfo but
 * reads the item table.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetItemInfo : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_got = null;

        Node.Receiver[] m_Output_not_found = null;


        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_item_name = null;

        Variable[] m_Variables_out_description = null;

        Variable[] m_Variables_out_title = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_item_name.Length == 1,
                         "GetItemInfo node must have a variable connected to in_item_name in {0}",
                          graph_context);

            // Non-string values become null through the as cast and fall through to not_found.
            string requested_id = m_Variables_in_item_name[0].GetValue(graph_context) as string;

            Item item = null;
            // A null id is rejected before the lookup, so the table is only queried with a real
            // string.
            if(requested_id == null || !Configure.Items.TryGetValue(requested_id, out item))
            {
                // On the not_found path neither output variable is written.
                FireOutput (graph_context, m_Output_not_found);
            }
            else
            {
                // Set output variables
                if (m_Variables_out_description != null && m_Variables_out_description.Length > 0)
                {
                    // An item with Id potion yields potion_description, and likewise potion_title
                    // below. The text itself is not resolved here.
                    m_Variables_out_description[0].SetValue(graph_context, (item.Id + "_description"));
                }
                
                // Each text output is optional and is skipped when unconnected.
                if (m_Variables_out_title != null && m_Variables_out_title.Length > 0)
                {
                    m_Variables_out_title[0].SetValue(graph_context, (item.Id + "_title"));
                }

                //Fire Output
                FireOutput (graph_context, m_Output_got);
            }
            
        }
    }
}
