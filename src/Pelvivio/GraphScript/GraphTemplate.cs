/*
 * A serializable asset that stores a graph as plain data: a list of node descriptions, each with a
 * type name, named output and variable connections, and typed data fields kept as strings. Each
 * link points at a target node by its index in the node list and names the input it feeds. Arrays
 * are wrapped in small classes that expose Count and an indexer whose setter is empty, so
 * assignment through it does nothing. GraphInstance reads this data to create, wire and initialise
 * node objects.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;

namespace Pelvivio.GraphScript
{
	[System.Serializable]
	public class GraphTemplate : ScriptableObject
	{
		/// <summary>
		/// One edge of a connection: the target is an index into NodeDescriptions, and the input
		/// name becomes either an Input_&lt;name&gt; method or an ExternalGraph input slot.
		/// </summary>
		[System.Serializable]
		public class LinkDescription
		{
			[SerializeField]		int m_ToNodeId;
			[SerializeField]		string m_ToInputName;

			internal LinkDescription(int to_node_id, string to_input_name)
			{
				m_ToNodeId = to_node_id;
				m_ToInputName = to_input_name;
			}

			public string ToInputName
			{
				get { return m_ToInputName; }
			}

			public int ToNodeId
			{
				get { return m_ToNodeId; }
			}

			public override string ToString()
			{
				return string.Format( "Link to {0} of Node {1}", ToInputName, ToNodeId );
			}
		}
		
		/// <summary>
		/// A named output or variable slot with its links; Count is the number of links, so a
		/// connection with no links gives a zero-length array in GraphInstance.
		/// </summary>
		[System.Serializable]
		public class ConnectionDescription
		{
			[SerializeField]		string m_Name;
			[SerializeField]		LinkDescription[] m_Links;

			internal ConnectionDescription(string name, LinkDescription[] links)
			{
				m_Name  = name;
				m_Links = links; 
			}

			public string Name   { get { return m_Name; } }
			public int Count     { get { return m_Links.Length; } }
			public LinkDescription this[int index]  { get { return m_Links[index]; } set {} }
		}

		[System.Serializable]
		public class ConnectionDescriptionList
		{
			[SerializeField]		ConnectionDescription[] m_Connections;

			internal ConnectionDescriptionList(ConnectionDescription[] connections)
			{
				m_Connections = connections;
			}

			/// <summary>
			/// The parameterless form gives an empty list, so Count is 0 rather than failing on a
			/// null array.
			/// </summary>
			internal ConnectionDescriptionList()
			{
				m_Connections = new ConnectionDescription[0];
			}

			public int Count                                   { get { return m_Connections.Length; } }
			public ConnectionDescription this[int index]       { get { return m_Connections[index]; } set {} }
		}

		/// <summary>
		/// Type selects the translator Translate_&lt;Type&gt;, and Value is the raw string passed
		/// to it.
		/// </summary>
		[System.Serializable]
		public class DataFieldDescription
		{
			[SerializeField]		string m_Type;
			[SerializeField]		string m_Name;
			[SerializeField]		string m_Value;

			internal DataFieldDescription(string type, string name, string value)
			{
				m_Type = type;
				m_Name = name;
				m_Value = value;
			}

			public string Type { get { return m_Type; } }
			public string Name { get { return m_Name; } }
			public string Value { get { return m_Value; } }

			public override string ToString()
			{
				return string.Format("{0} {1} = {2}", this.Type, this.Name, this.Value );
			}

		}

		[System.Serializable]
		public class DataFieldDescriptionList
		{
			[SerializeField]		DataFieldDescription[] m_DataFieldDescriptions;

			internal DataFieldDescriptionList(DataFieldDescription[] data_descriptions)
			{
				m_DataFieldDescriptions = data_descriptions;
			}

			internal DataFieldDescriptionList()
			{
				m_DataFieldDescriptions = new DataFieldDescription[0];
			}
			
			public int Count                                        { get { return m_DataFieldDescriptions.Length; } }
			public DataFieldDescription this[int index]             { get { return m_DataFieldDescriptions[index]; } set {} }

			/// <summary>
			/// Returns the first field with an exactly equal name, or null when none matches.
			/// </summary>
			internal DataFieldDescription FindByName(string name)
			{
				foreach(DataFieldDescription field in m_DataFieldDescriptions)
				{
					if (field.Name == name)
					{
						return field;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Name is the node class name, or a name containing "Variable" for variable nodes.
		/// </summary>
		[System.Serializable]
		public class NodeDescription
		{
			[SerializeField]		string m_Name;
			[SerializeField]		ConnectionDescriptionList m_Outputs;
			[SerializeField]		ConnectionDescriptionList m_Variables;
			[SerializeField]		DataFieldDescriptionList m_DataFields;

			internal NodeDescription(string name, ConnectionDescriptionList outputs, ConnectionDescriptionList variables, DataFieldDescriptionList data_fields)
			{
				m_Name = name;
				m_Outputs = outputs;
				m_Variables = variables;
				m_DataFields = data_fields;
			}

			public string                              Name                { get { return m_Name; } }
			public ConnectionDescriptionList           OutputConnections   { get { return m_Outputs; } }
			public ConnectionDescriptionList           VariableConnections { get { return m_Variables; } }
			public DataFieldDescriptionList            DataFields          { get { return m_DataFields; } }
		}

		[System.Serializable]
		public class NodeDescriptionList
		{
			[SerializeField]		NodeDescription[] m_NodeDescriptions;

			internal NodeDescriptionList(NodeDescription[] node_descriptions)
			{
				m_NodeDescriptions = node_descriptions;
			}

			public int Count                                   { get { return m_NodeDescriptions.Length; } }
			public NodeDescription this[int index]             { get { return m_NodeDescriptions[index]; } set {} }
		}


		[SerializeField]			NodeDescriptionList m_NodeDescriptions;

		public NodeDescriptionList NodeDescriptions
		{
			get { return m_NodeDescriptions; }
		}

		/// <summary>
		/// Replaces only spaces, so "Fire Once" becomes "Fire_Once" and every other character is
		/// kept; a null name throws.
		/// </summary>
		public static string MakeCSharpName( string name )
		{
			return name.Replace( ' ', '_' );
		}
	}
}
