using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetTransform : Node
    {
        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_rotation;
        Variable[] m_Variables_in_position;
    
        public SetTransform()
        {
        
        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetTransform node must have one variable connected to in_object in {0}", graph_context);

            GameObject obj = (GameObject)m_Variables_in_object[0].GetValue(graph_context);

            if (m_Variables_in_rotation.Length > 0)
            {
                obj.transform.rotation = (Quaternion)m_Variables_in_rotation[0].GetValue(graph_context);
            }

            if (m_Variables_in_position.Length > 0)
            {
                obj.transform.position = (Vector3)m_Variables_in_position[0].GetValue(graph_context);
            }
            
            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
