/*
 * Typed form of a direct application-auth-code-error message, whose payload text PubSubClient
 * forwards to AuthCodeFailed.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class AuthCodeErrorMessage : BaseDirectBroadcastMessage
    {
        public string type { get; set; } = "application-auth-code-error";
        public AuthCodeErrorPayload payload { get; set; }
    }
}
