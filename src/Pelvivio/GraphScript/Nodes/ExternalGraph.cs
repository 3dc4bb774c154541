using UnityEngine;


using System.Collections.Generic;

namespace Pelvivio.GraphScript.Nodes
{
    /// <summary>
    /// Runs another graph file as a sub graph on the owner's game object, passing variables in and
    /// out by name and relaying its output and return signals.
    /// </summary>
    internal class ExternalGraph : Node
    {
        // ----------------------------------------------------------------------------------------------
        // Enums
        private enum Fields { Graph, InternalData };

        // ----------------------------------------------------------------------------------------------
        internal readonly Node.Receiver[] m_Inputs;

        /// <summary>
        /// Keyed by the sub graph's output or return node index; FireOutput looks up entries by
        /// that index.
        /// </summary>
        internal Dictionary<int, Node.Receiver[]> m_Outputs = new Dictionary<int, Node.Receiver[]>();

        /// <summary>
        /// Keyed by the external variable name used inside the sub graph.
        /// </summary>
        internal Dictionary<string, Variable[]> m_Variables = new Dictionary<string, Variable[]>();

        /// <summary>
        /// Fixed at five, matching the five Input_N receivers below.
        /// </summary>
        internal string[] m_InputNames = new string[5];
        internal int m_InputsRegistered;


        // ------------------------------------------------------------------
        public ExternalGraph()
	    {
            // Each slot forwards to ReceivedInput with the name held at the same index in
            // m_InputNames.
            m_Inputs = new Node.Receiver[]{Input_0, Input_1, Input_2, Input_3, Input_4};
	    }


        // ------------------------------------------------------------------
        private void CopyExternalVariablesToSubGraph(GraphInstance.Context parent_context, Processor sub_graph_processor)
        {
            // Pushes this graph's values into the sub graph's external variables by matching name.
            Processor.ExternalVariable[] variables = sub_graph_processor.CollectExternalVariables();
		    // Copy the values from the variables in this graph into the external variable object, to be sent to the sub graph
		    foreach(Processor.ExternalVariable variable in variables)
		    {
			    if (m_Variables.ContainsKey(variable.Name))
                {
			        Variable[] sources = m_Variables[variable.Name];
			        // With several links only the first is read; with no links the external
			        // variable keeps its previous value.
			        if(sources.Length > 1)
			        {
				        Debug.LogWarning(string.Format("{0} {1} - More than one variable link provided for variable input {2}, only the first will be used.", parent_context, this, variable.Name));
			        }

			        if(sources.Length == 1)
			        {
                        variable.SetValue(sources[0].GetValue(parent_context));
			        }
                }
            }

            // The values are only seen by the sub graph once they are populated back into it.
            sub_graph_processor.PopulateExternalVariables(variables);
        }

        // ------------------------------------------------------------------
        private Processor AcquireProcessor(GraphInstance.Context graph_context, bool create_if_required)
        {
            // If we need to create a Processor
            if ( create_if_required && graph_context.GetNodeDataValues(this)[(int)Fields.InternalData] == null)
            {
                // We don't have a Processor, so acquire one
                string graph_filepath = (string)graph_context.GetNodeDataValues(this)[(int)Fields.Graph];

                // Create a Processor that is connected to the owner's game object
                Processor sub_graph_processor = new Processor(graph_filepath, graph_context.OwnerGameObject);
                // Resetting before any value is copied lets the sub graph's return state start
                // clean.
                sub_graph_processor.Reset();                    //< Reset as soon as we can, as the sub-graph may use the RETURN symbol

                // Copy the external variables, as soon as we create the processor   
                CopyExternalVariablesToSubGraph(graph_context, sub_graph_processor);

                // Store the Processor in the data for this node
                graph_context.GetNodeDataValues(this)[(int)Fields.InternalData] = sub_graph_processor;
            }

            // Return a Processor or null, depending on what we have stored
            return (Processor)graph_context.GetNodeDataValues( this)[(int)Fields.InternalData];
        }

