/*
 * Private effect-failure message; its payload adds a temporary flag and message to the request
 * payload.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class EffectFailureMessage : BasePrivateBroadcastMessage
    {
        public string type { get; set; } = "effect-failure";
        public EffectFailurePayload payload { get; set; }
    }
}
