/*
 * Direct subscription-result message; a non-empty success list starts the heartbeat, otherwise
 * PubSubClient closes the socket.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class SubscriptionResultMessage : BaseDirectBroadcastMessage
    {
        public string type { get; set; } = "subscription-result";
        public SubscriptionResultPayload payload { get; set; }
    }
}
