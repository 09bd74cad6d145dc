/*
 * Bounds for an effect quantity; both stay 0 unless set.
 */
namespace CrowdControl.PubSub.Messages.Entities.Effects
{
    public class EffectQuantityRange
    {
        public int min { get; set; } = 0;
        public int max { get; set; } = 0;
    }
}
