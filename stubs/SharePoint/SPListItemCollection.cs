// Stand-in for SharePoint's SPListItemCollection: the items a list or a query returned.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList _list;
        private readonly List<ItemData> _items;

        internal SPListItemCollection(SPList list, List<ItemData> items)
        {
            _list = list;
            _items = items;
        }

        public SPListItem this[int index]
        {
            get { return new SPListItem(_list, _items[index]); }
        }

        /// <summary>A new item of the list, stored by its Update.</summary>
        public SPListItem Add()
        {
            return _list.AddItem();
        }

        public IEnumerator GetEnumerator()
        {
            foreach (ItemData item in _items)
                yield return new SPListItem(_list, item);
        }
    }
}
