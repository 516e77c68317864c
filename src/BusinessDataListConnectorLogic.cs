/*
 * Connects a SharePoint list to an external data source through one item of a configuration list,
 * found by web ID and list ID. Init loads that item's values into a ListSettings object, and those
 * settings drive both directions. Synchronize takes list event data, maps the changed values into
 * a DataTable fetched from the source, and writes it back. UpdateList and the timer path
 * UpdateBdlcLists pull source data into the list in a batch. Lock flags on the configuration item
 * keep the two directions apart: a pull locks the item while it runs, and write-back stops while
 * the item is locked unless its lock is delayed. License validation decides whether the whole
 * source or a shareware-limited set is read, and instance methods need Init to have run first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Web;
using Syrilix.License.Base.Exceptions;
using LicenseException = Syrilix.License.Base.Exceptions.LicenseException;
using Syrilix.SharePoint.Base.License;
using Syrilix.SharePoint.UI.Administration.Lists.Batch;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Syrilix.SharePoint.UI.Administration.Lists.Eventreceivers;
using Syrilix.SharePoint.UI.Administration.Lists.License;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Security;
using Syrilix.SharePoint.UI.Administration.Lists.TimerJob;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Collections;
using Microsoft.SharePoint.Workflow;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    /// <summary>
    /// Holds one web, one list and their settings at a time. UpdateBdlcLists calls Init again for
    /// every configuration item, so the same instance moves from list to list.
    /// </summary>
    public class BusinessDataListConnectorLogic : IDisposable
    {
        #region Initialisation

        /// <summary>
        /// Set by both Init overloads. Configuration-list lookups, data access culture and event
        /// receiver binding all use this web.
        /// </summary>
        private SPWeb _web;
        /// <summary>
        /// The list being connected. Its ID, together with _web.ID, selects the configuration item
        /// in LoadSettings and DeleteList.
        /// </summary>
        private SPList _list;
        /// <summary>
        /// Filled either from the configuration item by LoadSettings or directly by the caller.
        /// Synchronize, UpdateList(), ExpandList() and the EnsureUnlock methods all read it.
        /// </summary>
        private ListSettings _listSettings;

        /// <summary>
        /// Set only by LoadSettings when a matching configuration item exists. Init with explicit
        /// settings leaves it unchanged. While it is null, Synchronize aborts before doing
        /// anything, and the update and delete sync paths read its Provider.
        /// </summary>
        BdlcConfigurationListItem _configListItem = null;



        /// <summary>
        /// Fills the state from the configuration list. LoadSettings logs and rethrows its errors,
        /// so Init fails with them.
        /// </summary>
        public void Init(SPWeb web, SPList list)
        {
            // The log line reads list.Title and web.Title, so a null argument throws here, before
            // any field is set.
            Logger.LogMessage(LogCategory.Internal, string.Format("Logic.Init with list <{0}> in web <{1}>",
                                                                   list.Title, web.Title), TraceSeverity.Verbose);
            _web = web;
            _list = list;
            // Must come after the two assignments, because LoadSettings looks the item up by
            // _web.ID and _list.ID.
            _listSettings = LoadSettings();
        }

        /// <summary>
        /// Returns true only when _list is the configuration list itself. Any exception is logged
        /// and turns the result into false.
        /// </summary>
        public bool ListToEditIsEqualToConfigList()
        {
            bool isConfigList = false;
            try
            {
                using (var config = new BdlcConfigurationList(_web))
                {
                    Logger.LogMessage(LogCategory.Debug, "Configuration List ID: <" + config.ListId + ">, List Id: <" + _list.ID + ">");
                    // Compares list IDs, not titles, so a renamed list is still recognised.
                    isConfigList = config.ListId == _list.ID;
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(LogCategory.UnknownError, exception);
            }
            return isConfigList;
        }

        /// <summary>
        /// Takes ready-made settings and skips LoadSettings. For this reason _configListItem keeps
        /// whatever value it had before, which is null on a fresh instance.
        /// </summary>
        public void Init(SPWeb web, SPList list, ListSettings settings)
        {
            Logger.LogMessage(LogCategory.Internal, string.Format("Logic.Init with list <{0}> in web <{1}>",
                                                                   list.Title, web.Title), TraceSeverity.Verbose);
            _web = web;
            _list = list;
            _listSettings = settings;
        }

        /// <summary>
        /// Unlocks all BdlcConfigurationListItems on a given web.
        /// </summary>
        /// <param name="site">web which lists should be unlocked.</param>
        public string EnsureGeneralUnlock(SPSite site)
        {
            // Uses the configuration list of the site's root web.
            return EnsureGeneralUnlock(site.RootWeb);
        }
        /// <summary>
        /// Unlocks all BdlcConfigurationListItems on a given web.
        /// </summary>
        /// <param name="web">web which lists should be unlocked.</param>
        public string EnsureGeneralUnlock(SPWeb web)
        {
            // One format string serves both the log entry and the returned text.
            const string SUCCESS = "EnsureGeneralUnlock() successfully unlocked <{0}> items.";
            int amountUnlocked = 0;

            Logger.LogMessage(LogCategory.Settings, "Performing general BDLC list unlock...");

            using (var configurationList = new BdlcConfigurationList(web))
            {
                var items = configurationList.GetAllItems();
                // Only locked items are touched. A failing unlock is logged and the loop goes on,
                // so the count covers successful unlocks only. For example, three locked items
                // where one throws return the text with <2>.
                foreach (var item in items)
                {
                    if (item.Locked)
                    {
                        try
                        {
                            item.UnlockAndSave();
                            amountUnlocked++;
                        }
                        catch (Exception exc)
                        {
                            // Names the list for the log by its link description when there is
                            // one, otherwise by the raw ListId.
                            string listId = item.LinkToList != null ? item.LinkToList.Description : item.ListId;
                            Logger.LogError(LogCategory.Settings,
                                            string.Format("Error while unlocking the BDLC list <{0}>.", listId),
                                            exc);
                        }
                    }
                }
            }

            Logger.LogMessage(LogCategory.Settings, string.Format(SUCCESS, amountUnlocked));
            return string.Format(SUCCESS, amountUnlocked);
        }

        public void SaveSettings()
        {
            // Saves the cached settings with createList false, so the interval and next-run fields
            // are rewritten from them as well.
            SaveSettings(_listSettings, false);
        }

        [Obsolete("Use SaveSettings(ListSettings listSettings, bool createList) instead!")]
        public void SaveSettings(ListSettings listSettings, string timeOut, bool createList)
        {
            // Copies the timeout into the settings and then uses the two-argument overload.
            listSettings.TimeOut = timeOut;
            SaveSettings(listSettings, createList);
        }

        /// <summary>
        /// Writes the settings into the configuration item for listSettings.WebId and ListId. If
        /// that lookup finds nothing, a new item is added for _list, so the settings' IDs and _list
        /// are expected to match.
        /// </summary>
        public void SaveSettings(ListSettings listSettings, bool createList)
        {
            Logger.LogMessage(LogCategory.Settings, "Logic.SaveSettings...");
            // Cached first, so later reads of _listSettings in this method, such as the email
            // check, see the new values.
            _listSettings = listSettings;
            using (var configurationList = new BdlcConfigurationList(_web))
            {
                // Unsafe updates are switched on for the write and switched off again after
                // SaveChanges.
                configurationList.AllowUnsafeUpdates(true);
                BdlcConfigurationListItem configListItem = configurationList.GetItemBySpWebIdAndSpListId(
                                                    listSettings.WebId,
                                                    listSettings.ListId);
                if (configListItem == null)
                {
                    configListItem = configurationList.AddItem(_list);
                }

                // ExpandList passes createList true, which leaves the interval and next run
                // exactly as stored.
                if (!createList)
                {
                    if (!listSettings.HasTimerJob)
                    {
                        // Without a timer job, both the interval and the next run are cleared.
                        configListItem.ClearInterval();
                        configListItem.ClearNextRun();
                    }
                    else
                    {
                        // The default next run is now plus UPDATE_INTERVAL minutes. It is used
                        // only when the settings carry DateTime.MinValue, meaning no next run was
                        // given.
                        var nextRun = DateTime.Now;
                        nextRun = nextRun.AddMinutes(Constants.UPDATE_INTERVAL);

                        // An empty interval falls back to UPDATE_INTERVAL. Otherwise the text must
                        // be numeric, because Convert.ToInt32 throws on anything else; for
                        // example, "15" becomes 15.
                        configListItem.Interval = string.IsNullOrEmpty(listSettings.Interval)
                                                      ? Constants.UPDATE_INTERVAL
                                                      : Convert.ToInt32(listSettings.Interval);
                        configListItem.NextRun = listSettings.NextRun.Equals(DateTime.MinValue)
                                                     ? nextRun
                                                     : listSettings.NextRun;
                    }
                }
                configListItem.EmailSubject = listSettings.EmailSubject;
                configListItem.EmailBody = listSettings.EmailBody;
                // The address is checked on the cached settings, which at this point are the same
                // object as listSettings.
                if (!string.IsNullOrEmpty(_listSettings.EmailAddress))
                {
                    configListItem.EnsureEmail();
                }

                configListItem.ConnectionString = listSettings.ConnectionString;
                configListItem.SelectStatement = listSettings.SelectStatement;
                configListItem.Provider = listSettings.Provider;
                // Convert.ToInt32 turns a null timeout string into 0. LoadSettings later replaces
                // that 0 with TIMEOUT_DEFAULT.
                configListItem.Timeout = Convert.ToInt32(listSettings.TimeOut);
                configListItem.PrimaryKey = listSettings.PrimaryKeys;
                configListItem.Sync = listSettings.Sync;
                configListItem.Locked = listSettings.Locked;
                configListItem.DelayUntilUnlock = listSettings.DelayUntilUnlock;
                configListItem.EmailAddress = listSettings.EmailAddress;
                // Every save resets the error-mail counter to zero.
                configListItem.EmailsPerErrorCounter = 0;

                // All assignments above reach the stored item only through this single SaveChanges
                // call.
                configListItem.SaveChanges();
                configurationList.AllowUnsafeUpdates(false);
            }
        }

        /// <summary>
        /// Returns an empty ListSettings when no configuration item matches _web and _list. Errors
        /// are logged and rethrown unchanged.
        /// </summary>
        public ListSettings LoadSettings()
        {
            Logger.LogMessage(LogCategory.Settings, "Logic.LoadSettings...");
            var settings = new ListSettings();
            using (var configurationList = new BdlcConfigurationList(_web))
            {
                try
                {
                    BdlcConfigurationListItem configurationListItem = configurationList.
                            GetItemBySpWebIdAndSpListId(_web.ID, _list.ID);

                    if (configurationListItem != null)
                    {
                        // Cached for Synchronize and the sync helpers, which need the item itself,
                        // not just the copied settings.
                        _configListItem = configurationListItem;
                        // A timeout of 0 or int.MinValue is treated as unset. For example, a
                        // stored 0 leaves the settings with TIMEOUT_DEFAULT as text.
                        if (configurationListItem.Timeout == 0 || configurationListItem.Timeout == int.MinValue) configurationListItem.Timeout = Constants.TIMEOUT_DEFAULT;

                        // HasTimerJob is derived as Interval > -1: -1 means no timer job, and 0
                        // still counts as one. Manual updates are allowed when
                        // RestrictManualUpdate is false.
                        settings = new ListSettings(configurationListItem.ConnectionString,
                                                    configurationListItem.Provider,
                                                    configurationListItem.SelectStatement,
                                                    configurationListItem.PrimaryKey,
                                                    _web.ID, _list.ID,
                                                    configurationListItem.Interval > -1,
                                                    configurationListItem.Timeout.ToString(),
                                                    configurationListItem.Sync,
                                                    configurationListItem.Locked,
                                                    !configurationListItem.RestrictManualUpdate,
                                                    configurationListItem.Interval,
                                                    configurationListItem.NextRun,
                                                    configurationListItem.LastRun,
                                                    configurationListItem.Duration.ToString(),
                                                    configurationListItem.Result);
                        // These four values are not part of the constructor and are copied
                        // separately.
                        settings.DelayUntilUnlock = configurationListItem.DelayUntilUnlock;
                        settings.EmailAddress = configurationListItem.EmailAddress;
                        settings.EmailSubject = configurationListItem.EmailSubject;
                        settings.EmailBody = configurationListItem.EmailBody;
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError(LogCategory.Internal, "Error in Logic.LoadSettings " + ExceptionMessage.GetUserFriendly(e), e);
                    throw;
                }
            }
            return settings;
        }

        #endregion

        #region Validation

        internal bool Validate()
        {
            return true;
        }

        #endregion

        #region Synchronisation

        /// <summary>
        /// Writes one list event back to the source. It returns an empty string on success and on
        /// silent aborts, otherwise a message for the caller. The order is fixed: configuration
        /// item, lock, sync flag, primary key change, fetch table, edit it in memory, write it
        /// back.
        /// </summary>
        internal string Synchronize(SPItemEventDataCollection eventDataCollection, SynchronisationType synchronisationType, SPListItem item, HttpContext httpContext)
        {
            // No cached configuration item (see _configListItem) means there is nothing to write
            // to.
            if (_configListItem == null)
            {
                Logger.LogMessage(LogCategory.WriteBack, "No Item in Config List found, WriteBack aborted!");
                return string.Empty;
            }
            Logger.LogMessage(LogCategory.WriteBack, "Logic.Synchronize...", TraceSeverity.Verbose);
            // These placeholders remain in the log messages if reading the item's properties below
            // fails.
            string listName = "(no listname available)";
            string id = "(no itemId or title available)";
            try
            {
                listName = item.ParentList.Title;
                // Add events have no item ID yet.
                id = synchronisationType == SynchronisationType.Add ? "(new item, no id given)" : item.ID.ToString();
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.WriteBack, "Error while reading List and Item properties for logging purpose: " + ExceptionMessage.GetUserFriendly(e), e);
            }
            Logger.LogMessage(LogCategory.WriteBack, string.Format("Logic.Synchronize - checking locked status. ItemID:<{0}>, List: <{1}>, Locked: <{2}>, Sync: <{3}>", id, listName, _listSettings.Locked, _listSettings.Sync), TraceSeverity.Verbose);
            Logger.LogMessage(LogCategory.WriteBack, "HttpContext? " + (httpContext != null), TraceSeverity.Verbose);

            // The lock check is delegated to the configuration item, which also covers a delayed
            // lock.
            if (!_configListItem.IsItemLockDelayedOrListIsUnlocked())
            {
                string mesg = "WriteBack aborted: The list '{0}' is marked as 'locked' in the BDLC configuration list! If this error occurs NOT during an automatic background update, please uncheck the locked-column in the BDLC configuration list or in the BDLC listsettings page.";

                Logger.LogMessage(LogCategory.WriteBack, string.Format(mesg, listName));
                // The message is returned only when the request does not come from the product's
                // own pages. For those pages, an empty string is returned instead.
                if (!Helpers.ContainsBdlcPagesInHttpContext(httpContext))
                {
                    return string.Format(mesg, listName);
                }
                else
                {
                    return string.Empty;
                }
            }

            // The lock check above passed even though the settings say locked, so the item's
            // delayed lock is released before writing.
            if (_listSettings.Locked)
            {
                _configListItem.ReleaseDelayedLock();
            }

            // With sync switched off, the abort is logged and mailed but reported to the caller as
            // success (empty string).
            if (!_listSettings.Sync)
            {
                string mesg = "WriteBack aborted: The list '{0}' is marked as 'No Sync' in the BDLC configuration list! The sync flag has to be set / unset only in the BDLC Setttings page, not manually in the config list!";

                Logger.LogMessage(LogCategory.WriteBack, string.Format(mesg, listName));
                Helpers.SendEmail(_web, _configListItem, string.Format(mesg, listName));

                return string.Empty;
            }

            try
            {
                Logger.LogMessage(LogCategory.WriteBack, "Logic.Synchronize... retrieving primary key information. ItemID: " + id + ", List: " + listName, TraceSeverity.Verbose);
                string[] primaryKeys = Helpers.GetPrimaryKeyFieldNamesAsArray(_listSettings.PrimaryKeys);
                // Changing a primary key on an existing item would lose the link to its source
                // row, so that is refused. New items may set keys freely. The key's list field is
                // found as the column mapping finds it (encoded, or prefixed like "bdlcId").
                Dictionary<string, SPFieldType> fieldsTypes = Helpers.GetFieldNamesAndTypes(_list);
                foreach (string primaryKey in primaryKeys)
                {
                    string keyFieldName;
                    // Finds the list field that maps to this key column, so a change under either
                    // the column name or the list field name is caught.
                    Helpers.GetInternalFieldTypeByDbColumnName(_list, primaryKey, fieldsTypes, out keyFieldName, _listSettings.IsL2Provider);
                    if ((eventDataCollection.ChangedProperties.ContainsKey(primaryKey) || eventDataCollection.ChangedProperties.ContainsKey(keyFieldName)) && (synchronisationType != SynchronisationType.Add))
                        throw new PrimaryKeyChangedException();
                }

                Logger.LogMessage(LogCategory.WriteBack, "Logic.Synchronize... accessing datasource", TraceSeverity.Verbose);

                // Numbers and dates in the source are handled with the web's language culture, and
                // the stored timeout is applied.
                var impersonateData = new ImpersonatedDataAccess(_web, _listSettings.ConnectionString, _listSettings.Provider, _listSettings.SelectStatement, primaryKeys, new CultureInfo((int)_web.Language), Convert.ToInt32(_listSettings.TimeOut));

                // The table's shape depends on the sync type. PersistChanges then adds, edits or
                // deletes rows in it.
                DataTable dataTable = impersonateData.GetSyncDataTable(synchronisationType);
                // A table without columns is rejected like a null one. The SPException is caught
                // below and returned as a message.
                if ((dataTable == null) || (dataTable.Columns.Count == 0))
                {
                    throw new SPException("The retrieved datatable from the external datasource is NULL or invalid! (L2)");
                }

                // Changes the table only in memory. SyncToDataSource then sends the changes and
                // returns the number of affected rows.
                PersistChanges(dataTable, eventDataCollection, synchronisationType, item, primaryKeys);

                int numberOfAffectedDataSets = impersonateData.SyncToDataSource(dataTable);

                // Zero affected rows, for example when the update path found no matching row, is
                // only a warning and still returns success.
                if (numberOfAffectedDataSets == 0)
                {
                    Logger.LogMessage(LogCategory.WriteBack, "Warning: It seems that no items in the datasource are affected by this Write-Back operation. ItemID: " + id + ", List: " + listName, TraceSeverity.Unexpected);
                }
                return string.Empty;

            }
            catch (Exception e)
            {
                // Every failure, including PrimaryKeyChangedException, is logged, mailed, and
                // returned as a friendly message instead of being thrown.
                Logger.LogError(LogCategory.WriteBack, "Error in Logic.Synchronize. ItemID: " + id + ", List: " + listName + ", ErrorMessage: " + ExceptionMessage.GetUserFriendly(e), e);
                Helpers.SendEmail(_web, _configListItem, "Error in Logic.Synchronize. ItemID: " + id + ", List: " + listName + ", ErrorMessage: " + ExceptionMessage.GetUserFriendly(e));

                return ExceptionMessage.GetUserFriendly(e);
            }
        }

        /// <summary>
        /// Defines the table's key from the primary key names and then dispatches on the sync type.
        /// Any other type leaves the table unchanged.
        /// </summary>
        private void PersistChanges(DataTable sourceTable, SPItemEventDataCollection eventDataCollection, SynchronisationType synchronisationType, SPListItem item, string[] primaryKeys)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Logic.PersistChanges...");

            // Runs before every branch. The update and delete paths look rows up with Rows.Find,
            // which needs the table's primary key to be defined.
            Helpers.AssociatePrimaryKey(sourceTable, primaryKeys);

            switch (synchronisationType)
            {
                case SynchronisationType.Add:
                    PerformAddSync(sourceTable, eventDataCollection, item, primaryKeys);
                    break;
                case SynchronisationType.Update:
                    PerformUpdateSync(sourceTable, primaryKeys, eventDataCollection, item);
                    break;
                case SynchronisationType.Delete:
                    PerformDeleteSync(sourceTable, primaryKeys, item);
                    break;
            }
        }

        /// <summary>
        /// Builds a new row from the event data and appends it. The row is added only after
        /// mapping, so its key values are already set when the table accepts it.
        /// </summary>
        private void PerformAddSync(DataTable sourceTable, SPItemEventDataCollection eventDataCollection, SPListItem item, IEnumerable<string> primaryKeys)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Logic.PerformAddSync...");
            DataRow newRow = sourceTable.NewRow();
            // Replaces the key names with the spelling the item's fields actually use.
            List<string> primaryKeysCaseSensitive = GetPrimaryKeysCaseSensitive(item, primaryKeys);
            // Runs before mapping, so a generated GUID key is part of the event data that
            // MapDataToDataRow reads.
            ProvideAutomaticPrimaryKey(eventDataCollection, primaryKeysCaseSensitive);
            // set values
            MapDataToDataRow(newRow, eventDataCollection, item, sourceTable);
            sourceTable.Rows.Add(newRow);
        }

        /// <summary>
        /// Deletes the source row whose key matches the item. If no key values are found, or no row
        /// matches, nothing changes and the later write reports zero rows.
        /// </summary>
        private void PerformDeleteSync(DataTable sourceTable, string[] primaryKeys, SPListItem item)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Logic.PerformDeleteSync...");
            Dictionary<string, SPFieldType> fieldsTypes = Helpers.GetFieldNamesAndTypes(item.ParentList);
            // Here the provider check compares _configListItem.Provider with the SharePoint list
            // provider constant. MapDataToDataRow uses _listSettings.IsL2Provider instead.
            List<BdlcColumn> columns = Helpers.GetColumns(item.ParentList, sourceTable.Columns, fieldsTypes, (_configListItem.Provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE));

            object[] primaryKeyValues = Helpers.GetPrimaryKeyValuesFromSharePoint(item, columns, primaryKeys);
            // Rows.Find takes the key values in the order of the table's key columns.
            DataRow row = (primaryKeyValues == null) ? null : sourceTable.Rows.Find(primaryKeyValues);
            if (row != null)
            {
                // Delete only marks the row. The removal reaches the source when Synchronize calls
                // SyncToDataSource.
                row.Delete();
            }
        }

        /// <summary>
        /// Finds the source row by the item's key values and overwrites the changed columns. A
        /// missing key or row is only logged, so nothing is written for this item.
        /// </summary>
        private void PerformUpdateSync(DataTable sourceTable, string[] primaryKeys, SPItemEventDataCollection eventDataCollection, SPListItem item)
        {
            Logger.LogMessage(LogCategory.WriteBack, "Logic.PerformUpdateSync...");

            Dictionary<string, SPFieldType> fieldsTypes = Helpers.GetFieldNamesAndTypes(item.ParentList);
            List<BdlcColumn> columns = Helpers.GetColumns(item.ParentList, sourceTable.Columns, fieldsTypes, (_configListItem.Provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE));
            object[] primaryKeyValues = Helpers.GetPrimaryKeyValuesFromSharePoint(item, columns, primaryKeys);

            if (primaryKeyValues == null)
            {
                Logger.LogMessage(LogCategory.WriteBack, "Logic.PerformUpdateSync... PrimaryKey is NULL!");
            }
            DataRow dataRow = (primaryKeyValues == null) ? null : sourceTable.Rows.Find(primaryKeyValues);
            if (dataRow != null)
            {
                //set values
                MapDataToDataRow(dataRow, eventDataCollection, item, sourceTable);
            }
            else
            {
                Logger.LogMessage(LogCategory.WriteBack, "Logic.PerformUpdateSync... dataRow is NULL!");
            }
        }

        /// <summary>
        /// Matches each item field against the key names, ignoring case, and keeps the field's own
        /// spelling. For example, a key "bdlcguid" with a field "BdlcGuid" yields "BdlcGuid". Keys
        /// without a matching field are dropped, and the result follows the order of item.Fields.
        /// </summary>
        private static List<string> GetPrimaryKeysCaseSensitive(SPListItem item, IEnumerable<string> primaryKeys)
        {
            List<string> primaryKeysCaseSensitive;
            try
            {
                Logger.LogMessage(LogCategory.Internal, "Logic.GetPrimaryKeysCaseSensitive...");
                primaryKeysCaseSensitive = new List<string>();
                foreach (SPField field in item.Fields)
                {
                    foreach (var primaryKey in primaryKeys)
                    {
                        if (field.InternalName.Equals(primaryKey, StringComparison.InvariantCultureIgnoreCase))
                            primaryKeysCaseSensitive.Add(field.InternalName); //keep in mind: SharePoint switches arbitrarily case sensitivity
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(LogCategory.Internal, "Error in Logic.GetPrimaryKeysCaseSensitive " + ExceptionMessage.GetUserFriendly(exception), exception);
                // Any failure is logged and rethrown wrapped in a new exception that keeps the
                // original as its inner exception.
                throw new Exception("Unable to retrieve PrimaryKeyColumns from ListItem (L2)", exception);
            }
            return primaryKeysCaseSensitive;
        }

        /// <summary>
        /// Only a key named COLUMN_BDLC_GUID, compared without case, gets a value: a new GUID
        /// string written into the event data. The loop stops at the first such key, and all other
        /// keys must already come with the item.
        /// </summary>
        private static void ProvideAutomaticPrimaryKey(SPItemEventDataCollection eventDataCollection, IEnumerable<string> primaryKeys)
        {
            Logger.LogMessage(LogCategory.Internal, "Logic.ProvideAutomaticPrimaryKey...");
            foreach (string primaryKey in primaryKeys)
            {
                if (primaryKey.Equals(Constants.COLUMN_BDLC_GUID, StringComparison.InvariantCultureIgnoreCase))
                {
                    eventDataCollection[primaryKey] = Guid.NewGuid().ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// Maps the new sharepoint values to the external data source datatable.
        /// </summary>
        private void MapDataToDataRow(
            DataRow dataRow, SPItemEventDataCollection eventDataCollection, SPListItem item, DataTable sourceTable)
        {
            // Writes only the changed columns into dataRow and converts each value to the type of
            // its source column. A conversion error stops the whole mapping.
            Logger.LogMessage(LogCategory.WriteBack, "Logic.MapDataToDataRow...");
            // Field types come from _list, while the columns are matched against item.ParentList.
            var fieldsTypes = Helpers.GetFieldNamesAndTypes(_list);
            var columns = Helpers.GetColumns(item.ParentList, sourceTable.Columns, fieldsTypes, _listSettings.IsL2Provider);

            //focus on changed fields
            Hashtable changedProperties = Helpers.GetChangedProperties(columns, item, eventDataCollection);

            // A column missing from changedProperties is skipped, so its current source value
            // stays in the row.
            foreach (var column in columns)
            {
                Logger.LogMessage(LogCategory.WriteBack, "Logic.MapDataToDataRow: proceeding with column " + column.InternalName + " ...", TraceSeverity.Verbose);
                try
                {
                    if (!changedProperties.ContainsKey(column.InternalName))
                    {
                        continue;
                    }
                    var val = changedProperties[column.InternalName];

                    //empty values of non-text fields become DBNull
                    if (column.FieldType != SPFieldType.Text && column.FieldType != SPFieldType.Note)
                    {
                        // Null or empty values in non-text fields become DBNull. Text and Note
                        // fields keep an empty string.
                        if (val == null || val.ToString() == string.Empty)
                        {
                            val = DBNull.Value;
                        }
                    }

                    //replace DecimalSeparator due to different DecimalSeparators in LCIDs
                    if (column.SourceDataColumn.DataType == typeof(double) ||
                        column.SourceDataColumn.DataType == typeof(float) ||
                        column.SourceDataColumn.DataType == typeof(Single) ||
                        column.SourceDataColumn.DataType == typeof(decimal))
                    {
                        if (val != null && val.ToString() != string.Empty)
                        {
                            // Both comma and dot are turned into the web's decimal separator
                            // before parsing. A value with a thousands separator, such as
                            // "1,234.5", therefore becomes "1.234.5" under a dot locale and fails
                            // to convert; the write-back then fails with that error.
                            string dec = item.Web.Locale.NumberFormat.NumberDecimalSeparator;
                            val = val.ToString().Replace(",", dec);
                            val = val.ToString().Replace(".", dec);

                            // For example, "3.75" in a web whose separator is "," becomes "3,75"
                            // and parses as 3.75. The value is a double even for float or decimal
                            // columns.
                            val = Convert.ToDouble(val, item.Web.Locale.NumberFormat);
                        }
                    }

                    // DBNull from the step above prints as an empty string, so it skips this
                    // branch and the ones below.
                    if (column.SourceDataColumn.DataType == typeof(bool) &&
                        val != null && val.ToString() != string.Empty)
                    {
                        // Convert.ToBoolean throws on the text "1" but accepts the number 1.0. A
                        // Number field is therefore converted to double first, so "1" becomes
                        // true.
                        if (column.FieldType == SPFieldType.Number)
                        {
                            //workaround due to datatype bug in SP2003
                            val = Convert.ToDouble(val);
                        }
                        val = Convert.ToBoolean(val);
                    }

                    //HINT: in mss <= 2008 the datatype is cast from bigint to int32
                    if (column.SourceDataColumn.DataType == typeof(Int32) ||
                        column.SourceDataColumn.DataType == typeof(Int16) ||
                        column.SourceDataColumn.DataType == typeof(Int64))
                    {
                        if (val != null && val.ToString() != string.Empty)
                        {
                            // Lookup values come as "id;#text", and only the ID is kept. For
                            // example, "5;#Item" becomes 5.
                            if (column.FieldType == SPFieldType.Lookup)
                            {
                                var lookup = new SPFieldLookupValue(val.ToString());
                                val = lookup.LookupId;
                            }
                            // Converted with ToInt64, so numbers above Int32.MaxValue reach an
                            // Int64 column; the data table narrows the value for smaller columns.
                            val = Convert.ToInt64(val);
                        }
                    }

                    if (column.SourceDataColumn.DataType == typeof(DateTime) &&
                        val != null && val.ToString() != string.Empty)
                    {
                        // Parsed with the web's locale, so the day and month order follows the
                        // site, not the server culture.
                        val = DateTime.Parse(val.ToString(), item.ParentList.ParentWeb.Locale, DateTimeStyles.AdjustToUniversal);
                    }

                    // The value is assigned by column object, not by name. Any remaining null is
                    // stored as DBNull.
                    dataRow[column.SourceDataColumn] = val ?? DBNull.Value;
                }
                catch (Exception e)
                {
                    Logger.LogError(LogCategory.WriteBack, "Error in Logic.MapDataToDataRow " + ExceptionMessage.GetUserFriendly(e), e);
                    // Rethrown after logging, so Synchronize turns the error into its returned
                    // message.
                    throw;
                }
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Runs Update under the configuration item's lock and stores the result on the item when
        /// unlocking. If no item exists, Update still runs, just without locking.
        /// </summary>
        public string UpdateList(ListSettings listSettings)
        {
            BdlcConfigurationListItem configurationListItem = null;
            try
            {
                var value = string.Empty;

                using (var configurationList = new BdlcConfigurationList(_web))
                {
                    configurationList.AllowUnsafeUpdates(true);
                    configurationListItem = configurationList.GetItemBySpWebIdAndSpListId(listSettings.WebId, listSettings.ListId);
                    if (configurationListItem != null)
                    {
                        // A lock that is neither delayed nor released stops the run. The catch
                        // below mails the error and rethrows it.
                        if (!configurationListItem.IsItemLockDelayedOrListIsUnlocked())
                        {
                            throw new ConfigItemLockedException("Lock found on item <" + (configurationListItem.LinkToList != null ? configurationListItem.LinkToList.Description : configurationListItem.ListId) + ">");
                        }
                        if (configurationListItem.Locked)
                        {
                            // An item that is already locked but may be bypassed is used without
                            // taking or dropping its lock. Otherwise a new lock is taken and
                            // saved.
                            configurationListItem.BypassDelayedLockAndDontUnlock();
                        }
                        else
                        {
                            configurationListItem.LockAndSave();
                        }
                    }
                    try
                    {
                        // On an exception, value is still empty, so the finally step unlocks and
                        // logs an empty result.
                        value = Update(listSettings);
                    }
                    finally
                    {
                        if (configurationListItem != null)
                        {
                            // This runs whether Update succeeded or not, so the item does not stay
                            // locked after a failure.
                            configurationListItem.UnlockLogAndSave(value);
                        }
                    }
                }

                return value;
            }
            catch (Exception ex)
            {
                // Opens the configuration list again, mails the error, and counts the mail only if
                // it went out. The exception is then rethrown.
                using (var configurationList = new BdlcConfigurationList(_web))
                {
                    configurationListItem = configurationList.GetItemBySpWebIdAndSpListId(listSettings.WebId, listSettings.ListId);
                    bool mailSent = Helpers.SendEmail(_web, configurationListItem, ExceptionMessage.GetUserFriendly(ex));
                    if (mailSent)
                    {
                        configurationListItem.IncreaseErrorMailCounter(true);
                    }
                }
                throw;
            }
        }


        /// <summary>
        /// Reads source rows and applies them to _list in a batch, returning the batch result text.
        /// Without a valid license, the source is read in shareware mode.
        /// </summary>
        internal string Update(ListSettings listSettings)
        {
            var limitExceededMessage = string.Empty;
            NumberOfData numberOfData = ValidateLicense() ? NumberOfData.All : NumberOfData.SharewareMode;

            // In shareware mode, a list above ROW_LIMIT_SHAREWAREMODE items gets only the message,
            // and nothing is read or changed. A list at or below the limit still updates with the
            // shareware row set.
            if (_list.ItemCount > Constants.ROW_LIMIT_SHAREWAREMODE && (numberOfData == NumberOfData.SharewareMode))
            {
                limitExceededMessage = "Update aborted: The given row limit of " + Constants.ROW_LIMIT_SHAREWAREMODE + " items per list is reached (BDLC is in shareware mode)";
                return limitExceededMessage;
            }
            else
            {
                // Source and list access run with an elevated site and a web reopened by ID. Both
                // are disposed by the using blocks.
                using (var site = ElevatedSite.GetElevatedSite(_web.Site))
                {
                    using (var web = site.OpenWeb(_web.ID))
                    {
                        var primaryKeys = Helpers.GetPrimaryKeyFieldNamesAsArray(listSettings.PrimaryKeys);

                        var impersonateData = new ImpersonatedDataAccess(web, listSettings.ConnectionString, listSettings.Provider, listSettings.SelectStatement, primaryKeys, new CultureInfo((int)web.Language), Convert.ToInt32(listSettings.TimeOut));

                        DataTable dataTable = impersonateData.GetData(numberOfData);

                        var logicBatch = new BatchLogic(_list);

                        // The data access and the batch get the elevated web, while BatchLogic is
                        // built with _list as passed to Init.
                        logicBatch.UpdateListByBatchUpdateOptimized(dataTable, _list, primaryKeys, web, listSettings.IsL2Provider);

                        return logicBatch.Result;
                    }
                }
            }
        }

        public void ExpandList()
        {
            try
            {
                // Errors are only logged, so the caller cannot tell a failed expansion from a
                // successful one.
                ExpandList(_listSettings);
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Internal, "L2: Error in ExpandList " + e.Message, e);
            }
        }

        public void EnsureUnlock(bool enable)
        {
            try
            {
                // Clears the lock in the cached settings and saves everything through
                // SaveSettings, which also rewrites the timer fields and resets the mail counter.
                _listSettings.Locked = false;
                SaveSettings();
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security, "L2: Error in EnsureUnlock(bool)", e);
            }
        }

        public void EnsureUnlock()
        {
            try
            {
                // Clears the lock in the cached settings and saves them; any error is only logged.
                _listSettings.Locked = false;
                SaveSettings();
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security, "L2: Error in EnsureUnlock()", e);
            }
        }

        public void EnableOrDisableWriteBack(bool enable)
        {
            try
            {
                // Registers or removes the write-back event receivers on _list according to
                // enable. Errors are logged, not thrown.
                EventBinding.HandleSyncEventReceivers(enable, _web, _list);
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security, "L2: Error in EnableOrDisableWriteBack", e);
            }
        }

        public void EnableOrDisableWorkflowActivation(bool enable)
        {
            try
            {
                // Registers or removes the workflow activation receivers on _list according to
                // enable. Errors are logged, not thrown.
                EventBinding.HandleWorkflowActivationEventReceivers(enable, _web, _list);
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security, "L2: Error in EnableOrDisableWorkflowActivation", e);
            }

        }

        public void CheckForWebDeletingEvent()
        {
            try
            {
                // Errors from checking the receiver binding on _web are logged, not thrown.
                EventBinding.CheckEventreceiverBinding(_web);
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security, "L2: Error in CheckForWebDeletingEvent", e);
            }
        }

        /// <summary>
        /// Strategy pattern implementation for updating a specified list data.
        /// </summary>
        /// <remarks>implemented via BatchUpdate.</remarks>
        /// <returns>result of the internal concrete strategy.</returns>
        public string UpdateList()
        {
            try
            {
                // This variant returns every error as text. A locked configuration item is logged
                // under the Update category, everything else under Security.
                return UpdateList(_listSettings);
            }
            catch (ConfigItemLockedException exc)
            {
                Logger.LogError(LogCategory.Update,
                    string.Format("L2: Error in UpdateList, configuration item <{0}> is locked!", _listSettings.ListId),
                    exc);
                return ExceptionMessage.GetUserFriendly(exc);
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security,
                    string.Format("L2: Error in UpdateList for configuration item <{0}>", _listSettings.ListId),
                    e);
                return ExceptionMessage.GetUserFriendly(e);
            }
        }

        /// <summary>
        /// Strategy pattern implementation for updating a specified list data.
        /// </summary>
        /// <remarks>implemented via BatchUpdate.</remarks>
        /// <returns>result of the internal concrete strategy.</returns>
        public string UpdateListNotSilenced()
        {
            try
            {
                // Same logging as UpdateList(), but exceptions are rethrown to the caller.
                return UpdateList(_listSettings);
            }
            catch (ConfigItemLockedException exc)
            {
                Logger.LogError(LogCategory.Update,
                    string.Format("L2: Error in UpdateList, configuration item <{0}> is locked!", _listSettings.ListId),
                    exc);
                throw;
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Security,
                    string.Format("L2: Error in UpdateList for configuration item <{0}>", _listSettings.ListId),
                    e);
                throw;
            }
        }

        /// <summary>
        /// Updates all bdlc lists on a web.
        /// </summary>
        /// <param name="site"></param>
        public void UpdateAllLists(SPSite site)
        {
            using (var configurationList = new BdlcConfigurationList(site.RootWeb))
            {
                configurationList.IsInitialized();
                // Takes every configuration item of the root web. UpdateBdlcLists itself skips
                // items that are not due.
                var configItemsList = configurationList.GetAllItems();
                UpdateBdlcLists(site.RootWeb, configItemsList);
            }
        }

        /// <summary>
        /// Updates all bdlc lists on a web.
        /// </summary>
        /// <param name="web"></param>
        public void UpdateAllLists(SPWeb web)
        {
            using (var configurationList = new BdlcConfigurationList(web.Site.RootWeb))
            {
                configurationList.IsInitialized();
                // The configuration list always lives on the root web, but only items whose WebId
                // matches this web are taken.
                var configItemsList = configurationList.GetAllItemsByWeb(web.ID);
                UpdateBdlcLists(web.Site.RootWeb, configItemsList);
            }
        }

        /// <summary>
        /// Brings each configured list's write-back receivers in line with its Sync flag. A failure
        /// on one list is logged and the loop goes on; failures outside the inner try are caught by
        /// the outer catch.
        /// </summary>
        public void EnsureWriteBackOnAllLists(SPSite site)
        {
            try
            {
                using (var configurationList = new BdlcConfigurationList(site.RootWeb))
                {
                    configurationList.IsInitialized();
                    var items = configurationList.GetAllItems();

                    foreach (var item in items)
                    {
                        // Parsing the WebId or opening the web happens before the inner try. An
                        // error here therefore ends the whole loop through the outer catch.
                        var web = site.OpenWeb(new Guid(item.WebId));
                        try
                        {
                            var list = web.Lists.GetList(new Guid(item.ListId), true);
                            EventBinding.HandleSyncEventReceivers(item.Sync, web, list);
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(LogCategory.Internal, string.Format("Error in EnsureWriteBackOnAllLists GetList"), e);
                        }
                        finally
                        {
                            // Each opened web is disposed after its list is handled.
                            if (web != null) web.Dispose();
                        }

                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Internal, string.Format("Error in EnsureWriteBackOnAllLists"), e);
            }
        }

        /// <summary>
        /// Removes and re-adds both receiver kinds on every configured list. Sync receivers follow
        /// the item's Sync flag, and workflow activation is always switched on.
        /// </summary>
        public static void RepairWriteBackOnAllLists(SPSite site)
        {
            try
            {
                using (var configurationList = new BdlcConfigurationList(site.RootWeb))
                {
                    configurationList.IsInitialized();
                    var items = configurationList.GetAllItems();

                    foreach (var item in items)
                    {
                        var web = site.OpenWeb(new Guid(item.WebId));
                        try
                        {
                            var list = web.Lists.GetList(new Guid(item.ListId), true);
                            EventBinding.DeleteSyncEventReceivers(web, list);
                            EventBinding.DeleteWorkflowActivationEventReceivers(web, list);

                            Thread.Sleep(50);

                            // Re-adding happens only after both deletes have succeeded. If a
                            // delete throws, the list is left without its receivers and the loop
                            // moves on.
                            EventBinding.HandleSyncEventReceivers(item.Sync, web, list);
                            EventBinding.HandleWorkflowActivationEventReceivers(true, web, list);
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(LogCategory.Internal, string.Format("RepairWriteBackOnAllLists reports error: "), TraceSeverity.Medium, e);
                        }
                        finally
                        {
                            if (web != null) web.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(LogCategory.Internal, string.Format("Error in RepairWriteBackOnAllLists"), TraceSeverity.Medium, e);
            }
        }

        /// <summary>
        /// Adds the source's columns as fields to _list, checks the mapping, and then saves the
        /// settings with createList true. This keeps the timer fields as stored.
        /// </summary>
        public void ExpandList(ListSettings listSettings)
        {
            // No primary keys are given here; a sample read for validation does not need them.
            var impersonateData = new ImpersonatedDataAccess(_web, listSettings.ConnectionString, listSettings.Provider, listSettings.SelectStatement, null, new CultureInfo((int)_web.Language), Convert.ToInt32(listSettings.TimeOut));

            if (listSettings.IsL2Provider)
            {
                // For the list provider, field schemata come from the source as well, so the added
                // fields can follow the source's field definitions.
                Dictionary<string, WebServices.FieldSchema> schemata = impersonateData.GetFieldSchemata();
                DataTable table = impersonateData.GetData(NumberOfData.Validation);

                ListFunctions.AddFieldsToList(_list, schemata, table, listSettings.PrimaryKeys);

                FieldMapping.MappingPreview.ValidateMapping(_web, _list, table, listSettings.PrimaryKeys);
            }
            else
            {
                DataTable table = impersonateData.GetData(NumberOfData.Validation);

                ListFunctions.AddFieldsToList(_list, table, listSettings.PrimaryKeys);

                FieldMapping.MappingPreview.ValidateMapping(_web, _list, table, listSettings.PrimaryKeys);
            }

            SaveSettings(listSettings, true);
        }

        /// <summary>
        /// Removes this list's configuration item. A locked item raises ConfigItemLockedException
        /// instead. The lock is read from the looked-up item directly, so an item is expected to
        /// exist.
        /// </summary>
        public void DeleteList()
        {
            using (var configurationList = new BdlcConfigurationList(_web))
            {
                var itemToDelete = configurationList.GetItemBySpWebIdAndSpListId(_web.ID, _list.ID);
                if (itemToDelete.Locked)
                {
                    throw new ConfigItemLockedException();
                }
                configurationList.DeleteItem(_list);
            }
        }

        #endregion

        #region License

        public static bool ValidateLicense()
        {
            string error;
            // Keeps only the yes/no result and drops the error text.
            return ValidateLicense(out error);
        }

        public static bool ValidateLicense(out string error)
        {
            ProductLicenseValidator validator = new LicenseValidator();
            try
            {
                // Tries the farm validator first. Any exception that escapes, which is
                // FeatureNotInstalledException rethrown below, makes it retry with
                // LicenseValidatorApp.
                return ValidateLicense(validator, out error);
            }
            catch (Exception)
            {
                validator = new LicenseValidatorApp();
                return ValidateLicense(validator, out error);
            }
        }

        /// <summary>
        /// Turns every failure of validator.Validate into false, with a readable reason in error.
        /// C# requires a derived exception's catch to come before its base, so
        /// FeatureNotInstalledException, placed after LicenseException, cannot be a subclass of it.
        /// </summary>
        public static bool ValidateLicense(ProductLicenseValidator validator, out string error)
        {
            error = string.Empty;
            try
            {
                validator.Validate();
            }
            catch (LicenseFileNotFoundException exc)
            {
                // A missing license file is the normal shareware case. It returns false but leaves
                // error empty.
                Logger.LogMessage(LogCategory.License, "LicenseFileNotFoundException was thrown by licensing logic: "
                                    + ExceptionMessage.GetUserFriendly(exc) + " This is ok in Shareware Mode.",
                                    TraceSeverity.High);
                return false;
            }
            catch (InvalidSignatureException e)
            {
                error = "Invalid Signature - " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }
            catch (InvalidMachineNameException e)
            {
                error = "Invalid machine name - " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }
            catch (InvalidProductIdentityException e)
            {
                error = "Invalid Product Identity - " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }
            catch (LicenseExpiredException e)
            {
                error = "License is expired - " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }
            catch (MissingEvidenceException e)
            {
                error = "Missing evidence in license - " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }
            catch (LicenseException e)
            {
                error = "License Error occurred" + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }
            catch (FeatureNotInstalledException e)
            {
                error = "Missing Feature - " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                // Rethrown only for LicenseValidator, so the two-argument overload falls back to
                // LicenseValidatorApp. With any other validator it is just false.
                if (validator is LicenseValidator) throw;
                return false;
            }
            catch (Exception e)
            {
                error = "Unexpected error occurred during license validation: " + ExceptionMessage.GetUserFriendly(e);
                Logger.LogError(LogCategory.License, error, e);
                return false;
            }

            // True only when Validate returned without throwing.
            error = string.Empty;
            return true;
        }

        #endregion


        /// <summary>
        /// Checks that the entered key columns exist in the source before the settings are used.
        /// This overload of the data access takes no web.
        /// </summary>
        public static void CheckEnteredPrimaryKeys(ListSettings listSettings, int language)
        {
            var primaryKeys = Helpers.GetPrimaryKeyFieldNamesAsArray(listSettings.PrimaryKeys);
            var impersonateData = new ImpersonatedDataAccess(listSettings.ConnectionString, listSettings.Provider, listSettings.SelectStatement, primaryKeys, new CultureInfo(language), Convert.ToInt32(listSettings.TimeOut));

            if (!impersonateData.ValidatePrimaryKeys())
            {
                // Throws with the localized resource text, so the caller can show the message as
                // it is.
                throw new Exception(Helpers.GetResource(Constants.MESSAGE_ONE_OR_MORE_PK_DO_NOT_EXIST));
            }
        }

        public static string GetCurrentVersionAsString()
        {
            var validator = new LicenseValidator();
            // The version text comes from the license validator.
            return validator.GetCurrentVersionAsString;
        }

        internal void StartWorkflows(SPWeb web, SPListItem item, SynchronisationType synchronisationType)
        {
            try
            {
                // Workflow errors are logged and never thrown, so the event that started them is
                // not failed by them.
                WorkflowActivation.StartDeclarativeWorkflows(web, item, synchronisationType);
            }
            catch (Exception exc)
            {
                Logger.LogError(LogCategory.License, "Error in StartWorkflows: ", exc);
            }
        }


        /// <summary>
        /// The timer path. For each item that is due and not blocked, it locks the item, opens its
        /// web and list, runs Update, and records the result. Afterwards this instance's fields
        /// refer to the last list handled.
        /// </summary>
        private void UpdateBdlcLists(SPWeb rootWeb, List<BdlcConfigurationListItem> configItemsList)
        {
            foreach (var configurationListItem in configItemsList)
            {
                if (configurationListItem.IsUpdateNecessary() && configurationListItem.IsItemLockDelayedOrListIsUnlocked())
                {
                    // A delayed lock is bypassed first, so the item's own lock can then be taken.
                    if (configurationListItem.Locked) configurationListItem.BypassDelayedLock();
                    var emailSent = false;
                    SPWeb updatedWeb = null;
                    var affectedItemId = configurationListItem.ParentItemId;
                    var result = new TimerJobResult();
                    try
                    {
                        // Locked for the run, so the write-back receivers leave the batch's changes alone.
                        configurationListItem.LockLogAndSave();
                        updatedWeb = rootWeb.Site.OpenWeb(new Guid(configurationListItem.WebId));
                        var updatedList = updatedWeb.Lists.GetList(new Guid(configurationListItem.ListId), true);

                        // Reloads the settings and the cached configuration item for this list, so
                        // Update uses that list's own values.
                        Init(updatedWeb, updatedList);

                        var watch = new Stopwatch();
                        watch.Start();

                        var resultMessage = Update(_listSettings);

                        watch.Stop();
                        // Duration is in whole seconds and truncated: 12.9 seconds is stored as
                        // 12.
                        result = new TimerJobResult(resultMessage, (int)watch.Elapsed.TotalSeconds);
                        // A finished run resets the error-mail counter, so the next failure can mail again.
                        configurationListItem.ReleaseErrorMailCounter(false);
                    }
                    catch (Exception exc)
                    {
                        // An item without LinkToList is named by its ListId, as the unlock paths do.
                        Logger.LogError(LogCategory.TimerJob, "Error during backgroundupdate on list <" + (configurationListItem.LinkToList != null ? configurationListItem.LinkToList.Description : configurationListItem.ListId) + ">", TraceSeverity.Unexpected, exc);
                        // A failed run records the error text with a duration of 0.
                        result = new TimerJobResult(ExceptionMessage.GetUserFriendly(exc), 0);
                        emailSent = Helpers.SendEmail(rootWeb, configurationListItem, ExceptionMessage.GetUserFriendly(exc));
                    }
                    finally
                    {
                        // The finally block always records the result, sets the next run and
                        // unlocks. A failed run therefore still gets rescheduled and does not
                        // leave the item locked.
                        configurationListItem.SetResultAndLastRun(result.ResultMessage);
                        configurationListItem.SetNextRun();
                        configurationListItem.Duration = result.Duration;
                        if (emailSent)
                        {
                            // The counter is increased only when the error mail was actually sent.
                            configurationListItem.IncreaseErrorMailCounter(false);
                        }
                        configurationListItem.UnlockAndSave();
                        // The root web belongs to the caller, so only a separately opened web is
                        // disposed here.
                        if (updatedWeb != null && !updatedWeb.Equals(rootWeb)) updatedWeb.Dispose();
                    }
                }
            }
        }



        public static void CleanUpFailedConfigLists(SPSite site)
        {
            // Cleans the lists of the site's root web.
            CleanUpFailedConfigLists(site.RootWeb);
        }

        public static void CleanUpFailedConfigLists(SPWeb web)
        {

            // IDs are collected first and deleted after the loop, so web.Lists is not changed
            // while it is being enumerated.
            var possibleBrokenLists = new List<Guid>();

            foreach (SPList list in web.Lists)
            {
                var bdlcConfig = BdlcConfigurationList.CheckIfListIsOriginalBdlcConfig(list);

                // A list whose default view URL contains the configuration list's internal name,
                // but which fails the original-configuration check, is treated as broken.
                if (!bdlcConfig && list.DefaultViewUrl.Contains(Constants.BDLC_CONFIGURATION_LIST_INTERNALNAME))
                {
                    possibleBrokenLists.Add(list.ID);
                    // prevents any doubts that deletion is not authorized
                    list.AllowDeletion = true;
                    // The changed AllowDeletion flag takes effect only after Update. The delete
                    // below relies on it.
                    list.Update();
                }
            }

            foreach (var possibleBrokenListId in possibleBrokenLists)
            {
                // Deletes every collected list by ID.
                web.Lists.Delete(possibleBrokenListId);
            }
        }

        #region IDisposable Member

        /// <summary>
        /// Only clears the settings and list references. _web and _configListItem are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            _listSettings = null;
            _list = null;
        }

        #endregion
    }
}
