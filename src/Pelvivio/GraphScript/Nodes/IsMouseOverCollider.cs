/*
 * Fires yes when a ray from the active camera through the mouse pointer hits the collider on the
 * GameObject in in_object, and no otherwise.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class IsMouseOverCollider : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_yes = null;

        Node.Receiver[] m_Output_no = null;

        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_object = null;

        // ----------------------------------------------------------------------------------------------
        private enum Fields
        {
            Button
        }

        // ----------------------------------------------------------------------------------------------
        internal void Input_check(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1,
                         "IsMouseOverCollider node must have one variable connected to in_object in {0}",
                          graph_context);
            
            GameObject input_object = (GameObject)m_Variables_in_object[0].GetValue(graph_context);

            bool is_mouse_over_collider = false;
            // A null object, or one without a Collider, fires no without casting a ray.
            if(input_object != null)
            {
                Collider collider = input_object.GetComponent<Collider>();
                if(collider != null)
                {
                    // The ray comes from PelvivioCamera.ActiveCamera, the same camera that
                    // DeactivateObject pops from the stack.
                    Ray ray = PelvivioCamera.ActiveCamera.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hitInfo;
                    // Collider.Raycast tests this one collider only, ignoring anything in front of
                    // it, and only within 100 units along the ray.
                    is_mouse_over_collider = collider.Raycast(ray, out hitInfo, 100.0F);
                }
            }
            FireOutput(graph_context, (is_mouse_over_collider? m_Output_yes : m_Output_no)); 
        }

        // ----------------------------------------------------------------------------------------------
    }
}
