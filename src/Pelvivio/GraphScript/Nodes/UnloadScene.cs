/*
 * Destroys the root GameObject of a scene known to SceneManager, named by in_scene or else by the
 * node's Scene data, then fires unloaded.
 */
using UnityEngine;
using Pelvivio.Utils;

namespace Pelvivio.GraphScript.Nodes
{
    internal class UnloadScene : Node
    {
        enum Fields { Scene };

		// output node lists
		private Receiver[] m_Output_unloaded;

		// variable lists
		private Variable[] m_Variables_in_scene;

        public UnloadScene() : base()
        {
        }

		internal void Input_unload(GraphInstance.Context graph_context)
		{
            string scene = (string)(m_Variables_in_scene.Length > 0 ?
                m_Variables_in_scene[0].GetValue(graph_context) :
                graph_context.GetNodeDataValues(this)[(int)Fields.Scene]);

            // An empty name or an unknown scene skips the destroy, and unloaded fires in every
            // case. GameObject.Destroy takes effect at the end of the frame, so the root still
            // exists when unloaded fires.
            if (scene.Length > 0)
            {
                GameObject scene_root = SceneManager.Instance.GetScene(scene);
                if (scene_root != null)
                {
                    GameObject.Destroy(scene_root);
                }
            }

		    FireOutput(graph_context, m_Output_unloaded);
		}
    }
}
