/*
 * Converts both inputs to float and fires yes when in_1 is strictly greater than in_2, no
 * otherwise.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsGreaterThan : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_1 = null;

        Variable[] m_Variables_in_2 = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_1.Length == 1, 
                         "IsGreaterThan node must have one variable connected to in_1 in {0}", 
                         graph_context);

            Debug.Assert(m_Variables_in_2.Length == 1, 
                         "IsGreaterThan node must have one variable connected to in_2 in {0}", 
                         graph_context);

            object object_1 = m_Variables_in_1[0].GetValue(graph_context);
            object object_2 = m_Variables_in_2[0].GetValue(graph_context);

            float value_1 = 0, value_2 = 0;
            bool is_greater = false;
            // If either conversion fails, is_greater stays false, so unconvertible input fires no.
            // The second conversion is skipped when the first fails.
            if (OperatorHelpers.ObjectToFloat (object_1, out value_1) && OperatorHelpers.ObjectToFloat (object_2, out value_2))
            {
                // The comparison is strict: 3 against 2 fires yes, and 2 against 2 fires no.
                is_greater = value_1 > value_2;
            }
        
            FireOutput(graph_context, ((is_greater)? m_Output_yes : m_Output_no));
        }

        // ----------------------------------------------------------------------------------------------
    }
}
