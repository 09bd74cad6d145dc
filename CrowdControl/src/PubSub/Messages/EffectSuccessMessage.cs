/*
 * Private effect-success message carrying a request payload, forwarded unchanged to EffectSuccess
 * handlers.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class EffectSuccessMessage : BasePrivateBroadcastMessage
    {
        public string type { get; set; } = "effect-success";
        public EffectRequestPayload payload { get; set; }
    }
}
