/*
 * Builds the rpc body for an effectResponse call that answers one request, which
 * SendEffectResponse serializes under data. Field initializers create the call and its single
 * argument before the constructor fills them. Getter-only values such as method, type, stamp and
 * message are still serialized.
 */
using System;
using System.Collections.Generic;

namespace CrowdControl.PubSub.Messages
{

    public class EffectResponseMessage
    {

        public EffectResponseMessage(string token, string requestID, string status, long? timeRemaining)
        {
            this.token = token;
            // The request ID doubles as call id, argument id and request field, so no new id is
            // generated.
            call.id = requestID;
            call.args[0].id = requestID;
            call.args[0].request = requestID;
            call.args[0].status = status;
            if (timeRemaining != null)
                call.args[0].timeRemaining = timeRemaining;

        }

        public string token { get; set; }

        public EffectResponseCall call { get; set; } = new EffectResponseCall();

        public class EffectResponseCall
        {
            public string id { get; set; }
            public string method { get; } = "effectResponse";
            public string type { get; } = "call";
            public List<EffectResponseCallArg> args { get; set; } = new List<EffectResponseCallArg> { new EffectResponseCallArg() };
        }

        public class EffectResponseCallArg
        {
            public string id { get; set; }
            public long stamp { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            public string request { get; set; }
            public string status { get; set; }
            /// <summary>
            /// Always empty, since only its own class could assign it.
            /// </summary>
            public string message { get;} = "";
            public long? timeRemaining { get; set; } = null;
        }
    }
}
