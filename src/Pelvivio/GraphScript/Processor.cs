// PELVIVIO_DEBUG is defined for custom development versions to enable debug output.
#define PELVIVIO_DEBUG

using UnityEngine;
using System.Collections.Generic;
using Pelvivio.GraphScript.Nodes;


namespace Pelvivio.GraphScript
{
	/// <summary>
	/// Runs one graph for one owner GameObject. It holds the graph and a per-run Context, queues
	/// start nodes with FireStart, and advances them with Tick until IsComplete.
	/// </summary>
	public class Processor
	{
		private readonly GraphInstance      m_Graph;
		private          GraphInstance.Context  m_GraphContext;
		private readonly GameObject           m_OwnerGameObject;

		public Processor( string graph_asset_name, GameObject owner, GraphTemplate graph_template = null )
		{
			// The graph is acquired by asset name and handed back through ReleaseGraph in
			// OnDestroy.
			m_Graph           = GraphInstance.AcquireGraph( graph_asset_name, graph_template );
			m_OwnerGameObject = owner;

			// Reset builds the context, so one exists before any other member is used.
			Reset();
		}

		public List<int> ReturnNodesFired
		{
			get { return m_GraphContext.ReturnNodesFired;}
			// The setters ignore what is assigned; reads always come from the current context.
			set {}
		}

		public List<int> OutputNodesFired
		{
			get { return m_GraphContext.OutputNodesFired;}
			set {}
		}

		public void FireStart( string start_id )
		{
			// An unknown start id is logged and nothing is queued.
			if ( m_Graph.StartNodes.ContainsKey( start_id ) )
				m_GraphContext.OpenNodes.Add( m_Graph.StartNodes[ start_id ] );
			else
				Debug.LogError( string.Format( "Unable to find Start pin {0} for graph {1}!", start_id, m_GraphContext ) );
		}

		public string[] CollectStartNodes()
		{
			string[] array = new string[ m_Graph.StartNodes.Count ];

			m_Graph.StartNodes.Keys.CopyTo( array, 0 );

			return array;
		}

		/// <summary>
		/// Holds one external variable in a form Unity can serialize. The value is kept in the
		/// field that matches m_ValueType, which is stored as an int.
		/// </summary>
		[System.Serializable]
		public class ExternalVariable
		{
			public ExternalVariable( string name, object value )
			{
				Name = name;

				// The type is fixed by the first value, and later SetValue calls are checked
				// against it.
				m_ValueType = (int)GetValueType( value );
				
				SetValue( value );
			}

			[UnityEngine.HideInInspector, SerializeField]
			public string Name;

			[HideInInspector, SerializeField]
			private string            m_ValueAsString;

			[HideInInspector, SerializeField]
			private bool              m_ValueAsBool;

			[SerializeField, HideInInspector]
			private int               m_ValueAsInteger;

			[HideInInspector, SerializeField]
			private float             m_ValueAsFloat;

			[SerializeField, HideInInspector]
			private Object            m_ValueAsUnityObject;

			[HideInInspector, SerializeField]
			private Object[]          m_ValueAsCollection;

			/// <summary>
			/// Not serialized, so a value that is not a Unity object survives only in memory.
			/// </summary>
			private object            m_ValueAsOther;

			[HideInInspector, SerializeField]
			private int               m_ValueType;

			private enum ValueType
			{
				Invalid     = 0,
				String      = 1,
				Bool        = 2,
				Integer     = 3,
				Float       = 4,
				OtherObject = 5,
				Collection  = 6,
			}

			private static ValueType GetValueType( object value )
			{
				// null maps to OtherObject, so the variable can later take a Unity object or a
				// collection.
				if ( value == null )
					return ValueType.OtherObject;
				
				if ( value is string )
					return ValueType.String;
				
				if ( value is float )
					return ValueType.Float;
				
				if ( value is int )
					return ValueType.Integer;
				
				if ( value is bool )
					return ValueType.Bool;
				
				// Only arrays of UnityEngine.Object count as Collection; a plain object[] falls
				// through to OtherObject.
				if ( value is UnityEngine.Object[] )
					return ValueType.Collection;
				
				return ValueType.OtherObject;
			}

