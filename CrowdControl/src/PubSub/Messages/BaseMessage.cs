namespace CrowdControl.PubSub.Messages
{
    /// <summary>
    /// Common base of the direct, private and public broadcast messages.
    /// </summary>
    public class BaseMessage
    {
    }
}
