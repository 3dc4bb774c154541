/*
 * Looks up the crew template named by in_crew_name. If it exists, the node writes text keys built
 * from the template Id to out_description and out_title, then fires got; otherwise it fires
 * not_found.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetCrewInfo : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_got = null;

        Node.Receiver[] m_Output_not_found = null;


        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_crew_name = null;

        Variable[] m_Variables_out_description = null;

        Variable[] m_Variables_out_title = null;


        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_crew_name.Length == 1,
                         "GetCrewInfo node must have a variable connected to in_crew_name in {0}",
                          graph_context);

            // The as cast turns a non-string value into null, which is handled as not found.
            string requested_id = m_Variables_in_crew_name[0].GetValue(graph_context) as string;

            CrewMemberTemplate crew_template = null;
            // A null id goes straight to not_found without a lookup. On that path neither output
            // variable is written.
            if(requested_id == null || !Configure.CrewTemplates.TryGetValue(requested_id, out crew_template))
            {
                FireOutput (graph_context, m_Output_not_found);
            }

            else
            {
                // Set output variables
                if (m_Variables_out_description != null && m_Variables_out_description.Length > 0)
                {
                    // A key is written, not the text itself: a template with Id scout gives
                    // scout_description here and scout_title below.
                    m_Variables_out_description[0].SetValue(graph_context, (crew_template.Id + "_description"));
                }
                
                if (m_Variables_out_title != null && m_Variables_out_title.Length > 0)
                {
                    m_Variables_out_title[0].SetValue(graph_context, (crew_template.Id + "_title"));
                }

                //Fire Output
                FireOutput (graph_context, m_Output_got);
            }
            
        }
    }
}
