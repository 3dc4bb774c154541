/*
 * Looks up a named child of the GameObject held by in_parent_object. On success it can store the
 * child in out_found_object and fires found; otherwise it fires not_found. The name comes from a
 * connected in_name variable or, when none is connected, from the node's Name data field.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class FindChildObject : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_found = null;

        Node.Receiver[] m_Output_not_found = null;

        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_parent_object = null;

        Variable[] m_Variables_in_name = null;

        Variable[] m_Variables_out_found_object = null;

        // ----------------------------------------------------------------------------------------------
        private enum Fields
        {
            Name
        }

        // ----------------------------------------------------------------------------------------------
        internal void Input_find(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_parent_object.Length == 1, 
                          "FindChildObject node must have one variable connected to in_parent_object in {0}", 
                          graph_context);

            // The explicit cast requires the variable to hold a GameObject or null. A null value
            // only trips the assert that follows, before the transform is read.
            GameObject parent_object = (GameObject)m_Variables_in_parent_object[0].GetValue(graph_context);
            Debug.Assert(parent_object != null, 
                         "FindChildObject node must have a valid parent object specified in_parent_object in {0}",
                         graph_context);

            // A connected in_name variable takes priority over the Name field stored in node data.
            string child_name = (string)((m_Variables_in_name.Length > 0)
                                        ? m_Variables_in_name[0].GetValue(graph_context) 
                                        : graph_context.GetNodeDataValues(this)[(int)Fields.Name]);

            // The search runs on the parent's transform, so the result is a Transform and its
            // gameObject is what gets stored.
            Transform child_transform = parent_object.transform.FindChild(child_name);

            // The not_found path leaves out_found_object untouched, so it keeps whatever it held
            // before.
            if (child_transform == null)
            {
                FireOutput(graph_context, m_Output_not_found);
            }
            else
            {
                // out_found_object is optional; with no connection only found fires.
                if(m_Variables_out_found_object.Length > 0)
                {
                    m_Variables_out_found_object[0].SetValue(graph_context, child_transform.gameObject);
                }
                FireOutput(graph_context, m_Output_found);  
            }
        }
    }
}
