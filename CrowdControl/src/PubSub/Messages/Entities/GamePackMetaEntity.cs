using CrowdControl.OpenAPI.Entities;

namespace CrowdControl.PubSub.Messages.Entities
{
    /// <summary>
    /// The pub-sub name of a game pack's meta; its fields are those of GamePackMeta.
    /// </summary>
    public class GamePackMetaEntity : GamePackMeta
    {
    }
}
