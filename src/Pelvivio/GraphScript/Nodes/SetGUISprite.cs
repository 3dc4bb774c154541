using UnityEngine.UI;
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetGUISprite : Node
    {
        private enum Fields
        {
            Name,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_name;
    
        public SetGUISprite()
        {

        }
    
        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetGUISprite node must have one variable connected to in_object in {0}", graph_context);

            GameObject obj = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
            Image image = obj.GetComponentInChildren<Image>();
            if (image != null)
            {
                string name = (string)((m_Variables_in_name.Length > 0) ? m_Variables_in_name[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.Name]);

                image.sprite = Resources.Load<Sprite>(name);
                if (image.sprite == null) {
                    Debug.LogError("Unable to find sprite " + name);
                }
            }

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
