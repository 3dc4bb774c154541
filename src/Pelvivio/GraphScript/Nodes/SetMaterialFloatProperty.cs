using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetMaterialFloatProperty : Node
    {
        private enum Fields
        {
            PropertyName,
            PropertyValue,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_property_name;
        Variable[] m_Variables_in_property_value;

        public SetMaterialFloatProperty()
        {

        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetMaterialFloatProperty node must have one variable connected to in_object in {0}", graph_context);

            GameObject obj = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
            string property_name = (string)((m_Variables_in_property_name.Length > 0) ? m_Variables_in_property_name[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.PropertyName]);
            float float_value = (float)((m_Variables_in_property_value.Length > 0) ? m_Variables_in_property_value[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.PropertyValue]);

            Component[] rend = obj.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rend)
            {
                r.material.SetFloat(property_name, float_value);
            }       

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
