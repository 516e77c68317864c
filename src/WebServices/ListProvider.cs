using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Syrilix.SharePoint.UI.Administration.Lists.ListsService;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
namespace Syrilix.SharePoint.UI.Administration.Lists.WebServices
{
    internal class ListProvider
    {
        #region globals

        private string _webUrl;
        private string _userName;
        private string _password;
        private NetworkCredential _credentials;
        private bool _isConnectionValid;

        private ListsService.Lists _service;
        #endregion

        #region properties

        /// <summary>
        /// The fieldnames of the source list.
        /// </summary>
        public Dictionary<string, XmlNode> Fields { get; private set; }

        /// <summary>
        /// Gets the field schemata.
        /// </summary>
        /// <value>
        /// The field schemata.
        /// </value>
        public Dictionary<string, FieldSchema> FieldSchemata { get; private set; }

        /// <summary>
        /// The (internal)Id of the source list.
        /// </summary>
        public string ListName { get; set; }

        /// <summary>
        /// The url of the source view.
        /// Can contain 'ID' directly as 'id' or 'guid-like id with \-s.
        /// Can also contain the simple display name directly as 'name', in that case guid-like id with \-s will be determined.
        /// </summary>
        public string ViewName { get; set; }

        /// <summary>
        /// A CAML query.
        /// </summary>
        public string Where { get; set; }

