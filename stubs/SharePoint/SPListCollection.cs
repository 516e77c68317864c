// Stand-in for SharePoint's SPListCollection and SPListTemplateType: the lists of a web, and how
// a list is made (with the built-in fields and default view of a generic list).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Only GenericList of SharePoint's list template types is defined in this stub.
    /// </summary>
    public enum SPListTemplateType
    {
        GenericList = 100
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb _web;

        internal SPListCollection(SPWeb web)
        {
            _web = web;
        }

        public SPWeb Web { get { return _web; } }

        public SPList this[Guid uniqueID]
        {
            get { return GetList(uniqueID, true); }
        }

        public SPList GetList(Guid uniqueID, bool fetchMetadata)
        {
            ListData list = _web.Data.Lists.Find(l => l.Id == uniqueID);
            if (list == null)
                throw new SPException("List does not exist. The list with the id " + uniqueID + " is not in the web <" + _web.Url + ">.");
            return Wrap(list);
        }

        /// <summary>Makes a list from a template with a URL derived from the title; returns its id.</summary>
        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            // The description is ignored in this stub, unlike SharePoint, which stores it as the
            // list's description.
            return Add(title, description, "Lists/" + StripUrlCharacters(title), null, (int)templateType, null);
        }

        /// <summary>Makes a list at the given web-relative URL; every template gives a generic list.</summary>
        public Guid Add(string title, string description, string url, string featureId, int templateType, string docTemplateType)
        {
            if (string.IsNullOrEmpty(title))
                throw new ArgumentNullException("title");
            url = (url ?? StripUrlCharacters(title)).Trim('/');
            foreach (ListData existing in _web.Data.Lists)
            {
                if (string.Equals(existing.Title, title, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(existing.Url, url, StringComparison.OrdinalIgnoreCase))
                    throw new SPException("A list, survey, discussion board, or document library with the specified title or URL already exists in this Web site. Please choose another title.");
            }
            // The description, featureId and docTemplateType arguments are ignored here, unlike
            // SharePoint, which uses them for the new list.
            ListData list = ListFactory.Create(title, url);
            _web.Data.Lists.Add(list);
            return list.Id;
        }

        /// <summary>Deletes a list; a list whose AllowDeletion is off is refused.</summary>
        public void Delete(Guid uniqueID)
        {
            ListData list = _web.Data.Lists.Find(l => l.Id == uniqueID);
            if (list == null)
                throw new SPException("List does not exist. The list with the id " + uniqueID + " is not in the web <" + _web.Url + ">.");
            if (!list.AllowDeletion)
                throw new SPException("The list <" + list.Title + "> cannot be deleted because its AllowDeletion property is false.");
            _web.Data.Lists.Remove(list);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (ListData list in new List<ListData>(_web.Data.Lists))
                yield return Wrap(list);
        }

        internal SPList Wrap(ListData list)
        {
            return new SPList(this, list);
        }

        private static string StripUrlCharacters(string title)
        {
            var chars = new List<char>();
            foreach (char c in title)
            {
                if ("~\"#%&*:<>?\\{|}/".IndexOf(c) < 0)
                    chars.Add(c);
            }
            return new string(chars.ToArray()).Trim();
        }
    }

    /// <summary>Builds the records of a new list: built-in fields and the default view.</summary>
    internal static class ListFactory
    {
        internal static ListData Create(string title, string url)
        {
            var list = new ListData
            {
                Title = title,
                Url = url
            };
            // A generic list made by SharePoint has more built-in fields than the eleven added
            // here.
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.ContentTypeId, "ContentTypeId", "Content Type ID", SPFieldType.ContentTypeId, true, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.Title, "Title", "Title", SPFieldType.Text, false, false, true));
            FieldData contentType = BuiltIn(SPBuiltInFieldId.ContentType, "ContentType", "Content Type", SPFieldType.Computed, false, false);
            contentType.Group = "_Hidden";
            list.Fields.Add(contentType);
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.ID, "ID", "ID", SPFieldType.Counter, false, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.Modified, "Modified", "Modified", SPFieldType.DateTime, false, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.Created, "Created", "Created", SPFieldType.DateTime, false, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.Author, "Author", "Created By", SPFieldType.User, false, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.Editor, "Editor", "Modified By", SPFieldType.User, false, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.Attachments, "Attachments", "Attachments", SPFieldType.Attachments, false, false));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.LinkTitleNoMenu, "LinkTitleNoMenu", "Title", SPFieldType.Computed, false, true));
            list.Fields.Add(BuiltIn(SPBuiltInFieldId.LinkTitle, "LinkTitle", "Title", SPFieldType.Computed, false, true));
            var view = new ViewData { DefaultView = true, Url = url + "/AllItems.aspx" };
            view.ViewFields.AddRange(new[] { "Attachments", "LinkTitle" });
            list.Views.Add(view);
            return list;
        }

        private static FieldData BuiltIn(Guid id, string internalName, string title, SPFieldType type, bool hidden, bool readOnly, bool required = false)
        {
            return new FieldData
            {
                Id = id,
                InternalName = internalName,
                Title = title,
                Type = type,
                Hidden = hidden,
                ReadOnly = readOnly,
                Required = required,
                Group = hidden ? "_Hidden" : string.Empty
            };
        }
    }
}
