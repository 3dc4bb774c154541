using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetGUILabel : Node
    {
        private enum Fields
        {
            Text,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_text;
    
        public SetGUILabel()
        {

        }
    
        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetGUILabel node must have one variable connected to in_object in {0}", graph_context);

            GameObject obj = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
            PelvivioGUIText label = obj.GetComponentInChildren<PelvivioGUIText>();
            if (label != null)
            {
                string text = (string)((m_Variables_in_text.Length > 0) ? m_Variables_in_text[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.Text]);
                label.text = text;
            }

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
