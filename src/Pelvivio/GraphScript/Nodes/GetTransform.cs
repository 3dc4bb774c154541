/*
 * Reads the world-space rotation and position of the GameObject in in_object into the optional
 * out_rotation and out_position variables, then fires got.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetTransform : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_got = null;

        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_object = null;

        Variable[] m_Variables_out_rotation = null;

        Variable[] m_Variables_out_position = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, 
                         "GetTransform node must have one variable connected to in_object in {0}", 
                         graph_context);

            // The value must be a GameObject; it is cast and its transform is read without a null
            // test.
            GameObject game_object = (GameObject)m_Variables_in_object[0].GetValue(graph_context);

            // Transform.rotation and Transform.position are in world space, not relative to the
            // parent. Both are structs, so the stored values do not follow later movement.
            Quaternion rotation = game_object.transform.rotation;
            Vector3 position = game_object.transform.position;

            // Each output is written only when it is connected.
            if (m_Variables_out_rotation.Length > 0) 
            {
                m_Variables_out_rotation[0].SetValue(graph_context, rotation);
            }

            if(m_Variables_out_position.Length > 0)
            {
                m_Variables_out_position[0].SetValue(graph_context, position);
            }

            FireOutput(graph_context, m_Output_got);
        }
    }
}
