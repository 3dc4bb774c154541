using System;
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetShader : Node
    {
        private enum Fields
        {
            Name,
            DefaultColor,
        }

        private enum ColorEnum
        {
            Grey,
            Black,
            White,
            Red,
            Green,
            Blue,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_name;

        public SetShader()
        {
    
        }
    
        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetShader node must have one variable connected to in_object in {0}", graph_context);

            GameObject obj = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
            Renderer[] rends = obj.GetComponentsInChildren<Renderer>();
            string name = (string)((m_Variables_in_name.Length > 0) ? m_Variables_in_name[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.Name]);
            
            Shader shader = Shader.Find(name);
            
            // Colour
            Color default_col = Color.grey;
            int default_col_enum = (int)(graph_context.GetNodeDataValues(this)[(int)Fields.DefaultColor]);
            switch (default_col_enum) {
                case (int)ColorEnum.Black: default_col = Color.black; break;
                case (int)ColorEnum.White: default_col = Color.white; break;
                case (int)ColorEnum.Red: default_col = Color.red; break;
                case (int)ColorEnum.Green: default_col = Color.green; break;
                case (int)ColorEnum.Blue: default_col = Color.blue; break;
            }

            if (shader != null)
            {
                foreach (Renderer rd in rends)
                {
                    rd.material.shader = shader;
                    rd.material.color = default_col;
                }
            }
            else
            {
                Debug.LogWarning(String.Format("Node SetShader - {0} not found. Graph {1}", name, graph_context));
            }

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
