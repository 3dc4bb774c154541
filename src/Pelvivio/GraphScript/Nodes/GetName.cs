/*
 * Copies the name of the Unity object held by in_object into out_name and fires got.
 */
using UnityEngine;
using System;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetName : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_got = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_object = null;

        Variable[] m_Variables_out_name = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, 
                          "GetName node must have a GameObject variable connected to in_object in {0}", 
                          graph_context);

            // Both ports are asserted to have exactly one connection.
            Debug.Assert(m_Variables_out_name.Length == 1,
                          "GetName node must have a string variable connected to out_name in {0}", 
                          graph_context);

            // Any UnityEngine.Object is accepted, not only GameObjects. The variable must hold
            // one, because a null or other value leaves obj null before the name is read.
            UnityEngine.Object obj = m_Variables_in_object[0].GetValue(graph_context) as UnityEngine.Object;

            m_Variables_out_name[0].SetValue(graph_context, obj.name);

            FireOutput(graph_context, m_Output_got);
        }
    }
}
