using System;
using System.Globalization;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes
{
    /// <summary>
    /// Wraps source data as text and carries the target field type, which decides the length limit
    /// and which comparison is used.
    /// </summary>
    internal class BDLCString : BDLCField
    {
        #region Properties

        /// <summary>
        /// Gets the Db value that this instance represents
        /// </summary>
        /// <value>
        /// The Db value that this instance represents
        /// </value>
        public string DbValue
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        /// <value>
        /// The type of the field.
        /// </value>
        public SPFieldType FieldType
        {
            get { return _fieldType; }
        }
        #endregion

        #region Members
        /// <summary>
        /// Holds the value that this instance represents
        /// </summary>
        private readonly string _value = string.Empty;
        private SPFieldType _fieldType = SPFieldType.Text;

        #endregion

        #region Constructor

        public BDLCString(object value)
        {
            if (value != DBNull.Value)
            {
                _value = Convert.ToString(value);
            }
        }
        #endregion

        /// <param name="internalFieldName">Internal name of the field.</param>
        public override string GetBatchSetVarNode(string internalFieldName)
        {
            // An empty source string clears the field rather than writing an empty encoded value.
            if (DbValue == string.Empty)
            {
                return string.Format(SET_VAR_FORMAT, internalFieldName, string.Empty);
            }

            string strValue = DbValue;
            // Only Note fields may go past MAX_LENGTH; other types are cut to that length.
            if (_fieldType != SPFieldType.Note && _value.Length > Constants.MAX_LENGTH)
            {
                strValue = _value.Substring(0, Constants.MAX_LENGTH);
            }
            
            // Encode HTML
            strValue = SPHttpUtility.HtmlEncode(strValue);
            
            // With all chars still left out Space is marked off. 
            // We use this hack for this instead (The whitespace is rendered using HtmlEncode).
            if (strValue.Trim() == string.Empty)
            {
                strValue = strValue.Replace(" ", "&#32;");
            }

            return string.Format(SET_VAR_FORMAT, internalFieldName, strValue);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return _value;
        }

        public override void EnforceTypeChange()
        {
            // Switches to Note so that GetBatchSetVarNode no longer limits the length.
            _fieldType = SPFieldType.Note;
        }

        public override bool IsEqualTo(SPField field, SPListItem item)
        {
            object rawValue = item[field.Id];

            if (AtLeastOneValueIsNullOrEmpty(rawValue))
                return CompareNullOrEmpty(rawValue);

            // Covers both a string item value and a boxed value that equals the string, before any
            // type-specific parsing.
            if (DbValue == (rawValue as string) || DbValue.Equals(rawValue))
                return true;

            // Key-Value Lookup Column
            if (field.Type == SPFieldType.Invalid && field.FieldRenderingControl.GetType().FullName.Equals(Constants.CONST_KVLC_TYPENAME))
            {
                return CompareKeyLookupValue(field, item);
            }

            switch (field.Type)
            {
                case SPFieldType.Text:
                    return CompareText(rawValue);
                case SPFieldType.Number:
                    return CompareNumber(field, rawValue);
                case SPFieldType.Note:

                    return CompareNote(field, rawValue);
                case SPFieldType.DateTime:
                    return CompareDateTime(field, rawValue);
                case SPFieldType.Choice:
                    return CompareChoice(field, rawValue);
                case SPFieldType.Lookup:
                    return CompareLookup(rawValue);
                case SPFieldType.Boolean:
                    return CompareBoolean(field, rawValue);
                case SPFieldType.Currency:
                    return CompareCurrency(field, rawValue);
                case SPFieldType.URL:
                    return CompareURL(rawValue);
                case SPFieldType.User: 
                    return CompareUser(field, item, rawValue);
                default: // on any other field types, we should still be able to compare the value as text
                    return (rawValue.ToString() == DbValue);
            }
        }

        #region Compare Methods
        private bool AtLeastOneValueIsNullOrEmpty(object rawValue)
        {
            return (rawValue == null || DbValue == null);
        }

        private bool CompareNullOrEmpty(object rawValue)
        {
            // An empty source string counts as equal to any empty item value.
            return (DbValue.Equals(string.Empty) || DbValue.Equals(rawValue));
        }

        private bool CompareChoice(SPField field, object rawValue)
        {
            SPFieldChoice fieldAsChoice = field as SPFieldChoice;

            // if it couldn't convert the type to SPFieldChoice so no check here
            if (fieldAsChoice == null)
                return false;

            string strValue = Convert.ToString(rawValue);
            return strValue.Equals(DbValue);
        }

        private bool CompareUser(SPField field, SPListItem listItem, object rawValue)
        {
            if (rawValue is SPFieldUserValueCollection)
                return CompareMultiUser(rawValue, listItem.Web);

            BdlcLookupValue currentValue = new BdlcLookupValue(rawValue.ToString());
            BdlcLookupValue dbValue = new BdlcLookupValue(DbValue);

            // This resolves both values to site users, which may add them to the site through
            // EnsureUser. It is tried before the text forms below.
            if (TryEnsureUsers(field, listItem, rawValue))
                return true;

            // check against loopupId for the value not to break ODT-902
            if (currentValue.LookupValue.Equals(DbValue) || // old style
                // now below in #16453 we changed the comparison for single-user fields so that the string
                // representation are saved. Due to this the below comparison using the looupId, will 
                // fail we we check against the string version. 
                currentValue.LookupId.ToString().Equals(DbValue) ||
                rawValue.ToString().ToLower().Equals(DbValue.ToLower()))
              return true; 

            // check with user name if the userId is different or unknown
            if(!currentValue.LookupId.Equals(dbValue.LookupId) || currentValue.LookupId == -1)
                return currentValue.LookupValue.Equals(dbValue.LookupValue, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(currentValue.LookupValue);

            return true;
        }

        private bool TryEnsureUsers(SPField field, SPListItem listItem, object rawValue)
        {
            try
            {
                if (field.Type != SPFieldType.User)
                    return false;

                SPWeb web = listItem.Web;
                var newUserValue = new SPFieldUserValue(web, rawValue as string);
                SPUser newUser = newUserValue.User ?? web.EnsureUser(newUserValue.LookupValue);

                var oldUserValue = new SPFieldUserValue(web, DbValue);
                SPUser oldUser = oldUserValue.User ?? web.EnsureUser(oldUserValue.LookupValue);

                return (oldUser.ID.Equals(newUser.ID) || oldUser.Name.Equals(newUser.Name, StringComparison.CurrentCultureIgnoreCase));
            }
            catch (Exception)
            {
                return false;                
            }
        }

        private bool CompareMultiUser(object rawValue, SPWeb web)
        {
            var currentMultiUserValue = (SPFieldUserValueCollection)rawValue;
            var dbMultiUserValue = new SPFieldUserValueCollection(web, DbValue);

            // An empty item collection matches only an empty source value.
            if (currentMultiUserValue.Count == 0)
            {
                return string.IsNullOrEmpty(DbValue);
            }

            // Containment is checked in both directions, so the same users in a different order
            // count as equal. Duplicates are not counted.
            if (!UserCollectionContainsUserCollection(currentMultiUserValue, dbMultiUserValue))
            {
                return false;
            }
            return UserCollectionContainsUserCollection(dbMultiUserValue, currentMultiUserValue);
        }

        private bool UserCollectionContainsUserCollection(SPFieldUserValueCollection collectionToIterate, SPFieldUserValueCollection collectionToSearch)
        {
            foreach (SPFieldUserValue userValue in collectionToIterate)
            {
                Logger.LogMessage(LogCategory.Debug, string.Format("UserName: {0}, UserId: {1}", userValue.LookupId, userValue.LookupValue));
                // every user of the iterated collection must have a matching id in the searched collection
                if (!collectionToSearch.Exists(user => user.LookupId == userValue.LookupId))
                {
                    return false;
                }
            }
            return true;
        }

        private bool CompareLookup(object rawValue)
        {
            // check if multi-lookup or single lookup
            var multiLookup = rawValue as SPFieldLookupValueCollection;
            if (multiLookup != null)
            {
                if(multiLookup.Count == 0)
                {
                    return string.IsNullOrEmpty(DbValue);
                }
                // A multi-lookup must match the collection's whole serialized string exactly,
                // including the order of its entries.
                return multiLookup.ToString().Equals(DbValue);
            }

            var spLookupFieldValue = new SPFieldLookupValue(rawValue.ToString());
            string lookupText = spLookupFieldValue.LookupValue;
            string lookupIdText = spLookupFieldValue.LookupId.ToString();
            // Single lookups accept the display text, the id, or the full "id;#text" form.
            return (lookupText.Equals(DbValue) || lookupIdText.Equals(DbValue) || rawValue.ToString().Equals(DbValue));
        }

        private bool CompareBoolean(SPField field, object rawValue)
        {
            // convert and check value
            var fieldAsBoolean = field as SPFieldBoolean;

            // if it couldn't convert the type to SPFieldBoolean so no check here
            if (fieldAsBoolean == null)
                return false;
            bool boolValue = Convert.ToBoolean(rawValue);
            // The source text may be "1"/"0" (as the Lists web service sends yes/no values) or
            // "True"/"False".
            bool dbBoolValue = DbValue == "1";
            return (dbBoolValue || DbValue == "0" || bool.TryParse(DbValue, out dbBoolValue)) && dbBoolValue.Equals(boolValue);
        }

        private bool CompareNumber(SPField field, object rawValue)
        {
            SPFieldNumber fieldAsNumber = field as SPFieldNumber;

            // if it couldn't convert the type to SPFieldNumber so no check here
            if (fieldAsNumber == null)
                return false;

            double dbValue;
            // The source text is read with the web's locale, so "1,5" means 1.5 on a German site.
            if(!double.TryParse(DbValue, NumberStyles.Number, field.ParentList.ParentWeb.Locale, out dbValue))
            {
                return false;
            }

            double value = Convert.ToDouble(rawValue);

            return (dbValue.Equals(value));
        }

        private bool CompareCurrency(SPField field, object rawValue)
        {
            // convert and check value
            SPFieldCurrency fieldAsCurrency = field as SPFieldCurrency;

            // if it couldn't convert the type to SPFieldCurrency so no check here
            if (fieldAsCurrency == null)
                return false;

            double dbValue;
            if (!double.TryParse(DbValue, NumberStyles.Number, field.ParentList.ParentWeb.Locale, out dbValue))
            {
                return false;
            }
            
            double value = Convert.ToDouble(rawValue);

            return (dbValue.Equals(value));
        }

        private bool CompareURL(object rawValue)
        {
            var url = new SPFieldUrlValue(rawValue.ToString());
            string compareUrl = url.Url;
            return compareUrl.Equals(DbValue) || rawValue.ToString().ToLower().Equals(DbValue.ToLower());
        }

        private bool CompareDateTime(SPField field, object rawValue)
        {
            // convert and check value
            SPFieldDateTime fieldAsDateTime = field as SPFieldDateTime;

            // if it couldn't convert the type to SPFieldDateTime so no check here
            if (fieldAsDateTime == null)
                return false;

            DateTime compareDateTime = Convert.ToDateTime(rawValue);
            DateTime dbDateTime;
            if (!DateTime.TryParse(DbValue, out dbDateTime))
            {
                return false;
            }

            // SharePoint saves the DateTime as is, but upon rendering it decides which format to use 
            // since it's not saved we have to try to convert it our selfs
            if (fieldAsDateTime.DisplayFormat == SPDateTimeFieldFormatType.DateOnly)
            {
                // Datetime is DATE
                string dbDateString = dbDateTime.ToShortDateString();
                string currentString = compareDateTime.ToShortDateString();
                return dbDateString.Equals(currentString);
            }
            
            // Both sides are formatted the same way, so the same date in another text form
            // compares equal.
            string compDbValue = dbDateTime.ToString(DateTimeFormatInfo.CurrentInfo);
            string compString = compareDateTime.ToString(DateTimeFormatInfo.CurrentInfo);
            return compDbValue.Equals(compString);
        }

        private bool CompareNote(SPField field, object rawValue)
        {
            // Setting the field type here, while comparing, also lifts the length limit for the
            // later batch write.
            _fieldType = SPFieldType.Note;
            // convert and check value
            string compareTo = rawValue.ToString();

            // make an exception for a note field with type RichHtml
            // since its value must be striped to the bone. 
            // see Microsoft.SharePoint.ApplicationPages.Calendar.SaveItems in ildasm
            // for how the data is transformed before it is written to the database. 
            SPFieldMultiLineText descriptionField = (SPFieldMultiLineText)field;
            // Rich text is normalised on both sides the same way SharePoint stores it: tags
            // lowercased, blanks removed, the outer div stripped, and HTML decoded.
            if (descriptionField.RichTextMode == SPRichTextMode.Compatible || descriptionField.RichTextMode == SPRichTextMode.FullHtml)
            {
                compareTo = Helpers.LowerHtmlTagsAndRemoveBlanks(compareTo);
                string compareWithDbValue = Helpers.LowerHtmlTagsAndRemoveBlanks(DbValue);

                compareTo = Helpers.StripOuterDivTag(compareTo);
                compareWithDbValue = Helpers.StripOuterDivTag(compareWithDbValue);
                
                // Akward but all html in this field is HTMLEncoded by the Microsoft Code Generator "Microsoft.SharePoint.ApplicationPages.Calendar.SaveItems" 
                // - therefore both values are decoded before comparing.
                compareTo = HttpUtility.HtmlDecode(compareTo);
                compareWithDbValue = HttpUtility.HtmlDecode(compareWithDbValue);

                return compareWithDbValue.Equals(compareTo);                
            }

            // else just return the normal compare
            return (DbValue.Equals(compareTo));
        }

        private bool CompareText(object rawValue)
        {
            // chop away unallowed chars;
            string stringToCompare = DbValue.Length > Constants.MAX_LENGTH ? DbValue.Substring(0, Constants.MAX_LENGTH) : DbValue;
            return (stringToCompare.Equals(rawValue.ToString()));
        }

        private bool CompareKeyLookupValue(SPField field, SPListItem item)
        {
            try
            {
                const string strShareWareIdentifierGerman = "(Shareware Modus)";
                const string strShareWareIdentifierDefault = "(Shareware Mode)";
                object currentValue = item[field.Id];

                SPWeb web = item.Web;
                XmlDocument fieldXml = new XmlDocument();
                fieldXml.XmlResolver = null;
                fieldXml.LoadXml(field.SchemaXml);
                string sLookupListGuid = fieldXml.FirstChild.Attributes["LookupList"].Value;
                string sLookupKeyGuid = fieldXml.FirstChild.Attributes["LookupKeyField"].Value;
                string sLookupDispGuid = fieldXml.FirstChild.Attributes["LookupDispField"].Value;

                SPList lookupTable = web.Lists[new Guid(sLookupListGuid)];
                string sValue = string.Empty;
                SPListItemCollection spListItemCollection = lookupTable.Items;
                // Iterate through the items of the lookup table
                foreach (SPListItem li in spListItemCollection)
                {
                    // Temporaly value for checken
                    string tmpStrCheck = li[new Guid(sLookupKeyGuid)] != null ? li[new Guid(sLookupKeyGuid)].ToString() : string.Empty;
                    // check if it's the same as the copared value
                    if (tmpStrCheck.Equals(DbValue.ToString()))
                    {
                        sValue = (li[new Guid(sLookupDispGuid)] as string);
                        break;
                    }
                }

                // #13574, Cut off the (Shareware Mode) part 
                var sWareVal = currentValue.ToString();
                if (sWareVal.Contains(strShareWareIdentifierDefault) || sWareVal.Contains(strShareWareIdentifierGerman))
                    sWareVal = sWareVal.Replace(strShareWareIdentifierGerman, string.Empty).Replace(strShareWareIdentifierDefault, string.Empty).Trim();

                return sWareVal.Equals(sValue) || sWareVal.Equals(DbValue.ToString());
            }
            catch (Exception ex)
            {
                Logger.LogError(LogCategory.Internal, "An error occurred on comparing the KVLC Lookup Value: " + ExceptionMessage.GetUserFriendly(ex), ex);
                return CompareText(item[field.Id]);
            }
        }
        #endregion
    }
}
