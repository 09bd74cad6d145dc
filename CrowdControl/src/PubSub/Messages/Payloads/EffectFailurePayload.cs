/*
 * Request payload plus failure details; temporary stays null when absent.
 */
namespace CrowdControl.PubSub.Messages.Payloads
{
    public class EffectFailurePayload : EffectRequestPayload
    {
        public bool? temporary { get; set; }
        public string message { get; set; } 
    }
}
