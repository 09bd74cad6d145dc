/*
 * Game pack as listed by getGamePacks: its game, display metadata and a two-level dictionary of
 * effects keyed by strings. GamePackEffect carries the effect shape of a custom effect without
 * cooldowns or categories. Its name uses the same text-or-object handling as GameEntity, where an
 * object resolves to its public member.
 */
using System;
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public class GamePackEntity
    {
        public string gamePackID { get; set; }
        public GameEntity game { get; set; }
        public GamePackMeta meta { get; set; }
        public Dictionary<string, Dictionary<string, GamePackEffect>> effects { get; set; }
    }

    /// <summary>
    /// Every metadata field defaults to empty, so a field missing from a response reads as "",
    /// false or an empty list.
    /// </summary>
    public class GamePackMeta
    {
        public string name { get; set; } = "";
        public string visibility { get; set; } = "";
        public string releaseDate { get; set; } = "";
        public string platform { get; set; } = "";
        public string note { get; set; } = "";
        public string description { get; set; } = "";
        public bool recommended { get; set; } = false;
        public string emulator { get; set; } = "";
        public string guide { get; set; } = "";
        public List<string> connector { get; set; } = new List<string>();
    }

    public class GamePackEffect
    {
        [Newtonsoft.Json.JsonProperty("name")]
        public Newtonsoft.Json.Linq.JToken internalName { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string name
        {
            get
            {
                if (internalName == null) return "";
                if (internalName.Type == Newtonsoft.Json.Linq.JTokenType.String) return internalName.ToString();
                if (internalName is Newtonsoft.Json.Linq.JObject internalNameObj)
                {
                    // As in GameEntity, the first read of name that finds an object replaces
                    // internalName with the object's public member.
                    internalName = Newtonsoft.Json.Linq.JToken.FromObject(internalNameObj["public"]);
                    return internalName.ToString();
                }
                return "";
            }
        }
        public string note { get; set; } = "";
        public string description { get; set; } = "";
        public int price { get; set; } = 0;
        public string image { get; set; } = "";
        public EffectQuantityRangeEntity quantity { get; set; } = new EffectQuantityRangeEntity();
        public EffectDurationEntity duration { get; set; } = new EffectDurationEntity();
        /// <summary>
        /// Parameters use the same BaseParameterEntity type as custom effects.
        /// </summary>
        public Dictionary<string, BaseParameterEntity> parameters { get; set; } = new Dictionary<string, BaseParameterEntity>();
    }
}
