using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using Syrilix.SharePoint.UI.Administration.Lists.Batch;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using CultureInfo = System.Globalization.CultureInfo;
using Syrilix.SharePoint.UI.Administration.Lists.FieldMapping;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using System.Security.Cryptography;
using Microsoft.Office.SecureStoreService.Server.Administration;
using Microsoft.Office.SecureStoreService.Server;

namespace Syrilix.SharePoint.UI.Administration.Lists
{
    /// <summary>
    /// helper class
    /// </summary>
    public partial class Helpers
    {
        internal static string GetEncodedInternalNameByColumnName(string unencodedInternalFieldName)
        {
            // The Title field name is returned unchanged and skips every encoding step. The
            // comparison is ordinal and case-sensitive, so "title" is encoded like any other name.
            if (unencodedInternalFieldName.Equals(Constants.TITLE_FIELD_INTERNAL_NAME))
            {
                return unencodedInternalFieldName;
            }

            //this method does the same thing, except truncating was done in SharePoint 2007 and SharePoint2010 only
            //originaly, truncating was also done on BDLC 1.0
            //Thus, this has to be grandfathered in order to be able to maintain the historical data of any updates inside the SharePoint ItemLists
            string unEscapedName = XmlConvert.DecodeName(unencodedInternalFieldName);
            // The name is first decoded so that any existing _xHHHH_ escapes become plain
            // characters again. This keeps an already encoded name from being escaped twice.
            // EncodeNmToken then escapes characters that are not valid in an XML name token.
            string flatName = XmlConvert.EncodeNmToken(unEscapedName);
            // Some characters are still legal in an NmToken but not wanted in field names, such as
            // '-', '.', ':' and umlauts. This step escapes them as well, so it has to run after
            // EncodeNmToken.
            flatName = EncodeNonAlphaNumericalAsciiChars(flatName);
            // This runs after escaping, so the first character it inspects is the first character
            // of the already escaped name.
            flatName = EncodeShortAndNumberedNames(flatName);
            
            //truncate to 32 chars if needed; do not add sequence numbers!
            if (flatName.Length > 32)
            {
                // The legacy overload always truncates and never keeps a numeric tail, so a
                // 40-character name loses its last 8 characters even when they are digits. Names
                // already stored in lists were built this way, so changing this rule would stop
                // existing fields from matching.
                return flatName.Remove(32);
            }
            return flatName;
        }

        internal static string GetEncodedInternalNameByColumnName(string unencodedInternalFieldName, bool useAdvancedEncoding)
        {
            return GetEncodedInternalNameByColumnName(unencodedInternalFieldName, useAdvancedEncoding, false);
        }

        /// <summary>
        /// Builds the internal field name for a source column. Decoding, escaping, the optional
        /// prefix for numbered names and shortening to 32 characters are applied in that order.
        /// Title is returned unchanged.
        /// </summary>
        internal static string GetEncodedInternalNameByColumnName(string unencodedInternalFieldName, bool useAdvancedEncoding, bool appendSuffix)
        {
            if (unencodedInternalFieldName.Equals(Constants.TITLE_FIELD_INTERNAL_NAME))
            {
                return unencodedInternalFieldName;
            }

            string unEscapedName = XmlConvert.DecodeName(unencodedInternalFieldName);
            string flatName = XmlConvert.EncodeNmToken(unEscapedName);
            flatName = EncodeNonAlphaNumericalAsciiChars(flatName);            
            if (useAdvancedEncoding)
            {
                // Without advanced encoding, names that start with a digit, or names like "abc1",
                // keep their original first character.
                flatName = EncodeShortAndNumberedNames(flatName);
            }
            // When appendSuffix is true, a name longer than 32 characters whose tail beyond 32 is
            // only an integer is kept at full length. For example, a 32-character name followed by
            // "12" stays 34 characters long.
            flatName = ShortenFieldName(flatName, appendSuffix);            
            return flatName;
        }

        /// <summary>
        /// This has the same steps as the advanced encoding but never shortens the result, so the
        /// name can be longer than 32 characters.
        /// </summary>
        internal static string GetEncodedInternalNameByColumnNameForWebService(string unencodedInternalFieldName)
        {
            if (unencodedInternalFieldName.Equals(Constants.TITLE_FIELD_INTERNAL_NAME))
            {
                return unencodedInternalFieldName;
            }

            string unEscapedName = XmlConvert.DecodeName(unencodedInternalFieldName);
            string flatName = XmlConvert.EncodeNmToken(unEscapedName);
            flatName = EncodeNonAlphaNumericalAsciiChars(flatName);
            flatName = EncodeShortAndNumberedNames(flatName);
            return flatName;
        }


        private static string ShortenFieldName(string encodedInternalFieldName, bool appendSuffix)
        {
            if (encodedInternalFieldName.Length <= 32)
            {
                return encodedInternalFieldName;
            }

            if (!appendSuffix)
            {
                //simply return the normal internal name by truncating to the first 32 characters                
                return encodedInternalFieldName.Remove(32);
            }

            // Everything past character 32 is checked. If that tail parses as an int, which allows
            // a sign and surrounding spaces, the full name is returned. Any other tail is cut off.
            string truncatedInternalFieldName = encodedInternalFieldName.Substring(32).Trim();
            int number;
            if (int.TryParse(truncatedInternalFieldName, out number))
            {
                return encodedInternalFieldName;
            }
            
            return encodedInternalFieldName.Remove(32);
        }