        /// <summary>
        /// Maximum rows to return.
        /// </summary>
        public uint RowLimit { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// Creates a new instance of the ListProvider.
        /// </summary>
        /// <param name="connectionString">The connection string to identify the relevant settings.</param>        
        public ListProvider(string connectionString)
        {
            // Parsing must run before validation because the url and list values are only known
            // after the connection string is split.
            FillPropertiesByConnectionStringValues(connectionString);

            ValidateProperties();

            SetCredentials();

            _service = new ListsService.Lists
            {
                Url = _webUrl 
                    + (_webUrl.EndsWith("/") 
                        ? ""
                        : "/") 
                    + @"_vti_bin/Lists.asmx",
                PreAuthenticate = true,
                Credentials = _credentials
            };

            // Runs after the service is built, since a list given by title or url segment needs a
            // call to GetListCollection to map it to its id.
            ListName = GetListIdFromListName(ListName);
        }

        /// <summary>
        /// Validates the input: the connectionstring must contain a weburl + listname.
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        private void ValidateProperties()
        {
            if (string.IsNullOrEmpty(_webUrl))
            {
                throw new Exception(
                    @"Unable to parse the connectionstring for a proper URL! Please check your input.");
            }
            if (string.IsNullOrEmpty(ListName))
            {
                throw new Exception(
                    @"Unable to parse the connectionstring for a proper List identification! Please check your input.");
            }
        }

        /// <summary>
        /// Sets the private properties by given connectionstringvalues.
        /// Checks for the following codewords:
        /// url|websiteurl, login|user, password|pwd, list|listid, viewname|viewid|view
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        /// <exception cref="System.Exception">"Unable to find the 'url' or 'websiteurl' keyword! Please check your connectionstring!</exception>
        private void FillPropertiesByConnectionStringValues(string connectionString)
        {
            // The check is case-insensitive and matches both "url=" and "websiteurl=", because the
            // second contains the first.
            if (!connectionString.ToLower().Contains("url="))
            {
                throw new Exception(
                    "Unable to find the 'url' or 'websiteurl' keyword! Please check your connectionstring!");
            }
            IEnumerable<string> connectionStringvalues = connectionString.Split(';');
            foreach (string connValue in connectionStringvalues)
            {
                // A value may itself contain '=', so the parts after the first are joined back
                // together below; for example "pwd=a=b" gives "a=b".
                var splittedValue = connValue.Split('=');
                if (splittedValue.Length > 1)
                {
                    string theKey = splittedValue[0].ToLower().Trim();
                    string theValue = splittedValue[1].Trim();
                    if (splittedValue.Length > 2)
                    {
                        for(int i = 2; i < splittedValue.Length; i++)
                        {
                            theValue += "=" + splittedValue[i];
                        }
                    }
                    switch (theKey)
                    {
                        case "url":
                        case "websiteurl":
                            // The url can also set ListName and ViewName, so a later "list=" or
                            // "view=" pair overrides what the url gave. A later url pair overrides
                            // earlier ones.
                            ParseUrlForWebListAndView(theValue);
                            break;
                        case "list":
                        case "listid":
                            ListName = SPHttpUtility.UrlKeyValueDecode(theValue);
                            break;
                        case "viewname":
                        case "viewid":
                        case "view":
                            ViewName = SPHttpUtility.UrlKeyValueDecode(theValue);
                            break;
                        case "login":
                        case "user":
                            _userName = theValue;
                            break;
                        case "password":
                        case "pwd":
                            _password = theValue;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the url for web, list and view.
        /// </summary>
        /// <param name="value">The value.</param>
        private void ParseUrlForWebListAndView(string value)
        {
            // ViewName is reset, so a view set by an earlier "view=" pair is lost when the url
            // pair comes after it.
            ViewName = string.Empty;
            int indexQueryString = value.IndexOf("?", StringComparison.Ordinal);
            int indexViewByName = value.ToLower().IndexOf("view=", StringComparison.Ordinal);
            int indexListByName = value.ToLower().IndexOf("list=", StringComparison.Ordinal);
            int indexListPath = value.ToLower().IndexOf("/lists/", StringComparison.Ordinal);
            int indexLayoutPath = value.ToLower().IndexOf("/_layouts/", StringComparison.Ordinal);
            // ========== shorten to web url
            if (indexListPath > 0)
            {
                _webUrl = value.Substring(0, indexListPath + 1);
            }
            else if (indexLayoutPath > 0)
            {
                _webUrl = value.Substring(0, indexLayoutPath + 1);
            }
            else
            {
                _webUrl = value;
            }
            // ========== parse for standard SP-Link: via Query-Variable
            if (indexQueryString > 0)
            {
                // Takes the folder just above the page before the query string. For
                // ".../Lists/Tasks/AllItems.aspx?View=x" this gives "Tasks".
                string theValue = value.Substring(0, indexQueryString);
                // shorten to AllItems.aspx
                theValue = theValue.Substring(0, theValue.LastIndexOf("/", StringComparison.Ordinal));
                // cut the filename string
                theValue = theValue.Substring(theValue.LastIndexOf("/", StringComparison.Ordinal) + "/".Length);
                ListName = SPHttpUtility.UrlKeyValueDecode(theValue);
            }
            // ========== parse for typed list link: listname/view.aspx
            else if (indexListPath > 0)
            {
                // Without a query string, the segment before the last '/' is taken as the list
                // name.
                string theValue = value.Substring(0, value.LastIndexOf("/", StringComparison.Ordinal));
                theValue = theValue.Substring(theValue.LastIndexOf("/", StringComparison.Ordinal) + "/".Length);
                ListName = SPHttpUtility.UrlKeyValueDecode(theValue);
            }
            // The match is case-insensitive and takes the text up to the next '&'. A leading '&'
            // keeps the check at index > 0 from taking the first entry.
            if(indexViewByName > 0)
            {
                string theValue = value.Substring(indexViewByName + "view=".Length);
                if (theValue.IndexOf("&", StringComparison.Ordinal) > 0)
                {
                    var theArray = theValue.Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                    if (theArray.Length > 0)
                    {
                        ViewName = SPHttpUtility.UrlKeyValueDecode(theArray[0]);
                    }
                }
                else
                {
                    ViewName = SPHttpUtility.UrlKeyValueDecode(theValue);
                }
            }
            if (indexListByName > 0)
            {
                string theValue = value.Substring(indexListByName + "list=".Length);
                if (theValue.IndexOf("&", StringComparison.Ordinal) > 0)
                {
                    var theArray = theValue.Split(new[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
                    if (theArray.Length > 0)
                    {
                        ListName = SPHttpUtility.UrlKeyValueDecode(theArray[0]);
                    }
                }
                else
                {
                    ListName = SPHttpUtility.UrlKeyValueDecode(theValue);
                }
            }

        }

        /// <summary>
        /// Sets the credentials.
        /// </summary>
        private void SetCredentials()
        {
            // Custom credentials are used only when both user and password are set. Otherwise the
            // process identity's default network credentials are used.
            if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password))
            {
                var usernameSplitted = _userName.Split('\\');
                _credentials = usernameSplitted.Length > 1
                    ? new NetworkCredential(usernameSplitted[1], _password, usernameSplitted[0])
                    : new NetworkCredential(_userName, _password);
            }
            else
            {
                _credentials = CredentialCache.DefaultNetworkCredentials;
            }
        }

        /// <summary>
        /// Validates the connection.
        /// </summary>
        public void ValidateConnection()
        {
            // The result is cached, so only the first call reaches the server. An exception leaves
            // the flag false, and the next call tries again.
            if (_isConnectionValid) return;

            // also see also: Business Data Connectivity: Gotchas when connecting to Web Applications (http://blogs.msdn.com/b/business_data_connectivity_team_blog/archive/2011/08/29/business-data-connectivity-gotchas-when-connecting-to-web-applications.aspx)

            GetListInfo();

            _isConnectionValid = true;
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <returns></returns>
        public DataTable GetData()
        {
                       
            // A row limit of exactly 1 returns only the view's column layout with no rows, so
            // callers get no item data in this case.
            if (RowLimit == (uint)DataLayer.NumberOfData.Validation)
            {
                // this must be a querytype "single Id" which will be triggered by Business 
                // Data Catalog in examplorer mode
                return GetViewSchema();
            }

            return GetDataTable();
        }

        private DataTable GetViewSchema()
        {
            XmlNode xmlNode = _service.GetListAndView(ListName, ViewName);
            DataTable viewTable = ViewNodeToDataTable(xmlNode);
            viewTable = ChangeColumnNames(viewTable);
            viewTable = SkipInternalFields(viewTable);
            return viewTable;
        }

        /// <summary>
        /// Gets the list info.
        /// </summary>
        /// <returns></returns>
        private XmlNode GetListInfo()
        {
            return _service.GetListCollection();
        }


        /// <summary>
        /// Gets the list id from name.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception"></exception>
        private string GetListIdFromListName(string listName)
        {
            // When the value already parses as a Guid it is returned unchanged. Otherwise lists
            // are matched first by title and then by the url folder of their default view.
            try
            {
                // check if the listid is valid
                new Guid(listName);
            }
            catch (Exception)
            {
                XmlNode listCollection = GetListInfo();
                foreach (XmlNode listNode in listCollection.ChildNodes)
                {
                    string defaultViewUrl = (listNode.Attributes["DefaultViewUrl"] != null ? listNode.Attributes["DefaultViewUrl"].Value : string.Empty);
                    string title = (listNode.Attributes["Title"] != null ? listNode.Attributes["Title"].Value : string.Empty);
                    string id = (listNode.Attributes["Name"] != null ? listNode.Attributes["Name"].Value : string.Empty);

                    if (title.Equals(listName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return id;
                    }
                    if (!string.IsNullOrEmpty(defaultViewUrl))
                    {
                        string tmpUrl = defaultViewUrl.Substring(0, defaultViewUrl.LastIndexOf("/", StringComparison.Ordinal));
                        if (!string.IsNullOrEmpty(tmpUrl))
                        {
                            tmpUrl = tmpUrl.Substring(tmpUrl.LastIndexOf("/", StringComparison.Ordinal) + 1);
                            // Library default views live under "/Forms/", so the folder above
                            // "Forms" is used as the name to match.
                            if (tmpUrl.Equals("Forms", StringComparison.InvariantCultureIgnoreCase))
                            {
                                tmpUrl = defaultViewUrl.Substring(0, defaultViewUrl.LastIndexOf("/Forms", StringComparison.Ordinal));
                                if (string.IsNullOrEmpty(tmpUrl))
                                {
                                    continue;
                                }
                                tmpUrl = tmpUrl.Substring(tmpUrl.LastIndexOf("/", StringComparison.Ordinal) + 1);
                            }
                            if (tmpUrl.Equals(listName, StringComparison.InvariantCultureIgnoreCase))
                            {
                                return id;
                            }
                        }
                    }
                }
            }
            // When nothing matches, the original name is returned, and the service then resolves
            // it or fails later.
            return listName;
        }

        /// <summary>
        /// Gets the data table.
        /// </summary>
        /// <returns></returns>
        public DataTable GetDataTable()
        {
            // These are our input parameters, for now sent as nulls except for the list name.
            // !!! the complete list of input parameters is here: http://msdn.microsoft.com/en-us/library/lists.lists.getlistitems.aspx

            XmlDocument xmlDoc = new System.Xml.XmlDocument();
            string webId = null;
            // Zero means no limit, and it is sent as null so the server default applies.
            string rowLimit = (RowLimit == (uint)DataLayer.NumberOfData.All ? null : RowLimit.ToString());
            string viewName = ViewName;
            
            // The Query element in the parameters is similiar to the 'where' clause in SQL queries. Also, the Query allows you to set the sort direction of the query.
            // If you set a valid View name, the query will pull based off a template. Pass blank string "" to this parameter if you want to select all list items.
            // To build a query, see http://msdn.microsoft.com/en-us/library/ms467521.aspx
            XmlElement query = xmlDoc.CreateElement("Query", "");
            query.InnerXml = "<Where></Where>";

            // The ViewFields element indicates which columns of the response we want to return. If we want to include all columns if the response, return an empty element as follows:
            XmlElement viewFields = xmlDoc.CreateElement("ViewFields", "");
            viewFields.InnerXml = "";

            // The QueryOptions element is a list of various option parameters that can be used to modify how the query is processed.
            XmlElement queryOptions = xmlDoc.CreateElement("QueryOptions", "");
            // Item dates are requested in UTC. Paging adds its element to these options for each
            // later page.
            queryOptions.InnerXml = "<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><DateInUtc>TRUE</DateInUtc>";

            return ExecuteGetListItemsAsDataTable(ListName, viewName, query, viewFields, rowLimit, queryOptions, webId);
 
        }

        /// <summary>
        /// Executes the get list items.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="xmlQuery">The XML query.</param>
        /// <param name="viewFields">The view fields.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryOptions">The query options.</param>
        /// <param name="webId">The web id.</param>
        /// <returns></returns>
        private XmlNode ExecuteGetListItems(string listName, string viewName, XmlElement xmlQuery, XmlElement viewFields, string rowLimit, XmlElement queryOptions, string webId)
        {
            try
            {
                XmlNode responseNode = null;
                XmlNamespaceManager nsMgr = null;
                XmlDocument xmlDoc = null;
                string options = queryOptions.InnerXml;
                while (true)
                {
                    XmlNode tmpNode = ExecuteGetListItemsPaged(listName, viewName, xmlQuery, viewFields, rowLimit, queryOptions, webId);
                    // The server returns this attribute only while more pages remain, and its
                    // value is fed back as the next page position.
                    XmlNode pagingInfo = tmpNode.SelectSingleNode("//@ListItemCollectionPositionNext");
                    if (responseNode == null)
                    {
                        responseNode = tmpNode;
                    }
                    else
                    {
                        if (xmlDoc == null)
                        {
                            xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(tmpNode.OuterXml);
                        }
                        if (nsMgr == null)
                        {
                            nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
                            nsMgr.AddNamespace("rs", "urn:schemas-microsoft-com:rowset");
                        }
                        XmlNode pageData = tmpNode.SelectSingleNode("descendant::rs:data", nsMgr);
                        XmlNode responseData = responseNode.SelectSingleNode("descendant::rs:data", nsMgr);
                        // Rows from later pages are appended into the first page's rs:data node,
                        // so the first response holds every row.
                        responseData.InnerXml += pageData.InnerXml;
                    }
                    if (pagingInfo == null) break;
                    // This mutates the caller's queryOptions element, so a reused element keeps
                    // its last paging position; the first page's options stay.
                    queryOptions.InnerXml = options + "<Paging ListItemCollectionPositionNext='" + pagingInfo.InnerXml + "' />";
                }
                return responseNode;
            }
            catch (OutOfMemoryException error)
            {
                string message = @"Out of memory exception was thrown while reading data from SharePoint Lists Webservice";
                Logger.LogError(LogCategory.Update, message, error);
            }
            catch (Exception error)
            {
                string message = @"Unexpected error occured while reading data from SharePoint Lists Webservice";
                Logger.LogError(LogCategory.Update, message, error);
            }
            return null;
        }

        /// <summary>
        /// Executes the get list items as table.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="xmlQuery">The XML query.</param>
        /// <param name="viewFields">The view fields.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryOptions">The query options.</param>
        /// <param name="webId">The web id.</param>
        /// <returns></returns>
        private DataTable ExecuteGetListItemsAsDataTable(string listName, string viewName, XmlElement xmlQuery, XmlElement viewFields, string rowLimit, XmlElement queryOptions, string webId)
        {
            try
            {
                DataTable responseTable = null;
                XmlNode pagingInfo;
                // Each later page keeps the first page's options (UTC dates, no mandatory columns).
                string options = queryOptions.InnerXml;
                while (true)
                {
                    XmlNode tmpNode = ExecuteGetListItemsPaged(listName, viewName, xmlQuery, viewFields, rowLimit, queryOptions, webId);
                    pagingInfo = tmpNode.SelectSingleNode("//@ListItemCollectionPositionNext");
                    var tmpTable = NodeToDataTable(tmpNode);
                    // A page with no rows ends the result; rows from earlier pages are kept.
                    if (tmpTable == null) return responseTable ?? new DataTable();
                    tmpTable = ChangeColumnNames(tmpTable);
                    tmpTable = SkipInternalFields(tmpTable);
                    tmpTable = SkipNonViewFields(tmpTable);
                    if (responseTable == null)
                    {
                        responseTable = tmpTable;
                    }
                    else
                    {
                        // Merge keeps the columns of later pages, since missingSchemaAction
                        // defaults to Add.
                        responseTable.Merge(tmpTable, true);
                    }
                    // The row limit is checked against the accumulated total, so the result can
                    // exceed it by up to one page.
                    if (pagingInfo == null || (!string.IsNullOrEmpty(rowLimit) && int.Parse(rowLimit) <= responseTable.Rows.Count)) break;
                    queryOptions.InnerXml = options + "<Paging ListItemCollectionPositionNext='" + pagingInfo.InnerXml + "' />";
                }
                return responseTable;
            }
            catch (OutOfMemoryException error)
            {
                string message = @"Out of memory exception was thrown while reading data from SharePoint Lists Webservice";
                Logger.LogError(LogCategory.Update, message, error);
            }
            catch (Exception error)
            {
                string message = @"Unexpected error occured while reading data from SharePoint Lists Webservice";
                Logger.LogError(LogCategory.Update, message, error);
            }
            return null;

        }

        /// <summary>
        /// Executes the get list items paged.
        /// </summary>
        /// <param name="listName">Name of the list.</param>
        /// <param name="viewName">Name of the view.</param>
        /// <param name="xmlQuery">The XML query.</param>
        /// <param name="viewFields">The view fields.</param>
        /// <param name="rowLimit">The row limit.</param>
        /// <param name="queryOptions">The query options.</param>
        /// <param name="webId">The web id.</param>
        /// <returns></returns>
        private XmlNode ExecuteGetListItemsPaged(string listName, string viewName, XmlElement xmlQuery, XmlElement viewFields, string rowLimit, XmlElement queryOptions, string webId)
        {
            try
            {
                // This is the first request attempt for the page.
                return _service.GetListItems(listName, viewName, xmlQuery, viewFields, rowLimit, queryOptions, webId);
            }
            catch (Exception error)
            {
                Logger.LogError(error);
                // On failure the request is retried once with an empty query. A second failure
                // propagates to the caller, where it is logged and yields null.
                xmlQuery.InnerXml = "";
                return _service.GetListItems(listName, viewName, xmlQuery, viewFields, rowLimit, queryOptions, webId);
            }
        }

        /// <summary>
        /// Skips the internal fields.
        /// </summary>
        /// <param name="tmpData">The tmp data.</param>
        /// <returns></returns>
        private DataTable SkipInternalFields(DataTable tmpData)
        {
            // Field schemata are reloaded from the server on every call, which costs one GetList
            // request for each page.
            GetFieldSchemata();
            var columnsToRemove = tmpData.Columns.Cast<DataColumn>().Where(dataColumn => !FieldSchemata.ContainsKey(dataColumn.ColumnName)).ToList();
            // Relations and constraints from the DataSet read are cleared first, because a column
            // they reference cannot be removed.
            tmpData.ChildRelations.Clear();
            tmpData.ParentRelations.Clear();
            tmpData.Constraints.Clear();
            foreach (DataColumn column in columnsToRemove)
            {
                tmpData.Columns.Remove(column);
            }
            return tmpData;
        }

        /// <summary>
        /// Skips the non view fields.
        /// </summary>
        /// <param name="tmpData">The tmp data.</param>
        /// <returns></returns>
        private DataTable SkipNonViewFields(DataTable tmpData)
        {
            // Each call requests the list and view again, adding one extra round trip for every
            // page.
            DataTable viewTable = GetViewSchema();
            var columnsToRemove = tmpData.Columns.Cast<DataColumn>().Where(column => !viewTable.Columns.Contains(column.ColumnName)).ToList();
            foreach (DataColumn column in columnsToRemove)
            {
                tmpData.Columns.Remove(column);
            }
            return tmpData;
        }

        /// <summary>
        /// Validates the primary keys.
        /// </summary>
        /// <param name="primaryKeys">The primary keys.</param>
        /// <returns></returns>
        public bool ValidatePrimaryKeys(IEnumerable<string> primaryKeys)
        {
            // Only the first key is tested for "". A null sequence throws.
            if (!primaryKeys.Any() || primaryKeys.First() == "")
            {
                // if there are NO primarykey columns to handle : true
                return true;
            }
            if(!_isConnectionValid)
            {
                ValidateConnection();
            }
            // Duplicate key names make ToDictionary throw.
            Dictionary<string, bool> keys = primaryKeys.ToDictionary(primaryKey => primaryKey, primaryKey => false);

            GetFieldSchemata();
            
            foreach (string primaryKey in primaryKeys)
            {
                foreach (string fieldSchemataKey in FieldSchemata.Keys)
                {
                    keys[primaryKey] = keys[primaryKey] ||
                                       primaryKey.Equals(fieldSchemataKey.ToLower(),
                                           StringComparison.InvariantCultureIgnoreCase);
                }
            }
            // Every key must match a visible field's internal name, compared case-insensitively.
            return (!keys.ContainsValue(false));
        }


        /// <summary>
        /// Nodes to data table.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private static DataTable NodeToDataTable(XmlNode node)
        {
            // "_x0" in the attribute names (not in the values) is renamed to "__x__" so that
            // DataSet.ReadXml does not decode escaped names. ChangeColumnNames then reverses this change.
            string tmpString = node.InnerXml.Replace("\t", "").Replace("\r", "").Replace("\n", "").Replace("z:row", "row").Replace("rs:data", "table");
            tmpString = Regex.Replace(tmpString, @"\sows_\w+=", name => name.Value.Replace("_x0", "__x__"));
            Byte[] byteArray = Encoding.UTF8.GetBytes(tmpString);
            var memoryStream = new MemoryStream(byteArray);
            XmlReader reader = XmlReader.Create(memoryStream);
            var tmpDataSet = new DataSet();
            tmpDataSet.ReadXml(reader);
            // ReadXml puts the table element first, so the row table is at index 1. Fewer tables
            // means no rows were read.
            if (tmpDataSet.Tables.Count <= 1) return null;
            return tmpDataSet.Tables[1];
        }

        /// <summary>
        /// Views the node to data table.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        /// <exception cref="System.Exception">
        /// Unable to read ListSchema from Webservice in ValidationMode
        /// or
        /// Unable to read 'View' node in received ListSchema xml from Webservice in ValidationMode
        /// or
        /// Unable to read 'ViewFields' node in received ListSchema xml from Webservice in ValidationMode
        /// </exception>
        private static DataTable ViewNodeToDataTable(XmlNode node)
        {
            var tmpDataTable = new DataTable();
            // ID and Title are always present, so view fields with those names are logged and
            // skipped.
            tmpDataTable.Columns.Add("ID");
            tmpDataTable.Columns.Add("Title");
            if (node == null)
            {
                Logger.LogMessage(LogCategory.Mapping, "Unable to read ListSchema from Webservice in ValidationMode", TraceSeverity.Unexpected);
                throw new Exception("Unable to read ListSchema from Webservice in ValidationMode");
            }
            XmlNode viewNode = node["View"];
            if (viewNode == null)
            {
                Logger.LogMessage(LogCategory.Mapping, "Unable to read 'View' node in received ListSchema xml from Webservice in ValidationMode", TraceSeverity.Unexpected);
                throw new Exception("Unable to read 'View' node in received ListSchema xml from Webservice in ValidationMode");
            }
            XmlNode viewFieldsnode = viewNode["ViewFields"];
            if (viewFieldsnode == null ) { 
                Logger.LogMessage(LogCategory.Mapping, "Unable to read 'ViewFields' node in received ListSchema xml from Webservice in ValidationMode", TraceSeverity.Unexpected);
                throw new Exception("Unable to read 'ViewFields' node in received ListSchema xml from Webservice in ValidationMode");
            }
            foreach (XmlNode fieldNode in viewFieldsnode.ChildNodes)
            {
                var columnName = (fieldNode.Attributes["Name"] != null ? fieldNode.Attributes["Name"].Value : null);
                if (!string.IsNullOrEmpty(columnName))
                {
                    if (tmpDataTable.Columns.Contains(columnName))
                    {
                        Logger.LogMessage(LogCategory.Mapping, $"Skip field '{columnName}': Table contains a column with the same name!", TraceSeverity.Medium);
                    }
                    else
                    {
                        tmpDataTable.Columns.Add(columnName);
                    }
                }
            }
            return tmpDataTable;
        }

        /// <summary>
        /// Gets the field schemata.
        /// </summary>
        public void GetFieldSchemata()
        {
            FieldSchemata = new Dictionary<string, FieldSchema>();

            var xmlDoc = new XmlDocument();
            var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("sp", @"http://schemas.microsoft.com/sharepoint/soap/");
            
            XmlNode myList = _service.GetList(ListName);
            XmlNodeList fieldList = myList.SelectNodes("/sp:Fields/sp:Field", nsmgr);

            // Hidden fields and computed fields (no value of their own, such as LinkTitle showing
            // Title) are excluded, so columns for them are removed by SkipInternalFields.
            if (fieldList == null || fieldList.Count <= 0) return;

            foreach (XmlNode fieldNode in fieldList)
            {
                var schema = new FieldSchema(fieldNode);
                if (schema.Hidden || schema.NetType == null)
                {
                    continue;
                }
                // Two visible fields sharing an internal name would make Add throw.
                FieldSchemata.Add(schema.InternalName, schema);
            }
        }

        /// <summary>
        /// Changes the column names.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private static DataTable ChangeColumnNames(DataTable source)
        {
            foreach (DataColumn column in source.Columns)
            {
                var tmpResult = column.ColumnName.Replace("__x__", "_x0");
                if (tmpResult.StartsWith("ows_"))
                {
                    // Strips the "ows_" prefix that GetListItems puts on every attribute, so names
                    // line up with FieldSchemata keys.
                    tmpResult = tmpResult.Substring("ows_".Length);
                }
                column.ColumnName = Helpers.GetEncodedInternalNameByColumnNameForWebService(tmpResult);
            }
            return source;
        }
        #endregion
    }
}
