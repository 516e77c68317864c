/*
 * Resolves the connection string for a SharePoint web from an input string, which is used as
 * given, looked up in the web application's web.config app settings, or read from a Secure Store
 * target application, depending on its prefix. The constructor runs three steps in a fixed order.
 * SetLocation picks the source from the prefix, ReadInputString builds the StoreString from the
 * input and that location, and SetConnectionString fills ConnectionString from the chosen source.
 * On the Secure Store path the same pass also fills UserName, Password and User from the
 * application's credential fields. Callers read the public properties once construction has
 * finished.
 */
using System;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Microsoft.BusinessData.Infrastructure.SecureStore;
using Microsoft.Office.SecureStoreService.Server;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Linq;
using System.Web.Configuration;
using System.Configuration;


namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    internal class ConnectionStore
    {
        /// <summary>
        /// Read only by the web.config and Secure Store paths; the Default path never dereferences
        /// it.
        /// </summary>
        private SPWeb _web;
        private readonly string _givenString;
        /// <summary>
        /// Built from the input and Location; its ApplicationId, ConnectionId, UserId and
        /// PasswordId choose what is read from web.config or Secure Store.
        /// </summary>
        private StoreString _storeString;

        public string ConnectionString
        {
            get;
            set;            
        }

        public string UserName
        {
            get;
            set;
        }

        public string Password { get; set; }

        /// <summary>
        /// Stays null unless a Secure Store field qualifies as the user entry.
        /// </summary>
        public ExternalStoreUser User { get; set; }

        public ExternalStoreLocationType Location
        {
            get;         
            set;
        }

        public ConnectionStore(SPWeb web, string connectionString)
        {
            _givenString = connectionString;
            _web = web;

            // SetLocation must run first because ReadInputString passes Location to StoreString,
            // and SetConnectionString reads both Location and _storeString.
            SetLocation();
            ReadInputString();
            SetConnectionString();
        }

        private void ReadInputString()
        {
            _storeString = new StoreString(_givenString, Location);
        }

        private void SetConnectionString()
        {
            // Location comes from SetLocation. Default returns the input unchanged, including its
            // prefix-free text.
            switch (Location)
            {
                case ExternalStoreLocationType.Default:
                    ConnectionString = _givenString;
                    break;

                case ExternalStoreLocationType.WebConfig:
                    GetConnectionFromWebConfig();
                    break;

                case ExternalStoreLocationType.SecureStore:
                    GetConnectionFromSecureStore();
                    break;

                case ExternalStoreLocationType.EMPTY:
                    throw new SPException("ExternalStoreLocationType is empty! (L2)");

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }    
      
        /// <summary>
        /// Opens the site under the current user's token so that the Secure Store lookups run with
        /// that user's identity. It then confirms that the target application exists and reads its
        /// credentials and field definitions. Finally it fills the connection string and the
        /// optional user and password.
        /// </summary>
        private void GetConnectionFromSecureStore()
        {
            try
            {
                SPUserToken userToken = _web.GetUserToken(_web.CurrentUser.LoginName);
                using (SPSite site = new SPSite(_web.Site.ID, userToken))
                {
                    SPServiceContext context = SPServiceContext.GetContext(site);

                    var store = new SecureStoreProvider { Context = context };

                    var targetApplications = store.GetTargetApplications();

                    // Target applications are matched by Name against ApplicationId,
                    // case-insensitively under the current culture. If none matches, the user's
                    // login is logged and an SPException is thrown.
                    if (targetApplications.FirstOrDefault(applicationDefinition => 
                        applicationDefinition.Name.Equals(_storeString.ApplicationId, StringComparison.CurrentCultureIgnoreCase)) == null)
                    {
                        Logger.LogMessage(LogCategory.Internal, string.Format("Unable to find SecureStore Application for usertoken <{0}>", _web.CurrentUser.LoginName));
                        throw new SPException(string.Format("Unable to find SecureStore Application! Please check if you have permissions to access this SecureStore Application or if this store actually exists. LoginUser: <{0}> (L2)", _web.CurrentUser.LoginName));                       
                    }                    

                    var credentialCollection = store.GetCredentials(_storeString.ApplicationId);

                    // The using disposes the credential collection once every value has been
                    // copied out as a string.
                    using (credentialCollection)
                    {                    
                        var fields = store.GetTargetApplicationFields(_storeString.ApplicationId);

                        // Fields and credentials are paired by position, so field i is taken to
                        // describe credential i. One field can pass several of the tests below,
                        // and a later match overwrites an earlier one. For example, if two fields
                        // count as user entries, the last one wins.
                        for (int i = 0; i < fields.Count; i++)
                        {
                            var field = fields[i];
                            var credential = credentialCollection[i];

                            if (field.Name.Equals(_storeString.ConnectionId, StringComparison.CurrentCultureIgnoreCase))
                            {
                                ConnectionString = Helpers.GetStringFromSecureString(credential.Credential);
                            }

                            if (IsUserEntry(field))
                            {
                                UserName = Helpers.GetStringFromSecureString(credential.Credential);                              
                                // ExternalStoreUser accepts only the UserName and WindowsUserName
                                // credential types. If UserId names a field of any other type,
                                // this line throws ArgumentOutOfRangeException.
                                User = new ExternalStoreUser(UserName, field.CredentialType);
                            } 

                            if(IsPasswordEntry(field))
                            {
                                Password = Helpers.GetStringFromSecureString(credential.Credential);                                
                            }
                        }

                        // The password is attached after the loop because its field may come
                        // before or after the user field. An empty password leaves User.Password
                        // unset.
                        if (User != null)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                User.Password = Password;
                            }
                        }                       

                        // An empty result means that ConnectionId matched no field or that the
                        // matched credential was empty.
                        if (string.IsNullOrEmpty(ConnectionString))
                        {
                            throw new SPException("Unable to read a connectionstring from Secure Store Application! Please check the connection id and the settings in your secure store application (L2)");
                        }                      
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows the original exception unchanged, keeping its stack trace.
                throw;
            }                               
        }              

        /// <summary>
        /// Without a UserId, any field of type UserName or WindowsUserName counts as the user
        /// entry. With a UserId, only the field with that name counts, compared case-insensitively
        /// and whatever its credential type.
        /// </summary>
        private bool IsUserEntry(ITargetApplicationField field)
        {
            if (string.IsNullOrEmpty(_storeString.UserId))
                return (field.CredentialType == SecureStoreCredentialType.UserName ||
                        field.CredentialType == SecureStoreCredentialType.WindowsUserName);

            return field.Name.Equals(_storeString.UserId, StringComparison.CurrentCultureIgnoreCase);
            
        }

        /// <summary>
        /// Mirrors IsUserEntry: without a PasswordId it matches by credential type Password or
        /// WindowsPassword, otherwise it matches by field name only.
        /// </summary>
        private bool IsPasswordEntry(ITargetApplicationField field)
        {
            if (string.IsNullOrEmpty(_storeString.PasswordId))
                return (field.CredentialType == SecureStoreCredentialType.Password ||
                        field.CredentialType == SecureStoreCredentialType.WindowsPassword);

            return field.Name.Equals(_storeString.PasswordId, StringComparison.CurrentCultureIgnoreCase);
        }
        
        /// <summary>
        /// Receives the value out of the web config
        /// </summary>
        private void GetConnectionFromWebConfig()
        {
            if (_web == null)
                throw new SPException("Unable to access any valid SharePoint web object! SPContext and given web are NULL! (L2)");

            // The web application's name is passed to OpenWebConfiguration as the IIS site name,
            // with "/" as the path.
            var siteName = _web.Site.WebApplication.Name;           

            System.Configuration.Configuration configuration = WebConfigurationManager.OpenWebConfiguration("/", siteName);
            AppSettingsSection appSettings = configuration.AppSettings;

            if (appSettings == null)
                throw new SPException(
                    "Unable to find the 'AppSettings' section in your web.config! The connectionstring has to be placed in the AppSettings section.(L2)");

            // ApplicationId serves as the appSettings key; a missing key throws instead of
            // returning null.
            if (appSettings.Settings[_storeString.ApplicationId] == null)
                throw new SPException("Unable to find the connectionstring with the key '" + _storeString.ApplicationId + "' in your web.config! (L2)");

            ConnectionString = appSettings.Settings[_storeString.ApplicationId].Value;

        }

        /// <summary>
        /// Both prefixes are tested against the lowercased input, and the Secure Store test runs
        /// last. An input that matched both prefixes would therefore end up as SecureStore. An
        /// input matching neither stays Default.
        /// </summary>
        private void SetLocation()
        {
            Location = ExternalStoreLocationType.Default;

            if (_givenString.ToLower().StartsWith(Constants.PATTERN_DATA_CONNECTIONSTRING_WEBCONFIG))
            {
                Location = ExternalStoreLocationType.WebConfig;
            }

            if (_givenString.ToLower().StartsWith(Constants.PATTERN_DATA_CONNECTIONSTRING_SECURESTORE))
            {
                Location = ExternalStoreLocationType.SecureStore;
            }            
        }

    }

}
