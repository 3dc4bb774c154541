/*
 * Compares the values of in_1 and in_2, firing yes when they are equal and no otherwise.
 */
using UnityEngine;
using System;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsEqual : Node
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
                         "IsEqual node must have one variable connected to in_1 in {0}", 
                         graph_context);

            Debug.Assert(m_Variables_in_2.Length == 1, 
                          "IsEqual node must have one variable connected to in_2 in {0}", 
                          graph_context);

            object object_1 = m_Variables_in_1[0].GetValue(graph_context);
            object object_2 = m_Variables_in_2[0].GetValue(graph_context);
            // Two nulls are equal, and null against a value is unequal in either order. Otherwise
            // object_1's Equals decides, so boxed values must share a type: an int 1 and a float
            // 1.0 fire no, while two strings with the same text fire yes.
            if ( (object_1 == null && object_2 == null) || (object_1 != null && object_1.Equals (object_2)))
            {
                FireOutput(graph_context, m_Output_yes);
            }
            else 
            {
                FireOutput(graph_context, m_Output_no);
            }
        }

        // ----------------------------------------------------------------------------------------------
    }
}
