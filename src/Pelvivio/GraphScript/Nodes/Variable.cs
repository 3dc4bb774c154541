/*
 * Holds one value in its per-context data slot. Other nodes read and write that value through
 * GetValue and SetValue, and GetName returns the matching entry of the node's data names.
 */
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
    internal class Variable : Node
    {
        enum Fields { Value };

        public Variable() :
           base()
        {
        }

		internal object GetValue(GraphInstance.Context graph_context)
		{
			object[] data = graph_context.GetNodeDataValues(this);
			// Variable data must have exactly one slot, with Value at index 0.
			Debug.Assert(data.Length == 1, "Malformed Variable node found!");

			return data[(int)Fields.Value];
		}

        internal void SetValue(GraphInstance.Context graph_context, object new_value)
        {
            object[] data = graph_context.GetNodeDataValues(this);
            Debug.Assert(data.Length == 1, "Malformed Variable node found!");
            data[(int)Fields.Value] = new_value;
        }

		internal string GetName(GraphInstance.Context graph_context)
		{
			return graph_context.GetNodeDataNames(this)[(int)Fields.Value];
		}
    }
}
