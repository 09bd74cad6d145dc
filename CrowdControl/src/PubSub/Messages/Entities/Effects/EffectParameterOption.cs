/*
 * One named option of an options parameter; priority stays null when absent.
 */
namespace CrowdControl.PubSub.Messages.Entities.Effects
{
    public class EffectParameterOption
    {
        public string name { get; set; }
        public int? priority { get; set; }
    }
}
