using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class LoadScene : Node
    {
        private enum Fields
        {
            Scene,
            Internal,
        }

        Receiver[] m_Output_loaded;
        Variable[] m_Variables_in_scene;

        public LoadScene()
        {
    
        }

        internal override void Tick(GraphInstance.Context graph_context)
        {
            AsyncOperation op = (AsyncOperation)graph_context.GetNodeDataValues(this)[(int)Fields.Internal];
            if (op.isDone)
            {
                FireOutput(graph_context, m_Output_loaded);
            }
            else
            {
                graph_context.OpenNodes.Add(this);
            }
        }
    
        internal void Input_load(GraphInstance.Context graph_context)
        {
            string scene = (string)((m_Variables_in_scene.Length > 0) ? m_Variables_in_scene[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.Scene]);
            AsyncOperation op = Pelvivio.Utils.Singleton<SceneManager>.Instance.LoadScene(scene);
            graph_context.GetNodeDataValues(this)[(int)Fields.Internal] = op;
            graph_context.OpenNodes.Add(this);
        }
    }
#endif // PELVIVIO_DEBUG
}
