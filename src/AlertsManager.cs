/*
 * Deletes every alert in the web whose ListID matches the given list. GetListAlerts collects the
 * matching alert IDs, and DeleteAllListAlerts then deletes each one by ID from the same
 * collection.
 */
using System.Collections.Generic;

using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    internal class AlertsManager
    {
        private SPWeb _web;
        private SPList _list;

        public AlertsManager(SPWeb web, SPList list)
        {
            _web = web;
            _list = list;
        }

        /// <summary>
        /// Returns the IDs of alerts tied to _list in collection order, or an empty list when none
        /// match.
        /// </summary>
        private List<System.Guid> GetListAlerts(SPAlertCollection alertCollection)
        {
            var ids = new List<System.Guid>();
            foreach (SPAlert singleAlert in alertCollection)
            {
                if (singleAlert.ListID.Equals(_list.ID))
                {
                    ids.Add(singleAlert.ID);
                }
            }
            return ids;
        }

        public void DeleteAllListAlerts()
        {
            SPAlertCollection alerts = _web.Alerts;
            // IDs are gathered first so that no alert is deleted while the collection is still
            // being enumerated.
            List<System.Guid> alertsIds = GetListAlerts(alerts);
            foreach (System.Guid id in alertsIds)
            {
                alerts.Delete(id);
            }
        }
    }
}
