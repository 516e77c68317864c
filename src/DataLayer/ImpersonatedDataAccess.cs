/*
 * Wraps DataAccess so that each call runs under a Windows impersonation whenever the resolved
 * store user is a Windows user. The constructor resolves the real connection string and optional
 * user through ConnectionStore before any data call. The DataAccess is created lazily on first use
 * and then reused. Each operation opens an impersonation scope with using, delegates to the
 * DataAccess method of the same name, and disposes the scope on return or exception.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using Syrilix.SharePoint.UI.Administration.Lists.Security;
using Syrilix.SharePoint.UI.Administration.Lists.WebServices;
using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    /// <summary>
    /// This class is implementing a extension interface behind the real data access
    /// It just implements 'internal impersonate' methods to switch the user and invodes internal 'DataAccess' methods
    /// </summary>
    public class ImpersonatedDataAccess
    {
        #region attributes
        /// <summary>
        /// Holds the resolved connection string from ConnectionStore, not the string passed to the
        /// constructor.
        /// </summary>
        private string _connectionString;
        private readonly string _provider;
        private readonly string _statement;
        private readonly string[] _primaryKeys;
        private readonly CultureInfo _culture;
        private readonly int _timeout;
        

        private readonly SPWeb _web;
        /// <summary>
        /// Non-null only when Secure Store supplied a user entry.
        /// </summary>
        private ExternalStoreUser _storeUser;

        private DataAccess _access;

        #endregion

        #region ctor

        /// <summary>
        /// Without a web, resolution falls back to SPContext.Current.Web, so this constructor needs
        /// a current SharePoint request context.
        /// </summary>
        public ImpersonatedDataAccess(string connectionString, string provider, string statement, string[] primaryKeys, CultureInfo culture, int timeout)          
        {
            ResolveConnectionStringAndUser(connectionString);

            _provider = provider;
            _statement = statement;
            _primaryKeys = primaryKeys;
            
            _culture = culture;
            _timeout = timeout;
        }

        /// <summary>
        /// _web must be assigned before ResolveConnectionStringAndUser, which reads it.
        /// </summary>
        public ImpersonatedDataAccess(SPWeb web, string connectionString, string provider, string statement, string[] primaryKeys, CultureInfo culture, int timeout)
        {
            _web = web;

            ResolveConnectionStringAndUser(connectionString);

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

        /// <summary>
        /// Builds the DataAccess on first access from the resolved connection string and the stored
        /// settings.
        /// </summary>
        private DataAccess CurrentDataAccess
        {
            get
            {
                if (_access == null)
                    InitializeDataAccess();

                return _access;
            }
        }

        #endregion

        #region methods

        internal DataTable GetSyncDataTable(SynchronisationType synchronisationType)
        {
            // The DataAccess call, including opening the connection, runs while the returned
            // WindowsImpersonation is alive.
            using (InitializeImpersonation())
            {
                return CurrentDataAccess.GetSyncDataTable(synchronisationType);                
            }            
        }

        /// <summary>
        /// synchronizes back 'syncedTable' into the data source 'dataAccess.DataSource'
        /// </summary>
        internal int SyncToDataSource(DataTable syncedTable)
        {
            using (InitializeImpersonation())
            {
                return CurrentDataAccess.SyncToDataSource(syncedTable);    
            }            
        }

        public DataTable GetData(NumberOfData maxItems)
        {
            using (InitializeImpersonation())
            {
                return CurrentDataAccess.GetData(maxItems);    
            }            
        }

        
        internal Dictionary<string, FieldSchema> GetFieldSchemata()
        {
            using (InitializeImpersonation())
            {
                return CurrentDataAccess.GetFieldSchemata();    
            }            
        }

        /// <summary>
        /// checks connection (for sqlproviders) / bdlc id (sp list provider configured in bdc model)
        /// </summary>
        public void ValidateConnection()
        {
            using (InitializeImpersonation())
            {
                CurrentDataAccess.ValidateConnection();    
            }            
        }

        public string GetConnectionInformation()
        {
            using (InitializeImpersonation())
            {
                return CurrentDataAccess.GetConnectionInformation();    
            }            
        }

        
        /// <summary>
        /// Validates the SELECT statement by rejecting modifying commands and executing it against the data source.
        /// </summary>
        public void ValidateSelectStatement()
        {
            using (InitializeImpersonation())
            {
                CurrentDataAccess.ValidateSelectStatement();     
            }            
        }

        internal bool ValidatePrimaryKeys()
        {
            using (InitializeImpersonation())
            {
                return CurrentDataAccess.ValidatePrimaryKeys();
            }		
        }
        #endregion

        #region private initialize methods for sub types

        /// <summary>
        /// Returns an impersonation only for a Windows store user, using the split Name and Domain
        /// and the stored password, which may be null. In all other cases it returns null, and a
        /// using over null runs its body without impersonation.
        /// </summary>
        private WindowsImpersonation InitializeImpersonation()
        {
            if (_storeUser != null)
            {
                if (_storeUser.UserType == ExternalStoreUserType.WindowsUser)
                {
                    return new WindowsImpersonation(_storeUser.Name, _storeUser.Domain, _storeUser.Password);
                }

            }

            return null;
        }

        private void InitializeDataAccess()
        {
            _access = new DataAccess(_connectionString,
                                _provider,
                                _statement,
                                _primaryKeys,
                                _culture,
                                _timeout);
        }
        #endregion

        #region initialize members
        /// <summary>
        /// Resolves the connection string (given, web config or secure store) and the optional store user.
        /// </summary>
        private void ResolveConnectionStringAndUser(string connectionString)
        {
            // The explicitly given web takes precedence over the request context.
            var web = _web ?? SPContext.Current.Web;

            var store = new ConnectionStore(web, connectionString);

            // _storeUser remains null for given and web.config connection strings, because only
            // the Secure Store path sets User.
            _storeUser = store.User;
            _connectionString = store.ConnectionString;
        }
        #endregion
    }
}
