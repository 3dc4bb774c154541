using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    /// <summary>
    /// Outputs the level's required crew when it has any, otherwise the player's whole roster.
    /// </summary>
    internal class GetDeployedCrewIds : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_done = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_id_list = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            // If Level is required player crew, use it, otherwise return current roster
            string[] crew_ids = (Player.CurrentLevel.RequiredPlayerCrewMembers.Count > 0 ? 
                                    Player.CurrentLevel.RequiredPlayerCrewMembers.ToArray() : 
                                    Player.CrewRoster);

            // Indexed without a check, so an output must be connected.
            m_Variables_out_id_list[0].SetValue(graph_context, crew_ids);

            // Fire Output
            FireOutput(graph_context, m_Output_done);
       }
    }
}
