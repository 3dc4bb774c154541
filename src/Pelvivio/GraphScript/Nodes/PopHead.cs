namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class PopHead : Node
    {
        Receiver[] m_Output_popped;
        Receiver[] m_Output_empty;

        Variable[] m_Variables_in_list;
        Variable[] m_Variables_out_list;
        Variable[] m_Variables_out_item;

        public PopHead()
        {

        }
    
        internal void Input_pop(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_list.Length == 1, "PopHead node requires one connection to in_list in {0}", graph_context);
            Debug.Assert(m_Variables_out_list.Length == 1, "PopHead node requires one connection to out_list in {0}", graph_context);
            Debug.Assert(m_Variables_out_item.Length == 1, "PopHead node requires one connection to out_item in {0}", graph_context);
            
            object[] list = (object[])m_Variables_in_list[0].GetValue(graph_context);
            
            bool has_head = (list != null) && (list.Length > 0);
            if (has_head)
            {
                object[] new_list = new object[list.Length - 1];
                for (int i=1; i < list.Length; ++i)
                {
                    new_list[i - 1] = list[i];
                }
                          
                m_Variables_out_item[0].SetValue(graph_context, list[0]);
                m_Variables_out_list[0].SetValue(graph_context, new_list);

                FireOutput(graph_context, m_Output_popped);
            }
            else
            {
                FireOutput(graph_context, m_Output_empty); 
            }
        }
    }
#endif // PELVIVIO_DEBUG
}
