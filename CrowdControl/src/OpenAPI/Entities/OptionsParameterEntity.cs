/*
 * Its "options" type hides the base property and is visible only through this class.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public class OptionsParameterEntity : BaseParameterEntity
    {
        public new string type { get; } = "options";
    }
}
