namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetVariable : Node
    {
        Receiver[] m_Output_done;
        Variable[] m_Variables_in;
        Variable[] m_Variables_out;

        public SetVariable()
        {
       
        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            m_Variables_out[0].SetValue(graph_context, m_Variables_in[0].GetValue(graph_context));
            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
