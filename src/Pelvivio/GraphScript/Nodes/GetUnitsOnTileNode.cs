/*
 * Checks the tile objects in in_tile_node for units. It fires found as soon as one tile has any
 * and not_found otherwise. If out_unit_list is connected, it also receives the unit list of the
 * last tile checked.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetUnitsOnTileNode : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_found = null;

        Node.Receiver[] m_Output_not_found = null;

        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_unit_list = null;

        Variable[] m_Variables_in_tile_node = null;


        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_tile_node.Length >= 1, 
                          "GetUnitsOnTileNode node must have an object variable containing a TileNode connected to in_tile_node in {0}", 
                          graph_context);

            // Query the node
            bool has_units = false;
            
            // The loop stops at the first tile with units. With three tiles where the first is
            // empty and the second holds two units, the third is never read and found fires.
            for(int i = 0; i < m_Variables_in_tile_node.Length && !has_units; i++)
            {
                GameObject tile_graph_object = m_Variables_in_tile_node[i].GetValue(graph_context) as GameObject;
                // Objects without a TileNode component are skipped.
                TileNode tile_node = tile_graph_object.GetComponent<TileNode>();
                if(tile_node != null)
                {
                    if (m_Variables_out_unit_list != null && m_Variables_out_unit_list.Length > 0)
                    {
                        object[] unit_list = null;
                        // any units?
                        unit_list = tile_node.units.ToArray();
                        // The list is overwritten for each tile checked. When no tile has units,
                        // it ends holding the empty array of the last tile that had a TileNode.
                        m_Variables_out_unit_list[0].SetValue(graph_context, unit_list);
                        
                        has_units = unit_list.Length > 0;
                    }
                    else
                    {
                        // Without an output port, only the count is checked and no array is built.
                        has_units = tile_node.units.Count > 0;
                    }
                }
            }

            // Fire output
            FireOutput(graph_context, ((has_units)? m_Output_found : m_Output_not_found));
        }
    }
}
