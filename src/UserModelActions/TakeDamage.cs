/*
 * Subtracts a damage amount from one crew member's health in the user data, stopping at zero. The
 * crew member id and the amount are serialised as "crew_name" and "amount".
 */
using System;
using System.Collections.Generic;

namespace UserModelActions
{
    public class TakeDamage : UserModelAction
    {
        private readonly string m_CrewMemberId;
        private readonly int m_Damage;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public TakeDamage() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public TakeDamage(
            string crew_member_id,
            int damage)
        {
            m_CrewMemberId = crew_member_id;
            m_Damage = damage;
        }

        protected override string GetActionName()
        {
            return "takeDamage";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            // The member's own dictionary is fetched from the "crew" map and changed in place.
            var crew = (Dictionary<string, object>)((Dictionary<string, object>)user_data["crew"])[m_CrewMemberId];
            // Health is stored boxed as long, so it is unboxed as long before narrowing to int.
            int health = (int)(long)crew["health"];
            // Health is clamped at zero; for example, 30 health taking 50 damage ends at 0, not
            // -20.
            crew["health"] = (long)Math.Max(0, health - m_Damage);
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("crew_name", m_CrewMemberId);
            args.Add("amount", m_Damage);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            string crew_member_id = (string)arguments["crew_name"];
            // Unboxed as long first, because JSON numbers arrive as long.
            int damage = (int)(long)arguments["amount"];
            return new TakeDamage(crew_member_id, damage);
        }
    }
}
