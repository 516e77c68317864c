// Stand-in for SharePoint's SPView and SPViewFieldCollection: a list view and its fields, stored
// by SPView.Update.
using System;
using System.Collections;

namespace Microsoft.SharePoint
{
    public class SPView
    {
        private readonly ViewData _stored;
        private readonly ViewData _data;
        private readonly SPViewFieldCollection _viewFields;

        internal SPView(SPList list, ViewData stored)
        {
            _stored = stored;
            _data = stored.Clone();
            _viewFields = new SPViewFieldCollection(list, _data);
        }

        public SPViewFieldCollection ViewFields { get { return _viewFields; } }

        public void Update()
        {
            _stored.ViewFields = new System.Collections.Generic.List<string>(_data.ViewFields);
        }
    }

    public class SPViewFieldCollection
    {
        private readonly SPList _list;
        private readonly ViewData _data;

        internal SPViewFieldCollection(SPList list, ViewData data)
        {
            _list = list;
            _data = data;
        }

        public bool Exists(string strName)
        {
            return _data.ViewFields.Contains(strName);
        }

        /// <summary>Adds a field of the list by internal name; a name the list has no field for is refused.</summary>
        public void Add(string strField)
        {
            if (_list.Data.FindByInternalName(strField) == null)
                throw new ArgumentException("Value does not fall within the expected range. The list has no field '" + strField + "'.");
            if (!_data.ViewFields.Contains(strField))
                _data.ViewFields.Add(strField);
        }

        public void Add(SPField field)
        {
            Add(field.InternalName);
        }

        public void Delete(string strField)
        {
            if (!_data.ViewFields.Remove(strField))
                throw new ArgumentException("Value does not fall within the expected range. The view has no field '" + strField + "'.");
        }
    }
}
