/*
 * Walks the array in in_list, writing each element to out_current and firing iteration once per
 * element, then fires done. Both ports are asserted to have exactly one connection. The whole loop
 * runs synchronously inside one input call.
 */
using UnityEngine;

using Pelvivio;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Foreach : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_done = null;

        Node.Receiver[] m_Output_iteration = null;

        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_list = null;

        Variable[] m_Variables_out_current = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_iterate(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_list.Length == 1,
                         "Foreach node must have one variable connected to in_list in {0}",
                          graph_context);

            Debug.Assert(m_Variables_out_current.Length == 1,
                         "Foreach node must have one variable connected out_current in {0}",
                          graph_context);


            object list_object = m_Variables_in_list[0].GetValue(graph_context);
            // A null list counts as empty: no iteration fires and done fires at once. A non-null
            // value must be an object[], because the cast below throws for any other type.
            if(list_object != null)
            {
                // NOTE: Null represents an empty list as it is treated as a null object and does not support foreach
                
                object[] list = (object[])list_object;
                // Each iteration's downstream nodes run before out_current moves on. For three
                // elements, iteration fires three times and out_current ends holding the last
                // element.
                foreach (object element in list)
                {
                    m_Variables_out_current[0].SetValue(graph_context, element);
            
                    // Fire Iteration Outputs
                    FireOutput(graph_context, m_Output_iteration);
                }
            }

            // Fire Done Outputs
            FireOutput(graph_context, m_Output_done);
        }

        // ----------------------------------------------------------------------------------------------
    }
}
