using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace Pelvivio
{
	/// <summary>
	/// The game's synchronous message bus. Any number of handlers register under a message name;
	/// SendMessage calls each of them at once, in the order they registered, with the same
	/// argument dictionary (which may be null). Sending a name nobody listens to does nothing.
	/// Handlers may send, register and deregister from inside a handler: a send calls the handlers
	/// registered when it started, skipping those deregistered meanwhile.
	/// </summary>
	public static class Messaging
	{
		public delegate void MessageHandler(Dictionary<string, MessageData> args);

		/// <summary>
		/// One message argument, read back as the type the receiver expects.
		/// </summary>
		public class MessageData
		{
			private readonly object m_Value;

			public MessageData(object value)
			{
				m_Value = value;
			}

			// Boxed int, long, float, bool and numeric strings all convert.
			public int Int { get { return Convert.ToInt32(m_Value, CultureInfo.InvariantCulture); } }

			public bool Bool { get { return Convert.ToBoolean(m_Value, CultureInfo.InvariantCulture); } }

			public string String
			{
				get
				{
					string text = m_Value as string;
					if (text != null || m_Value == null)
					{
						return text;
					}
					return Convert.ToString(m_Value, CultureInfo.InvariantCulture);
				}
			}

			public object Object { get { return m_Value; } }
		}

		// Prefixes that scope a message to an object (built by the GraphScript SendMessage node).
		private const string LocalPrefix = "local::";
		private const string ParentPrefix = "parent::";
		private const string GrandparentPrefix = "grandparent::";

		private static Dictionary<string, List<MessageHandler>> ms_Handlers = new Dictionary<string, List<MessageHandler>>();

		/// <summary>
		/// Adds the handler for the message. Registering the same handler twice makes it be called
		/// twice; callers that must not do so check IsRegistered first.
		/// </summary>
		public static void RegisterMessage(string message, MessageHandler handler)
		{
			List<MessageHandler> handlers;
			if (!ms_Handlers.TryGetValue(message, out handlers))
			{
				handlers = new List<MessageHandler>();
				ms_Handlers[message] = handlers;
			}
			handlers.Add(handler);
		}

		/// <summary>
		/// Removes one registration of the handler. Delegates compare by target and method, so a new
		/// delegate for the same method of the same object removes the registered one.
		/// </summary>
		public static void DeRegisterMessage(string message, MessageHandler handler)
		{
			List<MessageHandler> handlers;
			if (!ms_Handlers.TryGetValue(message, out handlers))
			{
				return;
			}

			handlers.Remove(handler);
			if (handlers.Count == 0)
			{
				ms_Handlers.Remove(message);
			}
		}

		public static bool IsRegistered(string message, MessageHandler handler)
		{
			List<MessageHandler> handlers;
			if (!ms_Handlers.TryGetValue(message, out handlers))
			{
				return false;
			}
			return handlers.Contains(handler);
		}

		public static void SendMessage(string message)
		{
			SendMessage(message, (Dictionary<string, MessageData>)null);
		}

		public static void SendMessage(string message, Dictionary<string, MessageData> args)
		{
			List<MessageHandler> handlers;
			if (!ms_Handlers.TryGetValue(message, out handlers))
			{
				return;
			}

			// A snapshot, as handlers may (de)register while the message is being sent.
			MessageHandler[] snapshot = handlers.ToArray();
			foreach (MessageHandler handler in snapshot)
			{
				List<MessageHandler> current;
				if (ms_Handlers.TryGetValue(message, out current) && current.Contains(handler))
				{
					handler(args);
				}
			}
		}

		/// <summary>
		/// Sends an argument object: each of its public properties becomes an argument under the
		/// property's name (e.g. an object with a "player" property reaches args["player"]).
		/// </summary>
		public static void SendMessage(string message, object anonymousArgs)
		{
			Dictionary<string, MessageData> args = anonymousArgs as Dictionary<string, MessageData>;
			if (args == null && anonymousArgs != null)
			{
				args = new Dictionary<string, MessageData>();
				foreach (PropertyInfo property in anonymousArgs.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (property.CanRead && property.GetIndexParameters().Length == 0)
					{
						args[property.Name] = new MessageData(property.GetValue(anonymousArgs, null));
					}
				}
			}
			SendMessage(message, args);
		}

		/// <summary>
		/// Turns "local::X", "parent::X" and "grandparent::X" into the name of X scoped to the object,
		/// its parent or its grandparent, so that "local::X" registered on an object is reached by
		/// "parent::X" sent from its child. Other names come back unchanged. When the object or the
		/// ancestor does not exist, the result is "" (callers skip empty names).
		/// </summary>
		public static string CreateNamespacedMessage(this GameObject obj, string message)
		{
			int levels;
			string name;
			if (message.StartsWith(LocalPrefix, StringComparison.Ordinal))
			{
				levels = 0;
				name = message.Substring(LocalPrefix.Length);
			}
			else if (message.StartsWith(ParentPrefix, StringComparison.Ordinal))
			{
				levels = 1;
				name = message.Substring(ParentPrefix.Length);
			}
			else if (message.StartsWith(GrandparentPrefix, StringComparison.Ordinal))
			{
				levels = 2;
				name = message.Substring(GrandparentPrefix.Length);
			}
			else
			{
				return message;
			}

			Transform scope = (obj != null) ? obj.transform : null;
			for (int i = 0; i < levels && scope != null; ++i)
			{
				scope = scope.parent;
			}
			if (scope == null)
			{
				return string.Empty;
			}

			return scope.gameObject.GetInstanceID().ToString(CultureInfo.InvariantCulture) + "::" + name;
		}
	}
}
