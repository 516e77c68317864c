/*
 * Writes messages and errors to the SharePoint trace log through the LoggingService base, using
 * one shared Logger instance and each category's Description text as the log area. Message
 * overloads prefix the text with a fixed product tag and default to Medium severity. Error
 * overloads use Unexpected severity unless one is given, and when the stack trace is non-empty
 * they write it again as a second entry. LogToFile bypasses the trace log and appends timestamped
 * lines to a fixed local file.
 */
using System;
using System.IO;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Syrilix.Logging;
using Microsoft.SharePoint.Administration;

namespace Syrilix.SharePoint.UI.Administration.Lists.Logging
{
    public class Logger : LoggingService
    {
        private static Logger _current;
        public static Logger Current
        {
            // The instance is created on first access and reused by every static method after
            // that.
            get { return _current ?? (_current = new Logger()); }
        }

        protected override string Product
        {
            // This is the product name the LoggingService base class receives.
            get { return Constants.CONST_PRODUCTNAME_FULL; }
        }

        /// <summary>
        /// Logs the timestamp and the given message.
        /// </summary>
        /// <param name="message"></param>
        public static void LogMessage(string message)
        {
            Current.Write(LogCategory.UnknownMessage.Description(), string.Format("CALRIRIX: {0}", message), TraceSeverity.Medium);
        }

        /// <summary>
        /// Logs the timestamp and the given message and category.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="message"></param>
        public static void LogMessage(LogCategory category, string message)
        {
            Current.Write(category.Description(), string.Format("CALRIRIX: {0}", message), TraceSeverity.Medium);
        }

        /// <summary>
        /// Logs the timestamp and the given message and category.
        /// </summary>
        /// <param name="category"></param>
        /// <param name="message"></param>
        public static void LogMessage(LogCategory category, string message, TraceSeverity traceSeverity)
        {
            Current.Write(category.Description(), string.Format("CALRIRIX: {0}", message), traceSeverity);
        }

        /// <summary>
        /// Appends the timestamp and the given message to a log file.
        /// </summary>
        /// <param name="message"></param>
        public static void LogToFile(string message)
        {
            // Any failure to write, such as a missing drive or denied access, is swallowed, so
            // this method never throws to its caller.
            try
            {
                // DateTime.Now is formatted in the current culture, and the trailing CRLF puts
                // each entry on its own line.
                message = string.Format("{0} {1}\r\n", DateTime.Now, message);
                File.AppendAllText(@"e:/log.txt", message);
            }
            catch(Exception)
            { }
        }

        /// <summary>
        /// Logs an Exception and all of its inner exceptions.
        /// </summary>
        /// <param name="ex"></param>
        public static void LogError(Exception ex)
        {
            // The logged text comes from ExceptionMessage.GetUserFriendly rather than ex.Message.
            // The stack trace is passed with it, and when non-empty it is also written again as a
            // separate entry.
            Current.Write(LogCategory.UnknownError.Description(), ExceptionMessage.GetUserFriendly(ex), TraceSeverity.Unexpected, ex.StackTrace);

            if (!string.IsNullOrEmpty(ex.StackTrace))
                Current.Write(LogCategory.UnknownError.Description(), ex.StackTrace, TraceSeverity.Unexpected);
        }

        public static void LogError(LogCategory category, Exception ex)
        {
            Current.Write(category.Description(), ExceptionMessage.GetUserFriendly(ex), TraceSeverity.Unexpected, ex.StackTrace);

            if (!string.IsNullOrEmpty(ex.StackTrace))
                Current.Write(category.Description(), ex.StackTrace, TraceSeverity.Unexpected);
        }

        public static void LogError(LogCategory category, string message, Exception ex)
        {
            // Unlike the message overloads, this writes the caller's message without the product
            // prefix.
            Current.Write(category.Description(), message, TraceSeverity.Unexpected, ex.StackTrace);

            if (!string.IsNullOrEmpty(ex.StackTrace))
                Current.Write(category.Description(), ex.StackTrace, TraceSeverity.Unexpected);
        }

        public static void LogError(LogCategory category, String message, TraceSeverity traceSeverity, Exception ex)
        {
            // This is the only error overload that uses the caller's severity, both for the
            // message and for the stack-trace entry.
            Current.Write(category.Description(), string.Format("CALRIRIX: {0}", message), traceSeverity, ex.StackTrace);

            if (!string.IsNullOrEmpty(ex.StackTrace))
                Current.Write(category.Description(), ex.StackTrace, traceSeverity);
        }
    }
}
