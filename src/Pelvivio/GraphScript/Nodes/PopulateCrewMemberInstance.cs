using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class PopulateCrewMemberInstance : Node
    {
        Receiver[] m_Output_populated;
        Variable[] m_Variables_in_crew_member;

        public PopulateCrewMemberInstance()
        {

        }

        internal void Input_populate(GraphInstance.Context graph_context)
        {
            foreach (Variable var in m_Variables_in_crew_member)
            {
                var val = var.GetValue(graph_context);
                GameObject crew = val as GameObject;
                if(crew != null)
                {
                    Unit unit = crew.GetComponent<Unit>();
                    if(unit != null)
                    {
                        CrewMemberInstance ins = Player.GetCrewMember(unit.name);
                        if (ins != null)
                        {
                            //show gear
                            unit.SetUnitType(ins);
                            string[] gear = ins.Gear;
                            foreach (string gearName in gear)
                            {
                                GameObject _gear = (GameObject)GameObject.Instantiate(Resources.Load("brawl_prefabs/cards/" + gearName));
                                BoneAttachment.ShowAttachment(crew, _gear);
                                GameObject.Destroy(_gear);
                            }
                        }
                    }
                }
            }
            FireOutput(graph_context, m_Output_populated);
        }
    }
#endif // PELVIVIO_DEBUG
}
