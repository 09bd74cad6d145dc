/*
 * Private effect-retry message carrying a request payload, forwarded unchanged to EffectRetry
 * handlers.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class EffectRetryMessage : BasePrivateBroadcastMessage
    {
        public string type { get; set; } = "effect-retry";
        public EffectRequestPayload payload { get; set; }
    }
}
