// Stand-in for SharePoint's SPAlert and SPAlertCollection: the alerts of a web.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPAlert
    {
        private readonly AlertData _data;

        internal SPAlert(AlertData data)
        {
            _data = data;
        }

        public Guid ID { get { return _data.Id; } }

        public Guid ListID { get { return _data.ListId; } }
    }

    public class SPAlertCollection : IEnumerable
    {
        private readonly WebData _web;

        internal SPAlertCollection(WebData web)
        {
            _web = web;
        }

        public void Delete(Guid idAlert)
        {
            if (_web.Alerts.RemoveAll(a => a.Id == idAlert) == 0)
                throw new ArgumentException("The alert " + idAlert + " does not exist.");
        }

        public IEnumerator GetEnumerator()
        {
            foreach (AlertData alert in new List<AlertData>(_web.Alerts))
                yield return new SPAlert(alert);
        }
    }
}
