/*
 * Marks an entitlement as acquired by setting its id to 1 in the user data's "items" map,
 * overwriting any existing value; only the entitlement id is serialised.
 */
using System.Collections.Generic;

namespace UserModelActions
{
    public class SetEntitlement : UserModelAction
    {
        private string m_EntitlementId;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public SetEntitlement() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public SetEntitlement(
            string entitlement_id)
        {
            m_EntitlementId = entitlement_id;
        }

        protected override string GetActionName()
        {
            return "setEntitlement";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            // Set the entitlement to ACQUIRED
            var items = (Dictionary<string, object>)user_data["items"];
            // Stored as a long 1, so code that unboxes items as long, such as UseItem, can read
            // it; setting it again still leaves 1.
            items[m_EntitlementId] = 1L;
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {            
            var args = new Dictionary<string, object>();
            args.Add("entitlement_id", m_EntitlementId);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            // Rebuilt through the public constructor, so the entitlement id is the only state that
            // round-trips.
            string entitlement_id = (string)arguments["entitlement_id"];
            return new SetEntitlement(entitlement_id);
        }
    }
}
