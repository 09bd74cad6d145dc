/*
 * Holds integer min and max bounds, both zero until set.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public class EffectQuantityRangeEntity
    {
        public int min { get; set; } = 0;
        public int max { get; set; } = 0;
    }
}
