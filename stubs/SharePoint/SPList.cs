// Stand-in for SharePoint's SPList and SPDocumentLibrary (which the product only casts to; none is
// made): a handle on a list of the in-memory farm (fields, views, root folder, items, event
// receivers, workflow associations).
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        internal readonly SPListCollection Collection;
        internal readonly ListData Data;
        private SPFieldCollection _fields;
        private bool? _allowDeletion;

        internal SPList(SPListCollection collection, ListData data)
        {
            Collection = collection;
            Data = data;
        }

        public Guid ID { get { return Data.Id; } }

        public string Title { get { return Data.Title; } }

        /// <summary>Stored by Update.</summary>
        public bool AllowDeletion
        {
            set { _allowDeletion = value; }
        }

        public SPWeb ParentWeb { get { return Collection.Web; } }

        public SPListCollection Lists { get { return Collection; } }

        public SPFieldCollection Fields { get { return _fields ?? (_fields = new SPFieldCollection(this)); } }

        /// <summary>All items, in ID order.</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, new List<ItemData>(Data.Items)); }
        }

        public int ItemCount { get { return Data.Items.Count; } }

        public SPView DefaultView
        {
            get { return new SPView(this, Data.Views.Find(v => v.DefaultView)); }
        }

        /// <summary>Server-relative URL of the default view page.</summary>
        public string DefaultViewUrl
        {
            get { return ParentWeb.ServerRelative(Data.Views.Find(v => v.DefaultView).Url); }
        }

        public SPFolder RootFolder { get { return new SPFolder(this); } }

        public SPEventReceiverDefinitionCollection EventReceivers
        {
            get { return new SPEventReceiverDefinitionCollection(Data.Receivers); }
        }

        public SPWorkflowAssociationCollection WorkflowAssociations
        {
            get { return new SPWorkflowAssociationCollection(this); }
        }

        /// <summary>A new item, stored (and the item events fired) by its Update.</summary>
        public SPListItem AddItem()
        {
            return new SPListItem(this, null);
        }

        public SPListItem GetItemById(int id)
        {
            ItemData item = Data.FindItem(id);
            if (item == null)
                throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return new SPListItem(this, item);
        }

        /// <summary>Items matching the query; the stand-in honours OrderBy only (items are in ID order otherwise).</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(this, query.Apply(this, new List<ItemData>(Data.Items)));
        }

        /// <summary>Stores AllowDeletion as set on this handle.</summary>
        public void Update()
        {
            if (_allowDeletion.HasValue)
                Data.AllowDeletion = _allowDeletion.Value;
            _allowDeletion = null;
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPListCollection collection, ListData data)
            : base(collection, data)
        {
        }
    }
}
