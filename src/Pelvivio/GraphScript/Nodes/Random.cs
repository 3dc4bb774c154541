/*
 * Draws a random float between a minimum and a maximum, writes it to the variable wired to
 * out_value, then fires m_Output_out.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Random : Node
    {
        private enum Fields
        {
            Min,
            Max,
        }

        Receiver[] m_Output_out;
        Variable[] m_Variables_in_min;
        Variable[] m_Variables_in_max;
        Variable[] m_Variables_out_value;

        public Random()
        {

        }

        internal void Input_in(GraphInstance.Context graph_context)
        {
            // Each bound comes from the first wired variable if there is one, otherwise from the
            // node's stored Min or Max. ObjectToFloat turns an int 3 into 3.0f, and any other type
            // logs an error and yields NaN.
            float rand_min = OperatorHelpers.ObjectToFloat((m_Variables_in_min.Length == 0) ? graph_context.GetNodeDataValues(this)[(int)Fields.Min] : m_Variables_in_min[0].GetValue(graph_context));
            float rand_max = OperatorHelpers.ObjectToFloat((m_Variables_in_max.Length == 0) ? graph_context.GetNodeDataValues(this)[(int)Fields.Max] : m_Variables_in_max[0].GetValue(graph_context));

            // This call is fully qualified because this class is itself named Random.
            float rand_val = UnityEngine.Random.Range(rand_min, rand_max);

            Debug.Assert(m_Variables_out_value.Length == 1, "Random node must have a float variable connected to out_value in " + graph_context);
            m_Variables_out_value[0].SetValue(graph_context, rand_val);

            FireOutput(graph_context, m_Output_out);
        }
    }
}
