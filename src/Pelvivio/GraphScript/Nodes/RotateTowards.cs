using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class RotateTowards : Node
    {
        Receiver[] m_Output_rotated;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_to;

        public RotateTowards()
        {

        }

        void DoRotation(GameObject rotatee, Vector3 look_at_point)
        {
            Vector3 owner_pos = rotatee.transform.position;
            Vector3 direction = look_at_point - owner_pos;
            direction.y = 0.0f;
            Vector3 norm_dir = direction.normalized;
            rotatee.transform.rotation = Quaternion.LookRotation(norm_dir);
        }

        internal void Input_rotate(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_to.Length == 1, "RotateTowards node must have one variable connected to in_to in {0}", graph_context);
 
            // Get look at target
            object look_at_target = m_Variables_in_to[0].GetValue(graph_context);
            Vector3 look_at_point = (look_at_target is Vector3) ? (Vector3)(look_at_target) : (look_at_target is GameObject) ? ((GameObject)(look_at_target)).transform.position : Vector3.zero;
        
            // Rotate
            foreach (Variable variable in m_Variables_in_object)
            {
                object rotatee = variable.GetValue(graph_context);
                if (rotatee is object[])
                {
                    foreach (GameObject go in (object[])rotatee)
                    {
                        DoRotation(go, look_at_point);
                    }
                }
                else if (rotatee is GameObject)
                {
                    DoRotation((GameObject)rotatee, look_at_point);
                }
            }

            FireOutput(graph_context, m_Output_rotated);
        }
    }
#endif // PELVIVIO_DEBUG
}
