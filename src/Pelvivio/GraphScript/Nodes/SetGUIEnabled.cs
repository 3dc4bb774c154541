namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetGUIEnabled : Node
    {
        private enum Fields
        {
            Enable,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_enable;
    
        public SetGUIEnabled()
        {

        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            bool enable = (bool)((m_Variables_in_enable.Length > 0) ? m_Variables_in_enable[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.Enable]);
            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
