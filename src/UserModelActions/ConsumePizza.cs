/*
 * Restores every crew member in the user data to the full health from its crew template; the
 * action carries no arguments either way.
 */
using System.Collections.Generic;

namespace UserModelActions
{
    public class ConsumePizza : UserModelAction
    {
        // JsonFx requires a paramaterless constructor for deserialisation.
        public ConsumePizza() { }

        protected override string GetActionName()
        {
            return "consumePizza";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            var crew = (Dictionary<string, object>)user_data["crew"];
            foreach (KeyValuePair<string, object> pair in crew)
            {
                string crew_name = pair.Key;
                var crew_member = (Dictionary<string, object>)pair.Value;

                // The health is written back as a long, the type TakeDamage and UpdateHealth unbox
                // it as.
                int crew_initial_health = Configure.CrewTemplates[crew_name].Health;
                crew_member["health"] = (long)crew_initial_health;
            }
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// The arguments are ignored because SerialiseArguments sends an empty dictionary.
        /// </summary>
        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            return new ConsumePizza();
        }
    }
}
