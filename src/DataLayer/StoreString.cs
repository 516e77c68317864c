/*
 * Parses a store reference string into the identifiers the data layer uses to look up credentials
 * and connections. The constructor sets ConnectionId to its default and parses at once, so the
 * four properties are filled as soon as the object exists. ConnectionId keeps "connection" unless
 * the string names another one. For a WebConfig location only the application id after the first
 * ':' is taken. Otherwise a fixed prefix is stripped, and the rest is read either as a plain
 * application id or as ';'-separated key=value pairs.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    /// <summary>
    /// Helper class for easy access to connectionstring vars
    /// </summary>
    class StoreString
    {
        #region Definition of identification Strings

        //Strings for name of vars in WebConfig
        private const string UserIdPattern = "userid";
        private const string PasswordIdPattern = "passwordid";
        private const string ConnectionIdPattern = "connectionid";
        private const string StoreApplicationIdPattern = "applicationid";

        //Strings for name of vars in Secure Store
        private const string SecureStoreUserIdPattern = "user";
        private const string SecureStorePasswordIdPattern = "password";
        private const string SecureStoreConnectionIdPattern = "connection";
        private const string SecureStoreApplicationIdPattern = "id";

        //Strings for name of vars in External Store
        private const string WebApplicationIdPattern = ":";
        /// <summary>
        /// Default for ConnectionId, set before parsing so that it survives when no connection key
        /// appears in the string.
        /// </summary>
        private const string DefaultConnectionId = "connection";

        #endregion

        /// <summary>
        /// ConnectionString Var
        /// </summary>
        public string ConnectionId { get; set; }
        /// <summary>
        /// UserID Var
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// PasswordID Var
        /// </summary>
        public string PasswordId { get; set; }
        /// <summary>
        /// ApplicationID Var
        /// </summary>
        public string ApplicationId { get; set; }

        private readonly string _givenString;
        private readonly ExternalStoreLocationType _location;
        private char _separator = ';';
        private char _valueSeparator = '=';

        public StoreString(string value, ExternalStoreLocationType location)
        {
            _givenString = value;
            _location = location;
            //prepare defaults
            ConnectionId = DefaultConnectionId;

            // start data extraction
            SplitConnectionString();
        }

        //Splits ConnectionString for easy access on IDs
        private void SplitConnectionString()
        {
            if (_location == ExternalStoreLocationType.WebConfig)
            {
                // Everything after the first ':' becomes the application id, so "site:app1" gives
                // "app1". With no ':' IndexOf returns -1, +1 makes it 0, and the whole string is
                // used. UserId, PasswordId and ConnectionId are not touched on this path.
                ApplicationId = _givenString.Substring(_givenString.IndexOf(WebApplicationIdPattern) + 1);
                return;
            }

            string[] elements;
            string variablename, variablevalue;

            // Assumes the string begins with the secure-store prefix and drops exactly that many
            // characters without checking them. A string shorter than the prefix makes Remove
            // throw ArgumentOutOfRangeException.
            string valueWithoutPrefix = _givenString.Remove(0, Constants.PATTERN_DATA_CONNECTIONSTRING_SECURESTORE.Length);

            // If there are no ; neither =, we have to assume the value is the plain application id
            bool hasSeparator = valueWithoutPrefix.Contains(_separator);
            bool hasValueSeperator = valueWithoutPrefix.Contains(_valueSeparator);
            if (!hasSeparator && !hasValueSeperator)
            {
                ApplicationId = valueWithoutPrefix;
                return;
            }

            IEnumerable<string> connectionStringElements = valueWithoutPrefix.Split(_separator);
            foreach (string connectionStringElement in connectionStringElements)
            {
                elements = connectionStringElement.Split(_valueSeparator);
                // Pieces without '=' are skipped, including the empty piece left by a trailing
                // ';'.
                if (elements.Length <= 1)
                {
                    continue;
                }

                // Keys are lower-cased and trimmed, so " User " matches "user"; values are only
                // trimmed, and anything after a second '=' in a piece is dropped. For example,
                // "User=abc; Password = pw;id=app1" gives UserId "abc", PasswordId "pw" and
                // ApplicationId "app1", while ConnectionId stays "connection".
                variablename = elements[0].ToLower().Trim();
                variablevalue = elements[1].Trim();

                // Each property accepts two spellings of its key, and unknown keys are ignored. If
                // a key repeats, the later pair overwrites the earlier value.
                switch (variablename)
                {
                    case UserIdPattern:
                    case SecureStoreUserIdPattern:
                        UserId = variablevalue;
                        break;
                    case PasswordIdPattern:
                    case SecureStorePasswordIdPattern:
                        PasswordId = variablevalue;
                        break;
                    case ConnectionIdPattern:
                    case SecureStoreConnectionIdPattern:
                        ConnectionId = variablevalue;
                        break;
                    case StoreApplicationIdPattern:
                    case SecureStoreApplicationIdPattern:
                        ApplicationId = variablevalue;
                        break;
                }
            }
        }
    }
}
