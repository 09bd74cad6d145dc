/*
 * Base for messages in the direct domain, which OnSocketMessage sends to OnDirectMessage.
 */
namespace CrowdControl.PubSub.Messages
{
    public class BaseDirectBroadcastMessage : BaseMessage
    {
        public string domain { get; set; } = "direct";
    }
}
