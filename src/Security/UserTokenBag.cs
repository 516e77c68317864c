/*
 * Stores in the root web's property bag the time a user token was last set, and reads that time
 * back.
 */
using Microsoft.SharePoint;
using System;

namespace Syrilix.SharePoint.UI.Administration.Lists.Security
{
    internal class UserTokenBag
    {
        private static readonly string _userTokenKey = "UserTokenSetDate";

        internal static DateTime GetTokenDate(SPSite site)
        {
            DateTime date = DateTime.MinValue;
            var bag = site.RootWeb.Properties;

            if (bag.ContainsKey(_userTokenKey))
            {
                // A missing key or unparseable text yields DateTime.MinValue, which callers can
                // treat as never set.
                if (!DateTime.TryParse(bag[_userTokenKey], out date))
                    date = DateTime.MinValue;
            }

            return date;
        }

        internal static void SetTokenDate(SPSite site)
        {
            var bag = site.RootWeb.Properties;
            // The date is written with DateTime.Now.ToString and read with TryParse, both in the
            // current culture, so a culture change between the two can make the stored value
            // unreadable.
            if (bag.ContainsKey(_userTokenKey))
                bag[_userTokenKey] = DateTime.Now.ToString();
            else
                bag.Add(_userTokenKey, DateTime.Now.ToString());

            // Unsafe updates are enabled only around the property-bag save and then set back to
            // their previous value.
            bool oldAllowUnsafeUpdates = site.RootWeb.AllowUnsafeUpdates;
            site.RootWeb.AllowUnsafeUpdates = true;
            bag.Update();
            site.RootWeb.AllowUnsafeUpdates = oldAllowUnsafeUpdates;
        }
    }
}
