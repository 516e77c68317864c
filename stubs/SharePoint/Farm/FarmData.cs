// Stand-in for SharePoint's content and configuration databases: the in-memory farm data.
// SPSite, SPWeb, SPList, SPListItem and the other handles are views on these records, so any
// handle opened on the same id sees the same data and disposing a handle loses nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    /// <summary>The farm: web applications and site collections by id.</summary>
    internal static class Farm
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<Guid, SiteData> Sites = new Dictionary<Guid, SiteData>();
        internal static readonly Dictionary<string, Administration.SPWebApplication> WebApplications =
            new Dictionary<string, Administration.SPWebApplication>(StringComparer.OrdinalIgnoreCase);

        internal static SiteData GetSite(Guid id)
        {
            lock (Sync)
            {
                SiteData site;
                if (!Sites.TryGetValue(id, out site))
                    throw new System.IO.FileNotFoundException("The site with the id " + id + " could not be found.");
                return site;
            }
        }
    }

    internal class SiteData
    {
        internal const int SystemAccountId = 1073741823;
        internal Guid Id = Guid.NewGuid();
        internal Administration.SPWebApplication WebApplication;
        internal string ServerRelativeUrl;
        internal Guid RootWebId;
        internal readonly Dictionary<Guid, WebData> Webs = new Dictionary<Guid, WebData>();
        internal readonly List<UserData> Users = new List<UserData>();
        internal int NextUserId = 1;

        internal UserData SystemAccount { get { return Users.Find(u => u.Id == SystemAccountId); } }

        internal UserData FindUser(int id) { return Users.Find(u => u.Id == id); }

        /// <summary>
        /// Any login is accepted here and given the next free id, with its name taken from after
        /// the last '\' or '|'; SharePoint's EnsureUser resolves the login against the directory
        /// and throws when it cannot find the user.
        /// </summary>
        internal UserData EnsureUser(string login)
        {
            var user = Users.Find(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
            if (user != null)
                return user;
            int slash = login.LastIndexOfAny(new[] { '\\', '|' });
            user = new UserData { Id = NextUserId++, Login = login, Name = slash >= 0 ? login.Substring(slash + 1) : login };
            Users.Add(user);
            return user;
        }

        internal WebData GetWeb(Guid id)
        {
            WebData web;
            if (!Webs.TryGetValue(id, out web))
                throw new System.IO.FileNotFoundException("The web with the id " + id + " could not be found.");
            return web;
        }
    }

    internal class UserData
    {
        internal int Id;
        internal string Login;
        internal string Name;
    }

    internal class WebData
    {
        internal Guid Id = Guid.NewGuid();
        internal SiteData Site;
        internal Guid ParentId;
        internal string Title;
        internal string ServerRelativeUrl;
        /// <summary>
        /// Every web starts with language 1033 in this stub, whereas SharePoint takes the language
        /// chosen when the web is created.
        /// </summary>
        internal uint Language = 1033;
        internal readonly Hashtable Properties = new Hashtable();
        internal readonly List<ListData> Lists = new List<ListData>();
        internal readonly List<ReceiverData> Receivers = new List<ReceiverData>();
        internal readonly List<AlertData> Alerts = new List<AlertData>();
    }

    /// <summary>An alert of a web on one of its lists (the product only finds and deletes them).</summary>
    internal class AlertData
    {
        internal readonly Guid Id = Guid.NewGuid();
        internal readonly Guid ListId;

        internal AlertData(Guid listId)
        {
            ListId = listId;
        }
    }

    internal class ReceiverData
    {
        internal Guid Id = Guid.NewGuid();
        internal string Name = string.Empty;
        internal string Class = string.Empty;
        internal string Assembly = string.Empty;
        internal SPEventReceiverType Type;
        internal int SequenceNumber = 10000;

        internal ReceiverData Clone() { return (ReceiverData)MemberwiseClone(); }
    }

    internal class ListData
    {
        internal Guid Id = Guid.NewGuid();
        internal string Title;
        /// <summary>Web-relative URL of the root folder, e.g. "Lists/Orders".</summary>
        internal string Url;
        internal bool AllowDeletion = true;
        internal readonly List<FieldData> Fields = new List<FieldData>();
        internal readonly List<ViewData> Views = new List<ViewData>();
        internal readonly List<ItemData> Items = new List<ItemData>();
        internal int NextItemId = 1;
        internal readonly Hashtable RootFolderProperties = new Hashtable();
        internal readonly List<ReceiverData> Receivers = new List<ReceiverData>();
        internal readonly List<SPWorkflowAssociation> WorkflowAssociations = new List<SPWorkflowAssociation>();

        internal FieldData FindByInternalName(string name)
        {
            return Fields.Find(f => f.InternalName == name);
        }

        /// <summary>As SharePoint looks a field up by name: display name first, then internal name.</summary>
        internal FieldData FindByName(string name)
        {
            return Fields.Find(f => f.Title == name) ?? FindByInternalName(name);
        }

        internal ItemData FindItem(int id) { return Items.Find(i => i.Id == id); }
    }

    internal class FieldData
    {
        internal Guid Id = Guid.NewGuid();
        internal string InternalName;
        internal string Title;
        internal SPFieldType Type;
        internal string Group = string.Empty;
        internal bool Hidden;
        internal bool ReadOnly;
        internal bool Required;
        internal string DefaultValue;
        // type-specific settings
        internal int NumberFormat = -1;
        internal int DateTimeFormat = 1;
        internal int MaxLength = 255;
        internal int RichTextMode;
        internal System.Collections.Specialized.StringCollection Choices = new System.Collections.Specialized.StringCollection();

        internal FieldData Clone()
        {
            var copy = (FieldData)MemberwiseClone();
            copy.Choices = new System.Collections.Specialized.StringCollection();
            foreach (string choice in Choices)
                copy.Choices.Add(choice);
            return copy;
        }

        internal void CopyFrom(FieldData other)
        {
            var copy = other.Clone();
            foreach (var f in typeof(FieldData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                f.SetValue(this, f.GetValue(copy));
        }
    }

    internal class ViewData
    {
        /// <summary>Web-relative URL of the view page.</summary>
        internal string Url;
        internal bool DefaultView;
        internal List<string> ViewFields = new List<string>();

        internal ViewData Clone()
        {
            var copy = (ViewData)MemberwiseClone();
            copy.ViewFields = new List<string>(ViewFields);
            return copy;
        }
    }

    internal class ItemData
    {
        internal int Id;
        internal Guid UniqueId = Guid.NewGuid();
        /// <summary>Stored values by internal field name, already in the field's type.</summary>
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        internal readonly List<SPWorkflow> Workflows = new List<SPWorkflow>();
    }
}
