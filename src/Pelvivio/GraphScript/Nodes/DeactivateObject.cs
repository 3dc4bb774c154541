/*
 * Deactivates each GameObject held by the in_object variables and fires deactivated once all are
 * handled. Objects that carry a camera are also popped from the camera stack.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class DeactivateObject : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_deactivated = null;

        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_object = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_deactivate(GraphInstance.Context graph_context)
        {
            // Deactivate Objects
            foreach(Variable variable in m_Variables_in_object)
            {
                // Values that are not GameObjects become null through the as cast and are skipped.
                GameObject game_object = variable.GetValue(graph_context) as GameObject;
                if(game_object != null)
                {
                    // A camera object is expected to be the active camera at the top of the stack.
                    // It is popped before being deactivated, so the stack and the active camera
                    // stay in step.
                    if(game_object.GetComponent<Camera>() != null)
                    {
                        Debug.Assert(PelvivioCamera.ActiveCamera == game_object.GetComponent<Camera>());
                        PelvivioCamera.CameraStack.Pop();
                    }
                    game_object.SetActive(false);
                }
            }
            
            // Fire Outputs
            FireOutput(graph_context, m_Output_deactivated);
        }
    }
}
