/*
 * Base for pub-domain messages, which OnSocketMessage routes to OnPublicMessage for session
 * events.
 */
namespace CrowdControl.PubSub.Messages
{
    public class BasePublicBroadcastMessage : BaseMessage
    {
        public string domain { get; set; } = "pub";
    }
}
