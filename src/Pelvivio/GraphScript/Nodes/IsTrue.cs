/*
 * Fires yes when the value in in_1 is true and no when it is false.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsTrue : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_1 = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_1.Length == 1, 
                          "IsTrue node must have one variable connected to in_1 in {0}", 
                          graph_context);

            // The value is unboxed as bool, so in_1 must hold a bool; null or any other type
            // throws.
            bool is_true = (bool)m_Variables_in_1[0].GetValue(graph_context);

            FireOutput(graph_context, (is_true? m_Output_yes : m_Output_no));
        }
    }
}
