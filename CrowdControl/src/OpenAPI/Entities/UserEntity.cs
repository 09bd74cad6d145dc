/*
 * Profile mapped by GetUserProfile, where every field defaults to empty, so absent properties read
 * as "" or as empty lists.
 */
using System.Collections.Generic;

namespace CrowdControl.OpenAPI.Entities
{
    public class UserEntity
    {
        public string ccUID { get; set; } = "";
        public string name { get; set; } = "";
        public string image { get; set; } = "";
        public string type { get; set; } = "";
        public string originID { get; set; } = "";
        public List<string> subscriptions { get; set; } = new List<string>();
        public List<string> roles { get; set; } = new List<string>();
    }
}
