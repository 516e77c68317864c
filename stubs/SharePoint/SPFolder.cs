// Stand-in for SharePoint's SPFolder, as far as a list's root folder: its name, URLs and
// property bag.
using System.Collections;

namespace Microsoft.SharePoint
{
    public class SPFolder
    {
        private readonly SPList _list;
        private readonly Hashtable _properties;

        internal SPFolder(SPList list)
        {
            _list = list;
            _properties = new Hashtable(list.Data.RootFolderProperties);
        }

        public string Name { get { return _list.Data.Url.Substring(_list.Data.Url.LastIndexOf('/') + 1); } }

        /// <summary>Web-relative URL, e.g. "Lists/Orders".</summary>
        public string Url { get { return _list.Data.Url; } }

        /// <summary>The folder's property bag (a copy; changes made to it are not stored).</summary>
        public Hashtable Properties { get { return _properties; } }
    }
}
