using System;
using Microsoft.SharePoint;
using System.Data;

namespace Syrilix.SharePoint.UI.Administration.Lists.Batch
{
    /// <summary>
    /// BDLC Column object for storing source and destination information
    /// </summary>
    public class BdlcColumn
    {
        /// <summary>
        /// Sets the Generic Column Object. This is used for building batch XML for updating items within SharePoint
        /// </summary>
        /// <param name="internalName">The destination column internal name</param>
        /// <param name="dataColumn">The source column name of the datalayer</param>
        /// <param name="fieldType">The destination column type</param>
        public BdlcColumn(string internalName, DataColumn dataColumn, SPFieldType fieldType)
        {
            // This overload leaves SharePointField null; the optimised update reads
            // SharePointField.Id and catches the failure per column, so no field of that column is
            // ever updated.
            InternalName = internalName;
            SourceDataColumn = dataColumn;
            FieldType = fieldType;
        }

        /// <summary>
        /// Sets the Generic Column Object. This is used for building batch XML for updating items within SharePoint
        /// </summary>
        /// <param name="internalName">The destination column internal name</param>
        /// <param name="dataColumn">The source column name of the datalayer</param>
        /// <param name="fieldType">The destination column type</param>
        /// <param name="field">SharePoint Field for easier access when checking if item needs to be updated</param>
        public BdlcColumn(string internalName, DataColumn dataColumn, SPFieldType fieldType, SPField field)
        {
            InternalName = internalName;
            SourceDataColumn = dataColumn;
            FieldType = fieldType;
            SharePointField = field;
        }

        /// <summary>
        /// The destination column internal name
        /// </summary>
        public string InternalName;

        /// <summary>
        /// The source column name of the datalayer
        /// </summary>
        public DataColumn SourceDataColumn;

        /// <summary>
        /// The destination column type
        /// </summary>
        public SPFieldType FieldType;

        /// <summary>
        /// SharePoint Field for easier access when checking if item needs to be updated
        /// </summary>
        public SPField SharePointField;

        /// <summary>
        /// Performs a case ignore compare operation of two strings. Field internal names starting with a _x0040_ are removed before comparison
        /// </summary>
        /// <param name="nameToCompare"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool Compare(string nameToCompare, string name)
        {
            // ToLowerInvariant keeps the result the same whatever the server's locale.
            string strippedNameToCompare = nameToCompare.Trim().ToLowerInvariant();
            string strippedName = name.Trim().ToLowerInvariant();

            if (strippedNameToCompare.StartsWith(Constants.FIELD_INTERNAL_NAME_PREFIX))
                strippedNameToCompare = strippedNameToCompare.Remove(0, Constants.FIELD_INTERNAL_NAME_PREFIX.Length);

            if (strippedName.StartsWith(Constants.FIELD_INTERNAL_NAME_PREFIX))
                strippedName = strippedName.Remove(0, Constants.FIELD_INTERNAL_NAME_PREFIX.Length);

            return strippedNameToCompare.Equals(strippedName);
        }
    }
}
