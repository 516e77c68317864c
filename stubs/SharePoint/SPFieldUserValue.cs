// Stand-in for SharePoint's SPFieldUserValue and SPFieldUserValueCollection: person values in
// "id;#name" form, resolved against the site's users.
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb _web;

        public SPFieldUserValue(SPWeb web, string fieldValue)
            : base(fieldValue)
        {
            _web = web;
        }

        internal SPFieldUserValue(SPWeb web, int lookupId, string lookupValue)
            : base(lookupId, lookupValue)
        {
            _web = web;
        }

        /// <summary>The site user with this id, or null when the site has none.</summary>
        public SPUser User
        {
            get
            {
                UserData user = _web.Data.Site.FindUser(LookupId);
                return user == null ? null : new SPUser(user);
            }
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            foreach (KeyValuePair<int, string> pair in SPFieldLookupValue.Pairs(fieldValue))
                Add(new SPFieldUserValue(web, pair.Key, pair.Value));
        }
    }
}
