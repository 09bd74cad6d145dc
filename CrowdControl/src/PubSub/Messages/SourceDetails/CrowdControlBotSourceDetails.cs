/*
 * Fixes type to crowd-control-bot; assigning through the inherited setter changes nothing read.
 */
namespace CrowdControl.PubSub.Messages.SourceDetails
{
    public class CrowdControlBotSourceDetails : SourceDetails
    {
        public override string type => "crowd-control-bot";
    }
}