        /// <summary>
        /// Encodes (if neccessary) a SharePoint List internal name to avoid incompatibilities with SharePoint's naming rules.
        /// </summary>
        /// <param name="unencodedName">Tha plain name as root point.</param>
        /// <returns>the n=given name, respecting the SharePoint naming rule constraints.</returns>
        /// <remarks>SharePoint column names cannot be longer than 32 chars (incl. prefix string) and cannot begin with numbers or whitespaces.</remarks>
        internal static string EncodeShortAndNumberedNames(string unencodedName)
        {
            // A name gets a prefix when it starts with a digit, or when it is one to three letters
            // followed by digits, such as "ab12". The rule is checked by FieldNameWrapper.
            bool prefixNeedsEncoding = false; //start with the assumption that no prefix needs to be placed in front of the unencoded name
            FieldNameWrapper name = new FieldNameWrapper(unencodedName);

            if (name.StartsWithDigit() || name.EndsWithDigitsAndStartsWithOneToThreeLetters())
            {
                prefixNeedsEncoding = true;
            }

            //either encodes the name with a prefix or returns the unencoded name as the valid internal column name.
            if (prefixNeedsEncoding)
            {
                //create the prefix            
                string firstChar = unencodedName.Substring(0, 1);
                char firstCharAsCharacter = char.Parse(firstChar);
                int integerAsofCharacter = firstCharAsCharacter;
                // The first character is replaced by its code as _x00hh_, so "1abc" becomes
                // "_x0031_abc". The two-digit format fits only codes below 256. Because the name
                // has already been escaped, its first character is always printable ASCII here.
                string prefix = string.Format("_x00{0:x2}_", integerAsofCharacter);
                return string.Format("{0}{1}", prefix, unencodedName.Substring(1));
            }
            return unencodedName;
        }

        /// <summary>
        /// Deserializes primary key string to string array.
        /// Tries to split on new primary key separator "|", but fallback to "-" for backwards compatibility with old configs in lists.
        /// </summary>
        /// <param name="primaryKey">Primary key as string.</param>
        /// <returns>Primary key as string array.</returns>
        public static string[] GetPrimaryKeyFieldNamesAsArray(string primaryKey)
        {
            // Splits a stored key string into trimmed column names. Null, empty or whitespace
            // input returns an empty array instead of throwing.
            Logger.LogMessage(LogCategory.WriteBack, "Helpers.GetPrimaryKeys...", TraceSeverity.Verbose);

            if (string.IsNullOrEmpty(primaryKey) || primaryKey.Trim().Equals(string.Empty))
            {
                return new string[0];
            }

            //since "-" is a valid character to use in a column name ... we have to consider using "|" for serializing primary key as string and therefore "-" for backwards compatibility with old configs
            string[] returnvalues = primaryKey.Contains(Constants.PRIMARY_KEY_SEPARATOR.ToString(CultureInfo.InvariantCulture)) ? primaryKey.Split(Constants.PRIMARY_KEY_SEPARATOR) : primaryKey.Split(Constants.PRIMARY_KEY_SEPARATOR_ALT);

            for (int i = 0; i < returnvalues.Length; i++)
            {
                // Entries are trimmed but never removed, so "a||b" yields an empty middle entry.
                returnvalues[i] = returnvalues[i].Trim();
            }

            return returnvalues;
        }

        /// <summary>
        /// Encodes non ascii characters to sharepoint compliant format _x####_
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EncodeNonAlphaNumericalAsciiChars(string value)
        {
            // Null and empty input are returned unchanged.
            if (!string.IsNullOrEmpty(value))
            {
                StringBuilder encodedValue = new StringBuilder(255);
                int iMax = value.Length;
                for (int i = 0; i < iMax; i++)
                {
                    char currentChar = value[i];
                    int asciiValue = currentChar; // Asc value

                    // A character is escaped when its UTF-16 code is 127 or higher, or when
                    // NeedsMapping flags it. For example, 'é' (233) becomes _x00e9_. The '{0:x2}'
                    // format plus the left padding always gives at least four hex digits.
                    if (asciiValue >= 127 //if it is not in ASCII character set
                        || NeedsMapping(currentChar) // or it needs some kind of conversion
                        )
                    {
                        string hexCode = string.Format("{0:x2}", asciiValue);
                        // Codes of 4096 and above already have four digits and are not padded
                        // further. Each half of a surrogate pair is escaped separately.
                        hexCode = hexCode.PadLeft(4, '0');
                        encodedValue.AppendFormat("_x{0}_", hexCode);
                    }
                    else
                    {
                        encodedValue.Append(currentChar);
                    }
                }
                return encodedValue.ToString();
            }
            return value;
        }

