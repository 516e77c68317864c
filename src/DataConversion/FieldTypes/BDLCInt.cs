using System;
using System.Globalization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes
{
    /// <summary>
    /// Wraps an integral value from the data source. Booleans and decimal text are coerced to int,
    /// and DBNull becomes an empty value.
    /// </summary>
    internal class BDLCInt : BDLCField
    {
        #region Members

        /// <summary>
        /// Holds the Culture information
        /// </summary>
        private readonly CultureInfo _cultureInfo;

        /// <summary>
        /// Indicates whether this instance is null.
        /// </summary>
        private readonly bool _isNull;

        /// <summary>
        /// Holds the value that this instance represents
        /// </summary>
        private int _value;
        private SPFieldType _fieldType;

        #endregion

        #region Constructor

        public BDLCInt(object value, CultureInfo cultureInfo, SPFieldType spFieldType)
        {
            _cultureInfo = cultureInfo;
            _fieldType = spFieldType;
            if (value != DBNull.Value)
            {
                bool boolValue;
                // the below will ensure that the value for a yes/no field is ensured.
                // and does not contain a wrong value indicating a page load between boolean and int
                if (!_fieldType.Equals(SPFieldType.Number)
                    && !_fieldType.Equals(SPFieldType.Integer)
                    && !_fieldType.Equals(SPFieldType.Currency)
                    && bool.TryParse(value.ToString(), out boolValue))
                {
                    value = boolValue;
                }

                GetValueCultureInvariant(value);
            }
            else
            {
                _isNull = true;
            }
        }

        /// <summary>
        /// Applies no boolean coercion, so "True" text here reaches GetValueCultureInvariant
        /// unchanged and throws FormatException from the decimal fallback.
        /// </summary>
        public BDLCInt(object value, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            if (value != DBNull.Value)
            {
                GetValueCultureInvariant(value);
            }
            else
            {
                _isNull = true;
            }
        }
        #endregion

        public override void EnforceTypeChange()
        {
        }

        /// <param name="internalFieldName">Internal name of the field.</param>
        public override string GetBatchSetVarNode(string internalFieldName)
        {
            if (Value == null)
            {
                return string.Format(SET_VAR_FORMAT, internalFieldName, string.Empty);
            }

            NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
            nfi.NumberGroupSeparator = string.Empty;

            // An int never has a decimal separator, so the shortening below does not take effect
            // for this type.
            string formattedValue = Value.Value.ToString(nfi);
            
            // no ".ToString(\"F\", nfi)", use '.ToString(nfi)' for parsing locale double values.

            if (!formattedValue.ToLower().Contains("e+"))
            {
                if (formattedValue.Length >= Constants.MAXIMUM_DIGITS_FLOAT)
                {
                    if (formattedValue.Contains(Constants.NumberSeparatorPoint) || formattedValue.Contains(Constants.NumberSeparatorComma))
                    {
                        formattedValue = formattedValue.Substring(0, Constants.MAXIMUM_DIGITS_FLOAT);
                    }
                }
            }

            return string.Format(SET_VAR_FORMAT, internalFieldName, formattedValue);
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            if (_isNull)
                return string.Empty;
              
            return _value.ToString(_cultureInfo.NumberFormat);
        }

        /// <summary>
        /// Gets the value that this instance represents
        /// </summary>
        /// <value>
        /// The value that this instance represents
        /// </value>
        public int? Value
        {
            get
            {
                // if NULL then return NULL
                if (_isNull)
                {
                    return null;
                }
                return _value;
            }
        }

        public override bool IsEqualTo(SPField field, SPListItem item)
        {
            object rawValue = item[field.Id];

            if (AtLeastOneValueIsNullOrEmpty(rawValue))
                return CompareNullOrEmpty(rawValue);

            // Key-value lookup columns are recognised by the type of their rendering control, not
            // by field.Type, so this check has to run before the switch.
            if (field.FieldRenderingControl.GetType().FullName.Equals(Constants.CONST_KVLC_TYPENAME))
            {
                return CompareKeyLookupValue(field, item);
            }

            switch (field.Type)
            {
                case SPFieldType.Text:
                case SPFieldType.Note:
                    return CompareText(rawValue);
                case SPFieldType.Number:
                    return CompareNumber(field, rawValue);
                case SPFieldType.Boolean:
                    return CompareBoolean(field, rawValue);
                case SPFieldType.Currency:
                    return CompareCurrency(field, rawValue);
                case SPFieldType.Lookup:
                    return CompareLookup(rawValue);
                default: // on any other field types, try to compare text
                    return CompareText(rawValue);
            }
        }

        /// <summary>
        /// Gets the culture invariant value.
        /// </summary>
        /// <param name="value">The value.</param>
        private void GetValueCultureInvariant(object value)
        {
            NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
            nfi.NumberGroupSeparator = string.Empty;

            try
            {
                // Integral text such as "42" is converted directly. Text such as "42.7" throws
                // FormatException and goes through decimal instead.
                _value = Convert.ToInt32(value, nfi);
            }
            catch (FormatException)
            {
                decimal decimalValue = Convert.ToDecimal(value, nfi);
                // Convert.ToInt32(decimal) rounds half to even, so "42.5" gives 42 and "43.5"
                // gives 44. Values outside the int range throw OverflowException.
                _value = Convert.ToInt32(decimalValue, nfi);
            }
        }

        #region Compare Methods
        private bool AtLeastOneValueIsNullOrEmpty(object rawValue)
        {
            return (rawValue == null || !Value.HasValue);
        }

        private bool CompareNullOrEmpty(object rawValue)
        {
            return (Value.Equals(rawValue));
        }

        private bool CompareLookup(object rawValue)
        {
            SPFieldLookupValue spLookupFieldValue = new SPFieldLookupValue(rawValue.ToString());
            // Only the lookup id is compared, for example "7;#Name" matches 7; the display text is
            // ignored.
            return spLookupFieldValue.LookupId.Equals(Value);
        }

        private bool CompareText(object rawValue)
        {
            NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
            nfi.NumberGroupSeparator = string.Empty;

            int intValue;
            string stringRawValue = rawValue.ToString();
            if (int.TryParse(stringRawValue, NumberStyles.Number, nfi, out intValue))
            {
                return (intValue == Value);
            }

            return (rawValue.ToString() == Value.ToString());
        }

        private bool CompareCurrency(SPField field, object rawValue)
        {
            // convert and check value
            SPFieldCurrency fieldAsCurrency = field as SPFieldCurrency;

            // if it couldn't convert the type to SPFieldCurrency so no check here
            if (fieldAsCurrency == null)
                return false;

            decimal decimalValue = Convert.ToDecimal(rawValue);
            // The stored value is truncated, not rounded, so 5.9 matches 5. Note that this differs
            // from the rounding used on input.
            return (Value.Value == Decimal.Truncate(decimalValue)); // trunkate decimals
        }

        private bool CompareNumber(SPField field, object rawValue)
        {
            // convert and check value
            SPFieldNumber fieldAsNumber = field as SPFieldNumber;

            // if it couldn't convert the type to SPFieldNumber so no check here
            if (fieldAsNumber == null)
                return false;

            decimal decimalValue = Convert.ToDecimal(rawValue);
            return (Value.Value == Decimal.Truncate(decimalValue)); // trunkate decimals
        }

        private bool CompareBoolean(SPField field, object rawValue)
        {
            // convert and check value
            SPFieldBoolean fieldAsBoolean = field as SPFieldBoolean;

            // if it couldn't convert the type to SPFieldBoolean so no check here
            if (fieldAsBoolean == null)
                return false;

            // Any non-zero value counts as true.
            bool valueAsBool = Convert.ToBoolean(Value.Value);
            return Convert.ToBoolean(rawValue).Equals(valueAsBool);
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
                // Reads the lookup list and the key and display columns from the field schema. A
                // missing attribute throws and falls back to the text comparison.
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
                    if (tmpStrCheck.Equals(Value.ToString()))
                    {
                        sValue = (li[new Guid(sLookupDispGuid)] as string);
                        break;
                    }
                }

                // #13574, Cut off the (Shareware Mode) part 
                var sWareVal = currentValue.ToString();
                // Both marker strings are removed before comparing, so the display text matches
                // with or without them.
                if (sWareVal.Contains(strShareWareIdentifierDefault) || sWareVal.Contains(strShareWareIdentifierGerman))
                    sWareVal = sWareVal.Replace(strShareWareIdentifierGerman, string.Empty).Replace(strShareWareIdentifierDefault, string.Empty).Trim();

                // The stored value may hold the display text or the raw key, and both are
                // accepted.
                return sWareVal.Equals(sValue) || sWareVal.Equals(Value.ToString());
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
