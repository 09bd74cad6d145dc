using CrowdControl.PubSub.Messages.Entities.Effects;

namespace CrowdControl.PubSub.Messages.Payloads
{
    /// <summary>
    /// requestID is what SendEffectResponse answers.
    /// </summary>
    public class EffectRequestPayload
    {
        public string requestID { get; set; }
        public EffectEntity effect { get; set; }
    }
}
