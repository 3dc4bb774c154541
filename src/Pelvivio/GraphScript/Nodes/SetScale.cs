using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetScale : Node
    {
        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_scale;
    
        public SetScale()
        {
        
        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_scale.Length == 1, "SetScale node must have one variable connected to in_scale in {0}", graph_context);
        
            object scale_var = m_Variables_in_scale[0].GetValue(graph_context);
            Debug.Assert(scale_var is float || scale_var is int || scale_var is Vector3, "SetScale node in_scale variable must be a float, integer or vector type {0}", graph_context);
        
            Vector3 scale = (scale_var is Vector3) ? (Vector3)scale_var : new Vector3(System.Convert.ToSingle(scale_var), System.Convert.ToSingle(scale_var), System.Convert.ToSingle(scale_var));
        
            foreach (Variable variable in m_Variables_in_object)
            {
                GameObject obj = variable.GetValue(graph_context) as GameObject;
                if (obj != null)
                {
                    obj.transform.localScale = scale;
                }
            }

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
