/*
 * Session start details. Every field defaults to an empty string, so a field missing from the
 * message reads as empty rather than null.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class GameSessionStartPayload
    {
        public string gameSessionID { get; set; } =  "";
        public string gamePackID { get; set; } = "";
        public string gameID { get; set; } = "";
        public string menuName { get; set; } = "";
        public string createdAt { get; set; } = "";
    }
}
