using System;
using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists.Security
{
    public static class ElevatedSite
    {
        /// <summary>
        /// The returned site runs as the system account and is a new instance, so the caller owns
        /// it and must dispose it.
        /// </summary>
        public static SPSite GetElevatedSite(SPSite site)
        {
            SPUserToken sysToken = GetSystemToken(site);

            return new SPSite(site.ID, sysToken);
        }

        public static SPSite GetElevatedSite(Guid id)
        {
            // get a new SPSite object that has system admin privileges.
            using (SPSite site = new SPSite(id))
            {
                // The returned site is a separate instance, so disposing this temporary one does
                // not close it.
                return GetElevatedSite(site);
            }
        }

        public static SPWeb GetElevatedWeb(SPWeb web)
        {
            // The site stays open for the returned web; the caller disposes the web and its Site.
            SPSite site = GetElevatedSite(web.Site);
            return site.OpenWeb(web.ID);
        }

        public static SPUserToken GetSystemToken(SPSite site)
        {
            // Cache the current setting for the CatchAccessDeniedException. It
            // must be set to false in the context of this method, and restored
            // to the original when this method exits.
            bool oldCatchAccess = site.CatchAccessDeniedException;

            // to avoid an "Unknown SPRequest error" when calling the SystemAccount
            // while CatchAccessDeniedException is disabled we have to catch the
            // Unauthorized and retry to RunWithElevatedPrivileges
            site.CatchAccessDeniedException = false;
            try
            {
                // With CatchAccessDeniedException off, missing rights surface as
                // UnauthorizedAccessException instead of a redirect to the access-denied page.
                return site.SystemAccount.UserToken;
            }
            catch (UnauthorizedAccessException)
            {
                // The fallback opens a fresh site inside the elevated block, because a site
                // created outside it keeps its original user.
                SPUserToken sysToken = null;
                SPSecurity.RunWithElevatedPrivileges(() =>
                {
                    using (SPSite newSite = new SPSite(site.ID))
                    {
                        sysToken = newSite.SystemAccount.UserToken;
                    }
                });
                return sysToken;
            }
            finally
            {
                site.CatchAccessDeniedException = oldCatchAccess;
            }
        }
    }
}
