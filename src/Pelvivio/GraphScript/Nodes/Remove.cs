using System.Collections;
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class Remove : Node
    {
        Receiver[] m_Output_removed;
        Variable[] m_Variables_in_list;
        Variable[] m_Variables_out_list;
        Variable[] m_Variables_in_item;

        public Remove()
        {
        
        }
    
        internal void Input_remove(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_list.Length == 1, "Remove node requires one connection to in_list in {0}", graph_context);
            Debug.Assert(m_Variables_out_list.Length == 1, "Remove node requires one connection to out_list in {0}", graph_context);
            Debug.Assert(m_Variables_in_item.Length == 1, "Remove node requires one connection to in_item in {0}", graph_context);
            
            object[] in_list = (object[])m_Variables_in_list[0].GetValue(graph_context);
            object item = m_Variables_in_item[0].GetValue(graph_context);

            ArrayList out_list = new ArrayList();
            foreach (object obj in in_list)
            {
                if (!obj.Equals(item))
                {
                    out_list.Add(obj);
                }
            }

            m_Variables_out_list[0].SetValue(graph_context, out_list.ToArray());
            FireOutput(graph_context, m_Output_removed);
        }
    }
#endif // PELVIVIO_DEBUG
}
