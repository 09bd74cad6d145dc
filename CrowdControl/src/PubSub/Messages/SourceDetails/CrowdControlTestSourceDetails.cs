/*
 * Fixes type to crowd-control-test; assigning through the inherited setter changes nothing read.
 */
namespace CrowdControl.PubSub.Messages.SourceDetails
{
    public class CrowdControlTestSourceDetails : SourceDetails
    {
        public override string type => "crowd-control-test";
    }
}
