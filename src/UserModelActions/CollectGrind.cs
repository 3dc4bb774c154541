using System;
using System.Collections.Generic;
using Pelvivio;
using UnityEngine;

namespace UserModelActions
{
    /// <summary>
    /// Adds the income a level has built up since its last collection to the player's grind and
    /// restarts that level's timer at the collection time.
    /// </summary>
    public class CollectGrind : UserModelAction
    {
        private readonly int m_LevelNumber;
        private readonly System.DateTime m_CollectionTime;
        
        // JsonFx requires a paramaterless constructor for deserialisation.
        public CollectGrind() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public CollectGrind(
            int level_number,
            System.DateTime collection_time)
        {
            m_LevelNumber = level_number;
            m_CollectionTime = collection_time;
        }

        protected override string GetActionName()
        {
            return "collectGrind";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {

            // Calculate the grind generated for the current level.
            
            var timers = (Dictionary<string, object>)user_data["timer"];
            string level_id = m_LevelNumber.ToString();

            // Reads the previous timestamp before it is overwritten, since the new grind is
            // measured from it. A level with no timer entry throws here.
            string  time_of_previous_collection_timer_string = (string)timers[level_id];
            string collection_time_utc_string = PelvivioMetrics.DateTimeToServerString(m_CollectionTime);
            // The timer is reset to the collection time even when the income was capped at the
            // maximum, so time past the cap is lost.
            timers[level_id] = collection_time_utc_string;


            DateTime time_of_previous_collection = DateTime.Parse(time_of_previous_collection_timer_string);
            int grind_generated = CalculateGrindGenerated(
                                        time_of_previous_collection,
                                        m_CollectionTime,
                                        m_LevelNumber);
            
            // Apply the new grind generated to the user.
            int grind_total = (int)(user_data["grind"] is long ? (long)user_data["grind"] : (double)user_data["grind"]);
            long grind_total_new = grind_total + grind_generated;
            user_data["grind"] = grind_total_new;
        }
        
        /// <summary>
        /// Passes back timer_active indicating if we have a timer for this level.
        /// </summary>
        public static bool HasActiveTimer(int levelNumber)
        {
            var timers = (Dictionary<string, object>)Player.UserData["timer"];
            string level_id = levelNumber.ToString();
    
            object timestring;
            return timers.TryGetValue(level_id, out timestring);
        }
        
        /// <summary>
        /// Gets the time of the previous time collected.
        /// </summary>
        public static bool GetPreviousCollectionTime(int levelNumber, out DateTime result)
        {
            var timers = (Dictionary<string, object>)Player.UserData["timer"];
            string level_id = levelNumber.ToString();
    
            object timestring;
            if(!timers.TryGetValue(level_id, out timestring))
            {
                result = new DateTime();
                return false;
            }

            result = DateTime.Parse((string)timestring);
            return true;
        }
        
        /// <summary>
        /// Returns zero for levels without a currency generator.
        /// </summary>
        public static int GetMaximumGrind(int levelNumber)
        {
            if (!Configure.CurrencyGeneratorTemplates.ContainsKey(levelNumber))
            {
                return 0;
            }

            return Configure.CurrencyGeneratorTemplates[levelNumber].MaximumGrind;
        }

        /// <summary>
        /// Returns the time left until the level's income reaches its cap, or zero once the cap is
        /// reached. Example: MaximumGrind 100 at 20 per hour fills in 5 hours, so 2 hours after
        /// collection 3 hours remain.
        /// </summary>
        public static TimeSpan GetTimeTillFullGrind(DateTime timeNow, int levelNumber)
        {
            DateTime time_of_previous_collection;
            if (!GetPreviousCollectionTime(levelNumber, out time_of_previous_collection))
            {
                Pelvivio.Debug.Assert(false);
                return new TimeSpan();
            }

            if (!Configure.CurrencyGeneratorTemplates.ContainsKey(levelNumber))
            {
                Pelvivio.Debug.Assert(false);
                return new TimeSpan();
            }
            CurrencyGeneratorTemplate template = Configure.CurrencyGeneratorTemplates[levelNumber];

            // The amount of time from the time of the last collection till max grind is 
            // Time = Grind / GrindPerHour
            double totalTimeTillFullInHours = (double)template.MaximumGrind / (double)template.GrindPerHour;
            
            // Find the percentage of grind we are at.  If we are over then clamp to 1.
            double percentAttained = (timeNow.Subtract(time_of_previous_collection).TotalHours / totalTimeTillFullInHours);
            // Clamping keeps the result at zero rather than negative once the cap has been passed.
            percentAttained = Math.Min(1.0, percentAttained);

            // Find when ttime when we max out.
            DateTime fullTime = time_of_previous_collection;
            fullTime = fullTime.AddHours(totalTimeTillFullInHours);

            // Find ttime from now til then time when we max out.
            TimeSpan timeTillFull = fullTime - time_of_previous_collection;

            // Reduce so that it is based on the current time.
            return TimeSpan.FromHours(timeTillFull.TotalHours * (1.0 - percentAttained));
        }
        
        /// <summary>
        /// Returns the income ready to collect at the given time, without changing any user data.
        /// </summary>
        public static int CalculateGrindAvailable(
            DateTime time_now,
            int level_number)
        {
            // If no previous collection time has been recorded, zero is returned.
            DateTime time_of_previous_collection;
            if (!GetPreviousCollectionTime(level_number, out time_of_previous_collection))
            {
                return 0;
            }

            // If no generator is defined for the specified level, zero is returned.
            if (!Configure.CurrencyGeneratorTemplates.ContainsKey(level_number))
            {
                return 0;
            }

            return CalculateGrindGenerated(time_of_previous_collection, time_now, level_number);
        }

        /// <summary>
        /// Example: 1.5 hours at 40 per hour rounds to 60, and the result is then capped at
        /// MaximumGrind. A time earlier than the previous collection gives a negative amount.
        /// </summary>
        private static int CalculateGrindGenerated(
            DateTime time_previous,
            DateTime time_now,
            int level_number)
        {
            CurrencyGeneratorTemplate template = Configure.CurrencyGeneratorTemplates[level_number];

            TimeSpan diff = time_now.Subtract(time_previous);
            float diff_in_hours = (float)diff.TotalHours;
            int grind_per_hour_this_level_times_diff_in_hours = Mathf.RoundToInt(diff_in_hours * template.GrindPerHour);

            int grind_generated = Mathf.Min(grind_per_hour_this_level_times_diff_in_hours, template.MaximumGrind);
            return grind_generated;
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("level_id", m_LevelNumber);
            args.Add("utc_time", PelvivioMetrics.DateTimeToServerString(m_CollectionTime));
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            // Whole numbers arrive from the JSON as long, so they are unboxed as long before
            // narrowing.
            int level_number = (int)(long)arguments["level_id"];
            DateTime collection_time = DateTime.Parse((string)arguments["utc_time"]);
            return new CollectGrind(level_number, collection_time);
        }
    }
}
