using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class PlayStateName : Node
    {
        Receiver[] m_Output_playing;
        Variable[] m_Variables_in_object;
        Variable[] m_Variables_in_state_name;

        public PlayStateName()
        {

        }
    
        internal void Input_play(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_object.Length == 1, "PlayStateName node must have one variable connected to in_object in {0}", graph_context);
            Debug.Assert(m_Variables_in_state_name.Length == 1, "PlayStateName node must have one variable connected to in_state_name in {0}", graph_context);

            GameObject obj = m_Variables_in_object[0].GetValue(graph_context) as GameObject;
            if (obj != null)
            {
                Animator anim = obj.GetComponent<Animator>();
                if (anim != null)
                {
                    string state_name = (string)m_Variables_in_state_name[0].GetValue(graph_context);
                    anim.Play(state_name);
                }
            }

            FireOutput(graph_context, m_Output_playing);
        }
    }
#endif // PELVIVIO_DEBUG
}
