// Stand-in for SharePoint's SPJobDefinition, SPJobLockType and SPServer: a timer job of a web
// application. SharePoint's timer service calls Execute; a host plays that part by calling it.
using System;

namespace Microsoft.SharePoint.Administration
{
    public enum SPJobLockType
    {
        Job = 2
    }

    /// <summary>A farm server; the stand-in farm has none to name, so a job is given null (any server).</summary>
    public sealed class SPServer
    {
        private SPServer()
        {
        }
    }

    public class SPJobDefinition
    {
        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }

        /// <summary>The job's work, run by the timer service for one target instance.</summary>
        public virtual void Execute(Guid targetInstanceId)
        {
        }
    }
}
