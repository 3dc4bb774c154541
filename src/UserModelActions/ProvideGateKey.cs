/*
 * Records a key for a gate in the user data's "gates" map. That map is keyed by the gate number as
 * a string and holds a list of up to KEYS_REQUIRED_PER_GATE keys. A PAID or STAR key fills all
 * empty slots at once. Any other key string is added as a single entry, and only when a slot is
 * free and that key is not already there. The gate number and key are what SerialiseArguments
 * sends and DeserialiseArguments reads back.
 */
using System;
using System.Collections.Generic;

namespace UserModelActions
{
    public class ProvideGateKey : UserModelAction
    {
        // Paid for key
        public const string PAID = "PAID";

        /// <summary>
        /// This is a key granted for stars; like PAID, it fills every empty slot.
        /// </summary>
        public const string STAR = "STAR";

        /// <summary>
        /// Slot count per gate; the bribe screens also size their friend image arrays from it.
        /// </summary>
        public const int KEYS_REQUIRED_PER_GATE = 3;

        private readonly int m_GateNumber;
        private readonly string m_Key;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public ProvideGateKey() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public ProvideGateKey(
            int gate_number,
            string key)
        {
            m_GateNumber = gate_number;
            m_Key = key;
        }

        protected override string GetActionName()
        {
            return "provideGateKey";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            string gate_number_string = m_GateNumber.ToString();
            var keys_for_gates = (Dictionary<string, object>)user_data["gates"];
            object keys_for_gate_data;
            // A gate that already has a list gets keys appended to it; a gate with no entry gets a
            // new list below.
            if (keys_for_gates.TryGetValue(gate_number_string, out keys_for_gate_data))
            {
                // Key slots are already unlocked.
                var keys_for_gate = (List<object>)keys_for_gate_data;

                // If the key is a PAID key fill the remaining key slots with paid keys.
                if (m_Key.Equals(PAID))
                {
                    // This tops the list up to the required count; for example, a list holding one
                    // friend key becomes [friend, PAID, PAID].
                    while (keys_for_gate.Count < KEYS_REQUIRED_PER_GATE)
                    {
                        keys_for_gate.Add(PAID);
                    }
                }
                else if (m_Key.Equals(STAR))
                {
                    while (keys_for_gate.Count < KEYS_REQUIRED_PER_GATE)
                    {
                        keys_for_gate.Add(STAR);
                    }  
                }
                else if (keys_for_gate.Count < KEYS_REQUIRED_PER_GATE && !keys_for_gate.Contains(m_Key))
                {
                    // Reached only when a slot is free and this key is not present, so a duplicate
                    // or extra key leaves the list unchanged.
                    keys_for_gate.Add(m_Key);
                }
            }
            else
            {
                // Unlock key slots for the gate and place quantity one iff this is the first key for the gate.
                if (m_Key.Equals(PAID))
                {
                    // When the first key for a gate is PAID, it creates a full list outright.
                    keys_for_gates.Add(gate_number_string,
                        new List<object>(KEYS_REQUIRED_PER_GATE) { PAID, PAID, PAID });
                }
                else if (m_Key.Equals(STAR))
                {
                    keys_for_gates.Add(gate_number_string,
                        new List<object>(KEYS_REQUIRED_PER_GATE) { STAR, STAR, STAR });
                }
                else
                {
                    // Any other first key starts a one-entry list with room for the rest.
                    keys_for_gates.Add(gate_number_string,
                        new List<object>(KEYS_REQUIRED_PER_GATE) { m_Key });
                }
            }            
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("gate_id", m_GateNumber);
            args.Add("key", m_Key);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            // Numbers arrive from the JSON boxed as long, so they are unboxed as long before
            // narrowing to int.
            int gate_number = (int)(long)arguments["gate_id"];
            string key = (string)arguments["key"];
            return new ProvideGateKey(gate_number, key);
        }
    }
}
