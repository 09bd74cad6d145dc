/*
 * Private effect-refund message carrying a request payload, forwarded unchanged to EffectRefund
 * handlers.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class EffectRefundMessage : BasePrivateBroadcastMessage
    {
        public string type { get; set; } = "effect-refund";
        public EffectRequestPayload payload { get; set; }
    }
}
