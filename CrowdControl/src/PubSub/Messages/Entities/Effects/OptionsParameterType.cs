/*
 * Parameter type fixed to options, holding the choices keyed by string; options is null until set.
 */
using System.Collections.Generic;

namespace CrowdControl.PubSub.Messages.Entities.Effects
{
    public class OptionsParameterType : IParameterType
    {
        public string Type { get; } = "options";
        public Dictionary<string, EffectParameterOption> options { get; set; }
    }
}
