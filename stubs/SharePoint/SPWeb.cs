// Stand-in for SharePoint's SPWeb: a handle on one web of the in-memory farm (lists, sub webs,
// property bags, event receivers, users, batch processing).
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPWeb : IDisposable
    {
        internal readonly SPSite SiteHandle;
        internal readonly WebData Data;
        private SPListCollection _lists;
        private SPPropertyBag _properties;
        private Hashtable _allProperties;
        private Hashtable _allPropertiesLoaded;

        internal SPWeb(SPSite site, WebData data)
        {
            SiteHandle = site;
            Data = data;
        }

        public Guid ID { get { return Data.Id; } }

        public string Title { get { return Data.Title; } }

        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }

        public string Url
        {
            get { return Data.Site.WebApplication.Url + (Data.ServerRelativeUrl == "/" ? string.Empty : Data.ServerRelativeUrl); }
        }

        public bool IsRootWeb { get { return Data.ParentId == Guid.Empty; } }

        public SPSite Site { get { return SiteHandle; } }

        public uint Language { get { return Data.Language; } }

        public CultureInfo Locale { get { return new CultureInfo((int)Data.Language); } }

        public bool AllowUnsafeUpdates { get; set; }

        public SPListCollection Lists { get { return _lists ?? (_lists = new SPListCollection(this)); } }

        public SPWebCollection Webs { get { return new SPWebCollection(this); } }

        public SPEventReceiverDefinitionCollection EventReceivers
        {
            get { return new SPEventReceiverDefinitionCollection(Data.Receivers); }
        }

        public SPAlertCollection Alerts { get { return new SPAlertCollection(Data); } }

        public SPUser CurrentUser { get { return new SPUser(SiteHandle.User); } }

        /// <summary>The web's property bag (keys in lower case); its Update stores it.</summary>
        public SPPropertyBag Properties
        {
            get { return _properties ?? (_properties = new SPPropertyBag(Data.Properties)); }
        }

        /// <summary>All properties of the web; changes are stored by SPWeb.Update.</summary>
        public Hashtable AllProperties
        {
            get
            {
                if (_allProperties == null)
                {
                    _allProperties = new Hashtable(Data.Properties);
                    _allPropertiesLoaded = new Hashtable(Data.Properties);
                }
                return _allProperties;
            }
        }

        public SPUser EnsureUser(string logonName)
        {
            if (string.IsNullOrEmpty(logonName))
                throw new ArgumentNullException("logonName");
            return new SPUser(Data.Site.EnsureUser(logonName));
        }

        public SPUserToken GetUserToken(string userName)
        {
            return EnsureUser(userName).UserToken;
        }

        /// <summary>Finds a list of this web by its URL (absolute, server- or web-relative, or a page in it).</summary>
        public SPList GetList(string strUrl)
        {
            if (strUrl == null)
                throw new ArgumentNullException("strUrl");
            string path = Uri.IsWellFormedUriString(strUrl, UriKind.Absolute) ? new Uri(strUrl).AbsolutePath : strUrl;
            path = Uri.UnescapeDataString(path).TrimEnd('/');
            if (!path.StartsWith("/"))
                path = ServerRelative(path);
            foreach (ListData list in Data.Lists)
            {
                string root = ServerRelative(list.Url);
                if (string.Equals(path, root, StringComparison.OrdinalIgnoreCase)
                    || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase))
                    return Lists.Wrap(list);
            }
            throw new FileNotFoundException("The list at <" + strUrl + "> does not exist in the web <" + Url + ">.");
        }

        /// <summary>Applies a CAML batch of New, Save and Delete methods and returns one Result per method.</summary>
        public string ProcessBatchData(string strBatchData)
        {
            return BatchProcessor.Process(this, strBatchData);
        }

        /// <summary>Stores the changes made to AllProperties.</summary>
        public void Update()
        {
            if (_allProperties != null)
            {
                foreach (DictionaryEntry loaded in _allPropertiesLoaded)
                {
                    if (!_allProperties.ContainsKey(loaded.Key))
                        Data.Properties.Remove(loaded.Key);
                }
                foreach (DictionaryEntry entry in _allProperties)
                {
                    if (!_allPropertiesLoaded.ContainsKey(entry.Key) || !Equals(_allPropertiesLoaded[entry.Key], entry.Value))
                        Data.Properties[entry.Key] = entry.Value;
                }
                _allPropertiesLoaded = new Hashtable(_allProperties);
            }
        }

        /// <summary>
        /// Deletes this sub web after its WebDeleting receivers let it go. The root web and a
        /// web with sub webs cannot be deleted.
        /// </summary>
        public void Delete()
        {
            if (IsRootWeb)
                throw new SPException("The root web of a site collection cannot be deleted; delete the site collection instead.");
            foreach (WebData other in Data.Site.Webs.Values)
            {
                if (other.ParentId == Data.Id)
                    throw new SPException("The web <" + Url + "> cannot be deleted because it has sub webs.");
            }
            if (!EventDispatcher.FireWebDeleting(this))
                return;
            Data.Site.Webs.Remove(Data.Id);
        }

        /// <summary>Handles are views on the farm's data, so there is nothing to release.</summary>
        public void Dispose()
        {
        }

        internal string ServerRelative(string webRelativeUrl)
        {
            return Data.ServerRelativeUrl.TrimEnd('/') + "/" + webRelativeUrl.TrimStart('/');
        }
    }

    /// <summary>Stand-in for SharePoint's SPWebCollection: the sub webs of a web.</summary>
    public class SPWebCollection
    {
        private readonly SPWeb _parent;

        internal SPWebCollection(SPWeb parent)
        {
            _parent = parent;
        }

        /// <summary>Makes a sub web at the given URL below the parent web and opens it.</summary>
        public SPWeb Add(string strWebUrl)
        {
            if (string.IsNullOrEmpty(strWebUrl) || strWebUrl.Trim('/').Length == 0)
                throw new ArgumentNullException("strWebUrl");
            string leaf = strWebUrl.Trim('/');
            string url = _parent.ServerRelative(leaf);
            foreach (WebData existing in _parent.Data.Site.Webs.Values)
            {
                if (string.Equals(existing.ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase))
                    throw new SPException("A web already exists at <" + url + ">.");
            }
            var data = new WebData
            {
                Site = _parent.Data.Site,
                ParentId = _parent.ID,
                ServerRelativeUrl = url,
                Title = leaf.Substring(leaf.LastIndexOf('/') + 1),
                Language = _parent.Language
            };
            _parent.Data.Site.Webs.Add(data.Id, data);
            return new SPWeb(_parent.Site, data);
        }
    }
}
