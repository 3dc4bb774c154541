using System;
using System.Collections.Generic;

namespace UserModelActions
{
    public class SetScore : UserModelAction
    {
        private readonly int m_LevelNumber;
        private readonly int m_StarCount;
        private readonly DateTime m_TimeOfSetScore;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public SetScore() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public SetScore(
            int level_number,
            int star_count,
            DateTime time_of_set_score)
        {
            m_LevelNumber = level_number;
            m_StarCount = star_count;
            m_TimeOfSetScore = time_of_set_score;
        }

        protected override string GetActionName()
        {
            return "setScore";
        }

        /// <summary>
        /// Always stores the star count and adds the level's grind reward, even on replays. Crew,
        /// items and the timer are granted only the first time a level is scored.
        /// </summary>
        protected override void Modify(Dictionary<string, object> user_data)
        {
            // Update score
            string level_number_string = m_LevelNumber.ToString();
            var scores = (Dictionary<string, object>)user_data["score"];
            // This must be checked before the write below, because the write makes the key
            // present.
            bool is_new_level = !scores.ContainsKey(level_number_string);
            // The new value replaces the old one, so a lower star count overwrites a higher one.
            scores[level_number_string] = (long)m_StarCount;
         
            // Add the number of grind units related to this level to the players total.
            int level_number = int.Parse(level_number_string);
            // The stored total may be a long or a double, so both are accepted.
            int grind_total = (int)(user_data["grind"] is long ? (long)user_data["grind"] : (double)user_data["grind"]);
            int grind_collection = Configure.Levels[level_number].GrindReward;
            long grind_total_new = grind_total + grind_collection;
            user_data["grind"] = grind_total_new;

            // For each crew member that can be unlocked at this level, if the player doesn't already have
            // the crew member then it is added with full health and the current time as its last update.
            if(is_new_level)
            {
                // We've moved onto a new level that hasn't been seen before so things need to be updated...
                if (Configure.LevelUnlocksCrewMembers.ContainsKey(level_number)) 
                {
                    var crew = (Dictionary<string, object>)user_data["crew"];
                    foreach (string new_crew_member in Configure.LevelUnlocksCrewMembers[level_number])
                    {
                        if (!crew.ContainsKey(new_crew_member))
                        {
                            var crewMember = new Dictionary<string, object> {
                                { "health", (long)Configure.CrewTemplates[new_crew_member].Health },
                                { "last_update", PelvivioMetrics.DateTimeToServerString(m_TimeOfSetScore) }
                            };
                            crew.Add(new_crew_member, crewMember);
                        }
                    }
                }

                // For each item that can be unlocked at this level, if the player doesn't already have
                // the item it becomes available with a quantity of 5.
                if (Configure.LevelUnlocksItems.ContainsKey(level_number))
                {
                    var items = (Dictionary<string, object>)user_data["items"];
                    foreach (string new_item in Configure.LevelUnlocksItems[level_number])
                    {
                        if (!items.ContainsKey(new_item))
                        {
                            // Items the player already has keep their current quantity.
                            items.Add(new_item, (long)5);
                        }
                    }
                }

                // Add to the timers only if the level has a currency generator related to it.
                if(Configure.CurrencyGeneratorTemplates.ContainsKey(level_number))
                {
                    var timers = (Dictionary<string, object>)user_data["timer"];
                    // Starting the timer at the score time means income builds up from when the
                    // level was first completed.
                    timers[level_number_string] = PelvivioMetrics.DateTimeToServerString(m_TimeOfSetScore);
                }
            }
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("level_id", m_LevelNumber);
            args.Add("stars", m_StarCount);
            args.Add("utc_time", PelvivioMetrics.DateTimeToServerString(m_TimeOfSetScore));
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            int level_number = (int)(long)arguments["level_id"];
            int star_count = (int)(long)arguments["stars"];
            DateTime time_of_set_score = DateTime.Parse((string)arguments["utc_time"]);
            return new SetScore(level_number, star_count, time_of_set_score);
        }
    }
}
