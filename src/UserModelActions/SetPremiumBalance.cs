using Pelvivio;
using System.Collections.Generic;

namespace UserModelActions
{
    /// <summary>
    /// Represents an OVERWRITE of the user's PREMIUM balance.
    /// </summary>
    public class SetPremiumBalance : UserModelAction
    {
        /// <summary>
        /// Applying this replaces the stored premium balance outright instead of adding to it.
        /// </summary>
        private readonly long m_Balance;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public SetPremiumBalance() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public SetPremiumBalance(long balance) : base()
        {
            m_Balance = balance;
        }

        protected override string GetActionName()
        {
            return "setPremiumBalance";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            user_data["premium"] = m_Balance;
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("balance", m_Balance);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            // The balance is unboxed straight as a long, so the JSON must hold a whole number.
            long balance = (long)arguments["balance"];
            return new SetPremiumBalance(balance);
        }
    }
}
