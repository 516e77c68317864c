using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Syrilix.SharePoint.UI.Administration.Lists.Exceptions
{
    /// <summary>
    /// Cant map the result values to the target list
    /// </summary>
    [Serializable()]
    public class FieldMappingException : Exception
    {
        /// <summary>
        /// Creates a basic object
        /// </summary>
        public FieldMappingException() : base() { }

        /// <summary>
        /// Creates an object with a message for the user
        /// </summary>
        /// <param name="message">message for the user/param>
        public FieldMappingException(string message) : base(message) { }

        /// <summary>
        /// Creates an execption with a message and the exception that happend before
        /// </summary>
        /// <param name="message">friendly message</param>
        /// <param name="innerException">exception that occured before</param>
        public FieldMappingException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        protected FieldMappingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        { }
    }
}
