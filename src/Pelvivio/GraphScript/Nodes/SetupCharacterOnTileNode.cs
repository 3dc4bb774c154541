using UnityEngine;
using Pelvivio.Brawling;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetupCharacterOnTileNode : Node
    {
        Receiver[] m_Output_done;
        Variable[] m_Variables_in_character;
        Variable[] m_Variables_in_tile_node;

        public SetupCharacterOnTileNode()
        {
 
        }

        internal void Input_setup(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_tile_node.Length == 1, "SetupCharacterOnTileNode node must have an object variable containing a TileNode connected to in_tile_node in {0}", graph_context);
            Debug.Assert(m_Variables_in_character.Length == 1, "SetupCharacterOnTileNode node must have an object variable containing a Character connected to in_character in {0}", graph_context);

            GameObject tile_object = m_Variables_in_tile_node[0].GetValue(graph_context) as GameObject;
            GameObject character = m_Variables_in_character[0].GetValue(graph_context) as GameObject;
    
            TileNode tileNode = tile_object.GetComponent<TileNode>();
            Unit unit = (Unit)NaviUnit.InitResourceUnit(character, tileNode.mapnav, tileNode);
            CrewMemberInstance crew_member = Player.GetCrewMember(unit.name);
            if (crew_member == null)
            {
                CrewMemberTemplate template = null;
                Configure.EnemyTemplates.TryGetValue(unit.name, out template);
                if (template == null)
                {
                    Configure.CrewTemplates.TryGetValue(unit.name, out template);
                }

                Debug.Assert(template != null, "Unable to find CrewTemplate for " + unit.name);
                crew_member = new CrewMemberInstance(template, PelvivioMetrics.GetUtcTimeTruncated());
            }
            
            //show gear
            unit.SetUnitType(crew_member);
            string[] gear = crew_member.Gear;
            foreach (string gearName in gear)
            {
                GameObject gear_object = (GameObject)GameObject.Instantiate(Resources.Load("brawl_prefabs/cards/" + gearName));
                BoneAttachment.ShowAttachment(character, gear_object);
                GameObject.Destroy(gear_object);
            }

            if (Brawl.BrawlInstance != null)
            {
                unit.Init(Brawl.BrawlInstance.OnUnitEvent);
                Brawl.GetUnits(unit.playerSide).Add(unit);
            }

            unit.OnMoveToNextNode += UnitHelpers.UnitLookAt;
            if (tileNode.UseOverrideRotation)
            {
                unit.transform.rotation = Quaternion.Euler(0, tileNode.OverrideRotation, 0);
            }
            unit.name = crew_member.Id;

            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
