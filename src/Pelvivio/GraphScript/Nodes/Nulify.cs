using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class Nulify : Node
    {
        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;

        public Nulify()
        {
       
        }

        internal void Input_nulify(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length > 0, "Nulify node must have at least one variable connected to in_object in {0}", graph_context);

            foreach (Variable variable in m_Variables_in_object)
            {
                variable.SetValue(graph_context, null);
            }

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
