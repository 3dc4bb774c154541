using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class RemoveTileNodeMask : Node
    {
        private enum Fields
        {
            TileTypeMask,
        }

        Receiver[] m_Output_removed;
        Variable[] m_Variables_in_tile_node;

        public RemoveTileNodeMask()
        {
      
        }
    
        internal void Input_remove(GraphInstance.Context graph_context)
        {
            Debug.Assert(m_Variables_in_tile_node.Length == 1, "RemoveTileNodeMask node must have an object variable containing a TileNode connected to in_tile_node in {0}", graph_context);

            GameObject tile_object = m_Variables_in_tile_node[0].GetValue(graph_context) as GameObject;
            TileNode tileNode = tile_object.GetComponent<TileNode>();
            if (tileNode != null)
            {
                int tileTypeMask = (int)(graph_context.GetNodeDataValues(this)[(int)Fields.TileTypeMask]);
                tileNode.tileTypeMask = (TileNode.TileType)((int)tileNode.tileTypeMask & ~tileTypeMask);
            }

            FireOutput(graph_context, m_Output_removed);
        }
    }
#endif // PELVIVIO_DEBUG
}
