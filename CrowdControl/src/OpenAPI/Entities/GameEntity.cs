/*
 * Game as listed by getGames, where name may arrive either as plain text or as an object. Only
 * internalName is bound to the JSON name property, and the name getter derives text from it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public class GameEntity
    {
        public string gameID { get; set; }
        [JsonProperty("name")]
        public JToken internalName { get; set; }
        [JsonIgnore]
        public string name
        {
            get
            {
                // The string comes back as is and an object yields its public member. For example,
                // {"name":{"public":"X"}} reads "X", while a missing name or any other token type
                // reads "".
                if (internalName == null) return "";
                if (internalName.Type == JTokenType.String) return internalName.ToString();
                if (internalName is JObject internalNameObj)
                {
                    // Reading name writes the public member back into internalName, so the getter
                    // changes state and later serialization sends the text instead of the object.
                    internalName = JToken.FromObject(internalNameObj["public"]);
                    return internalName.ToString();
                }
                return "";
            }
        }
        public string description { get; set; }
        public string image { get; set; }
        public List<string> tags { get; set; } = new List<string>();
        public List<string> keywords { get; set; } = new List<string>();
        public TwitchGameDetails twitch { get; set; }
        public bool recommended { get; set; }
        public string releaseDate { get; set; }
        public List<string> platforms { get; set; } = new List<string>();
        public bool earlyAccess { get; set; }
        public bool newUpdate { get; set; }
        public bool disabled { get; set; }
        public List<string> packs { get; set; } = new List<string>();
        public List<GameClip> clips { get; set; } = new List<GameClip>();
    }

    public class TwitchGameDetails
    {
        public string id { get; set; }
    }

    public class GameClip
    {
        public string name { get; set; }
        public string platform { get; set; }
        public string url { get; set; }
    }
}
