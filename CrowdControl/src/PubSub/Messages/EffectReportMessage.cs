/*
 * Builds the rpc body for an effectReport call, which SendEffectReport serializes under data.
 * Field initializers create the call and its single argument before the constructor fills that
 * argument in. Json.NET also writes the getter-only constants such as method, type, stamp,
 * effectType and idType.
 */
using System;
using System.Collections.Generic;

namespace CrowdControl.PubSub.Messages
{
    public class EffectReportMessage
    {

        public EffectReportMessage(string token, string status, List<string> ids)
        {
            // One new GUID serves as both the call id and the argument id, so each report gets a
            // fresh id.
            var callId = Guid.NewGuid().ToString();
            this.token = token;
            call.id = callId;
            call.args[0].id = callId;
            call.args[0].status = status;
            call.args[0].ids = ids;
        }

        public string token { get; set; }
        
        public EffectReportCall call { get; set; } = new EffectReportCall();
        
        public class EffectReportCall
        {
            public string id { get; set; }
            public string method { get; } = "effectReport";
            public string type { get; } = "call";
            public List<EffectReportCallArg> args { get; set; } = new List<EffectReportCallArg> { new EffectReportCallArg()};
        }

        public class EffectReportCallArg
        {
            public string id { get; set; }
            /// <summary>
            /// Unix milliseconds in UTC, taken when the message is constructed.
            /// </summary>
            public long stamp { get; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            public string status { get; set; }
            public List<string> ids { get; set; } = new List<string>();
            public string effectType { get; } = "game";
            public string idType { get; } = "effect";
        }
    }
}
