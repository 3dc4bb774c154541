/*
 * Removes one social message from the user data's "social_messages" map by id. It also carries
 * whether the player accepted the message. The accepted flag plays no part in the local change; it
 * only travels through SerialiseArguments and DeserialiseArguments.
 */
using System.Collections.Generic;

namespace UserModelActions
{
    public class RemoveSocialMessage : UserModelAction
    {
        private readonly string m_MessageId;
        private readonly bool m_Accepted;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public RemoveSocialMessage() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public RemoveSocialMessage(
            string message_id,
            bool accepted)
        {
            m_MessageId = message_id;
            m_Accepted = accepted;
        }

        protected override string GetActionName()
        {
            return "removeSocialMessage";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            var social_messages = (Dictionary<string, object>)user_data["social_messages"];
            // Dictionary.Remove does nothing for an id that is absent, so applying the action
            // again leaves the map unchanged.
            social_messages.Remove(m_MessageId);
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("message_id", m_MessageId);
            // Sent under "accept", the key that DeserialiseArguments reads back.
            args.Add("accept", m_Accepted);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            string message_id = (string)arguments["message_id"];
            // Unboxed directly as bool, so the argument must arrive as a JSON boolean.
            bool accepted = (bool)arguments["accept"];
            return new RemoveSocialMessage(message_id, accepted);
        }
    }
}
