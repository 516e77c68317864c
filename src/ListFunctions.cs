using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.WebServices;
using System.Collections.Generic;
using System.Data;
using System;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists.Batch;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    /// <summary>
    /// Helpers that shape a SharePoint list after a database table. They add fields, trim the
    /// default view, and clear items and alerts.
    /// </summary>
    internal class ListFunctions
    {
        internal static void DeleteAllListElements(SPList list)
        {
            // An empty list returns before any ids are collected or a batch is built.
            if (list.ItemCount == 0)
                return;

            // Ids are gathered first and deleted in one batch, so list.Items is never changed
            // while it is being enumerated.
            List<Int32> itemIds = new List<Int32>();

            foreach (SPListItem spListItem in list.Items)
                itemIds.Add(spListItem.ID);

            // The batch is only prepared by ProcessBatchDeleteItems; nothing is deleted until
            // Execute runs.
            BatchLogic batchLogic = new BatchLogic(list);
            batchLogic.ProcessBatchDeleteItems(itemIds, list.ID);
            batchLogic.Execute();
        }

        /// <summary>
        /// Adds all needed fields to the current SharePoint-List using the schemata-information received by BDLC
        /// </summary>
        /// <param name="list">Target SharePoint-List</param>
        /// <param name="fieldSchemata">Dictionary of FieldSchemata fetched from Database</param>
        internal static void AddFieldsToList(SPList list, Dictionary<string, FieldSchema> fieldSchemata, DataTable dbDataTable, string primaryKeys)
        {
            Logger.LogMessage(LogCategory.Mapping, string.Format("AddFieldsToList with {0} columns in dbtable", dbDataTable.Columns.Count));
            // The title link columns are stripped from the default view before the new fields are
            // appended to it.
            SPView view = SetDefaultView(list);

            foreach (KeyValuePair<string, FieldSchema> kvp in fieldSchemata)
            {
                // NECESSARY CODE for renaming column "id" as it will happen to bind the default ID-Column of the List giving the handling
                //  that it will come up not to be empty and thus red/yellow colored in the "All Items"-View
                string fieldName = kvp.Key;

                // These four names collide with built-in list fields, so they get the prefix: key
                // "Id" becomes FIELD_INTERNAL_NAME_PREFIX + "Id". The unprefixed key is still used
                // to find the table column.
                if (kvp.Key.Equals("id", StringComparison.InvariantCultureIgnoreCase) ||
                    kvp.Key.Equals("created", StringComparison.InvariantCultureIgnoreCase) ||
                    kvp.Key.Equals("modified", StringComparison.InvariantCultureIgnoreCase) ||
                    kvp.Key.Equals("author", StringComparison.InvariantCultureIgnoreCase))
                    fieldName = Constants.FIELD_INTERNAL_NAME_PREFIX + kvp.Key;

                // A field is added only when its column exists in the table and the list lacks the
                // name, so a repeated call skips fields it already created.
                if (dbDataTable.Columns.Contains(kvp.Key) && !list.Fields.ContainsField(fieldName))
                {
                    FieldSchema fieldSchema = kvp.Value;

                    // A counter (the remote ID, the provider's key) becomes text as well: a list
                    // counts only its own items, so a counter field would never hold the remote id.
                    if(fieldSchema.FieldType == SPFieldType.Lookup || fieldSchema.FieldType == SPFieldType.User
                        || fieldSchema.FieldType == SPFieldType.Invalid || fieldSchema.FieldType == SPFieldType.Counter)
                        fieldSchema.FieldType = SPFieldType.Text;


                    // Fields.Add returns the internal name actually assigned, which may differ
                    // from fieldName. The field is re-read by that name before it is configured.
                    SPField field = list.Fields.CreateNewField(fieldSchema.FieldType.ToString(), fieldName);
                    string internalName = list.Fields.Add(field);
                    field = list.Fields.GetFieldByInternalName(internalName);

                    field.Title = fieldSchema.DisplayName;
                    field.Description = fieldSchema.Description;
                    field.DefaultValue = fieldSchema.DefaultValue;
                    field.DefaultFormula = fieldSchema.DefaultFormula;
                    field.Required = fieldSchema.Required;

                    // special configurations for Choice/Multichoice fields
                    if (field.Type == SPFieldType.Choice || field.Type == SPFieldType.MultiChoice)
                        ((SPFieldMultiChoice)field).Choices.AddRange(fieldSchema.Choices.ToArray());

                    // special configurations for Text fields
                    if (field.Type == SPFieldType.Text)
                        ((SPFieldText)field).MaxLength = fieldSchema.MaxLength;

                    // special configurations for Note fields
                    if (field.Type == SPFieldType.Note)
                    {
                        ((SPFieldMultiLineText)field).NumberOfLines = fieldSchema.NumberOfLines;
                        ((SPFieldMultiLineText)field).RichText = fieldSchema.RichText;
                        ((SPFieldMultiLineText)field).RichTextMode = GetRichTextMode(fieldSchema.RichTextMode);
                        ((SPFieldMultiLineText)field).IsolateStyles = fieldSchema.IsolateStyles;
                    }

                    // special configurations for Number fields
                    if (field.Type == SPFieldType.Number)
                    {
                        ((SPFieldNumber)field).DisplayFormat = (SPNumberFormatTypes)fieldSchema.Decimals;
                        ((SPFieldNumber)field).MaximumValue = fieldSchema.MaxValue;
                        ((SPFieldNumber)field).MinimumValue = fieldSchema.MinValue;
                        ((SPFieldNumber)field).ShowAsPercentage = fieldSchema.Percentage;
                    }

                    // special configurations for DateTime fields
                    if (field.Type == SPFieldType.DateTime)
                    {
                        // Format is matched case-insensitively against the enum names, and any
                        // other value keeps the display format as created. Format must not be null
                        // here.
                        if (fieldSchema.Format.Equals(SPDateTimeFieldFormatType.DateOnly.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            ((SPFieldDateTime)field).DisplayFormat = SPDateTimeFieldFormatType.DateOnly;

                        if (fieldSchema.Format.Equals(SPDateTimeFieldFormatType.DateTime.ToString(), StringComparison.InvariantCultureIgnoreCase))
                            ((SPFieldDateTime)field).DisplayFormat = SPDateTimeFieldFormatType.DateTime;
                    }

                    // The field's own settings are saved before it is added to the view.
                    field.Update();
                    view.ViewFields.Add(field);
                }
            }

            // The view, the list and the parent web are saved once after the loop rather than per
            // field.
            view.Update();
            list.Update();
            SPWeb web = list.ParentWeb;
            web.Update();
        }

        /// <summary>
        /// The match is case-insensitive. "compatiblehtml" and any unknown value give Compatible,
        /// and a null argument throws.
        /// </summary>
        private static SPRichTextMode GetRichTextMode(string richTextMode)
        {
            switch (richTextMode.ToLower()) 
            { 
                case "fullhtml":
                    return SPRichTextMode.FullHtml;
                case "themehtml":
                    return SPRichTextMode.ThemeHtml;
                case "htmlasxml":
                    return SPRichTextMode.HtmlAsXml;
                case "compatiblehtml":
                default:
                    return SPRichTextMode.Compatible;
            }
        }

        /// <summary>
        /// Adds all needed fields to the current SharePoint-List using the schemata-information received of the database datatable
        /// </summary>
        /// <param name="list">Target SharePoint-List</param>
        /// <param name="dbDataTable">Datatable fetched from Database</param>
        internal static void AddFieldsToList(SPList list, DataTable dbDataTable, string primaryKeys)
        {
            // Overload for tables without schema data: field types come only from each column's
            // .NET data type.
            Logger.LogMessage(LogCategory.Mapping, string.Format("AddFieldsToList with {0} columns in dbtable", dbDataTable.Columns.Count));
            SPView view = SetDefaultView(list);
            SPField field;
            // Internal names are read once and lowered, so the checks below are case-insensitive.
            List<string> fieldNames = GetLoweredFieldNamesFromList(list);
            foreach (DataColumn column in dbDataTable.Columns)
            {
                Logger.LogMessage(LogCategory.Mapping, string.Format("Trying to add field {0} to list", column.ColumnName));
                // Title Field gets skipped as it is bound in the standard view by default and won't be data-bound
                if (column.ColumnName == Constants.FIELD_TITLE)
                    continue;

                // The column name is encoded to an internal name before any comparison, so it is
                // compared in the same form SharePoint stores.
                string fieldName = Helpers.GetEncodedInternalNameByColumnName(column.ColumnName);

                // NECESSARY CODE for renaming column "id" as it will happen to bind the default ID-Column of the List giving the handling
                //  that it will come up not to be empty and thus red/yellow colored in the "All Items"-View
                string fieldNamePrefix = Constants.FIELD_INTERNAL_NAME_PREFIX + fieldName;

                // Names that clash with built-in fields are given the prefix.
                if (Helpers.IsInternalSharePointField(list, fieldName))
                    fieldName = fieldNamePrefix;

                	// The column is skipped when either the plain or the prefixed name already
                	// exists, so a column once added with the prefix is not added again.
                	if (!fieldNames.Contains(fieldName.ToLower()) && !fieldNames.Contains(fieldNamePrefix.ToLower()))
                {
                    BDLCTypeMapping mapping = BDLCField.GetCorrespondingType(column.DataType);

                    // This encoding applies only to the name passed to CreateNewField; the
                    // existence check above used the name before it.
                    fieldName = Helpers.EncodeShortAndNumberedNames(fieldName);

                    Logger.LogMessage(LogCategory.Mapping, String.Format("Adding new field {0} to list", fieldName)); 

                    // Fields.Add returns the internal name actually assigned, so the field is
                    // re-read by that name.
                    field = list.Fields.CreateNewField(mapping.SPFieldType, fieldName);
                    string internalName = list.Fields.Add(field);
                    field = list.Fields.GetFieldByInternalName(internalName);
                    // The title keeps the raw column name for display, while the internal name
                    // stays encoded.
                    field.Title = column.ColumnName;

                    // special configurations for Text fields
                    if (mapping.SPFieldType == SPFieldType.Note.ToString())
                        ((SPFieldMultiLineText)field).NumberOfLines = 1;

                    // special configurations for Number fields
                    if (mapping.BDLCType == typeof(BDLCInt) || mapping.BDLCType == typeof(BDLCBigInt))
                        ((SPFieldNumber)field).DisplayFormat = SPNumberFormatTypes.NoDecimal;

                    field.Update();
                    view.ViewFields.Add(field);
                }
            }
            // The view, the list and the parent web are saved once after all columns are
            // processed.
            view.Update();
            list.Update();
            SPWeb web = list.ParentWeb;
            web.Update();
        }
        
        /// <summary>
        /// Returns a List of Lowered Fieldnames from the current SPList
        /// </summary>
        /// <param name="list">The SharePoint-List to scan for Fields</param>
        /// <returns>List of Lowered Fieldnames</returns>
        private static List<string> GetLoweredFieldNamesFromList(SPList list)
        {
            List<string> fieldNames = new List<string>();

            foreach (SPField field in list.Fields)
            {
                fieldNames.Add(field.InternalName.ToLower());
            }

            return fieldNames;
        }

        /// <summary>
        /// Sets the default view(afterwards usable as Object for Field-Expanding)
        /// </summary>
        /// <param name="list">SPList to derive the default view from</param>
        /// <returns>SPView</returns>
        private static SPView SetDefaultView(SPList list)
        {
            // Document libraries keep their default view unchanged. Other lists lose Title,
            // LinkTitle and LinkTitleNoMenu, then get LinkTitleNoMenu back, so it comes before the
            // fields added later. The view is not saved here; callers update it after adding
            // fields.
            SPView defaultView = list.DefaultView;
            SPDocumentLibrary docs = list as SPDocumentLibrary;

            if (docs == null)
            {
                if (defaultView.ViewFields.Exists(Constants.FIELD_LINKTITLE))
                    defaultView.ViewFields.Delete(Constants.FIELD_LINKTITLE);

                if (defaultView.ViewFields.Exists(Constants.FIELD_LINKTITLENOMENU))
                    defaultView.ViewFields.Delete(Constants.FIELD_LINKTITLENOMENU);

                if (defaultView.ViewFields.Exists(Constants.FIELD_TITLE))
                    defaultView.ViewFields.Delete(Constants.FIELD_TITLE);

                if (list.Fields.ContainsField(Constants.FIELD_LINKTITLENOMENU))
                {
                    // The field is fetched by its built-in id; the check above used its name.
                    SPField linkTitleNoMenuField = list.Fields[SPBuiltInFieldId.LinkTitleNoMenu];

                    if (!defaultView.ViewFields.Exists(linkTitleNoMenuField.InternalName))
                        defaultView.ViewFields.Add(linkTitleNoMenuField);
                }
            }
            return defaultView;
        }

        internal static bool ListHasElements(SPList list)
        {
            return list.ItemCount > 0;
        }

        internal static bool ListHasFields(SPList list)
        {
            SPFieldCollection fields = list.Fields;

            foreach(SPField field in fields)
            {
                // Only fields carrying the product prefix count, so built-in fields never make
                // this true.
                if(field.InternalName.StartsWith(Constants.FIELD_INTERNAL_NAME_PREFIX))
                {
                    return true;
                }
            }

            return false;
        }

        internal static void DeleteListAlerts(SPWeb web, SPList list)
        {
            AlertsManager alm = new AlertsManager(web, list);
            alm.DeleteAllListAlerts();
        }
    }
}
