using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetMaterial : Node 
    {
        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_material;

        public SetMaterial()
        {
    
        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetMaterial node must have one variable connected to in_object in {0}", graph_context);
            Debug.Assert(m_Variables_in_material.Length == 1, "SetMaterial node must have one object variable containing a Material connected to in_material in {0}", graph_context);
        
            GameObject obj = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
            obj.GetComponent<Renderer>().material = (Material)m_Variables_in_material[0].GetValue(graph_context);

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
