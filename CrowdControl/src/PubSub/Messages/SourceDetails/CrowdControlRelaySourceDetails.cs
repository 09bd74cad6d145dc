/*
 * Fixes type to crowd-control-relay; assigning through the inherited setter changes nothing read.
 */
namespace CrowdControl.PubSub.Messages.SourceDetails
{
    public class CrowdControlRelaySourceDetails : SourceDetails
    {
        public override string type => "crowd-control-relay";
    }
}
