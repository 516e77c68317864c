/*
 * Stands for an absent value: it writes an empty value into the batch set-var node, renders as
 * empty text and treats any item value as equal, while Value reads "null".
 */
using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes
{
    internal class BDLCNull : BDLCField
    {
        public override string GetBatchSetVarNode(string internalFieldName)
        {
            return string.Format(SET_VAR_FORMAT, internalFieldName, string.Empty);
        }

        public override void EnforceTypeChange()
        {
            // No implementation
        }

        public override bool IsEqualTo(SPField field, SPListItem item)
        {
            // Neither the field nor the item is read, so whatever the item holds counts as equal.
            return true;
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public string Value
        {
            get
            {
                return "null";
            }
        }
    }
}
