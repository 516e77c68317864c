/*
 * Brings a SharePoint list in line with a DataTable read through ImpersonatedDataAccess by
 * building batch XML and queuing it in a BatchProcessing object. UpdateListByBatchUpdateOptimized
 * matches each list item to a source row by its primary key values. Changed fields become update
 * Methods, items with no matching row become deletes, and rows left unmatched become new items.
 * Updates, adds and deletes are queued in that order; Execute then sends them all, and
 * BatchResultParser turns the responses into the Result text. When there are no primary keys or
 * the list is empty, the list is cleared and refilled instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;

using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace Syrilix.SharePoint.UI.Administration.Lists.Batch
{
    /// <summary>
    /// Main logic for handling batch requests and evaluating them for list update processes
    /// </summary>
    public class BatchLogic
    {
        #region Fields (6)

        private SPWeb _web;
        private BatchProcessing _batchProcessing;
        /// <summary>
        /// Set only by the full constructor; supplies the source rows and the primary key names for
        /// UpdateListByBatchUpdate().
        /// </summary>
        private ImpersonatedDataAccess _dataAccess;
        private SPList _list;
        /// <summary>
        /// True when the connection provider equals the SharePoint list provider constant; it is
        /// passed to Helpers.GetColumns when columns are mapped.
        /// </summary>
        private bool _isLayer2Provider;
        /// <summary>
        /// Built from the web's language ID and used whenever BDLCField values are created from
        /// source cells.
        /// </summary>
        private CultureInfo _cultureInfo;

        #endregion Fields

        #region Constructors (2)

        /// <summary>
        /// Creates a Batch Logic Object for deleting list Items  which are no longer existing in the source
        /// </summary>
        /// <param name="list"></param>
        public BatchLogic(SPList list)
        {
            // Sets only the web, the queue and the culture. _list and _dataAccess stay null, so
            // UpdateListByBatchUpdate() needs the other constructor.
            this._web = list.ParentWeb;
            this._batchProcessing = new BatchProcessing(_web);
            _cultureInfo = new CultureInfo((Int32)_web.Language);
        }

        /// <summary>
        /// Creates an instance of the Batch Logic Class.
        /// Use Execute Method for obtaining the result XML
        /// </summary>
        /// <param name="web">Parent Web of the given List</param>
        /// <param name="list">List for which the method should be called</param>
        /// <param name="connectionString">Connection String for evaluating the connection</param>
        /// <param name="connectionProvider">Connection Provider</param>
        /// <param name="selectStatement">SQL Select String</param>
        /// <param name="primaryKeys">Primary Keys from the Columns Datalayer</param>
        /// <param name="timeout">Command string query timout for long running queries</param>
        public BatchLogic(SPWeb web, SPList list, string connectionString, string connectionProvider, string selectStatement, string[] primaryKeys, int timeout)
        {
            _web = web;
            _cultureInfo = new CultureInfo((Int32)_web.Language);
            _batchProcessing = new BatchProcessing(_web);
            _dataAccess = new ImpersonatedDataAccess(_web, connectionString, connectionProvider, selectStatement, primaryKeys, _cultureInfo, timeout);
            _list = list;
            // Compared by exact string equality with the provider constant.
            _isLayer2Provider = (connectionProvider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE);
        }

        #endregion Constructors

        /// <summary>
        /// Gets or sets the Result information for the called operation
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Executes the list update logic and returns the result. 
        /// This can either be updateResultXML after calling <see cref="UpdateListByBatchUpdateOptimized"/> 
        /// or resultXML from <see cref="ProcessBatchDeleteItems(List{int}, Guid)"/> after calling the delete method
        /// </summary>
        /// <returns></returns>
        public string Execute()
        {
            // Sends every queued batch in the order it was added and returns the combined
            // SharePoint responses.
            return _batchProcessing.Execute();
        }

        /// <summary>
        /// Prepares and submits the list item deletion batches to SharePoint
        /// </summary>
        /// <param name="itemsToDelete"></param>
        /// <param name="listId"></param>
        public void ProcessBatchDeleteItems(List<int> itemsToDelete, Guid listId)
        {
            // Each item becomes one delete Method. A batch is closed and queued once rowCounter
            // reaches ROW_LIMIT_INDEX_BATCH_DELETE items; with a limit of 100, for example, 250
            // IDs give batches of 100, 100 and 50.
            StringBuilder batchXml = new StringBuilder();
            string methodEntry;
            int rowCounter = 0;

            foreach (int listItemId in itemsToDelete)
            {
                // The last format argument is empty because a delete Method carries no SetVar
                // values.
                string listItem = String.Format(Constants.METHOD_FORMAT,
                                             Constants.METHOD_DELETE_ID, listId,
                                             listItemId, Constants.METHOD_DELETE_SETVAR_CMD,
                                             string.Empty);

                batchXml.Append(listItem);
                rowCounter++;

                if (rowCounter >= Constants.ROW_LIMIT_INDEX_BATCH_DELETE)
                {
                    rowCounter = 0;
                    methodEntry = String.Format(Constants.BATCH_FORMAT, batchXml);

                    _batchProcessing.AddBatchXml(methodEntry);
                    batchXml = new StringBuilder();
                }
            }

            // merge remaining items
            if (rowCounter != 0)
            {

                // Wraps the leftover items. When the count was an exact multiple of the limit,
                // rowCounter is zero and no empty batch is queued.
                methodEntry = String.Format(Constants.BATCH_FORMAT, batchXml);
                _batchProcessing.AddBatchXml(methodEntry);
            }

            // The caller's list is emptied here, after all of its IDs have been written into
            // queued batches.
            itemsToDelete.Clear();
        }

        /// <summary>
        /// Queues one new-item Method per row. It casts each cell directly to BDLCField and skips
        /// SharePoint internal fields and columns missing from the list's field names. A column
        /// that throws is silently left out of the item.
        /// </summary>
        private void ProcessBatchAddItems(DataTable dbData, SPList list)
        {
            StringBuilder batchXml = new StringBuilder();
            Dictionary<string, SPFieldType> fieldDictionary = Helpers.GetFieldNamesAndTypes(list);
            List<BdlcColumn> columns = Helpers.GetColumns(list, dbData.Columns, fieldDictionary, _isLayer2Provider);

            // The batch size shrinks as the column count grows, so each batch holds about
            // ROW_LIMIT_INDEX_BATCH_FILL values; a limit of 1000 with 8 columns gives 125 rows per
            // batch. Zero columns throws DivideByZeroException. More columns than the limit gives
            // 0, so every row is sent as its own batch.
            int maxItemsPerBatch = Constants.ROW_LIMIT_INDEX_BATCH_FILL / dbData.Columns.Count; // batch submission

            int count = 0;
            int newItemIndex = 0;

            Guid id = list.ID;
            foreach (DataRow row in dbData.Rows)
            {
                var setVarCmds = new StringBuilder();
                foreach (BdlcColumn column in columns)
                {
                    try
                    {
                        if (Helpers.IsInternalSharePointField(list, column.InternalName))
                            continue;

                        if (!fieldDictionary.ContainsKey(column.InternalName))
                            continue;

                        BDLCField dataField = (BDLCField)row[column.SourceDataColumn];

                        if (column.FieldType == SPFieldType.Boolean)
                            dataField.EnforceTypeChange();

                        setVarCmds.Append(dataField.GetBatchSetVarNode(column.InternalName));
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                }

                // Appending a running index (0, 1, 2, …) to METHOD_NEW_SETVAR_ID gives each new
                // Method its own ID, so results can be told apart. The slot that holds the item ID
                // in update and delete Methods gets METHOD_NEW_SETVAR_ID here.
                string newItem = String.Format(Constants.METHOD_FORMAT,
                                               Constants.METHOD_NEW_SETVAR_ID + newItemIndex++,
                                               id, Constants.METHOD_NEW_SETVAR_ID,
                                               Constants.METHOD_NEW_SETVAR_CMD,
                                               setVarCmds);

                batchXml.Append(newItem);
                count++;

                if (count >= maxItemsPerBatch)
                {
                    count = 0;
                    string methodEntry = String.Format(Constants.BATCH_FORMAT, batchXml);
                    _batchProcessing.AddBatchXml(methodEntry);

                    batchXml = new StringBuilder();
                }
            }

            if (count != 0)
            {
                string methodEntry = String.Format(Constants.BATCH_FORMAT, batchXml);
                _batchProcessing.AddBatchXml(methodEntry);
            }
        }

      
        /// <summary>
        /// Queues one new-item Method for every row still in dbData. Each value is built with
        /// BDLCField.Create from the source column's data type and _cultureInfo, and batches are
        /// sized the same way as in ProcessBatchAddItems.
        /// </summary>
        private void ProcessBatchAddItemsOptimized(DataTable dbData, SPList list)
        {
            StringBuilder batchXml = new StringBuilder();
            Dictionary<string, SPFieldType> fieldDictionary = Helpers.GetFieldNamesAndTypes(list);
            List<BdlcColumn> columns = Helpers.GetColumns(list, dbData.Columns, fieldDictionary, _isLayer2Provider);

            int maxItemsPerBatch = Constants.ROW_LIMIT_INDEX_BATCH_FILL / dbData.Columns.Count; // batch submission

            int count = 0;
            int newItemIndex = 0;

            Guid id = list.ID;
            foreach (DataRow row in dbData.Rows)
            {
                var setVarCmds = new StringBuilder();
                foreach (BdlcColumn column in columns)
                {
                    try
                    {
                        // Unlike ProcessBatchAddItems, internal fields are not filtered here, so
                        // the column list from Helpers.GetColumns decides what gets written.
                        BDLCField dataField = BDLCField.Create(column.SourceDataColumn.DataType, row[column.SourceDataColumn], _cultureInfo);

                        if (column.FieldType == SPFieldType.Boolean)
                            dataField.EnforceTypeChange();
                        setVarCmds.Append(dataField.GetBatchSetVarNode(column.InternalName));
                    }
                    catch (Exception ex)
                    {
                        // A failing column is logged and left out of the item, and the rest of the
                        // row is still added.
                        Logger.LogError(LogCategory.UnknownError, String.Format("BatchLogic.cs ProcessBatchAddItemsOptimized() Error with Column {0}", column.InternalName), ex);
                        continue;
                    }
                }
                string newItem = String.Format(Constants.METHOD_FORMAT,
                                               Constants.METHOD_NEW_SETVAR_ID + newItemIndex++,
                                               id, Constants.METHOD_NEW_SETVAR_ID,
                                               Constants.METHOD_NEW_SETVAR_CMD,
                                               setVarCmds);

                batchXml.Append(newItem);
                count++;

                if (count >= maxItemsPerBatch)
                {
                    count = 0;
                    string methodEntry = String.Format(Constants.BATCH_FORMAT, batchXml);
                    _batchProcessing.AddBatchXml(methodEntry);

                    batchXml = new StringBuilder();
                }
            }

            if (count != 0)
            {
                string methodEntry = String.Format(Constants.BATCH_FORMAT, batchXml);
                _batchProcessing.AddBatchXml(methodEntry);
            }

        }

        public void UpdateListByBatchUpdate()
        {
            // Without a valid license, data is read in SharewareMode. A list that already holds
            // more than ROW_LIMIT_SHAREWAREMODE items is left untouched, and only Result is set.
            NumberOfData numberOfData = BusinessDataListConnectorLogic.ValidateLicense() ? NumberOfData.All : NumberOfData.SharewareMode;
            if (this._list.ItemCount > Constants.ROW_LIMIT_SHAREWAREMODE && numberOfData == NumberOfData.SharewareMode)
            {
                this.Result = "Rowlimit reached (Shareware Mode)";
                return;
            }
            else
            {
                // Reads the data and the primary key names from _dataAccess and hands them to the
                // optimized matching path.
                this.UpdateListByBatchUpdateOptimized(this._dataAccess.GetData(numberOfData), this._list, this._dataAccess.PrimaryKeys, this._web, this._isLayer2Provider); 
            }
           
        }

        /// <summary>
        /// Uses the same matching as UpdateListByBatchUpdateOptimized, with differences. It
        /// enumerates list.Items, reads keys with GetPrimaryKeyValueFromSpListItem, drops internal
        /// fields from the columns, and casts cells directly to BDLCField. It also always calls the
        /// add and delete steps.
        /// </summary>
        private void UpdateListByBatchUpdate(DataTable dbDataTable, SPList list, string[] primaryKeys, SPWeb web, bool isLayer2Provider)
        {
            if (primaryKeys.Length == 0 || list.ItemCount == 0)
            {
                this.Result = ClearListAndRefill(list, dbDataTable);
                return;
            }

            StringBuilder batchXml = new StringBuilder();
            StringBuilder batchXmlForSingleItem = new StringBuilder();
            int counter = 0;
            Guid listId = list.ID;

            Helpers.AssociatePrimaryKey(dbDataTable, primaryKeys);

            string methodEntry;
            Dictionary<string, SPFieldType> fieldDictionary = Helpers.GetFieldNamesAndTypes(list);
            List<BdlcColumn> columns = Helpers.GetColumns(list, dbDataTable.Columns, fieldDictionary, isLayer2Provider);
            List<int> itemsToDelete = new List<int>();

            // remove internal sharepoint fields from columns
            columns.RemoveAll(column => Helpers.IsInternalSharePointField(list, column.InternalName));

            // replacement for list.Fields[column.InternalName]
            Dictionary<string, SPField> fieldLookup = new Dictionary<string, SPField>();
            foreach (BdlcColumn column in columns)
            {
                // Looks up each mapped column's SPField once, ignoring case, keyed by internal
                // name. Dictionary.Add throws if two columns share an internal name.
                SPField field = Helpers.GetSpFieldCaseInsensitive(list, column.InternalName);
                fieldLookup.Add(column.InternalName, field);
            }

            Logger.LogMessage(LogCategory.Debug, "Starting update mechanism for List " + list.Title);

            // Check All SP List items and update if not aleady up 2 date

            foreach (SPListItem listItem in list.Items)
            {
                object[] keyValues;
                DataRow dbRow;

                try
                {
                    // An item whose key cannot be read is queued for deletion rather than stopping
                    // the run.
                    keyValues = Helpers.GetPrimaryKeyValueFromSpListItem(listItem, primaryKeys, web.Language);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);

                    itemsToDelete.Add(listItem.ID);
                    continue;
                }

                if (keyValues == null || dbDataTable.Rows.Count == 0)
                    dbRow = null;
                else
                    dbRow = dbDataTable.Rows.Find(keyValues);

                if (dbRow == null)
                {
                    itemsToDelete.Add(listItem.ID);
                    continue;
                }

                foreach (BdlcColumn column in columns)
                {
                    try
                    {
                        BDLCField dataField = (BDLCField)dbRow[column.SourceDataColumn];

                        SPField field;
                        if (!fieldLookup.TryGetValue(column.InternalName, out field))
                            continue;

                        // A field whose source value already matches the item produces no SetVar
                        // node.
                        if (dataField.IsEqualTo(field, listItem))
                            continue;

                        if (column.FieldType == SPFieldType.Boolean)
                            dataField.EnforceTypeChange();
                        batchXmlForSingleItem.Append(dataField.GetBatchSetVarNode(column.InternalName));
                        counter++;
                    }
                    catch (Exception) { continue; }
                }

                if (batchXmlForSingleItem.Length != 0)
                {
                    methodEntry = String.Format(Constants.METHOD_FORMAT,
                                                Constants.METHOD_UPDATE_ID, listId,
                                                listItem.ID, Constants.METHOD_UPDATE_SETVAR_CMD,
                                                    batchXmlForSingleItem);

                    batchXml.Append(methodEntry);

                    if (counter >= Constants.ROW_LIMIT_INDEX_BATCH_UPDATE)
                    {
                        counter = 0;
                        methodEntry = string.Format(Constants.BATCH_FORMAT, batchXml);
                        _batchProcessing.AddBatchXml(methodEntry);
                        batchXml = new StringBuilder();
                    }

                    batchXmlForSingleItem = new StringBuilder();
                }

                // Matched rows are removed, so only source rows without a list item remain for the
                // add step.
                dbDataTable.Rows.Remove(dbRow);
            }
            //Send all remaining items
            if (counter != 0)
            {
                methodEntry = string.Format(Constants.BATCH_FORMAT, batchXml);
                _batchProcessing.AddBatchXml(methodEntry);
            }

            // update and send remaining items and merge them afterwards
            ProcessBatchAddItemsOptimized(dbDataTable, list);
            ProcessBatchDeleteItems(itemsToDelete, listId);
            dbDataTable.Dispose();
            itemsToDelete.Clear();

            String result = Execute();

            _batchProcessing = null;

            BatchResultParser parser = new BatchResultParser(result);
            Result = parser.GetBatchResultInformations(_web.Language);
        }

        public void UpdateListByBatchUpdateOptimized(DataTable dbDataTable, SPList list, string[] primaryKeys, SPWeb web, bool isLayer2Provider)
        {
            // With no key to match on, or no items to match against, the list is emptied and every
            // row is added as a new item.
            if (primaryKeys.Length == 0 || list.ItemCount == 0)
            {
                Logger.LogMessage(LogCategory.Debug, string.Format("Found Keys (#): <{0}>, ItemCount in List: <{1}>", primaryKeys.Length, list.ItemCount));
                Result = ClearListAndRefill(list, dbDataTable);
                return;
            }

            StringBuilder batchXml = new StringBuilder();
            StringBuilder batchXmlForSingleItem = new StringBuilder();
            int counter = 0;
            Guid listId = list.ID;

            // Called before the item loop because Rows.Find below looks rows up by the table's
            // primary key.
            Helpers.AssociatePrimaryKey(dbDataTable, primaryKeys);

            string methodEntry;
            Dictionary<string, SPFieldType> fieldDictionary = Helpers.GetFieldNamesAndTypes(list);
            List<BdlcColumn> columns = Helpers.GetColumns(list, dbDataTable.Columns, fieldDictionary, isLayer2Provider);
            List<int> itemsToDelete = new List<int>();

            //get SPQuery

            SPQuery query = new SPQuery();
            // Items are read in ID order, so update and delete Methods are queued in ascending
            // item ID order.
            query.Query = "<OrderBy><FieldRef Name='ID' /></OrderBy>";
            SPListItemCollection spListItemCollection = list.GetItems(query);
            // Phase 1 Update or Delete false items.


            Logger.LogMessage(LogCategory.Debug, "Starting update mechanism for List " + list.Title);

            // Check All SP List items and update if not aleady up 2 date

            foreach (SPListItem splistitem in spListItemCollection)
            {
                object[] keyValues;
                DataRow dbRow;

                try
                {
                    // Key values are read through the mapped columns. An item whose key cannot be
                    // read is logged and queued for deletion instead of ending the run.
                    keyValues = Helpers.GetPrimaryKeyValuesFromSharePoint(splistitem, columns, primaryKeys);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex);

                    itemsToDelete.Add(splistitem.ID);
                    continue;
                }

                // No key values, or an empty table, means no row can match, so the item is
                // deleted. Because a matched row is removed below, a later item with the same key
                // finds nothing and is deleted as a duplicate.
                if (keyValues == null || dbDataTable.Rows.Count == 0)
                    dbRow = null;
                else
                    dbRow = dbDataTable.Rows.Find(keyValues);

                if (dbRow == null)
                {
                    itemsToDelete.Add(splistitem.ID);
                    continue;
                }

                foreach (BdlcColumn column in columns)
                {
                    try
                    {
                        // The cheap check runs first: identical or equal raw values skip creating
                        // a BDLCField. Only then is the created field asked whether it matches the
                        // item.
                        if (IsEqualOrIdenticalSimple(dbRow[column.SourceDataColumn], splistitem[column.SharePointField.Id],
                                                     column.SharePointField))
                            continue;

                        BDLCField dataField = BDLCField.Create(column.SourceDataColumn.DataType, dbRow[column.SourceDataColumn],
                                                               _cultureInfo);

                        if (dataField.IsEqualTo(column.SharePointField, splistitem))
                            continue;

                        if (column.FieldType == SPFieldType.Boolean)
                            dataField.EnforceTypeChange();
                        batchXmlForSingleItem.Append(dataField.GetBatchSetVarNode(column.InternalName));
                        // counter counts changed fields, not items, and it carries over between
                        // items until a batch is flushed.
                        counter++;
                    }
                    catch (Exception ex) { Logger.LogError(LogCategory.UnknownError, String.Format("BatchLogic.cs UpdateListByBatchUpdate() Error with Column {0}", column.InternalName), ex); }
                }

                // Only items with at least one changed field produce an update Method.
                if (batchXmlForSingleItem.Length != 0)
                {
                  
                    // The item's own ID is used, so SharePoint updates that existing item.
                    methodEntry = String.Format(Constants.METHOD_FORMAT,
                                                Constants.METHOD_UPDATE_ID, listId,
                                                splistitem.ID, Constants.METHOD_UPDATE_SETVAR_CMD,
                                                batchXmlForSingleItem);

                    batchXml.Append(methodEntry);

                    

                    // The limit is checked only after a whole item has been appended, so a batch
                    // can go past ROW_LIMIT_INDEX_BATCH_UPDATE by up to one item's fields. With a
                    // limit of 50 and counter at 48, for example, an item with 5 changes queues a
                    // batch holding 53 SetVar nodes.
                    if (counter >= Constants.ROW_LIMIT_INDEX_BATCH_UPDATE)
                    {
                        counter = 0;
                        methodEntry = string.Format(Constants.BATCH_FORMAT, batchXml);
                        _batchProcessing.AddBatchXml(methodEntry);
                        batchXml = new StringBuilder();
                    }

                    // Cleared so the next item starts with no SetVar nodes.
                    batchXmlForSingleItem = new StringBuilder();
                }

                // Removing the matched row leaves only unmatched rows for the add step and makes
                // repeated keys fall through to deletion.
                dbDataTable.Rows.Remove(dbRow);
            }

            //Send all remaining items
            if (counter != 0)
            {
                // Flushes the update Methods still waiting in batchXml; counter is zero only when
                // nothing changed since the last flush.
                methodEntry = string.Format(Constants.BATCH_FORMAT, batchXml);
                _batchProcessing.AddBatchXml(methodEntry);
            }
            // update and send remaining items and merge them afterwards

            if (dbDataTable.Rows.Count > 0)
            {
                // Unmatched rows become new items, queued after all update batches.
                ProcessBatchAddItemsOptimized(dbDataTable, list);
            }
            dbDataTable.Dispose();
            if (itemsToDelete.Count > 0)
            {
                // Deletes go last in the queue, after updates and adds.
                ProcessBatchDeleteItems(itemsToDelete, listId);
            }


            // Every queued batch is sent in one pass, and the responses are returned as one
            // string.
            String result = Execute();
            Logger.LogMessage(LogCategory.Debug, "Finished update mechanism for List " + list.Title);

            // The queue is released after one run, so each instance carries out a single update.
            _batchProcessing = null;

            BatchResultParser parser = new BatchResultParser(result);
            // The parser throws BatchExecutionFailedException when results contain errors and
            // nothing was added, deleted or updated.
            Result = parser.GetBatchResultInformations(_web.Language);
        }

        /// <summary>
        /// Returns true when both values are the same reference or are Equal. For a Text field
        /// where both values are strings, it also compares their string forms. Every other mismatch
        /// returns false, which leaves the decision to the BDLCField comparison.
        /// </summary>
        private static bool IsEqualOrIdenticalSimple(object dbObjectValue, object spObjectValue, SPField field)
        {
            if (dbObjectValue == spObjectValue || dbObjectValue.Equals(spObjectValue))
                return true;

            if (!(dbObjectValue is string && spObjectValue is string && field.Type == SPFieldType.Text))
                return false;

            if (dbObjectValue.ToString() == spObjectValue.ToString() || dbObjectValue.ToString().Equals(spObjectValue.ToString()))
                return true;

            return false;
        }

        private String ClearListAndRefill(SPList list, DataTable dbDataTable)
        {
            string result;

            Logger.LogMessage(LogCategory.Debug, "Deleting and refilling list content for List " + list.Title);
            // The list is emptied directly before any add batch is queued.
            ListFunctions.DeleteAllListElements(list);

            // Every row becomes a new item. Unlike the update path, the queue is kept after
            // Execute here.
            ProcessBatchAddItemsOptimized(dbDataTable, list);
            result = Execute();

            BatchResultParser parser = new BatchResultParser(result);
            return parser.GetBatchResultInformations(_web.Language);
        }
    }
}
