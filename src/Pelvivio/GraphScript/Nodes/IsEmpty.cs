/*
 * Fires yes when the array in in_list has no elements and no otherwise.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsEmpty : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;

        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_list = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_list.Length == 1, 
                         "IsEmpty node requires one connection to in_list in {0}", 
                         graph_context);


            object list_object = m_Variables_in_list[0].GetValue(graph_context);
            // Anything that is not an object[] counts as zero, so null, an empty object[] and a
            // non-array value such as a string all fire yes. A two-element object[] fires no. This
            // is the same counting rule Count uses.
            int count = (list_object is object[])? ((object[])list_object).Length : 0;

            if (count == 0)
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
