using System;
using System.Collections.Generic;

namespace Syrilix.SharePoint.UI.Administration.Lists.Exceptions
{
    /// <summary>
    /// Evaluating of exceptions and getting user friendly messages out of it
    /// </summary>
    public class ExceptionMessage
    {
        public static string GetUserFriendly(Exception exception)
        {
            // The message must match a known trigger exactly, including punctuation, or no
            // translation is found.
            string message = exception.Message;
            MessageTrigger trigger = new MessageTrigger();
            string friendly = trigger.GetUserFriendlyFromResource(message);
            if (!string.IsNullOrEmpty(friendly))
            {
                // With a translation the result is "friendly - Original message: raw", so the raw
                // text is always kept.
                return string.Format("{0} - Original message: {1}", friendly, message);
            }
            return message;
        }

        /// <summary>
        /// This returns a new exception wrapping the original only when a translation exists.
        /// Otherwise the original exception object is returned.
        /// </summary>
        public static Exception GetUserFriendlyException(Exception exception)
        {
            string message = exception.Message;
            MessageTrigger trigger = new MessageTrigger();
            string friendly = trigger.GetUserFriendlyFromResource(message);
            // The wrapper is built even when it is not used. It is only returned when friendly is
            // non-empty.
            var ex = new Exception(string.Format("{0} - Original message: {1}", friendly, message), exception);
            if (!string.IsNullOrEmpty(friendly))
            {
                return ex;
            }
            return exception;
        }

        /// <summary>
        /// Getting userfriendly message out of the exception
        /// </summary>
        /// <param name="ex">the exception</param>
        /// <param name="formatString">
        ///  number { 0 } will be overwritten by the message of the occured exception
        /// </param>
        /// <returns></returns>
        public static string GetUserFriendly(Exception ex, string formatString)
        {
            // formatString must hold a valid {0} placeholder, or string.Format throws a
            // FormatException.
            return string.Format(formatString, ex.Message);
        }

        /// <summary>
        /// Returns an empty debug message
        /// </summary>
        /// <param name="ex">the exception</param>
        /// <returns></returns>
        public static string GetForDebug(Exception ex)
        {
            return "";
        }

    }
    /// <summary>
    /// Class to translate error messages
    /// </summary>
    internal class MessageTrigger : Dictionary<string, string>
    {
        /// <summary>
        /// Keys are exact exception messages and values are resource keys. Several messages may
        /// share one resource key, but adding the same message twice throws in this constructor.
        /// </summary>
        public MessageTrigger()
        {
            // BCS errors
            Add("Could not load file or assembly 'Syrilix.License.Interfaces, Version=1.12.1.0, Culture=neutral, PublicKeyToken=5aa2b7e0fd8b40f5' or one of its dependencies. The system cannot find the file specified.", "ufm_001");
            Add("The request failed with HTTP status 404: Not Found.", "ufm_002");
            Add("Index and count must refer to a location within the string. Parameter name: count", "ufm_003");
            Add("Object reference not set to an instance of an object.", "ufm_004");
            Add("The security database on the server does not have a computer account for this workstation trust relationship", "ufm_005");
            Add("These columns don't currently have unique values.", "ufm_006"); // comes if the primary column is sorted but the data is not
            // or if twice the same primary key is returned from the BDC
            Add("List update failed. (L2) Unable to associate PrimaryKey to raw DataTable!", "ufm_006");
            Add("(L2) Unable to associate PrimaryKey to raw DataTable!", "ufm_006");
        }

        public string GetUserFriendlyFromResource(string message)
        {
            // A null message makes ContainsKey throw an ArgumentNullException.
            if (ContainsKey(message))
            {
                // The resource key is resolved here. An empty result makes callers fall back to
                // the raw message.
                return Helpers.GetResource(this[message]);
            }
            return string.Empty;
        }
    }
}
