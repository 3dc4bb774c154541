using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Pelvivio.GraphScript
{
	[System.Serializable]
#if PELVIVIO_DEBUG
	[AddComponentMenu( "Pelvivio/GraphScript/GraphScriptComponent" )]
#endif
	public class GraphScriptComponent : MonoBehaviour
	{		
		#region Inner Structures 
		[System.Serializable]
		public class StartNodeToMessagesPair
		{
			[SerializeField]		public string StartNode;
			[SerializeField]		public string Messages;
			
			GraphScriptComponent m_GraphScriptComponent;
			bool m_MessagesRegistered;
			
			public StartNodeToMessagesPair()
			{
				m_MessagesRegistered = false;
			}
			
			public StartNodeToMessagesPair(string start_node, GraphScriptComponent graphscript_component)
			{
				StartNode = start_node;
				Messages = string.Empty;
				m_GraphScriptComponent = graphscript_component;
				m_MessagesRegistered = false;
			}

			public void DeregisterMessages()
			{
				if(m_MessagesRegistered == true)
				{
					string[] message_array = Messages.Split(' ');
					foreach(string message in message_array)
					{
						string full_message = Messaging.CreateNamespacedMessage( m_GraphScriptComponent.gameObject, message  );
						if(full_message.Length > 0 && Messaging.IsRegistered(full_message, MessageToStartNodeForwarder) == true)
						{
							//Do unregister message for this object
							Messaging.DeRegisterMessage(full_message, MessageToStartNodeForwarder);
						}
					}
				}		
				
				m_MessagesRegistered = false;

			}

			internal void RegisterMessages()
			{
				if(m_MessagesRegistered == false)
				{
					string[] message_array = Messages.Split(' ');
					foreach(string message in message_array)
					{
						string full_message = Messaging.CreateNamespacedMessage( m_GraphScriptComponent.gameObject, message  );
						if(full_message.Length > 0 && Messaging.IsRegistered(full_message, MessageToStartNodeForwarder) == false)
						{
							//Do register message for this object
							Messaging.RegisterMessage(full_message, MessageToStartNodeForwarder);
						}					
					}
				}
				m_MessagesRegistered = true;
			}

			void MessageToStartNodeForwarder (System.Collections.Generic.Dictionary<string, Messaging.MessageData> args)
			{
				//If we're recieving a message it means we must be waking up
				if(m_GraphScriptComponent.gameObject.activeSelf == false && m_GraphScriptComponent.WakeObjectOnStartNode == true)
					m_GraphScriptComponent.gameObject.SetActive(true);
				
				//Not going to wake if we're still not awake
				if(m_GraphScriptComponent.gameObject.activeSelf == true)
				{
					//Kick start node
					m_GraphScriptComponent.m_GraphProcessor.FireStart( StartNode );
					
					m_GraphScriptComponent.enabled = true;
				}	
			}
		}
		#endregion
		
		public GraphTemplate GraphScript;

		Processor m_GraphProcessor;

		[SerializeField]
		public Processor.ExternalVariable[] ExternalVariables; //Values that can be manipulated in the inspector

		[SerializeField]
		public bool WakeObjectOnStartNode; //Will wake the object on recieving a message

		[SerializeField]
		public bool ManualUpdate; //If set to true graph will NOT run every frame'
		
		[SerializeField]
		public StartNodeToMessagesPair[] StartNodeToMessagesPairs; //Store mappings from start nodes to message strings

		public void Awake()
		{
			Initialise();

			if(ManualUpdate == true)
			{
				enabled = false;
			}
		}

#region Message Handling
		void DestroyStartNodeMessagePairs()
		{
			if(this.StartNodeToMessagesPairs != null)
			{
				foreach(StartNodeToMessagesPair pair in this.StartNodeToMessagesPairs)
				{
					pair.DeregisterMessages();
						
				}
			}		
		}
	
#endregion //Message Handling
		
#region External Variable Handling

		Processor.ExternalVariable FindExternalVariableByName( string name )
		{
			foreach(Processor.ExternalVariable variable in ExternalVariables)
			{
				if(variable.Name == name)
				{
					return variable;
				}
			}
			return null;
		}

		void InitialiseExternalVariables()
		{
			Processor.ExternalVariable[] external_variables = this.m_GraphProcessor.CollectExternalVariables();

			if(this.ExternalVariables != null)
			{
				//Copy values from old Externals to new ones
				foreach(Processor.ExternalVariable new_var in external_variables)
				{
					Processor.ExternalVariable old_var = FindExternalVariableByName(new_var.Name);
					if(old_var != null)
					{
						new_var.CopyValueFrom(old_var);
					}
				}
			}			
			
			this.ExternalVariables = external_variables;
			this.m_GraphProcessor.PopulateExternalVariables(this.ExternalVariables);
		}

#endregion //External Variable handling
		
#region StartNode/Message Mapping Handling
		StartNodeToMessagesPair[] ConstructFreshStartNodeToMessagesPairs()
		{
			string[] start_nodes = this.m_GraphProcessor.CollectStartNodes();
			
			var start_nodes_to_messages = new StartNodeToMessagesPair[start_nodes.Length];
			for(int index = 0; index < start_nodes.Length; ++index)
			{
				start_nodes_to_messages[index] = new StartNodeToMessagesPair(start_nodes[index], this);
			}

			return start_nodes_to_messages;
		}

		StartNodeToMessagesPair FindStartNodeToMessagesPairByStartNode( string start_node )
		{
			foreach(StartNodeToMessagesPair pair in this.StartNodeToMessagesPairs)
			{
				if(pair.StartNode == start_node)
				{
					return pair;
				}
			}

			return null;
		}

		void InitialiseStartNodeToMessagesPairs()
		{
			var new_start_node_to_messages = ConstructFreshStartNodeToMessagesPairs();
			
			if(this.StartNodeToMessagesPairs != null)
			{
				//Copy messages from old pairs to new ones
				foreach(StartNodeToMessagesPair new_pair in new_start_node_to_messages)
				{
					StartNodeToMessagesPair old_pair = this.FindStartNodeToMessagesPairByStartNode(new_pair.StartNode);
					if(old_pair != null)
					{
						new_pair.Messages = old_pair.Messages;
					}
				}
			}			
		
			this.DestroyStartNodeMessagePairs();
			
			this.StartNodeToMessagesPairs = new_start_node_to_messages;
			
			//Set up message handlers
			foreach(StartNodeToMessagesPair pair in this.StartNodeToMessagesPairs)
			{
				pair.RegisterMessages();
			}
		}

#endregion //StartNode/Message Mapping Handling
		
		public void Initialise()
		{
			if(m_GraphProcessor != null)
			{
				if(Application.isPlaying)
				{
					Debug.Log("Trying to Initialise an already initialised Processor in Playmode - will replace it.  Are we in the editor?");
				}

				m_GraphProcessor.OnDestroy();
			}

			if(this.GraphScript != null)
			{
				m_GraphProcessor = new Processor(GraphScript.name, this.gameObject, this.GraphScript);
	
				InitialiseExternalVariables();
				InitialiseStartNodeToMessagesPairs();
			}
		}

		public void Tick() 
		{
			m_GraphProcessor.Tick();
		}
		
		public bool IsComplete()
		{
			return m_GraphProcessor.IsComplete();
		}
			
		public void Update () 
		{
			if(this.m_GraphProcessor != null)
			{
				m_GraphProcessor.Tick();
				if(m_GraphProcessor.IsComplete())
				{		
					if(StartNodeToMessagesPairs.Length > 0) // Has start node
					{
						enabled = false;
					}
					else
					{
						// If a graphscript actually reaches a regular return node that's it, delete component and be done
						Destroy(this);
					}
				}
			}
		}

		public void OnDestroy()
		{
			if(m_GraphProcessor != null)
			{
				DestroyStartNodeMessagePairs();
				
				m_GraphProcessor.OnDestroy();				

			}
		}
	}
}
