namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class Return : Node
    {
        public Return()
        {
      
        }
    
        internal void Input_in(GraphInstance.Context graph_context)
        {
            int id = (int)graph_context.GetNodeDataValues(this)[0];
            graph_context.ReturnNodesFired.Add(id);
        }
    }
#endif // PELVIVIO_DEBUG
}
