/*
 * Carries only the redeemed code passed to AuthCodeSucceeded handlers.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class AuthCodeRedeemedPayload
    {
        public string code { get; set; }
    }
}
