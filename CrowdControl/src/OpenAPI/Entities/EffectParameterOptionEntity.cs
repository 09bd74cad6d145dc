/*
 * Parameter option whose nullable priority is omitted when it is unset.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public class EffectParameterOptionEntity
    {
        public string name { get; set; }
        public int? priority { get; set; }
    }
}
