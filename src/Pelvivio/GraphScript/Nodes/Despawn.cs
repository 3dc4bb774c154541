/*
 * Destroys the objects held by every in_objects variable, whether a single Unity object or an
 * object[] of them. It then clears each variable to null and fires despawned.
 */
using UnityEngine;
using System;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Despawn : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Output Pin Receiver Delegates
        Node.Receiver[] m_Output_despawned = null;

        
        // ----------------------------------------------------------------------------------------------
        // Variable Connections to Ports
        Variable[] m_Variables_in_objects = null;

        // ----------------------------------------------------------------------------------------------
        internal void Input_despawn(GraphInstance.Context graph_context)
        {
            // Despawn Objects
            foreach(Variable variable in m_Variables_in_objects)
            {
                object game_object = variable.GetValue(graph_context);
                if (game_object != null)
                {
                    // This is an exact type test. Only a plain object[] takes the list path; a
                    // string[] or other array does not match, and since it is not a Unity object
                    // it is left undestroyed.
                    if (game_object.GetType() == typeof(object[]))
                    {
                        object[] object_list = (object[])game_object;
                        // Each element is cast to UnityEngine.Object, so the list must hold only
                        // Unity objects.
                        foreach (UnityEngine.Object obj in object_list)
                        {
                            // Unity carries out the destruction at the end of the current frame,
                            // not immediately.
                            UnityEngine.Object.Destroy(obj);
                        }
                    }
                    else if(game_object is UnityEngine.Object)
                    { 
                        UnityEngine.Object.Destroy((UnityEngine.Object)game_object);
                    }
                
                }
                // Clearing runs even when the value was null, so no variable keeps a reference to
                // a destroyed object.
                variable.SetValue(graph_context, null);
            }
            
            // Fire Outputs
            FireOutput(graph_context, m_Output_despawned);
        }
    }
}
