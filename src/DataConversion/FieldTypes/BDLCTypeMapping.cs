/*
 * Pairs a .NET Type with a field type name held as a string; the constructor sets both, and both
 * stay writable.
 */
using System;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes
{
    public class BDLCTypeMapping
    {
        public BDLCTypeMapping(Type bdlcType, string spFieldType)
        {
            BDLCType = bdlcType;
            SPFieldType = spFieldType;
        }

        public Type BDLCType { get; set; }

        public string SPFieldType { get; set; }
    }
}
