using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetGraphScript : Node
    {
        private enum Fields
        {
            Graph,
            ManualUpdate,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_object;
    
        public SetGraphScript()
        {

        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "SetGraphScript node must have one variable connected to in_object in {0}", graph_context);

            string script_name = (string)graph_context.GetNodeDataValues(this)[(int)Fields.Graph];
            bool manual_update = (bool)graph_context.GetNodeDataValues(this)[(int)Fields.ManualUpdate];

            GameObject ai = (GameObject)m_Variables_in_object[0].GetValue(graph_context);
            if (ai != null)
            {
                GraphScriptComponent graph_script_comp = null;
                graph_script_comp = ai.GetComponent<GraphScriptComponent>();
                if (graph_script_comp == null)
                {
                    graph_script_comp = ai.AddComponent<GraphScriptComponent>();
                }
                
                graph_script_comp.GraphScript = Resources.Load<GraphTemplate>(script_name);
                if (graph_script_comp.GraphScript == null) {
                    Debug.LogError("Failed to instantiate ai with graph " + script_name);
                }

                graph_script_comp.ManualUpdate = manual_update;
                graph_script_comp.ExternalVariables = new Processor.ExternalVariable[0];
                graph_script_comp.StartNodeToMessagesPairs = new GraphScriptComponent.StartNodeToMessagesPair[0];
                graph_script_comp.enabled = !manual_update;

                graph_script_comp.Initialise();
            }

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
