/*
 * Runs a configured statement against a data source chosen by ADO.NET provider name, or delegates
 * to ListProvider when the provider equals the SharePoint list provider value. Each database
 * operation creates its own DataConnection (plus a DataFactory where an adapter is needed), opens
 * it, builds a command from the statement and timeout, and closes the connection in a finally
 * block. Reads go through GetData, which picks the list provider or GetRawTable and then adds a
 * Title column built from the primary key values. GetSyncDataTable and SyncToDataSource are the
 * read and write halves of a synchronisation. The validation methods check the connection, the
 * statement and the primary key columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.WebServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;


namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    /// <summary>
    /// This class is implementing the data access functionalities
    /// </summary>
    internal class DataAccess 
    {
        #region attributes
        private string _connectionString;
        /// <summary>
        /// The invariant provider name handed to DbProviderFactories, also compared with the list
        /// provider constant to choose the code path.
        /// </summary>
        private string _provider;
        private string _statement;
        /// <summary>
        /// Column names that make up the row key; they feed the generated Title value and
        /// ValidatePrimaryKeys.
        /// </summary>
        private string[] _primaryKeys;
        private CultureInfo _culture;
        /// <summary>
        /// Passed to DbCommand.CommandTimeout, so it counts seconds.
        /// </summary>
        private int _timeout;

        #endregion
        

        #region ctor

        internal DataAccess(string connectionString, string provider, string statement, string[] primaryKeys, CultureInfo culture, int timeout)          
        {
            _connectionString = connectionString;
            _provider = provider;
            _statement = statement;
            _primaryKeys = primaryKeys;
            _culture = culture;
            _timeout = timeout;
        }

        #endregion

        #region properties

        internal string[] PrimaryKeys
        {
            get { return _primaryKeys; }
        }

        #endregion

        #region methods

        /// <summary>
        /// For WriteBackChangesToManaged only the schema is loaded (columns, types and key
        /// information, with no rows). Any other type fills the table with every row the statement
        /// returns, with no row limit. Errors are logged and rethrown wrapped with the provider's
        /// user-friendly message, keeping the original as the inner exception.
        /// </summary>
        internal DataTable GetSyncDataTable(SynchronisationType synchronisationType)
        {
            Logger.LogMessage(LogCategory.WriteBack, "DataAccess.GetSyncDataTable...");

            var connection = new DataConnection(_provider, _connectionString);
            var factory = new DataFactory(_provider, _connectionString);

            DataTable table = new DataTable();

            try
            {
                connection.CurrentConnection.Open();

                DbCommand cmd = connection.CurrentConnection.CreateCommand();
                cmd.CommandText = _statement;
                cmd.CommandTimeout = _timeout;

                DbDataAdapter adapter = factory.Adapter;
                adapter.SelectCommand = cmd;

                if (synchronisationType == SynchronisationType.WriteBackChangesToManaged)
                {
                    // SchemaType.Source keeps the source's own column names rather than applying
                    // table mappings.
                    table = adapter.FillSchema(table, SchemaType.Source);                        
                }
                else
                {
                    adapter.Fill(table);
                }

                adapter.Dispose();                    
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.WriteBack, "Error in GetSyncDataTable", TraceSeverity.Unexpected, ex);
                throw new Exception("An error occurred while retrieving data from the data source." + Environment.NewLine + "Your provider / driver responded: " + Environment.NewLine + ExceptionMessage.GetUserFriendly(ex), ex);
            }
            finally
            {
                connection.CurrentConnection.Close();
            }                

            return table;
        }

        /// <summary>
        /// synchronizes back 'syncedTable' into the data source 'dataAccess.DataSource'
        /// </summary>
        internal int SyncToDataSource(DataTable syncedTable)
        {
            // The list provider path writes nothing and reports 0 affected rows.
            if (IsLayer2Provider())
                return 0;

            int count;

            var connection = new DataConnection(_provider, _connectionString);
            var factory = new DataFactory(_provider, _connectionString);

            try
            {
                connection.CurrentConnection.Open();

                DbCommand cmd = connection.CurrentConnection.CreateCommand();
                cmd.CommandText = _statement;
                cmd.CommandTimeout = _timeout;

                DbDataAdapter adapter = factory.Adapter;
                adapter.SelectCommand = cmd;

                // Attaching the command builder to the adapter lets it derive INSERT, UPDATE and
                // DELETE commands from the select statement. Those commands can only be derived if
                // the select returns key or unique column information.
                DbCommandBuilder cmdBuilder = factory.CommandBuilder;

                cmdBuilder.DataAdapter = adapter;

                // Update sends each row according to its RowState (Added, Modified or Deleted) and
                // skips unchanged rows. The return value is the number of rows affected.
                count = adapter.Update(syncedTable);

                cmdBuilder.Dispose();                    
                adapter.Dispose();
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.WriteBack, "Error in SyncToDataSource", TraceSeverity.Unexpected, ex);
                throw new Exception("An error occurred while executing the UPDATE command against the data source." + Environment.NewLine + "Your provider / driver responded: " + Environment.NewLine + ExceptionMessage.GetUserFriendly(ex), ex);
            }                
            finally
            {
                connection.CurrentConnection.Close();
            }               
            
            return count;
        }

        /// <summary>
        /// The row limit travels as maxItems to either source. The Title column is added
        /// afterwards, so both paths get it.
        /// </summary>
        internal DataTable GetData(NumberOfData maxItems)
        {
            DataTable rawTable = IsLayer2Provider()
                          ? GetDataFromLayer2Provider(maxItems)
                          : GetDataFromNetProvider(maxItems);          

            AddTitleColumnForPrimaryKeys(rawTable);

            return rawTable;
        }
        
        /// <summary>
        /// Returns null for every provider except the list provider, because only that branch of
        /// GetFieldSchemataInternal fills the dictionary.
        /// </summary>
        internal Dictionary<string, FieldSchema> GetFieldSchemata()
        {
            return GetFieldSchemataInternal();
        }

        /// <summary>
        /// checks connection (for sqlproviders) / bdlc id (sp list provider configured in bdc model)
        /// </summary>
        internal void ValidateConnection()
        {
            // For ADO.NET providers the check is only whether the connection opens. Any failure
            // propagates unwrapped, and the using disposes the DataConnection after the close.
            if (IsLayer2Provider())
            {
                ListProvider listProv = new ListProvider(_connectionString);

                listProv.ValidateConnection();
            }
            else
            {
                using (var connection = new DataConnection(_provider, _connectionString))
                {
                    try
                    {
                        connection.CurrentConnection.Open();
                    }
                    finally
                    {
                        connection.CurrentConnection.Close();
                    }                    
                }
            }
        }

        /// <summary>
        /// The list provider returns a fixed success resource without contacting any source here.
        /// Otherwise the resource is formatted with the database, data source and provider, plus
        /// the server version. For example, database Sales on server SQL01 via
        /// System.Data.SqlClient gives "Sales-SQL01 (System.Data.SqlClient)".
        /// </summary>
        internal string GetConnectionInformation()
        {
            if (IsLayer2Provider())
            {
                return Helpers.GetResource(Constants.RESOURCES_VALIDATION_L2CONNECTION_SUCCESS);
            }
            
            using (var connection = new DataConnection(_provider, _connectionString))
            {
                try
                {
                    string validationInfos = Helpers.GetResource(Constants.MESSAGE_CONNECTION_TO_DATA_TABLE);

                    connection.CurrentConnection.Open();
                    string db = connection.CurrentConnection.Database + "-" + connection.CurrentConnection.DataSource + " (" + _provider + ")";
                    string ver = connection.CurrentConnection.ServerVersion;

                    return string.Format(validationInfos, db, ver);
                }
                finally
                {
                    connection.CurrentConnection.Close();
                }
            }            
        }

        
        /// <summary>
        /// Validates the SELECT statement by rejecting modifying commands and executing it against the data source.
        /// </summary>
        internal void ValidateSelectStatement()
        {
            // Skipped for the list provider. Otherwise the keyword screen runs first, and then the
            // statement is actually executed, so syntax or permission errors from the server
            // surface here as provider exceptions.
            if (IsLayer2Provider())
                return;

            if (HasSelectStatementInvalidCommands(_statement))
                throw new Exception("Select Statement has invalid commands: ALTER, UPDATE, DELETE, DROP or INSERT commands are invalid at this point. (L2) ");

            using (var connection = new DataConnection(_provider, _connectionString))
            {
                try
                {
                    connection.CurrentConnection.Open();

                    var command = connection.CurrentConnection.CreateCommand();
                    command.CommandText = _statement;
                    command.CommandTimeout = _timeout;
                    command.ExecuteNonQuery();
                }
                finally
                {
                    connection.CurrentConnection.Close();
                }                
            }
        }

        /// <summary>
        /// The list provider validates the keys itself. For other providers the Validation-sized
        /// result is loaded and each key must be a column. The first missing key returns false, and
        /// an empty key array returns true.
        /// </summary>
        internal bool ValidatePrimaryKeys()
        {
            if (IsLayer2Provider())
            {
                ListProvider listProv = new ListProvider(_connectionString);

                return listProv.ValidatePrimaryKeys(_primaryKeys);
            }
	        else
	        {
                DataTable rawTable = GetData(NumberOfData.Validation);

                for (int i = 0; i < _primaryKeys.Length; i++)
                {
                    if (!rawTable.Columns.Contains(_primaryKeys[i]))
                    {
                        return false;
                    }
                }

                return true;
	        }
        }
        #endregion


        #region private methods
        /// <summary>
        /// ListProvider.GetFieldSchemata fills the provider's own FieldSchemata property, which is
        /// read right after the call.
        /// </summary>
        private Dictionary<string, FieldSchema> GetFieldSchemataInternal()
        {
            Dictionary<string, FieldSchema> schemata = null;

            if (IsLayer2Provider())
            {
                ListProvider listProv = new ListProvider(_connectionString);

                listProv.GetFieldSchemata();    // fills FieldSchemata of 'listProv'

                schemata = listProv.FieldSchemata;
            }

            return schemata;
        }

        /// <summary>
        /// Repeatedly removes the row at index maxItems, which keeps the first maxItems rows and
        /// changes the given table in place. If maxItems casts to 10 and the table has 25 rows,
        /// index 10 is removed 15 times, leaving rows 0 to 9.
        /// </summary>
        private static DataTable GetShrinkedTable(DataTable sourceTable, NumberOfData maxItems)
        {
            while (sourceTable.Rows.Count > (int)maxItems)
            {
                sourceTable.Rows.RemoveAt((int)maxItems);
            }

            return sourceTable;
        }

        /// <summary>
        /// Lowercases and trims the statement, then tests whether it begins with one of five
        /// keywords followed by a space. For example, "  DELETE FROM t" becomes "delete from t" and
        /// is rejected, while "select * from t" passes.
        /// </summary>
        private static bool HasSelectStatementInvalidCommands(string selectStatement)
        {
            selectStatement = selectStatement.ToLowerInvariant().Trim();

            return selectStatement.StartsWith("drop ")
                || selectStatement.StartsWith("update ")
                || selectStatement.StartsWith("delete ")
                || selectStatement.StartsWith("insert ")
                || selectStatement.StartsWith("alter ");
        }

        /// <summary>
        /// Validation first tries the adapter so that column types and structure exist even when no
        /// rows come back; if that fails, it falls back to a DataReader. The reader path loads all
        /// rows and then trims them to maxItems unless maxItems is All. Any reader-path failure
        /// falls back to GetRawTableFromAdapter, so on Validation the adapter may be tried twice,
        /// and its second failure is the one that reaches the caller.
        /// </summary>
        private DataTable GetRawTable(NumberOfData maxItems)
        {
            Logger.LogMessage(LogCategory.Internal, "DataAccess.GetRawTable...");

            DataTable table = new DataTable();

            // switch to 'GetRawTableFromAdapter' on validation to get the right datatypes and a defined table structure (even if 0 records were selected)
            if (maxItems == NumberOfData.Validation)
            {
                try
                {
                    return GetRawTableFromAdapter(maxItems);                    
                }
                catch (Exception ex)
                {
                    // unable to load schema info from adapter, try to use the reader without any schema info to validate the connection
                    Logger.LogError(LogCategory.Internal, "Unable to use DataAdapter for validation, switching to DataReader...", TraceSeverity.Unexpected, ex);
                }
            }

            DataConnection connection = new DataConnection(_provider, _connectionString);

            try
            {
                connection.CurrentConnection.Open();

                DbCommand cmd = connection.CurrentConnection.CreateCommand();
                cmd.CommandText = _statement;
                cmd.CommandTimeout = _timeout;

                    DbDataReader reader = cmd.ExecuteReader();

                    #region Regular Options: Fill data table

                    table.Load(reader);

                    // The reader is disposed before trimming; the connection itself is closed in
                    // the finally block.
                    reader.Dispose();

                    if (maxItems != NumberOfData.All) 
                        // if 'maxItems' is 'All' no shrinking is needed
                    {
                        table = GetShrinkedTable(table, maxItems);
                    }

                    #endregion
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Internal, "Error in GetRawTable", TraceSeverity.Unexpected, ex);
                Logger.LogMessage(LogCategory.Debug, ex.Message);

                return GetRawTableFromAdapter(maxItems);
            }
            finally
            {
                connection.CurrentConnection.Close();
            }
                        
            return table;
        }

        private DataTable GetRawTableFromAdapter(NumberOfData maxItems)
        {
            Logger.LogMessage(LogCategory.Internal, "DataAccess.GetRawTableFromAdapter...");

            DataTable table = new DataTable();

            DataConnection connection = new DataConnection(_provider, _connectionString);
            var factory = new DataFactory(_provider, _connectionString);


            try
            {
                connection.CurrentConnection.Open();

                DbCommand cmd = connection.CurrentConnection.CreateCommand();
                cmd.CommandText = _statement;
                cmd.CommandTimeout = _timeout;

                DbDataAdapter adapter = factory.Adapter;
                adapter.SelectCommand = cmd;

                if (maxItems == NumberOfData.Validation)
                {
                    #region Validation Options: Only fill schema
                    // Validation loads only the schema, with no rows.
                    adapter.FillSchema(table, SchemaType.Source);
                    #endregion
                }

                // If the provider reports no schema, Validation falls back to a full Fill so that
                // the table still has columns. Other sizes always fill rows.
                if (table.Columns.Count == 0 || maxItems != NumberOfData.Validation)
                {
                    adapter.Fill(table);
                }

                adapter.Dispose();

                // Validation results are not trimmed here, unlike in the reader path.
                if (maxItems != NumberOfData.All && maxItems != NumberOfData.Validation)
                    // if 'maxItems' is 'All' no shrinking is needed
                {
                    table = GetShrinkedTable(table, maxItems);
                }
                
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Internal, "Error in GetRawTableFromAdapter", TraceSeverity.Unexpected, ex);
                Logger.LogMessage(LogCategory.Debug, ex.Message);

                throw new Exception("An error occurred while retrieving data from the data source." + Environment.NewLine + "Your provider / driver responded: " + Environment.NewLine + ExceptionMessage.GetUserFriendly(ex), ex);
            }
            finally
            {
                connection.CurrentConnection.Close();
            }                

            return table;
        }

        #endregion

        #region get data
        /// <summary>
        /// Exact, case-sensitive comparison with the list provider constant.
        /// </summary>
        private bool IsLayer2Provider()
        {
            return _provider == Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE;
        }
        private DataTable GetDataFromLayer2Provider(NumberOfData maxItems)
        {
            ListProvider listProv = new ListProvider(_connectionString);
            // The enum value is cast directly to the list provider's row limit.
            listProv.RowLimit = (uint)maxItems;
            return listProv.GetData();
        }

        private DataTable GetDataFromNetProvider(NumberOfData maxItems)
        {
            return GetRawTable(maxItems);
        }
        #endregion
          

        #region AddTitleColumnForPrimaryKeys
        /// <summary>
        /// Does nothing if Title already exists or there are no primary keys. Otherwise it adds a
        /// string Title column and fills it for every loaded row.
        /// </summary>
        private void AddTitleColumnForPrimaryKeys(DataTable rawTable)
        {
            if (rawTable.Columns.Contains(Constants.FIELD_TITLE))
                return; // nothing to do

            if (PrimaryKeys == null)
                return; // nothing to do
            
            if (PrimaryKeys.Length == 0)
                return; // nothing to do
            
            rawTable.Columns.Add(Constants.FIELD_TITLE, typeof(string));

            foreach (DataRow row in rawTable.Rows)
            {
                row[Constants.FIELD_TITLE] = GetCombinedPkValue(row);
            }
        }

        /// <summary>
        /// returns the combined Value of all PrimaryKey fields with all values connected by a semicolon
        /// e.g.: pk01 - AAA pk02 - 01, pk03 - ABC => "AAA;01;ABC"
        /// </summary>
        /// <returns>combined title field value</returns>
        private string GetCombinedPkValue(DataRow row)
        {
            // A DBNull key value is not null, so it adds an empty segment, and only leading and
            // trailing semicolons are trimmed afterwards. For example, "AAA", DBNull, "ABC" builds
            // "AAA;;ABC;" and ends as "AAA;;ABC", while DBNull, "01" builds ";01;" and ends as
            // "01". A key that is not a column of the row throws.
            string combinedTitle = string.Empty;

            for (int idx = 0; idx < this.PrimaryKeys.Length; idx++)
            {
                object objPkValue = row[this.PrimaryKeys[idx]];

                if (objPkValue != null)
                {
                    combinedTitle += objPkValue.ToString();
                    combinedTitle += ";";
                }
            }

            combinedTitle = combinedTitle.Trim(';');

            return combinedTitle;
        }

       
        #endregion
    }
}
