/*
 * Regenerates health for every crew member from the time passed since that member's last update,
 * capped at the template maximum. It then stamps each member with the action's time. Because every
 * "last_update" is reset, applying the action again with the same time adds nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UserModelActions
{
    public class UpdateHealth : UserModelAction
    {
        /// <summary>
        /// The moment regeneration is measured up to; it also becomes every member's new
        /// last_update.
        /// </summary>
        private readonly DateTime m_UpdateTime;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public UpdateHealth() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public UpdateHealth(
            DateTime time_now)
        {
            m_UpdateTime = time_now;
        }

        protected override string GetActionName()
        {
            return "updateHealth";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            // Modify health for all crew.
            var crew = (Dictionary<string, object>)user_data["crew"];
            foreach(KeyValuePair<string, object> pair in crew)
            {
                string crew_name = pair.Key;
                var crew_member = (Dictionary<string, object>)pair.Value;
                
                // Work out health gain based on previous regen time for my crew.
                DateTime time_of_last_update = DateTime.Parse((string)crew_member["last_update"]);
                int health_to_add = CalculateHealthRegeneration(
                                        time_of_last_update,
                                        m_UpdateTime);

                // Add health to my crew.
                long health = (long)crew_member["health"];
                int maxHealth = Configure.CrewTemplates[crew_name].Health;

                // Capped at the crew template's health; for example, 80 health plus 30 regenerated
                // with a maximum of 100 stores 100.
                crew_member["health"] = (long)Mathf.Min((float)maxHealth, (health + health_to_add));
                // Reset even when nothing was added, so the next update counts only from this
                // time.
                crew_member["last_update"] = PelvivioMetrics.DateTimeToServerString(m_UpdateTime);
            }
        }

        private static int CalculateHealthRegeneration(
            DateTime time_previous,
            DateTime time_now)
        {
            TimeSpan diff = time_now.Subtract(time_previous);
            // Truncated to whole seconds before the rate is applied.
            int diff_in_seconds = (int)diff.TotalSeconds;
            // Regeneration is seconds times HealthRegenAmount divided by HealthRegenTime; with 1
            // health per 60 seconds, 150 seconds yield 2.
            int health_regen = Mathf.RoundToInt(diff_in_seconds * Configure.ConfigValues.HealthRegenAmount / Configure.ConfigValues.HealthRegenTime);
            return health_regen;
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("utc_time", PelvivioMetrics.DateTimeToServerString(m_UpdateTime));
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            DateTime update_time = DateTime.Parse((string)arguments["utc_time"]);
            return new UpdateHealth(update_time);
        }
    }
}