        // ------------------------------------------------------------------
        private void ReleaseProcessor(GraphInstance.Context graph_context)
        {
            // If we have a Processor released it.
            Processor processor = (Processor)graph_context.GetNodeDataValues( this)[(int)Fields.InternalData];
            // Clears the slot so the next input builds a new processor.
            if (processor != null)
            {
                // Release the Processor
                processor.OnDestroy();

                // Clear the data
                graph_context.GetNodeDataValues( this)[(int)Fields.InternalData] = null;
            }
        }

        // ------------------------------------------------------------------
        private void UpdateProcessor(GraphInstance.Context graph_context)
        {
            // Get the processor    
            Processor processor = AcquireProcessor (graph_context, false);    
            // Nothing to tick when no input has created a processor yet or it has already
            // returned.
            if (processor == null)
            {
                return;
            }
            
            // Tick it until it yields
            processor.Tick();

            // Copy the external variables back out to the variables in this graph
            Processor.ExternalVariable[] variables = processor.CollectExternalVariables();
            foreach(Processor.ExternalVariable variable in variables)
            {
                if (m_Variables.ContainsKey(variable.Name))
                {
                    Variable[] sinks = m_Variables[variable.Name];
                    if(sinks.Length > 1)
                    {
                        Debug.LogWarning(string.Format("{0} {1} - More than variable link provided for variable input {2}, only the first will be used.", graph_context, this, variable.Name));
                    }
                    
                    if(sinks.Length == 1)
                    {
                        sinks[0].SetValue(graph_context, variable.GetValue());
                    }
                }
            }

            // Check to see if they have finished (returned)
            if (processor.ReturnNodesFired.Count > 0)
            {   
                // Fire handlers for return nodes that fired
                foreach(int i in processor.ReturnNodesFired)
                {
                    // Indexing without a key check means every return node index must have an
                    // entry in m_Outputs.
                    FireOutput(graph_context, m_Outputs[i]);
                }
                processor.ReturnNodesFired.Clear();

                // Release the stored processor
                ReleaseProcessor (graph_context);
              
            }
            else
            {
                // Fire handlers for output nodes that fired
                foreach(int i in processor.OutputNodesFired)
                {
                    // Output indices with no connected handlers are skipped.
                    if (m_Outputs.ContainsKey(i))
                    {
                        FireOutput(graph_context, m_Outputs[i]);
                    }
                }
                processor.OutputNodesFired.Clear();

                // Mark as open, expecting more output
                graph_context.OpenNodes.Add (this);
            }

        }

        // ------------------------------------------------------------------
        internal override void OnDestroy(GraphInstance.Context graph_context)
        {
            // Destroy Graph
            ReleaseProcessor (graph_context);
        }

        // ------------------------------------------------------------------------------------------
        internal override void Tick(GraphInstance.Context graph_context)
        {
            // Update the sub graph
            UpdateProcessor (graph_context);
        }

        // ----------------------------------------------------------------------------------------------
        private void ReceivedInput(GraphInstance.Context graph_context, string input_name)
        {
            // Creates the processor on first input; later inputs reuse the running one.
            Processor sub_graph_processor = AcquireProcessor (graph_context, true);

            // Don't fire start for the "Main" input
            if (input_name != "Main")
            {
                sub_graph_processor.FireStart(input_name);
            }

            // Copy our variables into the the sub graph
            CopyExternalVariablesToSubGraph(graph_context, sub_graph_processor);

            // Update the sub graph
            UpdateProcessor (graph_context);
        }

        internal void Input_0(GraphInstance.Context graph_context)
        {
            ReceivedInput(graph_context, m_InputNames[0]);
        }

        internal void Input_1(GraphInstance.Context graph_context)
        {
            ReceivedInput(graph_context, m_InputNames[1]);
        }

        internal void Input_2(GraphInstance.Context graph_context)
        {
            ReceivedInput(graph_context, m_InputNames[2]);
        }

        internal void Input_3(GraphInstance.Context graph_context)
        {
            ReceivedInput(graph_context, m_InputNames[3]);
        }

        internal void Input_4(GraphInstance.Context graph_context)
        {
            ReceivedInput(graph_context, m_InputNames[4]);
        }

        // ----------------------------------------------------------------------------------------------
    }
}
