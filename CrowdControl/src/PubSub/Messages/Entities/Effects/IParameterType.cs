using System;

namespace CrowdControl.PubSub.Messages.Entities.Effects
{
    //Represents possible types for parameter entities
    public interface IParameterType
    {
        /// <summary>
        /// Fixed string naming the parameter kind.
        /// </summary>
        string Type { get; }
    }
}
