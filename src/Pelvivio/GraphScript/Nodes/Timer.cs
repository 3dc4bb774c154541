/*
 * Counts down a time in seconds and fires time_up when it runs out, or fires cancelled on request.
 * restart stores an InternalTimer in the node's data slot and adds the node to OpenNodes. Each
 * Tick then subtracts the frame time and re-adds the node until the timer completes or is
 * cancelled, at which point the slot is set to null. A restart while the timer is running only
 * resets the existing timer.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Timer : Node
    {
        enum Fields { Time, InternalTimer };

		// output node lists
		private Receiver[] m_Output_time_up;
		private Receiver[] m_Output_cancelled;

		// variable lists
		private Variable[] m_Variables_in_time;

        /// <summary>
        /// Countdown state kept in the per-context node data rather than on the node, so each graph
        /// context has its own countdown.
        /// </summary>
        class InternalTimer
        {
            float m_TimeLeft = 0.0f;
            bool m_Cancelled = false ;

            internal InternalTimer(float time)
            {
                Reset(time);
            }

            internal void Tick()
            {
                m_TimeLeft -= Time.deltaTime;
            }

            internal void Reset(float time)
            {
                m_TimeLeft = time;
                // Clearing the cancel flag means a restart after a cancel in the same frame keeps
                // the timer running.
                m_Cancelled = false;
            }

            internal void Cancel()
            {
                m_Cancelled = true;
            }

            internal bool IsComplete()
            {
                // Zero or negative counts as done, so a time of 0 completes on the first tick.
                return (m_TimeLeft <= 0.0f);
            }

            internal bool IsCancelled()
            {
                return m_Cancelled;
            }
        }

        public Timer() : base()
        {
        }

		internal override void Tick(GraphInstance.Context graph_context)
		{
            InternalTimer inner = graph_context.GetNodeDataValues(this)[(int)Fields.InternalTimer] as InternalTimer;
            Debug.Assert(inner != null, "Timer object should not be null in tick!");

            // The subtraction comes before the checks: with a time of 2.0 and 0.5 s frames,
            // IsComplete is first true on the fourth tick.
            inner.Tick();

            // When a timer is both cancelled and expired on the same tick, cancel wins and time_up
            // does not fire.
            if ( inner.IsCancelled() )
            {
                // stop ticking without firing an output
                graph_context.GetNodeDataValues(this)[(int)Fields.InternalTimer] = null;
            }
            else if (inner.IsComplete())
            {
                graph_context.GetNodeDataValues(this)[(int)Fields.InternalTimer] = null;

                // timeout output event
                FireOutput(graph_context, m_Output_time_up);
            }
            else
            {
                // still working, add back to open nodes
                graph_context.OpenNodes.Add(this);
            }
		}

        internal void Input_restart(GraphInstance.Context graph_context)
        {
            // A wired in_time variable takes precedence over the node's Time data.
            float time = m_Variables_in_time.Length > 0 ?
                    (float)m_Variables_in_time[0].GetValue(graph_context) :
                    (float)graph_context.GetNodeDataValues(this)[(int)Fields.Time];

            InternalTimer inner = graph_context.GetNodeDataValues(this)[(int)Fields.InternalTimer] as InternalTimer;
            if (inner != null)
            {
                inner.Reset(time);
            }
            else
            {
                // spin up the timer
                graph_context.GetNodeDataValues(this)[(int)Fields.InternalTimer] = new InternalTimer(time);

                // add to the open nodes list so we can tick it
                graph_context.OpenNodes.Add(this);
            }
        }

		internal void Input_cancel(GraphInstance.Context graph_context)
		{
            InternalTimer inner = graph_context.GetNodeDataValues(this)[(int)Fields.InternalTimer] as InternalTimer;
            // cancelled fires here even when no timer is running, while the node itself leaves
            // OpenNodes only on its next Tick.
            if (inner != null )
            {
                inner.Cancel(); // takes effect next tick
            }

			FireOutput(graph_context, m_Output_cancelled);
		}
    }
}
