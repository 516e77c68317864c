// Stand-in for the maker's logging library (Syrilix.Logging): hands each entry to System.Diagnostics.Trace.
using System.Diagnostics;
using Microsoft.SharePoint.Administration;

namespace Syrilix.Logging
{
    /// <summary>
    /// Base of a product's logger: writes category, severity and message of each entry to the trace listeners.
    /// </summary>
    public abstract class LoggingService
    {
        /// <summary>
        /// The product name written with each entry.
        /// </summary>
        protected abstract string Product { get; }

        public void Write(string category, string message, TraceSeverity severity)
        {
            Write(category, message, severity, null);
        }

        public void Write(string category, string message, TraceSeverity severity, string stackTrace)
        {
            string entry = string.Format("{0} [{1}] {2}: {3}", Product, category, severity, message);
            if (!string.IsNullOrEmpty(stackTrace))
                entry += " | " + stackTrace;
            Trace.WriteLine(entry);
        }
    }
}
