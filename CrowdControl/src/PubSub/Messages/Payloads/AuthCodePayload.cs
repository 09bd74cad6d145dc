/*
 * Auth code details; OnAuthCodeResult requires a non-empty url before raising AuthCodeReceived.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class AuthCodePayload
    {
        public string code { get; set; }
        public string url { get; set; }
        public string qrCode { get; set; }
    }
}
