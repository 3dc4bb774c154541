using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    /// <summary>
    /// Reads a GUI text binding value by name and fires found when it is not null.
    /// </summary>
    internal class GetGUIVariable : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_found = null;

        Node.Receiver[] m_Output_not_found = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_variable_name = null;

        Variable[] m_Variables_out_variable = null;

        // ----------------------------------------------------------------------------------------------
        private enum Fields
        {
            VariableName
        }

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            // A connected input name takes priority over the name stored on the node.
            string name = (string)((m_Variables_in_variable_name.Length > 0)
                                   ? m_Variables_in_variable_name[0].GetValue(graph_context) 
                                   : graph_context.GetNodeDataValues(this)[(int)Fields.VariableName]);

            object value = PelvivioGUIText.GetValueFromKeyDataBinding(name);
            
            // Pass the found value to the variable
            m_Variables_out_variable[0].SetValue(graph_context, value);

            // Fire Output
            FireOutput(graph_context, ((value != null)? m_Output_found : m_Output_not_found));
        }
         
        // ----------------------------------------------------------------------------------------------
    }
}
