/*
 * Direct application-auth-code message; OnAuthCodeResult raises AuthCodeReceived with its payload
 * only when url is non-empty.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class AuthCodeMessage : BaseDirectBroadcastMessage
    {
        public string type { get; set; } = "application-auth-code";
        public AuthCodePayload payload { get; set; }
    }
}
