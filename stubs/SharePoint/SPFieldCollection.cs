// Stand-in for SharePoint's SPFieldCollection: the fields of a list, looked up by display name
// or internal name as SharePoint does, and the ways the product adds fields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPFieldCollection : IEnumerable
    {
        internal readonly SPList List;

        internal SPFieldCollection(SPList list)
        {
            List = list;
        }

        public SPField this[Guid id]
        {
            get
            {
                FieldData field = List.Data.Fields.Find(f => f.Id == id);
                if (field == null)
                    throw new ArgumentException("Value does not fall within the expected range. No field with the id " + id + ".");
                return Wrap(field);
            }
        }

        /// <summary>By internal name (case-sensitive).</summary>
        public SPField GetFieldByInternalName(string strName)
        {
            FieldData field = List.Data.FindByInternalName(strName);
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range. No field with the internal name '" + strName + "'.");
            return Wrap(field);
        }

        /// <summary>True when a field has this display name or internal name.</summary>
        public bool ContainsField(string fieldName)
        {
            return List.Data.FindByName(fieldName) != null;
        }

        /// <summary>Adds a field and returns the internal name made from the display name.</summary>
        public string Add(string strDisplayName, SPFieldType type, bool bRequired)
        {
            var data = new FieldData { Title = strDisplayName, Type = type, Required = bRequired };
            return AddData(data);
        }

        /// <summary>Adds a field made by CreateNewField and returns its internal name.</summary>
        public string Add(SPField field)
        {
            if (field.Stored != null)
                throw new SPException("The field <" + field.InternalName + "> has already been added to a list.");
            FieldData data = field.Data.Clone();
            string internalName = AddData(data);
            field.Data.InternalName = internalName;
            field.Stored = data;
            return internalName;
        }

        /// <summary>A new field of the named SPFieldType (e.g. "Text", "Number"), not yet in the list.</summary>
        public SPField CreateNewField(string typeName, string displayName)
        {
            SPFieldType type;
            if (!Enum.TryParse(typeName, false, out type) || !Enum.IsDefined(typeof(SPFieldType), type))
                throw new ArgumentException("Field type " + typeName + " is not installed properly.");
            return SPField.Wrap(this, null, new FieldData { Title = displayName, Type = type });
        }

        public IEnumerator GetEnumerator()
        {
            foreach (FieldData field in new List<FieldData>(List.Data.Fields))
                yield return Wrap(field);
        }

        private string AddData(FieldData data)
        {
            if (string.IsNullOrEmpty(data.Title))
                throw new ArgumentNullException("strDisplayName");
            data.InternalName = FieldValueConverter.MakeInternalName(List.Data, data.Title);
            List.Data.Fields.Add(data);
            return data.InternalName;
        }

        private SPField Wrap(FieldData stored)
        {
            return SPField.Wrap(this, stored, stored.Clone());
        }
    }
}
