using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Syrilix.SharePoint.UI.Administration.Lists.Exceptions
{
    /// <summary>
    /// Exception, thrown if the configuration list is locked by an other user
    /// </summary>
    [Serializable()]
    public class ConfigItemLockedException : Exception
    {
        /// <summary>
        /// Creates a basic object
        /// </summary>
        public ConfigItemLockedException() : base() { }

        /// <summary>
        /// Creates an object with a message for the user
        /// </summary>
        /// <param name="message">message for the user/param>
        public ConfigItemLockedException(string message) : base(message) { }

        /// <summary>
        /// Creates an execption with a message and the exception that happend before
        /// </summary>
        /// <param name="message">friendly message</param>
        /// <param name="innerException">exception that occured before</param>
        public ConfigItemLockedException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected ConfigItemLockedException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        { }
    }
}