        /// <summary>
        /// These are ASCII punctuation characters and German letters that are escaped even when XML
        /// encoding leaves them alone. The umlauts and ß are also at or above 127, so they would be
        /// escaped by the code check anyway.
        /// </summary>
        private static bool NeedsMapping(char ch)
        {
            switch (ch)
            {
                case '#':
                case '%':
                case '&':
                case '*':
                case '-':
                case '.':
                case ':':
                case '<':
                case '>':
                case '?':
                case '\\':
                case '|':
                case '{':
                case '}':
                case '~':
                case '"':
                case 'Ä':
                case 'ä':
                case 'Ö':
                case 'ö':
                case 'Ü':
                case 'ü':
                case 'ß':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the localized resource in SharePoint current language
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetResource(string name)
        {
            // Without a SharePoint request context, the resources fall back to language 1033.
            uint language = (SPContext.Current == null) ? 1033 : SPContext.Current.Web.Language;
            return SPUtility.GetLocalizedString(Constants.RESOURCE_PREFIX + name, Constants.BDLC_RESOURCE, language);
        }

        /// <summary>
        /// Returns the localized resource
        /// </summary>
        /// <param name="name"></param>
        /// <param name="language"></param>
        /// <returns></returns>
        public static string GetResource(string name, uint language)
        {
            return SPUtility.GetLocalizedString(Constants.RESOURCE_PREFIX + name, Constants.BDLC_RESOURCE, language);
        }

        /// <summary>
        /// Checks whether a SPList contains a Field by a certain internal Fieldname
        /// </summary>
        /// <param name="listItem">SPListItem whose fields are checked</param>
        /// <param name="internalFieldName">internal name of the field to check</param>
        /// <returns>Returns true if the field exists in the SPList, otherwise false</returns>
        internal static bool SpListContainsField(SPListItem listItem, string internalFieldName)
        {
            return (SpListContainsField(listItem.Fields, internalFieldName));
        }

        /// <summary>
        /// Checks whether a SPList contains a Field by a certain internal Fieldname
        /// </summary>
        /// <param name="fields">The SPFieldCollection</param>
        /// <param name="internalFieldName">internal name of the field to check</param>
        /// <returns>Returns true if the field exists in the SPList, otherwise false</returns>
        internal static bool SpListContainsField(SPFieldCollection fields, string internalFieldName)
        {
            // The comparison trims and ignores case, and uses the current culture's lower casing
            // on both sides.
            List<string> fieldsAsLoweredStrings = new List<string>();
            foreach (SPField field in fields)
            {
                string lowercaseField = field.InternalName.Trim().ToLower();
                fieldsAsLoweredStrings.Add(lowercaseField);
            }
            return (fieldsAsLoweredStrings.Contains(internalFieldName.Trim().ToLower()));
        }

        internal static bool IsInternalSharePointField(SPList list, string fieldname)
        {
            SPField field = GetSpFieldCaseInsensitive(list, fieldname);
            return IsInternalSharePointField(field);
        }

        /// <summary>
        /// Checks whether a SPField is a Builtin/Internal SharePoint field
        /// </summary>
        /// <param name="field">The SPField-Type</param>
        /// <returns>Returns true, if the field is one that will be internally used within SharePoint, otherwise false</returns>
        internal static bool IsInternalSharePointField(SPField field)
        {
            if (field == null)
            {
                return false;
            }
            // A field counts as internal when it is hidden, read-only, in the "_hidden" group, or
            // is the attachments or content type id field. A null field is not internal.
            return (field.Hidden ||
                    field.ReadOnlyField ||
                    field.Group == "_hidden" ||
                    field.Type == SPFieldType.Attachments ||
                    field.Type == SPFieldType.ContentTypeId);
        }

        /// <summary>
        /// This overload throws FieldMappingException when no field matches. Two field names that
        /// differ only by case or surrounding spaces would make Add throw an ArgumentException.
        /// </summary>
        internal static SPField GetSpFieldCaseInsensitive(SPListItem item, string internalFieldNameToCompare)
        {
            string loweredFieldName = internalFieldNameToCompare.Trim().ToLower();

            Dictionary<string, string> fieldsAsLoweredStrings = new Dictionary<string, string>();
            foreach (SPField field in item.Fields)
            {
                fieldsAsLoweredStrings.Add(field.InternalName.Trim().ToLower(), field.InternalName);
            }

            if (!fieldsAsLoweredStrings.ContainsKey(loweredFieldName))
            {
                throw new FieldMappingException("FieldNotFound");
            }
            return item.Fields.GetFieldByInternalName(fieldsAsLoweredStrings[loweredFieldName]);
        }

        /// <summary>
        /// This overload returns null when nothing matches, and on duplicates after lowering it
        /// keeps the first field.
        /// </summary>
        internal static SPField GetSpFieldCaseInsensitive(SPList list, string internalFieldNameToCompare)
        {
            string loweredFieldName = internalFieldNameToCompare.Trim().ToLower();
            Dictionary<string, SPField> fieldsAsLoweredStrings = new Dictionary<string, SPField>();
            var fields = list.Fields;
            foreach (SPField field in fields)
            {
                if (!fieldsAsLoweredStrings.ContainsKey(field.InternalName.Trim().ToLower()))
                {
                    fieldsAsLoweredStrings.Add(field.InternalName.Trim().ToLower(), field);
                }
            }

            if (!fieldsAsLoweredStrings.ContainsKey(loweredFieldName))
            {
                return null;
            }
            return fieldsAsLoweredStrings[loweredFieldName];
        }

        internal static string ExtractDateTimeAsFormattedString(object listItemObject)
        {
            // A null value is formatted as DateTime.MinValue. Any non-DateTime value throws
            // InvalidCastException.
            var dateTime = listItemObject != null ? (DateTime)listItemObject : DateTime.MinValue;
            return dateTime.ToString(DateTimeFormatInfo.CurrentInfo);
        }

        internal static string ExtractDoubleAsFormattedString(SPListItem spListItem, SPField field)
        {
            var objectToConvert = spListItem[field.Id];
            // The cast assumes the field is a number field. No-decimal fields are rounded to Int32
            // with invariant formatting, and a null value gives "0". Other values are formatted as
            // doubles using the current culture, and null gives NaN.
            if (((SPFieldNumber)field).DisplayFormat.Equals(SPNumberFormatTypes.NoDecimal))
            {
                return Convert.ToInt32(objectToConvert).ToString(CultureInfo.InvariantCulture);
            }
            var result = objectToConvert != null ? (double)objectToConvert : double.NaN;
            return result.ToString(NumberFormatInfo.CurrentInfo);
        }

        /// <summary>
        /// Return a list of installed DBProvider Factories
        /// </summary>
        /// <returns>
        /// Collection of DbProviders, visible in the UI (Requires the nessecary 'Identity'Security Group privileges)
        /// </returns>        
        public static List<ListItem> GetFacoryProviders()
        {
            var factories = DbProviderFactories.GetFactoryClasses();
            // Column 1 of the factory table is the display name and column 2 is the invariant
            // name. One provider is hidden, and OleDb is preselected when it is present.
            var items = factories.Rows.Cast<DataRow>()
                .Where(row => !(row[2].ToString().Equals("Syrilix.FileSystem.Provider", StringComparison.InvariantCultureIgnoreCase)))
                .Select(row => new
                {
                    row,
                    isDefault = (row[2].ToString().Equals("System.Data.OleDb", StringComparison.InvariantCultureIgnoreCase))
                })
                .Select(e => new ListItem(e.row[1].ToString(), e.row[2].ToString(), true) { Selected = e.isDefault })
                .ToList();

            // The list provider is not registered as a DbProviderFactory, so it is always appended
            // last by hand.
            ListItem sharepointListConnector = new ListItem() { Text = Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_NAME, Value = Constants.BDLC_PROVIDERS_SHAREPOINTLISTPROVIDER_VALUE };

            items.Add(sharepointListConnector);

            return items;
        }

        internal static string StripFieldNameForCompare(object fieldName)
        {
            if (fieldName == null)
            {
                return string.Empty;
            }
            string stringName = fieldName.ToString();
            stringName = stringName.Trim().ToLower();
            // The prefix test is case-sensitive and runs after lower casing, so it only matches a
            // prefix written in lower case.
            if (stringName.StartsWith(Constants.INTERNAL_NAME_PREFIX))
            {
                stringName = stringName.Remove(0, Constants.INTERNAL_NAME_PREFIX.Length);
            }
            return stringName;
        }

        internal static void AssociatePrimaryKey(DataTable databaseTable, string[] primaryKeys)
        {
            try
            {
                var keysAsData = new DataColumn[primaryKeys.Length];
                for (int j = 0; j < primaryKeys.Length; j++)
                {
                    // A column that does not exist gives null. The resulting failure, like any
                    // other, is logged and rethrown with a localized message.
                    keysAsData[j] = databaseTable.Columns[primaryKeys[j]];
                }
                // Case sensitivity must be on before the key is set, so that key values differing
                // only in case, such as "title" and "TITLE", are not treated as duplicates.
                databaseTable.CaseSensitive = true; //title -> TITLE
                databaseTable.PrimaryKey = keysAsData;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Internal, "Error in Helper.AssociatePrimaryKey " + ExceptionMessage.GetUserFriendly(ex), ex);
                throw new Exception(GetResource("ufm_006"), ex);
            }
        }

        internal static string GetInternalFieldNameByDbColumnName(string dbColumnName)
        {
            return GetEncodedInternalNameByColumnName(dbColumnName, true);
        }
        
        /// <summary>
        /// Fetches the SP field type by the name of the column that comes from the data source
        /// </summary>
        /// <param name="list">The SharePoint list in use</param>
        /// <param name="dbColumnName">The name of the field from the DB</param>
        /// <param name="fields">a pre-made dictionary of field internal names and field types. It avoids the constant querying of the SharePoint list.</param>        
        /// <param name="internalName">returns what the internal field name is</param>        
        /// <param name="isLayer2Provider">passed on as the suffix option when shortening the internal name</param>
        /// <returns></returns>
        internal static SPFieldType GetInternalFieldTypeByDbColumnName(SPList list, string dbColumnName, IDictionary<string,SPFieldType> fields, out string internalName, bool isLayer2Provider)
        {
            // The isInternal check uses the raw column name, not the encoded one. A match adds the
            // field prefix before the lookup.
            var encodename = GetEncodedInternalNameByColumnName(dbColumnName, true, isLayer2Provider);
            if (IsInternalSharePointField(list, dbColumnName))
            {
                encodename = Constants.FIELD_INTERNAL_NAME_PREFIX + encodename;
            }

            var fieldType = SPFieldType.Invalid;

            // An exact key match returns that type and the encoded name. Otherwise the first key
            // that BdlcColumn.Compare accepts is used. When there is no match, the type is Invalid
            // and the encoded name is returned.
            if (!fields.TryGetValue(encodename, out fieldType))
            {
                foreach (var f in fields)
                {
                    if (BdlcColumn.Compare(f.Key, encodename))
                    {
                        internalName = f.Key;
                        return f.Value;
                    }
                }
            }

            internalName = encodename;
            return fieldType;
        }

        /// <summary>
        /// Returns a BDLCField from a SharePoint ListItem by its fieldname.
        /// </summary>
        /// <param name="item">SPListItem to retreive field from</param>
        /// <param name="fieldName">The name of the field</param>
        /// <param name="culture">The culture of the field to be retreived</param>
        /// <returns>A BDLCField corresponding to the underlying SPField</returns>
        internal static BDLCField GetBDLCFieldByListItemField(SPListItem item, string fieldName, int culture)
        {
            SPField currentField = item.Fields.GetFieldByInternalName(fieldName);
            switch (currentField.Type)
            {
                case SPFieldType.Boolean:
                    return new BDLCBoolean(item[fieldName]);
                case SPFieldType.Integer:
                case SPFieldType.Number:
                    // No-decimal numbers are read as int first. On OverflowException they fall
                    // back to a big integer, so values beyond the Int32 range still map.
                    if (((SPFieldNumber)currentField).DisplayFormat.Equals(SPNumberFormatTypes.NoDecimal))
                    {
                        try
                        {
                            return new BDLCInt(item[fieldName], new CultureInfo(culture));
                        }
                        catch (OverflowException)
                        {
                            return new BDLCBigInt(item[fieldName], new CultureInfo(culture));
                        }
                    }
                    else
                    {
                        return new BDLCDouble(item[fieldName], new CultureInfo(culture));
                    }
                case SPFieldType.DateTime:
                    return new BDLCDateTime(item[fieldName], new CultureInfo(culture));
                default:
                    return new BDLCString(item[fieldName]);
            }
        }

        /// <summary>
        /// Get the key by its SPListItem, with each value wrapped as BDLCField
        /// </summary>
        /// <param name="item">SPListItem</param>
        /// <param name="primaryKeys">List if all primary keys</param>
        /// <param name="language">The language used as culture and to retrieve exception messages from</param>
        /// <returns>Returns the value of the key as object array</returns>
        internal static object[] GetPrimaryKeyValueFromSpListItem(SPListItem item, string[] primaryKeys, uint language)
        {
            object[] returnvalues = new object[primaryKeys.Length];

            // This is a nested scan over every field and every key, so the cost grows with fields
            // times keys. A key with no matching field leaves a null entry in the result.
            foreach (SPField field in item.Fields)
            {
                string internalFieldName = field.InternalName;
                for (int j = 0; j < primaryKeys.Length; j++)
                {
                    string encodedInternalKey = GetInternalFieldNameByDbColumnName(primaryKeys[j]);
                    string prefixedEncodedInternalKey = Constants.INTERNAL_NAME_PREFIX + encodedInternalKey;
                    // The check passes the encoded name to IsInternalSharePointField, whereas
                    // GetInternalFieldTypeByDbColumnName passes the raw column name. Both the
                    // plain and the prefixed forms are then compared, ignoring case.
                    if (IsInternalSharePointField(item.ParentList, encodedInternalKey))
                    {
                        encodedInternalKey = prefixedEncodedInternalKey;
                    }

                    if (encodedInternalKey.Equals(internalFieldName, StringComparison.InvariantCultureIgnoreCase) ||
                        prefixedEncodedInternalKey.Equals(internalFieldName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        BDLCField keyField = GetBDLCFieldByListItemField(item, internalFieldName, (int)language);
                        // A key whose formatted value is empty counts as missing and throws
                        // SPException with a localized message.
                        if (keyField.ToString() == string.Empty)
                        {
                            throw new SPException(GetResource(Constants.ERROR_PRIMARY_KEY_DOESNT_EXIST, language));
                        }
                        returnvalues[j] = keyField;
                    }
                }
            }
            return returnvalues;
        }

        /// <summary>
        /// Returns the pre-mapped BDLCColumns by its SharePoint representatives
        /// </summary>
        /// <param name="listItem">The SharePoint item to extract the values from</param>
        /// <param name="columns">List of columns to use for mapping</param>
        /// <param name="primaryKeys">List of primary keys as the name of the data column</param>
        /// <returns></returns>
        internal static object[] GetPrimaryKeyValuesFromSharePoint(SPListItem listItem, List<BdlcColumn> columns, string[] primaryKeys)
        {
            Logger.LogMessage(
                LogCategory.WriteBack,
                "Helper.GetPrimaryKeyValuesFromSharePoint...",
                TraceSeverity.Verbose);

            object[] returnvalues = new object[primaryKeys.Length];

            foreach (BdlcColumn bdlcColumn in columns) {
                for (int j = 0; j < primaryKeys.Length; j++) {
                    // A key is matched by its source column name, ignoring case. A key with no
                    // mapped column stays null in the result array.
                    if (primaryKeys[j].Equals(bdlcColumn.SourceDataColumn.ColumnName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (listItem[bdlcColumn.InternalName] == null)
                        {
                            throw new SPException(GetResource(Constants.ERROR_PRIMARY_KEY_DOESNT_EXIST, listItem.Web.Language));
                        }
                        returnvalues[j] = listItem[bdlcColumn.InternalName];
                    }
                }
            }
            return returnvalues;
        }

        /// <summary>
        /// Get the key by its SPListItem only!
        /// Do NOT use this if BdlcColumn field is also available!!!
        /// </summary>
        /// <param name="item">SPListItem</param>
        /// <param name="primaryKeys">List if all primary keys</param>
        /// <param name="language">The language to retrieve exception messages from</param>
        /// <returns>Returns the value of the key as object array</returns>
        internal static object[] GetPrimaryKeyValueFromSpListItemForSync(SPListItem item, string[] primaryKeys, uint language)
        {
            Logger.LogMessage(
                LogCategory.WriteBack,
                "Helper.GetPrimaryKeyValueFromSPListItemForSync...",
                TraceSeverity.Verbose);
            try
            {
                object[] returnvalues = new object[primaryKeys.Length];
                
                //check all fields and try to find the valid key field of the out/download ds
                foreach (SPField field in item.Fields)
                {
                    string internalFieldName = field.InternalName;    
                    for (int j = 0; j < primaryKeys.Length; j++)
                    {
                        //decode dataname
                        string encodedInternalKey = GetInternalFieldNameByDbColumnName(primaryKeys[j]);                        
                        string prefixedEncodedInternalKey = Constants.INTERNAL_NAME_PREFIX + encodedInternalKey;
                        //prefix it again
                        //could be builtin field
                        if (Helpers.IsInternalSharePointField(item.ParentList, encodedInternalKey))
                        {
                            encodedInternalKey = prefixedEncodedInternalKey;
                        }

                        //check if the decoded key equals the internalized key
                        if (encodedInternalKey.Equals( internalFieldName, StringComparison.InvariantCultureIgnoreCase) ||
                            prefixedEncodedInternalKey.Equals(internalFieldName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Raw values are returned, not BDLCField wrappers. Every failure,
                            // including the missing-key SPException, is logged and rewrapped as a
                            // plain Exception.
                            if (item[internalFieldName] == null)
                            {
                                throw new SPException(GetResource(Constants.ERROR_PRIMARY_KEY_DOESNT_EXIST, language));
                            }
                            returnvalues[j] = item[internalFieldName];
                        }
                    }
                }
                return returnvalues;
            }
            catch (Exception ex)
            {
                Logger.LogError(
                    LogCategory.Internal,
                    "Error in Helper.GetPrimaryKeyValueFromSPListItemForSync " + ExceptionMessage.GetUserFriendly(ex), ex);
                throw new Exception("(L2) Unable to retrieve PrimaryKey values from ListItem", ex);
            }
        }

        /// <summary>
        /// Returns a dictionary between column internal names and their real types in SharePoint
        /// </summary>
        /// <param name="list">SharePoint List</param>
        /// <returns>List of internal column names and their real types</returns>
        internal static Dictionary<string, SPFieldType> GetFieldNamesAndTypes(SPList list)
        {
            Logger.LogMessage(LogCategory.Debug, "Helpers.GetFieldTypes()...");
            Dictionary<string, SPFieldType> fields = new Dictionary<string, SPFieldType>();
            foreach (SPField field in list.Fields)
            {
                // Duplicate internal names would throw here, because Add does not allow repeated
                // keys.
                fields.Add(field.InternalName, field.Type);
            }

            return fields;
        }
        
        /// <summary>
        /// Returns the pre-mapped BDLCColumns by the given DataColumnCollection
        /// </summary>
        internal static List<BdlcColumn> GetColumns(SPList list, DataColumnCollection dbDataColumns, IDictionary<string,SPFieldType> fields, bool isLayer2Provider)
        {
            Logger.LogMessage(LogCategory.Debug, "Helpers.GetColumns()...");
            List<BdlcColumn> columns = new List<BdlcColumn>();

            foreach (DataColumn dColumn in dbDataColumns)
            {
                string fieldName;
                SPFieldType fieldType = GetInternalFieldTypeByDbColumnName(list, dColumn.ColumnName, fields, out fieldName, isLayer2Provider);
                SPField sharepointField = Helpers.GetSpFieldCaseInsensitive(list, fieldName);
                // A column is mapped only when its field exists, its type is not Error and it is
                // not an internal SharePoint field. Source columns that fail these checks are
                // skipped silently.
                if (sharepointField != null && fieldType != SPFieldType.Error && !Helpers.IsInternalSharePointField(sharepointField)) // don't map non existing columns, error typed fields or internal sharepoint fields
                {
                    BdlcColumn newColumn = new BdlcColumn(fieldName, dColumn, fieldType, sharepointField);

                    // now when we determine what kind if Field it is we need to make sure 
                    // it isn't one Sharepoint usees internally, such as and "OutOfsync" field
                    // and that one would probably cause problems if the user mapped it and tried changing
                    // it in the origianl SharePoint GUI since it would be modified on an outer job execution.
                    columns.Add(newColumn);
                }
            }
            return columns;
        }


        /// <summary>
        /// Returns a dictionary of all corresponding SPFields for the a given list of bdcl columns
        /// </summary>
        internal static Dictionary<string, SPField> GetFields(SPList list, List<BdlcColumn> columns)
        {
            var fields = new Dictionary<string, SPField>();
            foreach (var column in columns)
            {
                SPField newField = GetSpFieldCaseInsensitive(list, column.InternalName);
                // GetSpFieldCaseInsensitive can return null, so the dictionary may hold null
                // values. A repeated InternalName throws.
                fields.Add(column.InternalName, newField);
            }
            return fields;
        }

        internal static string BuildEmailText(BdlcConfigurationListItem item, string error)
        {
            var pattern = !string.IsNullOrEmpty(item.EmailBody) ? item.EmailBody : GetResource(Constants.PATTERN_ERROR_EMAILBODY);
            // The placeholders are replaced in order: list name, link, then error. If the list
            // name contains the link or error placeholder, that text is replaced as well.
            var returnvalue = pattern.Replace(Constants.PLACEHOLDER_ERROR_LISTNAME, item.LinkToList != null ? item.LinkToList.Description : item.ListId);
            returnvalue = returnvalue.Replace(Constants.PLACEHOLDER_ERROR_LISTLINK, item.LinkToList != null ? item.LinkToList.Url : string.Empty);
            returnvalue = returnvalue.Replace(Constants.PLACEHOLDER_ERROR_MESSAGE, error);
            return returnvalue;
        }

        internal static string BuildEmailSubject(BdlcConfigurationListItem item)
        {
            var pattern = !string.IsNullOrEmpty(item.EmailSubject) ? item.EmailSubject : GetResource(Constants.PATTERN_ERROR_EMAILSUBJECT);
            return pattern.Replace(Constants.PLACEHOLDER_ERROR_LISTNAME, item.LinkToList != null ? item.LinkToList.Description : item.ListId);
        }

        internal static bool SendEmail(SPWeb web, BdlcConfigurationListItem item, string error)
        {
            try
            {
                // the email feature is NOT configured
                if (string.IsNullOrEmpty(item.EmailAddress) || (item.MaxEmailsPerError <= item.EmailsPerErrorCounter))
                {
                    return false;
                }
                var subject = BuildEmailSubject(item);
                var body = BuildEmailText(item, error);
                // The message is sent as HTML. Send failures and exceptions return false and never
                // propagate.
                var mailSent = Microsoft.SharePoint.Utilities.SPUtility.SendEmail(web, true, true, item.EmailAddress, subject, body);

                Logger.LogMessage(LogCategory.Internal, !mailSent ? "Unable to send error notification" : "Error notification sent");
                return mailSent;
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Internal, "Unable to send error notification through SharePoint email service.", TraceSeverity.Unexpected, ex);
                return false;
            }
        }

        internal static bool ContainsBdlcPagesInHttpContext(HttpContext context)
        {
            if (context != null)
            {
                string path = context.Request.Url.ToString();
                Logger.LogMessage(LogCategory.WriteBack, string.Format("HttpContext Path: {0}", path), TraceSeverity.Verbose);
                return (path.ToLower().Contains("bdlcupdate.aspx") || (path.ToLower().Contains("businessdatalistconnector.aspx")));
            }
            // With no HTTP context, the method returns true, so code running outside a request
            // behaves as if it were on one of the connector's pages.
            return true;
        }

        /// <summary>
        /// Returns only changed properties of an SPListItem as Hashtable
        /// </summary>
        internal static Hashtable GetChangedProperties(List<BdlcColumn> columns, SPListItem item, SPItemEventDataCollection afterproperties)
        {
            Hashtable newProperties = new Hashtable();

            foreach (var column in columns)
            {
                try
                {
                    // get the raw-value first
                    var value = afterproperties[column.InternalName];
                    // A null after-value means the column was not part of the edit, so it is
                    // skipped rather than cleared.
                    if (value == null)
                    {
                        Logger.LogMessage(LogCategory.WriteBack, string.Format("Helpers.GetChangedProperties: Value is null for column {0}.", column.InternalName), TraceSeverity.Verbose);
                        continue;
                    }

                    // then get the type we need first.
                    var type = value is string && (string)value == string.Empty ? typeof(string) : column.SourceDataColumn.DataType;

                    // get the sp field by its internal name
                    var spField = GetSpFieldCaseInsensitive(item, column.InternalName);

                    // get the lookup value
                    value = GetCommonLookupStringFromHashedId(value, item, spField, type);

                    // prepare the field, so we are able to use our object methods
                    var newValue = BDLCField.Create(type, value, item.Web.Locale, spField.Type);

                    // check if values are differing.
                    if (newValue is BDLCDateTime)
                    {
                        ((BDLCDateTime)newValue).AsAdjustedUtcValue(value);
                    }

                    // Only values that differ from the current item value are added, keyed by
                    // internal name as strings. An error in one column is logged and fails the whole
                    // write-back, so no partial row reaches the source.
                    if (newValue.IsEqualTo(spField, item))
                    {
                        Logger.LogMessage(LogCategory.WriteBack, string.Format("Helpers.GetChangedProperties: Value is EQUAL for column {0}: Old value is <{1}>, new value is <{2}>", column.InternalName,
                            item[spField.Id], newValue), TraceSeverity.Verbose);
                        continue;
                    }
                    else
                    {
                        Logger.LogMessage(LogCategory.WriteBack, string.Format("Helpers.GetChangedProperties: Value is CHANGED for column {0}: Old value is <{1}>, new value is <{2}>", column.InternalName,
                            item[spField.Id], newValue), TraceSeverity.Verbose);
                    }

                    // add the value to our list.
                    newProperties.Add(column.InternalName, newValue.ToString());
                }
                catch (FieldMappingException e)
                {
                    Logger.LogError(LogCategory.WriteBack, "Error in Helpers.GetChangedProperties FieldMappingException:" + ExceptionMessage.GetUserFriendly(e), e);
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.LogError(LogCategory.WriteBack, "Error in Helpers.GetChangedProperties " + ExceptionMessage.GetUserFriendly(ex), ex);
                    throw;
                }
            }
            return newProperties;
        }

        /// <summary>
        /// Brings the after-property value of a single lookup field, given as the id alone ("5"),
        /// as a hashed id ("5;#") or as "5;#Berlin", into the common lookup string "5;#Berlin"
        /// that the item itself holds; a numeric source column gets the id alone. The missing
        /// text is read from the lookup list that the field's schema names. Other fields and
        /// values that do not start with an id pass unchanged.
        /// </summary>
        internal static object GetCommonLookupStringFromHashedId(object value, SPListItem item, SPField field, Type type)
        {
            var text = value as string;
            // A multi lookup ("1;#;#2;#") holds more than one id and is left as it is.
            if (field.Type != SPFieldType.Lookup || string.IsNullOrEmpty(text) || text.Split(new[] { ";#" }, StringSplitOptions.None).Length > 2)
                return value;

            var lookupValue = new DataConversion.BdlcLookupValue(text);
            if (lookupValue.LookupId == -1)
                return value;

            if (type != typeof(string))
                return lookupValue.LookupId;

            if (string.IsNullOrEmpty(lookupValue.LookupValue))
            {
                XmlDocument fieldXml = new XmlDocument();
                fieldXml.XmlResolver = null;
                fieldXml.LoadXml(field.SchemaXml);
                string lookupListId = fieldXml.FirstChild.Attributes["LookupList"].Value;
                XmlAttribute showField = fieldXml.FirstChild.Attributes["ShowField"];

                SPListItem lookupItem = item.Web.Lists[new Guid(lookupListId)].GetItemById(lookupValue.LookupId);
                lookupValue.LookupValue = Convert.ToString(lookupItem[showField != null ? showField.Value : Constants.TITLE_FIELD_INTERNAL_NAME]);
            }

            return lookupValue.LookupId + ";#" + lookupValue.LookupValue;
        }

        /// <summary>
        /// Smart stripping of outer div tags for HTML content
        /// </summary>
        /// <param name="value">Expressional text</param>
        /// <returns>Either the original text or stripped from outer div tags</returns>
        public static string StripOuterDivTag(string value)
        {
            if (value.StartsWith("<div class=\"externalclass"))
            {
                // The last closing div is removed first, then everything up to the first '>'. If
                // the prefix is present but there is no closing div, LastIndexOf returns -1 and
                // Remove throws.
                value = value.Remove(value.LastIndexOf("</div>", StringComparison.Ordinal));
                value = value.Remove(0, value.IndexOf(">", StringComparison.Ordinal) + 1);
            }
            return value;
        }

        /// <summary>
        /// QUICK'N'DIRTY HTML DIFFERENTIATOR WITHOUT INTELLIGENCE
        /// </summary>
        /// <param name="value">The value to lower the tags of and strip blanks from</param>
        /// <returns></returns>
        public static string LowerHtmlTagsAndRemoveBlanks(string value)
        {
            // Each tag is lower-cased, and all spaces in the whole string are removed, including
            // spaces in text. The result is meant only for comparison. A string with no tags keeps
            // its spaces.
            Regex r = new Regex("\\<[^\\<\\>]*\\>");

            MatchCollection matches = r.Matches(value);

            // Go through matches and lower them
            foreach (Match match in matches)
            {
                value = value.Replace(match.Value, match.Value.ToLower());
            }
            // Omit blank spaces once every tag is lowered
            if (matches.Count > 0)
                value = value.Replace(" ", string.Empty);
            return value;
        }


        public static string GetStringFromSecureString(SecureString source)
        {
            // The BSTR holds the plain text in unmanaged memory, so it is freed in finally even
            // when the conversion throws.
            IntPtr bstr = Marshal.SecureStringToBSTR(source);
            try
            {
                return Marshal.PtrToStringBSTR(bstr);
            }
            finally
            {
                Marshal.FreeBSTR(bstr);
            }
        }
    }
}
