using System.Collections.Generic;

namespace UserModelActions
{
    /// <summary>
    /// A marker action that only sends the request. The local model stays as it is.
    /// </summary>
    public class RequestPizza : UserModelAction
    {
        // JsonFx requires a paramaterless constructor for deserialisation.
        public RequestPizza() { }

        protected override string GetActionName()
        {
            return "requestPizza";
        }

        protected override void Modify(Dictionary<string, object> user_data)
        {
            // No actual change needs to happen locally for this to work (it's just a marker object).
        }

        protected override Dictionary<string, object> SerialiseArguments()
        {
            return new Dictionary<string, object>();
        }

        protected override UserModelAction DeserialiseArguments(Dictionary<string, object> arguments)
        {
            return new RequestPizza();
        }
    }
}
