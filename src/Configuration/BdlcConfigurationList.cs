/*
 * Finds or creates the SharePoint list on a site collection's root web that holds one
 * configuration row per connected list, keeps its columns and default view complete, and offers
 * lookups, additions and deletions of those rows. The constructor first tries the list ID stored
 * in the root web's property bag, then a URL built from the localized list title, and creates the
 * list only if both fail. It then adds any missing columns and shows them in the default view.
 * Every row lookup loads all items through GetAllItems, wraps each in BdlcConfigurationListItem
 * and scans for the first match. Dispose releases the root web and, when one was opened, the
 * elevated site.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using Microsoft.SharePoint;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Security;

namespace Syrilix.SharePoint.UI.Administration.Lists.Configuration
{
    public class BdlcConfigurationList : IDisposable
    {
        /// <summary>
        /// Set only on the elevated path and null otherwise, so Dispose releases it only when this
        /// instance opened it.
        /// </summary>
        private readonly SPSite _site;
        /// <summary>
        /// Not readonly because TryGetList, LoadList and Create assign it after construction
        /// starts. It stays null if all three fail.
        /// </summary>
        private SPList _list;
        /// <summary>
        /// Always the root web of the site collection, never the web passed in. All list, property
        /// bag and AllowUnsafeUpdates work goes through it.
        /// </summary>
        private readonly SPWeb _web;

        /// <summary>
        /// Reads _list directly, so it needs a successfully resolved list. Call IsInitialized first
        /// if the constructor may have failed.
        /// </summary>
        public Guid ListId => _list.ID;

        /// <summary>
        /// Defaults to the elevated path.
        /// </summary>
        public BdlcConfigurationList(SPWeb web)
            : this(web, true)
        { }
        /// <summary>
        /// The order of steps matters. The list is resolved by stored ID, then by URL, then
        /// created. Columns are ensured before the view, because the view can only show fields that
        /// already exist.
        /// </summary>
        public BdlcConfigurationList(SPWeb web, bool elevate)
        {
            try
            {
                if (elevate)
                {
                    // The root web is taken from the site returned here, so every later operation
                    // in this instance goes through that site.
                    _site = ElevatedSite.GetElevatedSite(web.Site);
                    _web = _site.RootWeb;
                }
                else
                {
                    _site = null;
                    _web = web.Site.RootWeb;
                }

                // If no ID is stored, or the stored ID cannot be resolved, _list stays null and
                // the URL lookup below runs.
                TryGetList();

                if (_list == null)
                    LoadList(_web);

                if (_list == null)
                {
                    Logger.LogMessage(LogCategory.ConfigList, "No Configuration List found! If the creation failed, please check manually (de- and re-activate BDLC feature) or reinstall BDLC.", Microsoft.SharePoint.Administration.TraceSeverity.High);
                    // Create does not call PersistUniqueId, so the new list's ID is not written to
                    // the property bag by this constructor.
                    Create();
                }
                EnsureListColumns();
                EnsureListView();
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, including the rethrow from
                // EnsureListColumns. The object can therefore exist with a null _list.
                // IsInitialized reports that case.
                Logger.LogError(LogCategory.ConfigList, "Error in BdlcConfigurationList.ctor " + ExceptionMessage.GetUserFriendly(ex), ex);
            }
        }

        /// <summary>
        /// The given list is used only to reach its site. The configuration list is still resolved
        /// from the root web as usual.
        /// </summary>
        public BdlcConfigurationList(SPList bdlcList, bool elevate)
            : this(bdlcList.ParentWeb, elevate)
        { }

        /// <summary>
        /// Adds each configuration column to the default view by internal name and saves the view
        /// once at the end. LinkTitleNoMenu is the built-in title column without its item menu.
        /// Eight columns exist but are not added here: bdlcConnectionProvider, bdlcSync,
        /// bdlcStructureCreated, bdlcRestrictManualUpdate, bdlcEmailSubject, bdlcEmailBody,
        /// bdlcMaxEmailsPerError and bdlcCounterEmailsPerError.
        /// </summary>
        private void EnsureListView()
        {
            SPView view = _list.DefaultView;
            EnsureFieldView(view, "LinkTitleNoMenu");
            EnsureFieldView(view, "bdlcLink");
            EnsureFieldView(view, "bdlcLastRun");
            EnsureFieldView(view, "bdlcNextRun");
            EnsureFieldView(view, "bdlcInterval");
            EnsureFieldView(view, "bdlcResult");
            EnsureFieldView(view, "bdlcWebId");
            EnsureFieldView(view, "bdlcListId");
            EnsureFieldView(view, "bdlcDuration");
            EnsureFieldView(view, "bdlcConnectionString");
            EnsureFieldView(view, "bdlcSelectStatement");
            EnsureFieldView(view, "bdlcLocked");
            EnsureFieldView(view, "bdlcDelayUntilUnlock");
            EnsureFieldView(view, "bdlcEmail");
            EnsureFieldView(view, "bdlcTimeout");
            // The previous AllowUnsafeUpdates value is saved and restored around view.Update, so
            // the caller's setting on the root web is kept.
            var allowUnsafeUpdates = _web.AllowUnsafeUpdates;
            _web.AllowUnsafeUpdates = true;
            view.Update();
            _web.AllowUnsafeUpdates = allowUnsafeUpdates;
        }

        /// <summary>
        /// Each field gets its own try block. An unknown field name is logged, and the remaining
        /// fields are still added. The view is only changed in memory here; EnsureListView saves
        /// it.
        /// </summary>
        private static void EnsureFieldView(SPView view, string fieldName)
        {
            try
            {
                if (!view.ViewFields.Exists(fieldName))
                    view.ViewFields.Add(fieldName);
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.UnknownError, "BdlcConfigurationList.cs EnsureFieldView", ex);
            }
        }

        /// <summary>
        /// For each missing column the same steps run. The column is added, fetched again by the
        /// internal name that Add returns, given a resource-based title and any defaults, and saved
        /// with Update(true). The updateList flag makes the list save at most once, and only when
        /// something changed. Unlike the other helpers, this method rethrows after logging. The
        /// finally block restores the previous AllowUnsafeUpdates value even on failure.
        /// </summary>
        private void EnsureListColumns()
        {
            bool allowUnsafeUpdates = _web.AllowUnsafeUpdates;

            try
            {
                _web.AllowUnsafeUpdates = true;

                bool updateList = false;

                // The built-in Title column is retitled and made optional only when its title
                // differs from the resource text, so repeated constructions do no work here.
                var field = _list.Fields.GetFieldByInternalName("Title");
                if (field.Title != Helpers.GetResource("Field_Primary_Key_Title"))
                {
                    field.Title = Helpers.GetResource("Field_Primary_Key_Title");
                    field.Required = false;
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcLink"))
                {
                    // Add returns the internal name the new field actually got. The field is
                    // fetched by that name rather than by the requested one.
                    string fieldName = _list.Fields.Add("bdlcLink", SPFieldType.URL, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Link_To_List_Title");
                    ((SPFieldUrl)field).DisplayFormat = SPUrlFieldFormatType.Hyperlink;
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcWebId"))
                {
                    string fieldName = _list.Fields.Add("bdlcWebId", SPFieldType.Text, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Web_Id_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcListId"))
                {
                    string fieldName = _list.Fields.Add("bdlcListId", SPFieldType.Text, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_List_Id_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcLastRun"))
                {
                    string fieldName = _list.Fields.Add("bdlcLastRun", SPFieldType.DateTime, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Last_Run_Title");
                    ((SPFieldDateTime)field).DisplayFormat = SPDateTimeFieldFormatType.DateTime;
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcNextRun"))
                {
                    string fieldName = _list.Fields.Add("bdlcNextRun", SPFieldType.DateTime, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Next_Run_Title");
                    ((SPFieldDateTime)field).DisplayFormat = SPDateTimeFieldFormatType.DateTime;
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcResult"))
                {
                    string fieldName = _list.Fields.Add("bdlcResult", SPFieldType.Note, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Result_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcConnectionString"))
                {
                    string fieldName = _list.Fields.Add("bdlcConnectionString", SPFieldType.Note, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Connection_String_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcSelectStatement"))
                {
                    string fieldName = _list.Fields.Add("bdlcSelectStatement", SPFieldType.Note, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource("Field_Select_Statement_Title");
                    field.Update(true);
                    updateList = true;
                }

                // Stored as a Note field with the default provider name below, so new rows start
                // with that provider.
                if (!_list.Fields.ContainsField("bdlcConnectionProvider"))
                {
                    string fieldName = _list.Fields.Add("bdlcConnectionProvider", SPFieldType.Note, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.DefaultValue = "System.Data.OleDb";
                    field.Title = Helpers.GetResource(Constants.BDLC_FIELD_PROVIDER_DISPLAYNAME);
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcTimeout"))
                {
                    string fieldName = _list.Fields.Add("bdlcTimeout", SPFieldType.Integer, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    // The default is written as text, because SPField.DefaultValue is a string.
                    field.DefaultValue = Constants.TIMEOUT_DEFAULT.ToString();
                    field.Title = Helpers.GetResource(Constants.BDLC_FIELD_TIMEOUT_DISPLAYNAME);
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcInterval"))
                {
                    string fieldName = _list.Fields.Add("bdlcInterval", SPFieldType.Integer, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    ((SPFieldNumber)field).MinimumValue = 1;
                    ((SPFieldNumber)field).DisplayFormat = SPNumberFormatTypes.Automatic;
                    field.Title = Helpers.GetResource("Field_Interval_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcDelayUntilUnlock"))
                {
                    string fieldName = _list.Fields.Add("bdlcDelayUntilUnlock", SPFieldType.Integer, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    ((SPFieldNumber)field).MinimumValue = 0;
                    ((SPFieldNumber)field).DisplayFormat = SPNumberFormatTypes.Automatic;
                    field.Title = Helpers.GetResource("Field_DelayUntilUnlock_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcDuration"))
                {
                    string fieldName = _list.Fields.Add("bdlcDuration", SPFieldType.Integer, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    ((SPFieldNumber)field).DisplayFormat = SPNumberFormatTypes.Automatic;
                    field.Title = Helpers.GetResource("Field_Duration_Title");
                    field.Update(true);
                    updateList = true;
                }


                if (!_list.Fields.ContainsField("bdlcSync"))
                {
                    string fieldName = _list.Fields.Add("bdlcSync", SPFieldType.Boolean, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    // Boolean.FalseString is "False", so new rows start with the flag unset.
                    field.DefaultValue = Boolean.FalseString;
                    field.Title = Helpers.GetResource(Constants.BDLC_FIELD_DISPLAYNAME_SYNC);
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcLocked"))
                {
                    string fieldName = _list.Fields.Add("bdlcLocked", SPFieldType.Boolean, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.DefaultValue = Boolean.FalseString;
                    field.Title = Helpers.GetResource("Field_Locked_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcStructureCreated"))
                {
                    string fieldName = _list.Fields.Add("bdlcStructureCreated", SPFieldType.Boolean, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.DefaultValue = Boolean.FalseString;
                    field.Title = Helpers.GetResource("Field_Structure_Created_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcRestrictManualUpdate"))
                {
                    string fieldName = _list.Fields.Add("bdlcRestrictManualUpdate", SPFieldType.Boolean, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.DefaultValue = Boolean.FalseString;
                    field.Title = Helpers.GetResource(Constants.BDLC_FIELD_DISPLAYNAME_AMU);
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcEmail"))
                {
                    string fieldName = _list.Fields.Add("bdlcEmail", SPFieldType.Text, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource(Constants.RESOURCE_FIELD_EMAIL_TITLE);
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcEmailSubject"))
                {
                    string fieldName = _list.Fields.Add("bdlcEmailSubject", SPFieldType.Text, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource(Constants.RESOURCE_FIELD_EMAIL_SUBJECT_TITLE);
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcEmailBody"))
                {
                    string fieldName = _list.Fields.Add("bdlcEmailBody", SPFieldType.Note, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    field.Title = Helpers.GetResource(Constants.RESOURCE_FIELD_EMAIL_BODY_TITLE);
                    field.Update(true);
                    updateList = true;
                }

                // The limit defaults to 10. The counter column that follows starts at 0, and both
                // reject negative values.
                if (!_list.Fields.ContainsField("bdlcMaxEmailsPerError"))
                {
                    string fieldName = _list.Fields.Add("bdlcMaxEmailsPerError", SPFieldType.Integer, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    ((SPFieldNumber)field).DisplayFormat = SPNumberFormatTypes.Automatic;
                    ((SPFieldNumber)field).MinimumValue = 0;
                    field.DefaultValue = (10).ToString();
                    field.Title = Helpers.GetResource("Field_MaxEmailsPerError_Title");
                    field.Update(true);
                    updateList = true;
                }

                if (!_list.Fields.ContainsField("bdlcCounterEmailsPerError"))
                {
                    string fieldName = _list.Fields.Add("bdlcCounterEmailsPerError", SPFieldType.Integer, false);
                    field = _list.Fields.GetFieldByInternalName(fieldName);
                    ((SPFieldNumber)field).DisplayFormat = SPNumberFormatTypes.Automatic;
                    ((SPFieldNumber)field).MinimumValue = 0;
                    field.DefaultValue = (0).ToString();
                    field.Title = Helpers.GetResource("Field_EmailsPerErrorCounter_Title");
                    field.Update(true);
                    updateList = true;
                }

                // A single list update commits all the column changes made above.
                if (updateList)
                    _list.Update();
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.ConfigList, "Error in BdlcConfigurationList.EnsureListColumns " + ExceptionMessage.GetUserFriendly(ex), ex);
                throw;
            }
            finally
            {
                _web.AllowUnsafeUpdates = allowUnsafeUpdates;
            }
        }

        /// <summary>
        /// Builds the server-relative URL from the root web URL and the list title in the root
        /// web's language, with spaces removed. This matches the URL Create uses. For a root web at
        /// "/" with title "My Config", the result is "//Lists/MyConfig", which the Replace turns
        /// into "/Lists/MyConfig". A subweb at "/sites/a" gives "/sites/a/Lists/MyConfig". A failed
        /// lookup is logged and leaves _list null.
        /// </summary>
        private void LoadList(SPWeb web)
        {
            string listUrl = $"{web.ServerRelativeUrl}/Lists/{Helpers.GetResource(Constants.BDLC_LIST_TITLE, _web.Language).Replace(" ", "")}";
            listUrl = listUrl.Replace("//", "/");
            try
            {
                _list = web.GetList(listUrl);
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.ConfigList, "Error in BdlcConfigurationList.LoadList " + ExceptionMessage.GetUserFriendly(ex) + " Url: " + listUrl, ex);
            }
        }

        /// <summary>
        /// An empty Guid means nothing is stored, and the method returns early. A malformed stored
        /// value or an unknown ID throws inside the try, is logged, and leaves _list unchanged.
        /// </summary>
        private void TryGetList()
        {
            try
            {
                var listId = GetUniqueIdFromPropertyBag();

                if (listId == Guid.Empty)
                    return;

                SPList list = _web.Lists[listId];
                if (list != null)
                    _list = list;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.ConfigList, "Error in BdlcConfigurationList.TryGetList " + ExceptionMessage.GetUserFriendly(ex), ex);
            }
        }

        /// <summary>
        /// Returns a web-relative URL. Only spaces are stripped, so "My Config" becomes
        /// "Lists/MyConfig".
        /// </summary>
        private static string GetListUrl(string listTitle)
        {
            return "Lists/" + listTitle.Replace(" ", "");
        }

        /// <summary>
        /// Note the parameter order (listId, webId), which is the reverse of the private
        /// DeleteItem. The match uses string Equals, which is ordinal and case-sensitive. Stored
        /// IDs must therefore have the same format that Guid.ToString() produces for callers. The
        /// first match wins, and any later duplicates are never returned. Every failure, including
        /// reading the items, is rethrown as ConfigurationErrorsException.
        /// </summary>
        private BdlcConfigurationListItem GetItem(string listId, string webId)
        {
            try
            {
                List<BdlcConfigurationListItem> items = GetAllItems();
                foreach (var item in items)
                {
                    if (item.ListId.Equals(listId) && item.WebId.Equals(webId))
                        return item;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.ConfigList, "Error in BdlcConfigurationList.GetItem(listId, webId) " + ExceptionMessage.GetUserFriendly(ex), ex);
                var message = String.Format(Constants.INVALID_CONFIGURATION_MESSAGE, ExceptionMessage.GetUserFriendly(ex));
                throw new ConfigurationErrorsException(message, ex);
            }
        }

        /// <summary>
        /// Scans all rows and returns the first whose ParentItemId equals the given Guid, or null
        /// if none does. Failures are wrapped the same way as in the other overload.
        /// </summary>
        private BdlcConfigurationListItem GetItem(Guid itemId)
        {
            try
            {
                List<BdlcConfigurationListItem> items = GetAllItems();
                foreach (BdlcConfigurationListItem item in items)
                {
                    if (item.ParentItemId.Equals(itemId))
                        return item;
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.ConfigList, "Error in BdlcConfigurationList.GetItem(itemId) " + ExceptionMessage.GetUserFriendly(ex), ex);
                var message = String.Format(Constants.INVALID_CONFIGURATION_MESSAGE, ExceptionMessage.GetUserFriendly(ex));
                throw new ConfigurationErrorsException(message, ex);
            }
        }

        /// <summary>
        /// A missing row is only logged, so deleting the same row twice does not throw.
        /// </summary>
        private void DeleteItem(string webId, string listId)
        {
            var item = GetItem(listId, webId);
            if (item == null)
            {
                Logger.LogMessage(LogCategory.ConfigList, "The configuratuion item you want to delete is already deleted.", Microsoft.SharePoint.Administration.TraceSeverity.Unexpected);
                return;
            }
            item.Delete();
        }

        /// <summary>
        /// Sets the root web flag directly and does not restore it. Resetting it is up to the
        /// caller.
        /// </summary>
        public void AllowUnsafeUpdates(bool allow)
        {
            _web.AllowUnsafeUpdates = allow;
        }

        /// <summary>
        /// Sets AllowUnsafeUpdates to true before updating the list and leaves it true afterwards.
        /// </summary>
        public void SetAllowDeletion(bool allowDeletion)
        {
            _web.AllowUnsafeUpdates = true;
            _list.AllowDeletion = allowDeletion;
            _list.Update();
        }

        /// <summary>
        /// AllProperties.Add throws if the key already exists. The web is not updated here, so
        /// saving the property bag is left to the caller.
        /// </summary>
        public void PersistUniqueId()
        {
            _web.AllProperties.Add(Constants.BDLC_CONFIGURATION_LIST_INTERNALNAME, _list.ID.ToString());
        }

        /// <summary>
        /// The ID is stored as a string. A missing or empty value gives Guid.Empty. A value that is
        /// not a valid Guid makes the constructor throw FormatException.
        /// </summary>
        public Guid GetUniqueIdFromPropertyBag()
        {
            if (_web.AllProperties.ContainsKey(Constants.BDLC_CONFIGURATION_LIST_INTERNALNAME))
            {
                string listId = _web.AllProperties[Constants.BDLC_CONFIGURATION_LIST_INTERNALNAME] as string;
                if (!String.IsNullOrEmpty(listId))
                {
                    return new Guid(listId);
                }
            }
            return Guid.Empty;
        }

        public bool CheckIfListIsOriginalBdlcConfig()
        {
            return CheckIfListIsOriginalBdlcConfig(_list);
        }

        /// <summary>
        /// Splits the default view URL on "/" and returns true if any segment equals the
        /// internal-name constant, ignoring case. For "/sites/a/Lists/X/AllItems.aspx" the segments
        /// checked are "sites", "a", "Lists", "X" and "AllItems.aspx". A null list gives false.
        /// </summary>
        public static bool CheckIfListIsOriginalBdlcConfig(SPList list)
        {
            if (list == null)
                return false;

            string url = list.DefaultViewUrl;
            var splittedUrl = url.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var urlPart in splittedUrl)
            {
                if (urlPart.Equals(Constants.BDLC_CONFIGURATION_LIST_INTERNALNAME, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns nothing and throws instead. It is the way to detect a constructor failure,
        /// because the constructor swallows its errors.
        /// </summary>
        public void IsInitialized()
        {
            if (_web == null)
                throw new Exception("Unable to instantiate BDLC Config List: Parent Web is NULL!");

            if (_list == null)
                throw new Exception("Unable to instantiate BDLC Config List: Parent List is NULL!");
        }

        /// <summary>
        /// Loads every item of the configuration list on each call. Every lookup in this class goes
        /// through here, so cost grows with the number of rows.
        /// </summary>
        public List<BdlcConfigurationListItem> GetAllItems()
        {
            var items = _list.Items;
            List<BdlcConfigurationListItem> configItems = new List<BdlcConfigurationListItem>();
            foreach (SPListItem item in items)
            {
                var configItem = new BdlcConfigurationListItem(item);
                configItems.Add(configItem);
            }
            return configItems;
        }

        /// <summary>
        /// Compares each row's WebId text with webId.ToString(), the lowercase hyphenated form,
        /// using ordinal string equality.
        /// </summary>
        public List<BdlcConfigurationListItem> GetAllItemsByWeb(Guid webId)
        {
            var items = _list.Items;
            List<BdlcConfigurationListItem> configItems = new List<BdlcConfigurationListItem>();
            foreach (SPListItem item in items)
            {
                var configItem = new BdlcConfigurationListItem(item);
                if(configItem.WebId.Equals(webId.ToString()))
                    configItems.Add(configItem);
            }
            return configItems;
        }

        /// <summary>
        /// Returns the list's own item count without loading any items.
        /// </summary>
        public int Count()
        {
            return _list.ItemCount;
        }

        /// <summary>
        /// Derives both IDs from the given list and its parent web, then delegates. A row that is
        /// already gone is only logged.
        /// </summary>
        public void DeleteItem(SPList listToDelete)
        {
            var listId = listToDelete.ID.ToString();
            var webId = listToDelete.ParentWeb.ID.ToString();
            DeleteItem(webId, listId);
        }

        public void DeleteItem(BdlcConfigurationListItem listItem)
        {
            var listId = listItem.ListId;
            var webId = listItem.WebId;
            DeleteItem(webId, listId);
        }

        /// <summary>
        /// Kept as a thin wrapper that reads both IDs from the list and forwards to
        /// GetItemBySpWebIdAndSpListId.
        /// </summary>
        [Obsolete("Please use GetItemBySpWebIdAndSpListId")]
        public BdlcConfigurationListItem GetItemBySpList(SPList list)
        {
            var spListId = list.ID;
            var spWebId = list.ParentWeb.ID;
            return GetItemBySpWebIdAndSpListId(spWebId, spListId);
        }

        public BdlcConfigurationListItem GetItemBySpWebIdAndSpListId(Guid webId, Guid listId)
        {
            // Converts both Guids to strings and swaps the order to match GetItem(listId, webId).
            return GetItem(listId.ToString(), webId.ToString());
        }

        public BdlcConfigurationListItem GetItemByUniqueId(Guid uniqueId)
        {
            return GetItem(uniqueId);
        }

        public bool ItemExists(SPList list)
        {
            var listId = list.ID.ToString();
            var webId = list.ParentWeb.ID.ToString();
            return GetItem(listId, webId) != null;
        }

        public bool ItemExists(Guid listId, Guid webId)
        {
            return GetItem(listId.ToString(), webId.ToString()) != null;
        }

        /// <summary>
        /// Refuses to run when the configuration list was never resolved, and refuses a second row
        /// for the same list. The new item comes from Items.Add and is filled by Init and
        /// EnsureEmail. This method does not save it.
        /// </summary>
        public BdlcConfigurationListItem AddItem(SPList list)
        {
            if (_list == null)
            {
                throw new SPException("The configuration list does not exist.");
            }

            if (ItemExists(list))
            {
                throw new ApplicationException("Item already exists!");
            }
            var item = _list.Items.Add();
            BdlcConfigurationListItem configItem = new BdlcConfigurationListItem(item);
            configItem.Init(list);
            configItem.EnsureEmail();
            return configItem;
        }

        /// <summary>
        /// Unlike the SPList overload, this one does not call Init. The given IDs are used only for
        /// the duplicate check and are not written to the new item here.
        /// </summary>
        public BdlcConfigurationListItem AddItem(Guid listId, Guid webId)
        {
            if (_list == null)
            {
                throw new SPException("The configuration list does not exist.");
            }

            if (ItemExists(listId, webId))
            {
                throw new ApplicationException("Item already exists!");
            }
            var item = _list.Items.Add();
            BdlcConfigurationListItem configItem = new BdlcConfigurationListItem(item);
            configItem.EnsureEmail();
            return configItem;
        }

        /// <summary>
        /// The title is localized to the root web's language so that LoadList later builds the same
        /// URL. The description uses the default resource lookup. The list is created from the
        /// configured feature and template and then fetched by the Guid that Add returns.
        /// </summary>
        public void Create()
        {
            string listTitle = Helpers.GetResource(Constants.BDLC_LIST_TITLE, _web.Language);
            SPListCollection lists = _web.Lists;
            string listUrl = GetListUrl(listTitle);
            string listDescr = Helpers.GetResource(Constants.BDLC_LIST_DESCRIPTION);
            Guid newListId = lists.Add(
                listTitle,
                listDescr,
                listUrl,
                Constants.BDLC_CONFIGURATION_LIST_FEATURE_ID,
                Constants.BDLC_CONFIGURATION_LIST_TEMPLATE_TYPE,
                Constants.DOCUMENT_TEMPLATE_TYPE);
            _list = lists[newListId];
        }

        /// <summary>
        /// Disposes the root web whenever it is set, and the site only on the elevated path.
        /// </summary>
        public void Dispose()
        {
            if (_web != null)
                _web.Dispose();
            if (_site != null)
                _site.Dispose();
        }
    }
}
