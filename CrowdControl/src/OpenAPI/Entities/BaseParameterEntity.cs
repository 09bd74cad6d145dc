/*
 * Effect parameter whose options stay null unless set, so the client's serializer omits them.
 */
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public class BaseParameterEntity : IEffectParameter
    {
        public string name { get; set; }
        public string type { get; set; }
        public Dictionary<string, EffectParameterOptionEntity> options { get; set; }
    }
}
