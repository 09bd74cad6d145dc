/*
 * Its "hex-color" type hides the base property and is visible only through this class.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public class HexColorParameterEntity : BaseParameterEntity
    {
        public new string type { get; } = "hex-color";
    }
}
