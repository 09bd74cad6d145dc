/*
 * Carries only the stopped session ID, which is null when the message omits it.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class GameSessionStopPayload
    {
        public string gameSessionID { get; set; }
    }
}
