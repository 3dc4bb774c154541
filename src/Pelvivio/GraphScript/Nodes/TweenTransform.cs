/*
 * Starts iTween rotation, movement or both on a GameObject, lasting the node's Time in seconds. It
 * then fires tween_started at once, without waiting for the tweens to finish.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class TweenTransform : Node
    {
        enum Fields { Time };

		// output node lists
		private Receiver[] m_Output_tween_started;

		// variable lists
		private Variable[] m_Variables_in_object;
		private Variable[] m_Variables_in_rotation;
		private Variable[] m_Variables_in_position;

        public TweenTransform() : base()
        {
        }

		internal void Input_tween(GraphInstance.Context graph_context)
		{
			Debug.Assert(m_Variables_in_object.Length == 1,
				"TweenTransform node must have one variable connected to in_object in {0}", graph_context);


			GameObject go = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
			float seconds = (float)graph_context.GetNodeDataValues(this)[(int)Fields.Time];

            // Each tween runs only when its variable is wired, and both can run together. The
            // rotation is passed as the Quaternion's Euler angles; the move uses linear easing,
            // while the rotation keeps iTween's defaults.
            if (m_Variables_in_rotation.Length > 0)
            {
		        iTween.RotateTo(go, ((Quaternion)m_Variables_in_rotation[0].GetValue(graph_context)).eulerAngles, seconds);
            }
            if (m_Variables_in_position.Length > 0)
            {
                iTween.MoveTo(go, iTween.Hash("time", seconds, "position", (Vector3)m_Variables_in_position[0].GetValue(graph_context),
                    "easetype", "linear" ));
            }

			FireOutput(graph_context, m_Output_tween_started);
		}
    }
}
