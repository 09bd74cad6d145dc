/*
 * Parameter type whose Type is always the fixed string hex-color.
 */
namespace CrowdControl.PubSub.Messages.Entities.Effects
{
    public class HexColorParameterType : IParameterType
    {
        public string Type { get; } = "hex-color";
    }
}
