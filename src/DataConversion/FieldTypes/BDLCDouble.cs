using System;
using System.Globalization;
using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes
{
    /// <summary>
    /// Wraps a numeric value from the data source as a nullable double; DBNull becomes an empty
    /// value, which is written as an empty SetVar and compares equal only to an empty item value.
    /// </summary>
    internal class BDLCDouble : BDLCField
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
        private readonly double _value;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BDLCDouble"/> class.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="cultureInfo">The culture information.</param>
        public BDLCDouble(object value, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;

            if (value != DBNull.Value)
            {
                // A copy of the culture's NumberFormat is edited, so the culture passed in stays
                // as it is and may be read-only.
                NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
                nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
                nfi.NumberGroupSeparator = string.Empty;
                double parsedValue;
                string stringValue = value.ToString();
                // The point separator is tried first, then the comma. Group separators are cleared
                // so "1,5" is not read as fifteen. Under the point separator, "1.5" parses to 1.5.
                if (double.TryParse(stringValue, NumberStyles.Number | NumberStyles.AllowExponent, nfi, out parsedValue))
                {
                    _value = parsedValue;
                    return;
                }

                // With the comma separator, "1,5" parses to 1.5. If both attempts fail, a
                // FormatException is thrown, so unparsable text is not taken for zero.
                nfi.NumberDecimalSeparator = Constants.NumberSeparatorComma;

                _value = double.Parse(stringValue, NumberStyles.Number | NumberStyles.AllowExponent, nfi);
            }
            else
            {
                _isNull = true;
            }
        }

        /// <summary>
        /// Same parsing as the two-argument constructor; spFieldType is accepted but not used.
        /// </summary>
        public BDLCDouble(object value, CultureInfo cultureInfo, SPFieldType spFieldType)
        {
            _cultureInfo = cultureInfo;

            if (value != DBNull.Value)
            {
                NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
                nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
                nfi.NumberGroupSeparator = string.Empty;
                double parsedValue;
                string stringValue = value.ToString();
                if (double.TryParse(stringValue, NumberStyles.Number | NumberStyles.AllowExponent, nfi, out parsedValue))
                {
                    _value = parsedValue;
                    return;
                }

                nfi.NumberDecimalSeparator = Constants.NumberSeparatorComma;

                _value = double.Parse(stringValue, NumberStyles.Number | NumberStyles.AllowExponent, nfi);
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
            // Formatting always uses a point and no grouping, so the batch text is the same
            // whatever the culture.
            NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
            nfi.NumberGroupSeparator = string.Empty;

            string strValue = Value.Value.ToString(nfi);
            // Exponent notation such as "1.5E+20" or "1.5E-20" is passed unchanged, because
            // cutting it would drop the exponent.
            if (!strValue.ToLower().Contains("e"))
            {
                // Only long decimal strings are shortened, to MAXIMUM_DIGITS_FLOAT characters.
                // Long integers without a separator are kept whole.
                if (strValue.Length >= Constants.MAXIMUM_DIGITS_FLOAT)
                {
                    if (strValue.Contains(Constants.NumberSeparatorPoint) || strValue.Contains(Constants.NumberSeparatorComma))
                    {
                        strValue = strValue.Substring(0, Constants.MAXIMUM_DIGITS_FLOAT);
                    }
                }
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
            if (_isNull)
            {
                return string.Empty;
            }
            return _value.ToString(_cultureInfo.NumberFormat);
        }

        /// <summary>
        /// Gets the value that this instance represents
        /// </summary>
        /// <value>
        /// The value that this instance represents
        /// </value>
        public double? Value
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

            // If either side is empty, equality holds only when both are empty, because a null
            // double? equals only null.
            if (AtLeastOneValueIsNullOrEmpty(rawValue))
                return CompareNullOrEmpty(rawValue);

            // Fields that are not numeric compare as text, so a Text column holding "3.0" still
            // matches the value 3.
            switch (field.Type)
            {
                case SPFieldType.Text:
                case SPFieldType.Note:
                    return CompareText(rawValue);
                case SPFieldType.Number:
                    return CompareNumber(field, rawValue);
                case SPFieldType.Currency:
                    return CompareCurrency(field, rawValue);
                default: // on any other field types, try to compare text
                    return CompareText(rawValue);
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

        private bool CompareText(object rawValue)
        {
            NumberFormatInfo nfi = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
            nfi.NumberDecimalSeparator = Constants.NumberSeparatorPoint;
            nfi.NumberGroupSeparator = string.Empty;

            double outValue;
            string stringRawValue = rawValue.ToString();
            if(double.TryParse(stringRawValue, NumberStyles.Number, nfi, out outValue))
            {
                return (outValue == Value);
            }

            return (rawValue.ToString() == Value.ToString());
        }

        private bool CompareNumber(SPField field, object rawValue)
        {
            SPFieldNumber fieldAsNumber = field as SPFieldNumber;
            
            // if it couldn't convert the type to SPFieldNumber so no check here
            if (fieldAsNumber == null)
                return false;
            
            double doubleValue = Convert.ToDouble(rawValue);
            // The local value is shortened the same way as in GetBatchSetVarNode, so a stored item
            // written by this class compares equal to a fresh value that has the same digits.
            string valueText = Value.Value.ToString(_cultureInfo.NumberFormat);
            if (!valueText.ToLower().Contains("e"))
            {
                if (valueText.Length >= Constants.MAXIMUM_DIGITS_FLOAT)
                {
                    if (valueText.Contains(Constants.NumberSeparatorPoint) || valueText.Contains(Constants.NumberSeparatorComma))
                    {
                        valueText = valueText.Substring(0, Constants.MAXIMUM_DIGITS_FLOAT);
                    }
                }
            }

            // This parses with the same number format that ToString used, so it reads back what
            // ToString produced.
            double formattedDoubleValue = double.Parse(valueText, _cultureInfo.NumberFormat);
            
            // well this is not perfect, since rounding happens, but it will be the best we've got
            return (formattedDoubleValue.Equals(doubleValue));
        }

        private bool CompareCurrency(SPField field, object rawValue)
        {
            // convert and check value
            SPFieldCurrency fieldAsCurrency = field as SPFieldCurrency;

            // if it couldn't convert the type to SPFieldCurrency so no check here
            if (fieldAsCurrency == null)
                return false;

            double doubleValue = Convert.ToDouble(rawValue);
            // Currency is compared as an exact double, with no rounding or shortening.
            return (Value.Value.Equals(doubleValue));
        }
        #endregion
    }
}
