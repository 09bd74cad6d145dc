/*
 * Fixes type to crowd-control-retry; assigning through the inherited setter changes nothing read.
 */
namespace CrowdControl.PubSub.Messages.SourceDetails
{
    public class CrowdControlRetrySourceDetails : SourceDetails
    {
        public override string type => "crowd-control-retry";
    }
}
