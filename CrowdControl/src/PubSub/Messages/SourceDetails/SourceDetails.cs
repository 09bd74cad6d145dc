/*
 * Base source details whose type is freely settable unless a subclass overrides it.
 */
namespace CrowdControl.PubSub.Messages.SourceDetails
{
    public class SourceDetails : ISourceDetails
    {
        public virtual string type { get; set; }
    }
}
