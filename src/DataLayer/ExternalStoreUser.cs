/*
 * Holds the login, password and user type for an external data source, and for Windows users
 * splits a backslash-separated login into Domain and Name. The four constructors differ only in
 * whether a password is given and whether the type is passed directly or mapped from a Secure
 * Store credential type. Each constructor ends by calling GetNameAndDomainFromLogin, so a Windows
 * user without a domain part cannot be constructed.
 */
using System;
using Microsoft.BusinessData.Infrastructure.SecureStore;



namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    /// <summary>
    /// Management class for store user. Stores info about type, name, domain and so on
    /// </summary>
    internal class ExternalStoreUser
    {

        /// <summary>
        /// Set only for Windows users; for other types Name and Domain stay null.
        /// </summary>
        public string Name { get; set; }

        public string LoginName { get; set; }

        public string Domain { get; set; }

        public string Password { get; set; }

        public ExternalStoreUserType UserType { get; set; }

        /// <summary>
        /// base ctor for users
        /// </summary>
        public ExternalStoreUser(string name, ExternalStoreUserType userType)
        {
            LoginName = name;
            UserType = userType;

            GetNameAndDomainFromLogin();
        }


        /// <summary>
        /// base ctor for users with password
        /// </summary>
        public ExternalStoreUser(string name, string password, ExternalStoreUserType userType)
        {
            LoginName = name;
            Password = password;
            UserType = userType;

            GetNameAndDomainFromLogin();
        }

        /// <summary>
        /// ctor for secure store user
        /// </summary>
        public ExternalStoreUser(string name, SecureStoreCredentialType secureStoreCredentialType)
        {
            // Only UserName and WindowsUserName map to a user type; any other credential type,
            // such as a password, throws.
            LoginName = name;

            switch (secureStoreCredentialType)
            {
                case SecureStoreCredentialType.UserName:
                    UserType = ExternalStoreUserType.User;
                    break;
                case SecureStoreCredentialType.WindowsUserName:
                    UserType = ExternalStoreUserType.WindowsUser;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("secureStoreCredentialType");
            }

            GetNameAndDomainFromLogin();
        }

        /// <summary>
        /// ctor for secure store user
        /// </summary>
        public ExternalStoreUser(string name, string password, SecureStoreCredentialType secureStoreCredentialType)
        {
            LoginName = name;
            Password = password;

            switch (secureStoreCredentialType)
            {
                case SecureStoreCredentialType.UserName:
                    UserType = ExternalStoreUserType.User;
                    break;

                case SecureStoreCredentialType.WindowsUserName:
                    UserType = ExternalStoreUserType.WindowsUser;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("secureStoreCredentialType");
            }

            GetNameAndDomainFromLogin();
        }


        private void GetNameAndDomainFromLogin()
        {
            if (UserType != ExternalStoreUserType.WindowsUser)
                return;

            const char separator = '\\';

            var loginParts = LoginName.Split(separator);

            if (loginParts.Length < 2)
                throw new ArgumentException("Unable to retrieve domain from username. Please make sure you are providing the full loginname (e.g. domain\\username) when using WindowsUser! (L2)");

            Name = loginParts[1];
            Domain = loginParts[0];
        }
    }
}
