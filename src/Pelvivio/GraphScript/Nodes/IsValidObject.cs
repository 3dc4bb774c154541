/*
 * Fires yes when in_object holds any non-null value and no when it holds null.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsValidObject : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_object = null;


        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, 
                         "IsValidObject node must have one variable connected to in_object in {0}", 
                         graph_context);

            object object_to_check = m_Variables_in_object[0].GetValue(graph_context);

            // The test runs on the object type, so it is a plain reference check that bypasses
            // UnityEngine.Object's overloaded equality. Any non-null value counts as valid, not
            // only Unity objects.
            bool is_valid_object = (object_to_check != null);

            FireOutput(graph_context, (is_valid_object? m_Output_yes : m_Output_no));
        }
    }
}
