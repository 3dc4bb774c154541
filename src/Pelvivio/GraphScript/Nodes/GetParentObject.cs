/*
 * Finds the parent GameObject of the object in in_object, stores it in out_parent and fires found.
 * A root object fires not_found instead. With in_object unconnected, the node reports the graph's
 * owner object.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class GetParentObject : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_found = null;

        Node.Receiver[] m_Output_not_found = null;


        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_object = null;

        Variable[] m_Variables_out_parent = null;


        // ----------------------------------------------------------------------------------------------
        internal void Input_get(GraphInstance.Context graph_context)
        {
            // If we don't have an input object then use the owner object
            if (m_Variables_in_object.Length == 0)
            {
                // This branch stores the owner itself, not the owner's parent, and always fires
                // found.
                GameObject parent_object = graph_context.OwnerGameObject;

                if(m_Variables_out_parent.Length > 0)
                {
                    m_Variables_out_parent[0].SetValue(graph_context, parent_object);
                }

                FireOutput(graph_context, m_Output_found);
                 return;
            }

            Debug.Assert(m_Variables_in_object.Length == 1, 
                         "GetParentObject node must have one variable connected to in_object in {0}", 
                         graph_context);

            // The value is cast to GameObject and its transform is read directly, so the variable
            // must hold a live GameObject.
            GameObject input_object = (GameObject)m_Variables_in_object[0].GetValue(graph_context);

            Transform parent_transform = input_object.transform.parent;

            // A root object has no parent transform, so not_found fires and out_parent is left
            // unchanged.
            if (parent_transform == null)
            {
                FireOutput(graph_context, m_Output_not_found);
            }
            else
            {
                // out_parent is optional in both branches.
                if(m_Variables_out_parent.Length > 0)
                {
                    m_Variables_out_parent[0].SetValue(graph_context, parent_transform.gameObject);
                }

                FireOutput(graph_context, m_Output_found);  
            }
        }
    }
}
