/*
 * Reports the length of the array held by the in_list variable into out_count, then fires counted.
 * Both ports are asserted to have exactly one connection.
 */
using UnityEngine;

using Pelvivio;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Count : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_counted = null;

        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_list = null;

        Variable[] m_Variables_out_count = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_count(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_list.Length == 1, 
                         "Count node requires one connection to in_list in {0}", 
                         graph_context);

            Debug.Assert(m_Variables_out_count.Length == 1,
                         "Count node requires one connection to out_count in {0}",
                          graph_context);

            // Only values that are object[] are counted; null or any other type yields 0. A
            // three-element object[] gives 3, and a string[] also counts because arrays of
            // reference types convert to object[].
            object list_object = m_Variables_in_list[0].GetValue(graph_context);
            int count = (list_object is object[])? ((object[])list_object).Length : 0;

            // The count is written before counted fires, so downstream nodes read the new value.
            m_Variables_out_count[0].SetValue(graph_context, count);

            // Fire Outputs
            FireOutput(graph_context, m_Output_counted);

        }
    }
}
