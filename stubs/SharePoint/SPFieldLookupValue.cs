// Stand-in for SharePoint's SPFieldLookupValue and SPFieldLookupValueCollection: lookup values
// in SharePoint's "id;#text" form.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public class SPFieldLookupValue
    {
        internal const string Separator = ";#";

        internal SPFieldLookupValue(int lookupId, string lookupValue)
        {
            LookupId = lookupId;
            LookupValue = lookupValue;
        }

        /// <summary>Reads "id;#text", or a bare id.</summary>
        public SPFieldLookupValue(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                return;
            int separator = fieldValue.IndexOf(Separator, StringComparison.Ordinal);
            string id = separator < 0 ? fieldValue : fieldValue.Substring(0, separator);
            int lookupId;
            if (!int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out lookupId))
                throw new ArgumentException("Value does not fall within the expected range. '" + fieldValue + "' is not a lookup value.");
            LookupId = lookupId;
            LookupValue = separator < 0 ? string.Empty : fieldValue.Substring(separator + Separator.Length);
        }

        public int LookupId { get; protected set; }

        public string LookupValue { get; protected set; }

        public override string ToString()
        {
            return LookupId.ToString(CultureInfo.InvariantCulture) + Separator + LookupValue;
        }

        /// <summary>Splits "1;#a;#2;#b" into its (id, text) pairs.</summary>
        internal static IEnumerable<KeyValuePair<int, string>> Pairs(string fieldValue)
        {
            if (string.IsNullOrEmpty(fieldValue))
                yield break;
            string[] parts = fieldValue.Split(new[] { Separator }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                int id;
                if (!int.TryParse(parts[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                    throw new ArgumentException("Value does not fall within the expected range. '" + fieldValue + "' is not a lookup value list.");
                yield return new KeyValuePair<int, string>(id, parts[i + 1]);
            }
        }
    }

    /// <summary>Multi-value lookups; the stand-in's lists hold single lookup values as text, so none is made.</summary>
    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
    }
}