			public void SetValue( object value )
			{
				var type = GetValueType( value );

				// OtherObject and Collection accept each other. Any other mismatch logs an error,
				// yet the value is still stored in the field for its own type, which GetValue does
				// not read.
				bool CompatibleTypes = ((int)type == m_ValueType) || (type == ValueType.Collection && m_ValueType == (int)ValueType.OtherObject) || (m_ValueType == (int)ValueType.Collection && type == ValueType.OtherObject);
				
				if ( !CompatibleTypes )
					Debug.LogError( string.Format( "Type mismatch setting External Variable {0} to {1} with {2}", (ValueType)m_ValueType, type, value ) );

				switch ( type )
				{
				case ValueType.Bool:
					m_ValueAsBool = (bool)value;
					break;
				case ValueType.Float:
					m_ValueAsFloat = (float)value;
					break;
				case ValueType.Integer:
					m_ValueAsInteger = (int)value;
					break;
				case ValueType.String:
					m_ValueAsString = (string)value;
					break;
				case ValueType.OtherObject:
					m_ValueAsUnityObject = value as Object;
					m_ValueAsOther       = value;
					break;
				case ValueType.Collection:
					m_ValueAsCollection = value as Object[];
					m_ValueAsOther      = value;
					break;
				}
			}

			public object GetValue()
			{
				switch ( (ValueType)m_ValueType )
				{
				case ValueType.Bool:
					return m_ValueAsBool;
				case ValueType.Float:
					return m_ValueAsFloat;
				case ValueType.Integer:
					return m_ValueAsInteger;
				case ValueType.String:
					return m_ValueAsString;
				case ValueType.Collection:
					return m_ValueAsCollection;
				case ValueType.OtherObject:
					// A stored Unity object is returned first; otherwise the in-memory value is
					// returned.
					if ( m_ValueAsUnityObject != null )
						return m_ValueAsUnityObject;
					return m_ValueAsOther;
				default:
					Debug.LogError( "Trying to get an invalid External Variable value." );
					return null;
				}
			}

			public void CopyValueFrom( ExternalVariable other )
			{
				// An Invalid source is ignored, and every value field is copied, not only the one
				// in use.
				if ( other.m_ValueType == (int)ValueType.Invalid )
					return;

				Debug.Assert( m_ValueType == other.m_ValueType, "Type mismatch in ExternalVariable::CopyValueFrom" );
				
				m_ValueAsString      = other.m_ValueAsString;
				m_ValueAsFloat       = other.m_ValueAsFloat;
				m_ValueAsInteger     = other.m_ValueAsInteger;
				m_ValueAsBool        = other.m_ValueAsBool;
				m_ValueAsUnityObject = other.m_ValueAsUnityObject;
				m_ValueAsOther       = other.m_ValueAsOther;
				m_ValueAsCollection  = other.m_ValueAsCollection;
			}
		};

		public ExternalVariable[] CollectExternalVariables()
		{
			var array = new ExternalVariable[ m_Graph.ExternalVariables.Count ];

			int i = 0;
			foreach ( KeyValuePair<string, Variable> pair in m_Graph.ExternalVariables )
			{
				// Each variable's current value in this context is wrapped, which fixes its type
				// at that moment.
				array[ i ] = new ExternalVariable( pair.Key, pair.Value.GetValue( m_GraphContext ) );
				i++;
			}

			return array;
		}

		public void PopulateExternalVariables( ExternalVariable[] external_variables )
		{
			foreach ( var external in external_variables )
				m_Graph.ExternalVariables[ external.Name ].SetValue( m_GraphContext, external.GetValue() );
		}

		public void Reset()
		{
			// Replaces the context, so state held in the old one is no longer used by this
			// processor.
			m_GraphContext = new GraphInstance.Context( m_Graph, m_OwnerGameObject );
		}

		public void OnDestroy()
		{
			GraphInstance.ReleaseGraph( m_Graph, m_GraphContext );
		}

		public bool IsComplete()
		{
			// The run counts as complete once no nodes are queued.
			return 0 == m_GraphContext.OpenNodes.Count;
		}

		public void Tick()
		{
			// Open nodes are copied out and the set is cleared before ticking, so nodes opened
			// during this tick wait for the next Tick.
			Node[] curList = new Node[ m_GraphContext.OpenNodes.Count ];
			m_GraphContext.OpenNodes.CopyTo( curList );
			m_GraphContext.OpenNodes.Clear();

			foreach ( var open_node in curList )
				open_node.Tick( m_GraphContext );
		}
	}
}
