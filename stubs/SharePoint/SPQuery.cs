// Stand-in for SharePoint's SPQuery: a CAML query. The stand-in honours an OrderBy on one field,
// ascending (what the product asks for); a query with any other clause is refused rather than
// answered wrongly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPQuery
    {
        public string Query { get; set; }

        internal List<ItemData> Apply(SPList list, List<ItemData> items)
        {
            if (string.IsNullOrEmpty(Query))
                return items;
            XElement root = XElement.Parse("<Query>" + Query + "</Query>");
            foreach (XElement clause in root.Elements())
            {
                // Any clause but OrderBy, such as Where, raises NotSupportedException here, where
                // SharePoint would apply it.
                if (clause.Name.LocalName != "OrderBy")
                    throw new NotSupportedException("The SharePoint stand-in's SPQuery supports only OrderBy, not " + clause.Name.LocalName + ".");
            }
            // Only the first FieldRef is used and its Ascending attribute is ignored, unlike
            // SharePoint, which orders by several fields and descending too.
            XElement fieldRef = root.Elements("OrderBy").Elements("FieldRef").FirstOrDefault();
            if (fieldRef == null)
                return items;
            string name = (string)fieldRef.Attribute("Name");
            if (list.Data.FindByInternalName(name) == null)
                throw new SPException("One or more field types are not installed properly. The query names the field '" + name + "' the list does not have.");
            return items.OrderBy(item => Value(item, name), ValueComparer.Instance).ToList();
        }

        private static object Value(ItemData item, string name)
        {
            object value;
            item.Values.TryGetValue(name, out value);
            return value;
        }

        private class ValueComparer : IComparer<object>
        {
            internal static readonly ValueComparer Instance = new ValueComparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                    return x == null ? (y == null ? 0 : -1) : 1;
                if (x.GetType() == y.GetType() && x is IComparable)
                    return ((IComparable)x).CompareTo(y);
                return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
            }
        }
    }
}
