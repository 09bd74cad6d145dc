/*
 * Custom effect definition sent by setAllCustomEffects and replaceCustomEffect and read back by
 * getCustomEffects. Every field has a default, so a new instance serializes with empty strings,
 * zeros and non-null quantity, duration and parameter objects.
 */
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public class CustomEffectEntity : IEffect
    {
        public string name { get; set; } = "";
        public string description { get; set; } = "";
        public int price { get; set; } = 0;
        public string image { get; set; } = "";
        public float sessionCooldown { get; set; } = 0;
        public float userCooldown { get; set; } = 0;
        public List<string> category { get; set; } = new List<string>();
        public EffectQuantityRangeEntity quantity { get; set; } = new EffectQuantityRangeEntity();
        public EffectDurationEntity duration { get; set; } = new EffectDurationEntity();
        public Dictionary<string, BaseParameterEntity> parameters { get; set; } = new Dictionary<string, BaseParameterEntity>();
    }
}
