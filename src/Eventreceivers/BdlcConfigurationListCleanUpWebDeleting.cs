/*
 * Handles a web (site) being deleted by removing every configuration-list entry whose WebId equals
 * the deleted web's ID in string form. It uses the configuration list on the site collection's
 * root web, and skips this step when the root web itself is being deleted. Matching items are
 * gathered first and deleted in a second loop, so the list being walked is not changed
 * mid-iteration. In both cases Status is set to Continue, so the deletion goes ahead.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using System.Security.AccessControl;

namespace Syrilix.SharePoint.UI.Administration.Lists.Eventreceivers
{
    /// <summary>
    /// Event receiver, which cleans up the configuration list
    /// </summary>
    public class BdlcConfigurationListCleanUpWebDeleting : SPWebEventReceiver
    {

        #region Public Methods

        public override void WebDeleting(SPWebEventProperties properties)
        {

            base.WebDeleting(properties);
            SPWeb web = properties.Web;
            string webid = web.ID.ToString();
            if (web.IsRootWeb)
            {
                properties.Status = SPEventReceiverStatus.Continue;

                return;
            }
            // web.Site and its RootWeb belong to the event's web, so they are not disposed here.
            using (BdlcConfigurationList configlist = new BdlcConfigurationList(web.Site.RootWeb))
            {
                configlist.IsInitialized();
                List<BdlcConfigurationListItem> allitems = configlist.GetAllItems();
                List<BdlcConfigurationListItem> deletelist = new List<BdlcConfigurationListItem>();
                foreach (BdlcConfigurationListItem item in allitems)
                {
                    if (item.WebId.Equals(webid))
                    {
                        deletelist.Add(item);
                    }
                }

                foreach (BdlcConfigurationListItem item in deletelist)
                {
                    configlist.DeleteItem(item);
                }
            }
            // Continue lets SharePoint carry on deleting the web once its configuration entries
            // are gone.
            properties.Status = SPEventReceiverStatus.Continue;
        }

        #endregion

    }
}
