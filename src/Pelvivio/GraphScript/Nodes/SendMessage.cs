using System.Collections.Generic;
using UnityEngine;

namespace Pelvivio.GraphScript.Nodes
{
#if PELVIVIO_DEBUG
    internal class SendMessage : Node
    {
        private enum Fields
        {
            Message,
            Namespace,
        }

        private enum Namespace
        {
            Global,
            Local,
            Parent,
            Grandparent,
        }

        Receiver[] m_Output_sent;
        Variable[] m_Variables_in_message;
        Variable[] m_Variables_in_properties;
        Variable[] m_Variables_in_receiving_objects;

        public SendMessage()
        {

        }

        private Dictionary<string, Messaging.MessageData> ConstructMessageArguments(GraphInstance.Context graph_context)
        {
            Dictionary<string, Messaging.MessageData> args = null;
            if (m_Variables_in_properties.Length > 0)
            {
                args = new Dictionary<string, Messaging.MessageData>();
                foreach (Variable property in m_Variables_in_properties)
                {
                    string name = property.GetName(graph_context);
                    object val = property.GetValue(graph_context);
                    args[name] = new Messaging.MessageData(val);
                }
            }
            return args;
        }
    
        internal void Input_send(GraphInstance.Context graph_context)
        {
            string message = (string)((m_Variables_in_message.Length > 0) ? m_Variables_in_message[0].GetValue(graph_context) : graph_context.GetNodeDataValues(this)[(int)Fields.Message]);
            Dictionary<string, Messaging.MessageData> args = ConstructMessageArguments(graph_context);
            int ns = (int)graph_context.GetNodeDataValues(this)[(int)Fields.Namespace];

            switch (ns)
            {
                case (int)Namespace.Local: message = "local::" + message; break;
                case (int)Namespace.Parent: message = "parent::" + message; break;
                case (int)Namespace.Grandparent: message = "grandparent::" + message; break;
            }

            if (m_Variables_in_receiving_objects != null && m_Variables_in_receiving_objects.Length > 0)
            {
                foreach (Variable receiving_object in m_Variables_in_receiving_objects)
                {
                    GameObject receiver = receiving_object.GetValue(graph_context) as GameObject;
                    if (receiver != null)
                    {
                        string namespaced_message = Messaging.CreateNamespacedMessage(receiver, message);
                        Debug.Log("Send namespaced message to " + receiver.name + " : " + namespaced_message);
                        Messaging.SendMessage(namespaced_message, args);
                    }
                }
            }
            else
            {
                string namespaced_message = Messaging.CreateNamespacedMessage(graph_context.OwnerGameObject, message);
                Debug.Log("Send message: " + namespaced_message);
                Messaging.SendMessage(namespaced_message, args);
            }

            FireOutput(graph_context, m_Output_sent);
        }
    }
#endif // PELVIVIO_DEBUG
}
