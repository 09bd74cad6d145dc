/*
 * Public game-session-stop message; PubSubClient logs its session ID and raises GameSessionStop
 * with it.
 */
using CrowdControl.PubSub.Messages.Payloads;

namespace CrowdControl.PubSub.Messages
{
    public class GameSessionStopMessage : BasePublicBroadcastMessage
    {
        public string type { get; set; } = "game-session-stop";
        public GameSessionStopPayload payload { get; set; }
    }
}
