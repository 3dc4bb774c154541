/*
 * Reports state changes to PelvivioMetrics: entering a new state ends the previous one with its
 * elapsed milliseconds and starts the new one. The current state and its switch time are static
 * fields, so every node instance in every graph shares them.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class TrackStateChange : Node
    {
        enum Fields { State };

		// output node lists
		private Receiver[] m_Output_tracked;

		// variable lists
		private Variable[] m_Variables_in_state;

        /// <summary>
        /// Stays null until the first tracked state, so the first change sends only a start and no
        /// end.
        /// </summary>
        static string ms_CurrentState = null;
        static System.DateTime ms_SwitchTime = System.DateTime.UtcNow;

        public TrackStateChange() : base()
        {
        }

		internal void Input_track(GraphInstance.Context graph_context)
		{
            string stateName = (string)(m_Variables_in_state.Length > 0 ?
                    m_Variables_in_state[0].GetValue(graph_context) :
                    graph_context.GetNodeDataValues(this)[(int)Fields.State]);
            Debug.Assert(stateName.Length > 0, "No state name specified for TrackStateChange node in {0}.", graph_context);

            // Repeating the current state sends nothing, but tracked still fires. Example: "A" and
            // then "B" 1500 ms later sends TrackStateEnd("A", 1500) and then TrackStateStart("B").
            if (ms_CurrentState != stateName)
            {
                System.DateTime switchTime = System.DateTime.UtcNow;

                if (ms_CurrentState != null)
                {
                    int millisecondsSpent = (int)switchTime.Subtract(ms_SwitchTime).TotalMilliseconds;
                    PelvivioMetrics.TrackStateEnd(ms_CurrentState, millisecondsSpent);
                }

                ms_CurrentState = stateName;
                ms_SwitchTime = switchTime;

                PelvivioMetrics.TrackStateStart(ms_CurrentState);
            }

            FireOutput(graph_context, m_Output_tracked);
		}
    }
}
