/*
 * Settable fields common to an effect. CustomEffectEntity implements this interface and adds
 * cooldowns and categories that it does not expose.
 */
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public interface IEffect
    {
        string name { get; set; }
        string description { get; set; }
        int price { get; set; }
        string image { get; set; }
        EffectQuantityRangeEntity quantity { get; set; }
        EffectDurationEntity duration { get; set; }
        Dictionary<string, BaseParameterEntity> parameters { get; set; }
    }
}
