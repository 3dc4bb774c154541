/*
 * Writes the player's current crew roster to out_unlocked_crew_list and fires done.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetUnlockedCrew : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_done = null;
        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_unlocked_crew_list = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_out_unlocked_crew_list.Length == 1,
                         "GetUnlockedCrew node must have a variable connected to out_unlocked_crew_list in {0}",
                          graph_context);

            // The roster is assigned as object[]; a string[] converts through array covariance,
            // which lets Count, IsEmpty and Foreach handle it.
            object[] crew_list = Player.CrewRoster;

            m_Variables_out_unlocked_crew_list[0].SetValue(graph_context, crew_list);

            // Fire Output
            FireOutput (graph_context, m_Output_done);
        }
    }
}
