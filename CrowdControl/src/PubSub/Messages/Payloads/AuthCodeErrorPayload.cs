/*
 * Error text, logged and forwarded to AuthCodeFailed by PubSubClient.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class AuthCodeErrorPayload
    {
        public string message { get; set; }
    }
}
