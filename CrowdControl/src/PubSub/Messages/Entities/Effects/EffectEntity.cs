namespace CrowdControl.PubSub.Messages.Entities.Effects
{
    /// <summary>
    /// The requested effect, named by its ID in the pack.
    /// </summary>
    public class EffectEntity
    {
        public string effectID { get; set; }
    }
}
