/*
 * Splits a lookup value of the form id;#text into a numeric id and its text, with -1 standing for
 * an id that is missing or not a number.
 */
using System;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion
{
    public class BdlcLookupValue
    {
        private const string Separator = ";#";

        public int LookupId;
        public string LookupValue;

        public BdlcLookupValue(string value)
        {
            // Empty parts are dropped: 7;#Title gives 7 and Title, 7 alone leaves LookupValue
            // null, and an empty string takes the branch below.
            string[] parts = value.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 0)
            {
                LookupId = -1;
                LookupValue = string.Empty;
                return;
            }

            if (!int.TryParse(parts[0], out LookupId)) 
                LookupId = -1;

            if (parts.Length > 1)
                LookupValue = parts[1];

        }

        public void ResetId()
        {
            LookupId = -1;
        }
    }
}
