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
            foreach (Variable variable in m_Variables_in_crew_member)
            {
                GameObject crew = variable.GetValue(graph_context) as GameObject;
                if(crew != null)
                {
                    Unit unit = crew.GetComponent<Unit>();
                    if(unit != null)
                    {
                        CrewMemberInstance crew_member = Player.GetCrewMember(unit.name);
                        if (crew_member != null)
                        {
                            //show gear
                            unit.SetUnitType(crew_member);
                            string[] gear = crew_member.Gear;
                            foreach (string gearName in gear)
                            {
                                GameObject gear_object = (GameObject)GameObject.Instantiate(Resources.Load("brawl_prefabs/cards/" + gearName));
                                BoneAttachment.ShowAttachment(crew, gear_object);
                                GameObject.Destroy(gear_object);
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
