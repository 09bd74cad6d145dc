namespace CrowdControl.PubSub.Messages.SourceDetails
{
    //Represents possible request source details
    public interface ISourceDetails
    {
        //Represents the request source type
        string type { get; }
    }
}
