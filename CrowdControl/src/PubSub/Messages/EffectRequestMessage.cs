/*
 * Private effect-request message; PubSubClient logs its effect ID and raises EffectRequest with
 * it.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class EffectRequestMessage : BasePrivateBroadcastMessage
    {
        public string type { get; set; } = "effect-request";
        public EffectRequestPayload payload { get; set; }
    }
}
