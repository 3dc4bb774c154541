namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal abstract class Node
    {
        internal delegate void Receiver(GraphInstance.Context graph_context);

        internal int Id;

        internal virtual void Tick(GraphInstance.Context graph_context)
        {
        }

        internal virtual void OnDestroy(GraphInstance.Context graph_context)
        {
        }

        internal void FireOutput(GraphInstance.Context graph_context, Receiver[] output) 
        {
            foreach (Receiver receiver in output)
            {
                receiver(graph_context);
            }
        }
    }
#endif // PELVIVIO_DEBUG
}
