/*
 * Base for prv-domain messages, which OnSocketMessage routes to OnPrivateMessage for effect
 * events.
 */
namespace CrowdControl.PubSub.Messages
{
    public class BasePrivateBroadcastMessage : BaseMessage
    {
        public string domain { get; set; } = "prv";
    }
}
