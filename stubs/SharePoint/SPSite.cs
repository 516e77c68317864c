// Stand-in for SharePoint's SPSite: a handle on a site collection of the in-memory farm, opened
// as one user (the given token's user, the system account when elevated or outside a request,
// otherwise the user of SPContext.Current).
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly SiteData Data;
        internal readonly UserData User;
        private SPWeb _rootWeb;
        private SPWorkflowManager _workflowManager;

        public SPSite(Guid id)
            : this(Farm.GetSite(id), null)
        {
        }

        public SPSite(Guid id, SPUserToken userToken)
            : this(Farm.GetSite(id), userToken == null ? null : Farm.GetSite(id).EnsureUser(userToken.LoginName))
        {
        }

        internal SPSite(SiteData data, UserData user)
        {
            Data = data;
            User = user ?? DefaultUser(data);
            CatchAccessDeniedException = true;
        }

        private static UserData DefaultUser(SiteData data)
        {
            SPContext context = SPContext.Current;
            if (SPSecurity.IsElevated || context == null)
                return data.SystemAccount;
            return data.EnsureUser(context.Web.CurrentUser.LoginName);
        }

        public Guid ID { get { return Data.Id; } }

        public SPWebApplication WebApplication { get { return Data.WebApplication; } }

        public bool CatchAccessDeniedException { get; set; }

        /// <summary>The root web; the same object on every call for this handle.</summary>
        public SPWeb RootWeb
        {
            get { return _rootWeb ?? (_rootWeb = new SPWeb(this, Data.GetWeb(Data.RootWebId))); }
        }

        public SPUser SystemAccount { get { return new SPUser(Data.SystemAccount); } }

        public SPWorkflowManager WorkflowManager
        {
            get { return _workflowManager ?? (_workflowManager = new SPWorkflowManager()); }
        }

        public SPWeb OpenWeb(Guid gWebId)
        {
            return new SPWeb(this, Data.GetWeb(gWebId));
        }

        /// <summary>Handles are views on the farm's data, so there is nothing to release.</summary>
        public void Dispose()
        {
        }
    }
}
