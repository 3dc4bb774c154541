/*
 * Builds a runnable node graph from a GraphTemplate asset and hands the same wired instance to
 * every caller through a static cache keyed by template name. The constructor works in three
 * passes: it makes one Node per description by reflection, wires each output connection to target
 * input methods as Receiver delegates and each variable connection to Variable nodes, then
 * translates every data field string into a default value. AcquireGraph returns the cached
 * instance or builds one, counting uses, and ReleaseGraph calls OnDestroy on every node for a
 * given Context and lowers the count. Each Context copies the default data arrays, indexed by
 * Node.Id, so owners sharing one wired graph keep separate node data.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Reflection;

using Pelvivio.GraphScript.Nodes;

namespace Pelvivio.GraphScript
{
	class GraphInstance
	{
		/// <summary>
		/// Static, so it is shared by every caller in the process; AcquireGraph empties it on each
		/// call made outside play mode.
		/// </summary>
		static Dictionary< string, GraphInstance > ms_CachedGraphs = new Dictionary< string, GraphInstance >();

		readonly Node                             m_Main;
		readonly Dictionary< string, Node >       m_StartNodes       = new Dictionary< string, Node >();
		readonly Dictionary< string, Variable >   m_ExternalVariables = new Dictionary< string, Variable >();

		/// <summary>
		/// Indexed by position in the template's node list, and each node's Id is set to that same
		/// position, which is how Context finds a node's data row.
		/// </summary>
		readonly Node[]                           m_NodeInstances;

		/// <summary>
		/// Set to 1 when built, raised on each cache hit and lowered by ReleaseGraph; nothing here
		/// removes the cache entry when it reaches zero.
		/// </summary>
		int                                       m_UseCount;

		readonly GraphTemplate                    m_Template;

		/// <summary>
		/// One row per node holding its data fields already run through a translator; each Context
		/// copies these rows, and m_DefaultNodeDataNames holds the matching field names at the same
		/// indices.
		/// </summary>
		readonly object[][]                       m_DefaultNodeDataValues;
		readonly string[][]                       m_DefaultNodeDataNames;

		GraphInstance(GraphTemplate graph_template)
		{
			m_Template = graph_template;
			GraphTemplate.NodeDescriptionList node_descriptions = graph_template.NodeDescriptions;

			m_UseCount = 1;
			m_NodeInstances = new Node[node_descriptions.Count];
			// First pass only creates nodes, because links name their target by index (ToNodeId)
			// and a target may appear later in the list than its source.
			for(int node_description_index = 0; node_description_index < node_descriptions.Count; ++node_description_index)
			{
				GraphTemplate.NodeDescription node_description = node_descriptions[node_description_index];
				// The description's Name must equal a class name in the Nodes namespace; with no
				// assembly given, Type.GetType searches only the calling assembly and mscorlib.
				string type_name = "Pelvivio.GraphScript.Nodes." + node_description.Name;
				Type type = Type.GetType(type_name);
				if(type != null)
				{
					Node node_instance = (Node)Activator.CreateInstance( type );
					node_instance.Id = node_description_index;

					if(type == typeof(Main))
					{
						Debug.Assert( m_Main == null, "Main already found" );
						m_Main = (Main)node_instance;
					}
					else if(type == typeof(Start))
					{
						// Keyed by the first data field's value with spaces turned into
						// underscores, so "On Hit" becomes "On_Hit"; a repeated key makes
						// Dictionary.Add throw.
						m_StartNodes.Add( GraphTemplate.MakeCSharpName( node_description.DataFields[0].Value ), node_instance );
					}

					m_NodeInstances[node_description_index] = node_instance;
				}
				else if(node_description.OutputConnections.Count == 0 && node_description.Name.Contains("Variable") == true)
				{
					// A name with no matching class still becomes a plain Variable node when it
					// contains "Variable" and has no output connections.
					Node node_instance = (Node)(Activator.CreateInstance( typeof(Variable) ));
					node_instance.Id = node_description_index;

					if(node_description.Name.Contains("ExternalVariable") == true)
					{
						// Keyed by the first data field's name; a repeat is only logged, so the
						// later node stays in the node array but is not reachable through
						// ExternalVariables.
						if(m_ExternalVariables.ContainsKey( node_description.DataFields[0].Name ) == true)
						{
							Debug.LogError( string.Format( "{0} already contains this External Variable: '{1}'.", this, node_description.DataFields[0].Name ) );								
						}
						else
						{
							m_ExternalVariables.Add( node_description.DataFields[0].Name, (Variable)(node_instance) );
						}
					}

					m_NodeInstances[node_description_index] = node_instance;
				}
				else
				{
					throw new System.Exception(string.Format("GraphScript: Unable to find node definition for {0}.", node_description.Name));
				}
			}

			//Connect Nodes
			for(int node_description_index = 0; node_description_index < node_descriptions.Count; ++node_description_index)
			{
				// Second pass: every node now exists, so outputs and variable slots can point at
				// their targets.
				GraphTemplate.NodeDescription node_description = node_descriptions[node_description_index];
				Node node_instance = m_NodeInstances[node_description_index];

				Type node_type = m_NodeInstances[node_description_index].GetType();

				//Hook up Connections
				for(int output_connection_index = 0; output_connection_index < node_description.OutputConnections.Count; ++output_connection_index)
				{
					GraphTemplate.ConnectionDescription connection_description = node_description.OutputConnections[output_connection_index];
					// One slot per link; the array is stored on the node before it is filled, and
					// since arrays are references, filling it below fills the node's field too.
					Node.Receiver[] node_to_node_links = new Node.Receiver[connection_description.Count];
					if(node_type == typeof(ExternalGraph))
					{
						ExternalGraph external_node = (ExternalGraph)(node_instance);
						// An ExternalGraph keeps its outputs in a dictionary keyed by the hashed
						// connection name rather than in a field.
						external_node.m_Outputs.Add( Translators.Translate_hash( connection_description.Name ), node_to_node_links );
					}
					else
					{
						string field_name = "m_Output_" + connection_description.Name;
						// Other node classes must declare a private instance field
						// m_Output_<name>; if it is missing the error is logged and the links
						// built below go nowhere.
						FieldInfo output = node_type.GetField(field_name, BindingFlags.NonPublic | BindingFlags.Instance);
						if(output == null)
						{
							Debug.LogError(String.Format("Unable to find member {0} for node {1}.", field_name, node_description.Name));
						}
						else
						{
							output.SetValue(node_instance, node_to_node_links);
						}
					}

					for(int link_index = 0; link_index < connection_description.Count; ++link_index)
					{
						GraphTemplate.LinkDescription link_description = connection_description[link_index];
						Node to_node_instance = m_NodeInstances[link_description.ToNodeId];
						if(to_node_instance.GetType() == typeof(ExternalGraph))
						{
							ExternalGraph other = (ExternalGraph) to_node_instance;
							
							// Input names get slots on first use: a linear search over registered
							// names, else the next free slot, so with 2 registered a new name
							// takes slot 2; capacity is m_InputNames.Length.
							int input_link_id = -1;
							for (int i = 0;i < other.m_InputsRegistered;++i)
							{
								if (other.m_InputNames[i] == link_description.ToInputName)
								{
									input_link_id = i;
									break;
								}
							}
							if (input_link_id == -1)
							{
								if(other.m_InputsRegistered == other.m_InputNames.Length)
									throw new System.Exception(String.Format("Trying to create an External Graph with more than {0} connections.", other.m_InputNames.Length));
								
								input_link_id = other.m_InputsRegistered;
								other.m_InputsRegistered++;
								other.m_InputNames[input_link_id] = link_description.ToInputName;
							}
							node_to_node_links[link_index] = other.m_Inputs[input_link_id];
						}
						else
						{
							string method_name = "Input_" + link_description.ToInputName;
							
							// Binds to the instance method Input_<name> on the target node;
							// Delegate.CreateDelegate throws if no method with that name and a
							// Receiver signature exists.
							Node.Receiver input = ((Node.Receiver) Delegate.CreateDelegate(Type.GetType("Pelvivio.GraphScript.Nodes.Node+Receiver"),to_node_instance,method_name));
														
							node_to_node_links[link_index] = input;
						}
					}
				}
			
				// Variable connections follow the same pattern with fields named
				// m_Variables_<name>, but a missing field is only a warning.
				for( int variable_connection_index = 0; variable_connection_index < node_description.VariableConnections.Count; ++variable_connection_index )
				{
					GraphTemplate.ConnectionDescription connection_description = node_description.VariableConnections[variable_connection_index];
					Variable[] node_to_node_links = new Variable[connection_description.Count];			
					if(node_type == typeof(ExternalGraph))
					{
						ExternalGraph external_node = (ExternalGraph)(node_instance);	
						external_node.m_Variables.Add( connection_description.Name, node_to_node_links );
					}
					else
					{
						string field_name = "m_Variables_" + connection_description.Name;
						FieldInfo variables = node_type.GetField(field_name, BindingFlags.NonPublic | BindingFlags.Instance);
						if(variables == null)
						{
							Debug.LogWarning(String.Format("Unable to find variable field {0} for node {1} - perhaps it has been removed from the code on purpose? {2}", field_name, node_type, m_Template.ToString() ));
						}
						else
						{
							variables.SetValue(node_instance, node_to_node_links);
						}
					}

					for(int link_index = 0; link_index < connection_description.Count; ++link_index)
					{
						GraphTemplate.LinkDescription link_description = connection_description[link_index];
						Node to_node_instance = m_NodeInstances[link_description.ToNodeId];
						// The cast throws InvalidCastException if the linked node is not a
						// Variable.
						node_to_node_links[link_index] = (Variable)(to_node_instance);	
					}
				}
			}

			// Third pass: both tables get one row per node, even for nodes with no data fields, so
			// any Node.Id is a valid row index.
			this.m_DefaultNodeDataValues = new object[node_descriptions.Count][];
			this.m_DefaultNodeDataNames = new string[node_descriptions.Count][];
			for(int node_description_index = 0; node_description_index < node_descriptions.Count; ++node_description_index)
			{
				GraphTemplate.NodeDescription node_description = node_descriptions[node_description_index];

				this.m_DefaultNodeDataValues[node_description_index] = new object[node_description.DataFields.Count];
				this.m_DefaultNodeDataNames[node_description_index] = new string[node_description.DataFields.Count];

				for(int data_field_index = 0; data_field_index < node_description.DataFields.Count; ++data_field_index)
				{
					GraphTemplate.DataFieldDescription data_field_description = node_description.DataFields[data_field_index];

					// The translator is picked by the field's type string,
					// Translators.Translate_<Type>, and is called with the raw string value as its
					// only argument.
					MethodInfo translator = typeof(Translators).GetMethod( "Translate_" + data_field_description.Type, BindingFlags.Static | BindingFlags.Static | BindingFlags.Public );
					if(translator == null)
						throw new System.Exception(String.Format("GraphScript: Unable to find Translator for type {0}.", data_field_description.Type ));

					object data = translator.Invoke( null, new object[] { data_field_description.Value } );
					string name = data_field_description.Name;

					this.m_DefaultNodeDataValues[node_description_index][data_field_index] = data;
					this.m_DefaultNodeDataNames[node_description_index][data_field_index] = name;
				}
			}
		}

		/// <summary>
		/// The empty setters make assignment to this and the other two properties do nothing.
		/// </summary>
		internal Node  Main
		{
			get { return m_Main; }
			set { }
		}

		internal Dictionary< string, Variable > ExternalVariables
		{
			get { return m_ExternalVariables; }
			set { }
		}
		
		internal Dictionary< string, Node > StartNodes
		{
		    get { return m_StartNodes; }
			set { }
		}		
		
		public override string ToString()
		{
			return string.Format( "GraphTemplate:[{0}]", m_Template.name );
		}
		
		internal static GraphInstance AcquireGraph(string graph_template_name, GraphTemplate graph_template = null)
		{
			GraphInstance graph;
			
			// Outside play mode every call misses the cache, so each acquisition builds a fresh
			// instance.
			if(Application.isPlaying == false)
			{
				ms_CachedGraphs.Clear();
			}			
			
			if(ms_CachedGraphs.TryGetValue( graph_template_name, out graph ) == false)
			{
				if(null == graph_template)
				{
					graph_template = Resources.Load(graph_template_name, typeof(GraphTemplate)) as GraphTemplate;
				}				
				graph = new GraphInstance(graph_template);
				Debug.Log( string.Format("Loading {0} to cache", graph) );
				
				// Cached under the name passed in, which can differ from the template asset's own
				// name when a template is supplied directly.
				ms_CachedGraphs.Add(graph_template_name, graph);
			}
			else
			{
				++graph.m_UseCount;
			}

			return graph;
		}

		/// <summary>
		/// Nodes are shared by every context, so OnDestroy gets the caller's context to clear only
		/// that owner's state.
		/// </summary>
		internal static void ReleaseGraph(GraphInstance graph, Context graph_context)
		{
			foreach(Node n in graph.m_NodeInstances)
			{
				n.OnDestroy(graph_context);
			}
			--graph.m_UseCount;
		}
		
		/// <summary>
		/// Runtime state of one owner of a shared graph: its own node data copies plus lists used
		/// while evaluating.
		/// </summary>
		internal class Context
		{
			readonly GraphInstance       m_GraphInstance;
			readonly internal GameObject OwnerGameObject;
			object[][]                   m_NodeDataValues;
			public object                UserData;

#region Processed Node Tracking Info

			/// <summary>
			/// Seeded with Main in the constructor when the graph has one.
			/// </summary>
			internal List< Node >        OpenNodes = new List< Node >();
			internal List< int >         ReturnNodesFired = new List< int >();//< Keep track of which return nodes were fired by the last evaluation
			internal List< int >         OutputNodesFired = new List< int >();

#endregion //Processed Node Tracking Info

			internal Context( GraphInstance graph, GameObject owner )
			{
				m_GraphInstance = graph;
				OwnerGameObject = owner;

				int node_data_count = m_GraphInstance.m_DefaultNodeDataValues.Length;
				m_NodeDataValues = new object[node_data_count][];

				for(int node_data_index = 0; node_data_index < node_data_count; ++node_data_index)
				{
					object[] default_node_data = graph.m_DefaultNodeDataValues[node_data_index];
					int data_count = default_node_data.Length;
					object[] data = new object[ data_count ];
					// Shallow copy: a context can replace its own elements without touching the
					// defaults, but reference-typed values stay shared.
					Array.Copy( default_node_data, data, data_count );

					m_NodeDataValues[node_data_index] = data;
				}

				if(m_GraphInstance.Main != null)         //< a graph does not need a Main (IE: it may contain only a start node)
					OpenNodes.Add( m_GraphInstance.Main );
			}

			internal object[] GetNodeDataValues( Node node )
			{
				// Works only for nodes of this context's graph, since Id is a row index into this
				// graph's tables.
				return m_NodeDataValues[node.Id];
			}

			internal object[] GetNodeDataDefaultValues( Node node )
			{
				return m_GraphInstance.m_DefaultNodeDataValues[node.Id];
			}

			internal string[] GetNodeDataNames( Node node )
			{
				return m_GraphInstance.m_DefaultNodeDataNames[node.Id];
			}
			
			public override string ToString()
			{
				return string.Format( "GraphContext:[{0}]", m_GraphInstance.m_Template.name );
			}
		}
	}
}
