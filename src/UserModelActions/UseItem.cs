/*
 * Takes a quantity of one item from the user data's "items" map. When a crew member is named, it
 * also adds that item's health value to the member, capped at the member's template maximum.
 * Quantity defaults to one and the crew member to none. These defaults apply both in the
 * constructor and when the arguments lack "qty" or "crew_name".
 */
using System.Collections.Generic;
using UnityEngine;

namespace UserModelActions
{
    public class UseItem : UserModelAction
    {
        private string m_ItemId;
        private readonly string m_UsedByCrewId;
        private readonly int m_Qty;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public UseItem() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public UseItem(
            string item_id,
            int qty = 1,
            string used_by_crew_member_id = null)
        {
            m_UsedByCrewId = used_by_crew_member_id;
            m_ItemId = item_id;
            m_Qty = qty;
        }

        protected override string GetActionName()
        {
            return "useItem";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            // Remove a specific item.
            var items = (Dictionary<string, object>)user_data["items"];
            // The count is unboxed as long and written back as long; 5 items used with qty 2
            // leaves 3.
            items[m_ItemId] = (long)((int)(long)items[m_ItemId] - m_Qty);

            // If the item is used by crew then raise their health.
            if (m_UsedByCrewId != null)
            {
                // The restored amount is the item's Health from Configure.Items; it is applied
                // once, however many items were used.
                long amount = Configure.Items[m_ItemId].Health;
                var crew = (Dictionary<string, object>)((Dictionary<string, object>)user_data["crew"])[m_UsedByCrewId];
                long health = (long)crew["health"];
                int maxHealth = Configure.CrewTemplates[m_UsedByCrewId].Health;

                // Capped at the template maximum; for example, 90 health plus a 25-health item
                // with a maximum of 100 stores 100.
                crew["health"] = (long)Mathf.Min((float)maxHealth, (health + amount));
            }
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("item_id", m_ItemId);
            args.Add("qty", m_Qty);
            // A null crew id is still written, so "crew_name" is always present in the arguments.
            args.Add("crew_name", m_UsedByCrewId);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            string item_id = (string)arguments["item_id"];
            // A missing qty means 1, matching the constructor default.
            int qty = arguments.ContainsKey("qty") ? (int)(long)arguments["qty"] : 1;
            string crew_id = arguments.ContainsKey("crew_name") ? (string)arguments["crew_name"] : null;
            return new UseItem(item_id, qty, crew_id);
        }
    }
}
