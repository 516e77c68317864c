using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Syrilix.SharePoint.UI.Administration.Lists.Exceptions
{
    /// <summary>
    /// Exception, thrown if the configuration list cant be found
    /// </summary>
    [Serializable()]
    public class ConfigListNotFoundException : Exception
    {
        /// <summary>
        /// Creates a basic object
        /// </summary>
        public ConfigListNotFoundException() : base() { }

        /// <summary>
        /// Creates an object with a message for the user
        /// </summary>
        /// <param name="message">message for the user/param>
        public ConfigListNotFoundException(string message) : base(message) { }

        /// <summary>
        /// Creates an execption with a message and the exception that happend before
        /// </summary>
        /// <param name="message">friendly message</param>
        /// <param name="innerException">exception that occured before</param>
        public ConfigListNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected ConfigListNotFoundException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        { }
    }
}
