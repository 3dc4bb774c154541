namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SetCurrentLevel: Node
    {
        private enum Fields
        {
            LevelNumber,
        }

        Receiver[] m_Output_done;
        Variable[] m_Variables_in_level_number;

        public SetCurrentLevel()
        {

        }

        internal void Input_set(GraphInstance.Context graph_context)
        {
            int level_num = (int)((m_Variables_in_level_number.Length > 0) ? m_Variables_in_level_number[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.LevelNumber]);
            Player.CurrentLevel = Configure.Levels[level_num];
            FireOutput(graph_context, m_Output_done);
        }
    }
#endif // PELVIVIO_DEBUG
}
