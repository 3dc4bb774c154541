namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class Main : Node
    {
       Receiver[] m_Output_start;
    
        public Main()
        {

        }
    
        internal override void Tick(GraphInstance.Context graph_context)
        {
            FireOutput(graph_context, m_Output_start);
        }
    }
#endif // PELVIVIO_DEBUG
}
