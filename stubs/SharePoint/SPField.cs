// Stand-in for SharePoint's SPField: one field of a list. A field object works on its own copy
// of the field's settings; Update stores them (a field made by CreateNewField is stored by
// SPFieldCollection.Add instead).
using System;
using System.Security;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        internal readonly SPFieldCollection Collection;
        internal FieldData Stored;
        internal readonly FieldData Data;

        internal SPField(SPFieldCollection collection, FieldData stored, FieldData data)
        {
            Collection = collection;
            Stored = stored;
            Data = data;
        }

        internal static SPField Wrap(SPFieldCollection collection, FieldData stored, FieldData data)
        {
            switch (data.Type)
            {
                case SPFieldType.Text: return new SPFieldText(collection, stored, data);
                case SPFieldType.Note: return new SPFieldMultiLineText(collection, stored, data);
                case SPFieldType.Number:
                case SPFieldType.Integer: return new SPFieldNumber(collection, stored, data);
                case SPFieldType.Currency: return new SPFieldCurrency(collection, stored, data);
                case SPFieldType.Boolean: return new SPFieldBoolean(collection, stored, data);
                case SPFieldType.DateTime: return new SPFieldDateTime(collection, stored, data);
                case SPFieldType.URL: return new SPFieldUrl(collection, stored, data);
                case SPFieldType.Choice: return new SPFieldChoice(collection, stored, data);
                case SPFieldType.MultiChoice: return new SPFieldMultiChoice(collection, stored, data);
                default: return new SPField(collection, stored, data);
            }
        }

        public Guid Id { get { return Data.Id; } }

        /// <summary>Null until a field made by CreateNewField is added to a list.</summary>
        public string InternalName { get { return Data.InternalName; } }

        public string Title
        {
            get { return Data.Title; }
            set { Data.Title = value; }
        }

        public SPFieldType Type { get { return Data.Type; } }

        public string TypeDisplayName
        {
            get
            {
                switch (Data.Type)
                {
                    case SPFieldType.Text: return "Single line of text";
                    case SPFieldType.Note: return "Multiple lines of text";
                    case SPFieldType.DateTime: return "Date and Time";
                    case SPFieldType.Boolean: return "Yes/No";
                    case SPFieldType.URL: return "Hyperlink or Picture";
                    case SPFieldType.User: return "Person or Group";
                    case SPFieldType.Integer: return "Integer";
                    default: return Data.Type.ToString();
                }
            }
        }

        public string Description
        {
            // The set value is dropped in this stub, unlike SharePoint, which keeps the
            // description and stores it on Update.
            set { }
        }

        public string Group { get { return Data.Group; } }

        public bool Hidden { get { return Data.Hidden; } }

        public bool ReadOnlyField { get { return Data.ReadOnly; } }

        public bool Required
        {
            set { Data.Required = value; }
        }

        public string DefaultValue
        {
            set { Data.DefaultValue = value; }
        }

        public string DefaultFormula
        {
            // The set formula is dropped in this stub, unlike SharePoint, which keeps it as the
            // field's default formula.
            set { }
        }

        public SPList ParentList { get { return Collection.List; } }

        public string SchemaXml
        {
            get
            {
                // The schema carries only these attributes, where SharePoint's field schema holds
                // many more.
                return string.Format("<Field ID=\"{{{0}}}\" Name=\"{1}\" StaticName=\"{1}\" DisplayName=\"{2}\" Type=\"{3}\" Required=\"{4}\" Hidden=\"{5}\" ReadOnly=\"{6}\" />",
                    Data.Id, SecurityElement.Escape(Data.InternalName ?? string.Empty), SecurityElement.Escape(Data.Title ?? string.Empty),
                    Data.Type, Data.Required ? "TRUE" : "FALSE", Data.Hidden ? "TRUE" : "FALSE", Data.ReadOnly ? "TRUE" : "FALSE");
            }
        }

        public BaseFieldControl FieldRenderingControl
        {
            // This stub gives a plain BaseFieldControl for every field type, unlike SharePoint,
            // which gives a control matching the field's type.
            get { return new BaseFieldControl(); }
        }

        public void Update()
        {
            Update(false);
        }

        /// <summary>Stores this field's settings. Renaming Title also renames the title link fields, as in SharePoint.</summary>
        public void Update(bool pushChangesToLists)
        {
            // The pushChangesToLists argument is ignored in this stub; SharePoint uses it to push
            // a site column's changes to the lists that use it.
            if (Stored == null)
                throw new SPException("The field <" + Data.Title + "> has not been added to a list yet.");
            string oldTitle = Stored.Title;
            Stored.CopyFrom(Data);
            if (Stored.InternalName == "Title" && oldTitle != Stored.Title)
            {
                foreach (FieldData link in Collection.List.Data.Fields)
                {
                    if (link.InternalName == "LinkTitle" || link.InternalName == "LinkTitleNoMenu")
                        link.Title = Stored.Title;
                }
            }
        }
    }
}
