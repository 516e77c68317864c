// Stand-in for SharePoint's event properties: SPEventPropertiesBase (cancel, status, message),
// SPItemEventProperties, SPItemEventDataCollection and SPWebEventProperties.
using System;
using System.Collections;

namespace Microsoft.SharePoint
{
    public abstract class SPEventPropertiesBase
    {
        private SPEventReceiverStatus _status;

        /// <summary>Setting Cancel to true cancels with an error, as SharePoint does.</summary>
        public bool Cancel
        {
            set { _status = value ? SPEventReceiverStatus.CancelWithError : SPEventReceiverStatus.Continue; }
        }

        public SPEventReceiverStatus Status
        {
            get { return _status; }
            set { _status = value; }
        }

        public string ErrorMessage { get; set; }
    }

    public class SPItemEventProperties : SPEventPropertiesBase
    {
        private readonly SPSite _site;
        private readonly SPList _list;
        private readonly SPListItem _listItem;

        internal SPItemEventProperties(SPSite site, SPList list, SPListItem listItem, SPItemEventDataCollection after, string beforeUrl)
        {
            _site = site;
            _list = list;
            _listItem = listItem;
            AfterProperties = after;
            BeforeUrl = beforeUrl;
        }

        public SPWeb Web { get { return _list.ParentWeb; } }

        public SPList List { get { return _list; } }

        public Guid ListId { get { return _list.ID; } }

        /// <summary>Null while an item is being added and after it was deleted.</summary>
        public SPListItem ListItem { get { return _listItem; } }

        public SPItemEventDataCollection AfterProperties { get; private set; }

        /// <summary>Web-relative URL of the item before the change; empty while adding.</summary>
        public string BeforeUrl { get; private set; }

        public int CurrentUserId { get { return _site.User.Id; } }

        /// <summary>Opens the site as the user who made the change.</summary>
        public SPSite OpenSite()
        {
            return new SPSite(_site.Data, _site.User);
        }
    }

    /// <summary>Field values by internal name, in the text form SharePoint hands to receivers.</summary>
    public class SPItemEventDataCollection
    {
        private readonly Hashtable _values = new Hashtable();
        private readonly Hashtable _changed = new Hashtable();

        public object this[string fieldName]
        {
            get { return _values[fieldName]; }
            set { _values[fieldName] = value; }
        }

        /// <summary>The fields whose new value differs from the stored one (all set fields while adding).</summary>
        public Hashtable ChangedProperties { get { return _changed; } }

        internal ICollection Keys { get { return new ArrayList(_values.Keys); } }

        internal SPItemEventDataCollection Copy()
        {
            var copy = new SPItemEventDataCollection();
            foreach (DictionaryEntry entry in _values)
                copy[(string)entry.Key] = entry.Value;
            return copy;
        }
    }

    public class SPWebEventProperties : SPEventPropertiesBase
    {
        internal SPWebEventProperties(SPWeb web)
        {
            Web = web;
        }

        public SPWeb Web { get; private set; }
    }
}
