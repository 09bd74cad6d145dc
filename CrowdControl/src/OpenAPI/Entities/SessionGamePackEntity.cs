/*
 * Pack summary that pairs a GameEntity with metadata typed from the pub-sub message entities.
 */
namespace CrowdControl.OpenAPI.Entities
{
    public class SessionGamePackEntity
    {
        public string gamePackID { get; set; }
        public GameEntity game { get; set; }
        public CrowdControl.PubSub.Messages.Entities.GamePackMetaEntity meta { get; set; }
    }
}
