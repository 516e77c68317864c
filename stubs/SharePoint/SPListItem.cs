// Stand-in for SharePoint's SPListItem: an item of a list. Values set on an item object are kept
// on it until Update stores them; Update, Delete and Recycle fire the list's item event receivers
// ("-ing" before the change, which may cancel it, "-ed" after it).
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPListItem
    {
        internal readonly SPList List;
        internal ItemData Data;
        private readonly Dictionary<string, object> _pending = new Dictionary<string, object>();
        private readonly Guid _newUniqueId = Guid.NewGuid();

        internal SPListItem(SPList list, ItemData data)
        {
            List = list;
            Data = data;
        }

        /// <summary>0 until a new item is stored.</summary>
        public int ID { get { return Data == null ? 0 : Data.Id; } }

        public Guid UniqueId { get { return Data == null ? _newUniqueId : Data.UniqueId; } }

        public SPList ParentList { get { return List; } }

        public SPWeb Web { get { return List.ParentWeb; } }

        public SPFieldCollection Fields { get { return List.Fields; } }

        /// <summary>Web-relative URL of the item, e.g. "Lists/Orders/5_.000".</summary>
        internal string Url { get { return List.Data.Url + "/" + ID + "_.000"; } }

        public SPWorkflowCollection Workflows
        {
            get { return new SPWorkflowCollection(Data == null ? new List<SPWorkflow>() : Data.Workflows); }
        }

        /// <summary>The value of a field named by display name or internal name.</summary>
        public object this[string fieldName]
        {
            get { return GetValue(FindField(fieldName)); }
            set { SetValue(FindField(fieldName), value); }
        }

        /// <summary>
        /// Values can only be read by field id in this stub, while SharePoint's indexer by Guid can
        /// also set them.
        /// </summary>
        public object this[Guid fieldId]
        {
            get { return GetValue(FindField(fieldId)); }
        }

        /// <summary>Stores a new or changed item, firing ItemAdding/ItemAdded or ItemUpdating/ItemUpdated.</summary>
        public void Update()
        {
            if (Data == null)
                Add();
            else
                Change();
        }

        /// <summary>Deletes the item, firing ItemDeleting (which may cancel it) and ItemDeleted.</summary>
        public void Delete()
        {
            EnsureStored();
            if (!EventDispatcher.FireItemEvent(List, SPEventReceiverType.ItemDeleting, Data, new SPItemEventDataCollection(), Url))
                return;
            List.Data.Items.Remove(Data);
            EventDispatcher.FireItemEvent(List, SPEventReceiverType.ItemDeleted, Data, new SPItemEventDataCollection(), Url);
        }

        /// <summary>Moves the item to the recycle bin: to the list it is gone, as after Delete.</summary>
        public Guid Recycle()
        {
            // Here the item is removed for good and the returned Guid names no recycle bin entry,
            // unlike SharePoint, where that Guid identifies the recycled item, which can be
            // restored.
            Delete();
            return Guid.NewGuid();
        }

        internal FieldData FindField(string name)
        {
            FieldData field = List.Data.FindByName(name);
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range. The list has no field '" + name + "'.");
            return field;
        }

        private FieldData FindField(Guid id)
        {
            FieldData field = List.Data.Fields.Find(f => f.Id == id);
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range. The list has no field with the id " + id + ".");
            return field;
        }

        private object GetValue(FieldData field)
        {
            switch (field.InternalName)
            {
                case "LinkTitle":
                case "LinkTitleNoMenu":
                    return GetValue(List.Data.FindByInternalName("Title"));
                case "ID":
                    return Data == null ? (object)null : Data.Id;
                // This stub gives "Item" and "0x01" whatever content type the item has, unlike
                // SharePoint, which gives the item's own content type name and id.
                case "ContentType":
                    return "Item";
                case "ContentTypeId":
                    return "0x01";
            }
            object value;
            if (_pending.TryGetValue(field.InternalName, out value))
                return value;
            if (Data != null && Data.Values.TryGetValue(field.InternalName, out value))
                return value;
            return null;
        }

        internal void SetValue(FieldData field, object value)
        {
            if (field.Type == SPFieldType.Computed || field.Type == SPFieldType.Counter || field.Type == SPFieldType.ContentTypeId)
                throw new ArgumentException("The field '" + field.InternalName + "' is read-only and cannot be set.");
            _pending[field.InternalName] = FieldValueConverter.ToStored(field, value);
        }

        private void EnsureStored()
        {
            if (Data == null || !List.Data.Items.Contains(Data))
                throw new SPException("Item does not exist. It may have been deleted by another user.");
        }

        private SPItemEventDataCollection PendingAsEventData()
        {
            var after = new SPItemEventDataCollection();
            foreach (KeyValuePair<string, object> entry in _pending)
            {
                string text = FieldValueConverter.ToEventString(entry.Value);
                after[entry.Key] = text;
                object stored = null;
                if (Data == null || !Data.Values.TryGetValue(entry.Key, out stored) || !Equals(stored, entry.Value))
                    after.ChangedProperties[entry.Key] = text;
            }
            return after;
        }

        /// <summary>Takes over what "-ing" receivers changed in AfterProperties, as SharePoint does.</summary>
        private void ApplyReceiverChanges(SPItemEventDataCollection after, SPItemEventDataCollection sent)
        {
            foreach (string key in after.Keys)
            {
                object value = after[key];
                if (Equals(value, sent[key]))
                    continue;
                FieldData field = List.Data.FindByInternalName(key);
                if (field != null)
                    SetValue(field, value);
            }
        }

        private void Add()
        {
            SPItemEventDataCollection after = PendingAsEventData();
            SPItemEventDataCollection sent = after.Copy();
            if (!EventDispatcher.FireItemEvent(List, SPEventReceiverType.ItemAdding, null, after, string.Empty))
                return;
            ApplyReceiverChanges(after, sent);

            var data = new ItemData { Id = List.Data.NextItemId++, UniqueId = _newUniqueId };
            foreach (FieldData field in List.Data.Fields)
            {
                if (field.DefaultValue != null && !_pending.ContainsKey(field.InternalName))
                    data.Values[field.InternalName] = FieldValueConverter.DefaultValue(field);
            }
            foreach (KeyValuePair<string, object> entry in _pending)
                data.Values[entry.Key] = entry.Value;
            data.Values["ID"] = data.Id;
            Stamp(data, true);
            List.Data.Items.Add(data);
            Data = data;
            _pending.Clear();
            EventDispatcher.FireItemEvent(List, SPEventReceiverType.ItemAdded, Data, after, Url);
        }

        private void Change()
        {
            EnsureStored();
            SPItemEventDataCollection after = PendingAsEventData();
            SPItemEventDataCollection sent = after.Copy();
            if (!EventDispatcher.FireItemEvent(List, SPEventReceiverType.ItemUpdating, Data, after, Url))
                return;
            ApplyReceiverChanges(after, sent);

            foreach (KeyValuePair<string, object> entry in _pending)
                Data.Values[entry.Key] = entry.Value;
            Stamp(Data, false);
            _pending.Clear();
            EventDispatcher.FireItemEvent(List, SPEventReceiverType.ItemUpdated, Data, after, Url);
        }

        private void Stamp(ItemData data, bool created)
        {
            DateTime now = DateTime.Now;
            now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Local);
            UserData user = List.ParentWeb.SiteHandle.User;
            string userValue = user.Id + ";#" + user.Name;
            // Values the caller set itself are kept, as SharePoint keeps them.
            if (!_pending.ContainsKey("Modified"))
                data.Values["Modified"] = now;
            if (!_pending.ContainsKey("Editor"))
                data.Values["Editor"] = userValue;
            if (created && !_pending.ContainsKey("Created"))
                data.Values["Created"] = now;
            if (created && !_pending.ContainsKey("Author"))
                data.Values["Author"] = userValue;
        }
    }
}
