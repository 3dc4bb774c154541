/*
 * Moves the Unit on a character GameObject to the team held in the node's Side data, keeps Brawl's
 * per-side unit lists in step, then fires done.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class SwitchTeam : Node
    {
        enum Fields { Side };

		// output node lists
		private Receiver[] m_Output_done;

		// variable lists
		private Variable[] m_Variables_in_character;

        public SwitchTeam() : base()
        {
        }

		internal void Input_set(GraphInstance.Context graph_context)
		{
			Debug.Assert(m_Variables_in_character.Length == 1,
				"SwitchTeam node must have an object variable containing a Character connected to in_character in {0}", graph_context);

			GameObject go_character = m_Variables_in_character[0].GetValue(graph_context) as GameObject;
            Unit unit = go_character.GetComponent<Unit>();

            // The boxed Side data is unboxed as int and then cast to PlayerId. Comparing and
            // storing go back through int because playerSide is an int.
            Brawl.PlayerId newId = (Brawl.PlayerId)(int)graph_context.GetNodeDataValues(this)[(int)Fields.Side];
            if (unit.playerSide != (int)newId)
            {
                // Without a Brawl instance the side stays as it was, and done still fires. The
                // unit is removed from the old list before playerSide changes because GetUnits
                // looks the list up by side.
                if (Brawl.BrawlInstance != null)
                {
                    Brawl.GetUnits(unit.playerSide).Remove(unit);
                    unit.playerSide = (int)newId;
                    Brawl.GetUnits(unit.playerSide).Add(unit);
                }
            }

			FireOutput(graph_context, m_Output_done);
		}
    }
}
