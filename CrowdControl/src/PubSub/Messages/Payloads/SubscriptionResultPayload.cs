/*
 * Topic lists; OnSubscriptionResult treats any non-empty success array as ready.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class SubscriptionResultPayload
    {
        public string[] success { get; set; }
        public string[] failure { get; set; }
    }
}
