using System.Collections.Generic;

namespace UserModelActions
{
    /// <summary>
    /// Records a request for a gate key so that it is sent to the server. It never changes the
    /// local user data.
    /// </summary>
    public class RequestGateKey : UserModelAction
    {
        private readonly int m_GateNumber;

        // JsonFx requires a paramaterless constructor for deserialisation.
        public RequestGateKey() { }

        // When actions are constructed client-side, these are the constructors that are used.
        public RequestGateKey(
            int gate_number)
        {
            m_GateNumber = gate_number;
        }

        public int GateNumber
        {
            get { return m_GateNumber; }
        }

        protected override string GetActionName()
        {
            return "requestGateKey";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            // No actual change needs to happen locally for this to work (it's just a marker object).
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            var args = new Dictionary<string, object>();
            args.Add("gate_id", m_GateNumber);
            return args;
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            int gate_number = (int)(long)arguments["gate_id"];
            return new RequestGateKey(gate_number);
        }
    }
}
