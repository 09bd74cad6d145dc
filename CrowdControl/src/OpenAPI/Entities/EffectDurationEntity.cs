/*
 * Holds a single integer duration value, which defaults to zero.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public class EffectDurationEntity
    {
        public int value { get; set; } = 0;
    }
}
