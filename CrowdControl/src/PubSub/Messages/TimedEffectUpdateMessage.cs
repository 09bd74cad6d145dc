/*
 * Private timed-effect-update message carrying a request payload, forwarded to TimedEffectUpdate
 * handlers.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class TimedEffectUpdateMessage : BasePrivateBroadcastMessage
    {
        public string type { get; set; } = "timed-effect-update";
        public EffectRequestPayload payload { get; set; }
    }
}
