/*
 * Direct application-auth-code-redeemed message; PubSubClient passes only its payload code to
 * AuthCodeSucceeded handlers.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class AuthCodeRedeemedMessage : BaseDirectBroadcastMessage
    {
        public string type { get; set; } = "application-auth-code-redeemed";
        public AuthCodeRedeemedPayload payload { get; set; }
    }
}
