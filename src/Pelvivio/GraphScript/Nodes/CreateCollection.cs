/*
 * Puts a fresh empty object[] into every variable connected to out_new_empty_collection, then
 * fires created.
 */
using UnityEngine;

using Pelvivio;

namespace Pelvivio.GraphScript.Nodes
{
    internal class CreateCollection : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_created = null;

        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_out_new_empty_collection = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_create(GraphInstance.Context graph_context)
        {
            foreach(Variable variable in m_Variables_out_new_empty_collection)
            {
                // Each variable gets its own array instance. With no connections the loop does
                // nothing and created still fires.
                variable.SetValue (graph_context, new object[0]);
            }
            
            // Fire Outputs
            FireOutput(graph_context, m_Output_created);
        }
    }
}
