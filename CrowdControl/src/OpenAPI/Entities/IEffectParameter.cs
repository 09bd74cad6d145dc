/*
 * Parameter contract with a settable name and a read-only type.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public interface IEffectParameter
    {
        string name { get; set; }
        string type { get; }
    }
}
