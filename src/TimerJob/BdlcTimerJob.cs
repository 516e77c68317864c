using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Syrilix.SharePoint.UI.Administration.Lists.TimerJob
{
    /// <summary>
    /// The background update SharePoint's timer service runs for a web application: each of its
    /// site collections gets its due configured lists updated.
    /// </summary>
    public class BdlcTimerJob : SPJobDefinition
    {
        /// <summary>
        /// A job of the given name for the web application, run on one server at a time.
        /// </summary>
        public BdlcTimerJob(string name, SPWebApplication webApplication)
            : base(name, webApplication, null, SPJobLockType.Job) { }

        /// <summary>
        /// Updates the due configured lists of each site collection of the web application.
        /// </summary>
        public override void Execute(Guid targetInstanceId)
        {
            foreach (SPSite site in WebApplication.Sites)
            {
                using (site)
                {
                    new BusinessDataListConnectorLogic().UpdateAllLists(site);
                }
            }
        }
    }
}
