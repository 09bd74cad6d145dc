/*
 * Public game-session-start message; PubSubClient logs its session ID and raises GameSessionStart
 * with it.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class GameSessionStartMessage : BasePublicBroadcastMessage
    {
        public string type { get; set; } = "game-session-start";
        public GameSessionStartPayload payload { get; set; }
    }
}
