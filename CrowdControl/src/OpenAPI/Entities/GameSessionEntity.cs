/*
 * Active session as built by GetActiveGameSession; additionalGamePackIDs has no initializer, so it
 * may be null.
 */
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public class GameSessionEntity
    {
        public string gameSessionID { get; set; } = "";
        public string createdAt { get; set; } = "";
        public string menuName { get; set; } = "";
        public string gamePackID { get; set; } = "";
        public string gameID { get; set; } = "";
        public List<string> additionalGamePackIDs;
    }
}
