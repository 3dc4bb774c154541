/*
 * Reports a named loading step to PelvivioMetrics with the real time since startup in whole
 * milliseconds, then fires sent.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class TrackLoadingStep : Node
    {
        enum Fields { StepName };
        // output node lists
        private Receiver[] m_Output_sent;

        public TrackLoadingStep() : base()
        {
        }

        internal void Input_send(GraphInstance.Context graph_context)
        {
            string stepName = (string)(graph_context.GetNodeDataValues(this)[(int)Fields.StepName]);
            // The cast truncates: 12.3456 s becomes 12345 ms.
            int timeMs = (int)(Time.realtimeSinceStartup * 1000.0f);

            PelvivioMetrics.TrackLoadingStep(stepName, timeMs);

            FireOutput(graph_context, m_Output_sent);
        }
    }
}
