/*
 * Builds the list of crew template ids the player has not yet recruited, writes it to
 * out_locked_crew_list as an object[], then fires done.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetLockedCrew : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_done = null;
        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_locked_crew_list = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_out_locked_crew_list.Length == 1,
                         "GetLockedCrew node must have a variable connected to out_locked_crew_list in {0}",
                          graph_context);

            int unlocked_crew_count = Player.CrewCount;
            int crew_template_count = Configure.CrewTemplates.Count;
            // The array is sized from the two counts. For example, 10 templates and 4 crew members
            // give 6 slots, which the loop below fills in template key order.
            int locked_crew_count = crew_template_count - unlocked_crew_count;

            string[] locked_crew = new string[locked_crew_count];

            int locked_crew_index = 0;
            foreach(string crew_id in Configure.CrewTemplates.Keys)
            {
                // Membership is tested per id, so a template counts as locked whenever
                // IsCrewMember returns false for it.
                if(!Player.IsCrewMember(crew_id))
                {
                    locked_crew[locked_crew_index] = crew_id;
                    ++locked_crew_index;
                }
            }

            // The string[] is handed on as object[] through array covariance, so list nodes such
            // as Count, IsEmpty and Foreach accept it.
            object[] crew_list = locked_crew;
            m_Variables_out_locked_crew_list[0].SetValue(graph_context, crew_list);

            // Fire Output
            FireOutput (graph_context, m_Output_done);
        }
    }
}
