/*
 * Wraps single cell values as typed fields that can render themselves as SetVar nodes for a batch
 * update and compare themselves with the value already stored in a SharePoint list item. BDLCField
 * maps a .NET type name to a wrapper class and SharePoint field type, and its Create factories
 * build the matching wrapper from a raw value and a culture. Each wrapper keeps the parsed value
 * plus a null flag set when the source value is DBNull, and exposes it as a nullable Value.
 * IsEqualTo reads the item's value by field id, settles null cases first, then compares according
 * to the SharePoint field type.
 */
using System;
using System.Globalization;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using System.Xml;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes
{
	public abstract class BDLCField
	{
		/// <summary>
		/// {0} takes the field's internal name and {1} the value text.
		/// </summary>
		public static readonly string SET_VAR_FORMAT =
			"<SetVar Name=\"urn:schemas-microsoft-com:office:office#{0}\">{1}</SetVar>";

		/// <summary>
		/// Builds the SetVar node carrying this value for the given internal field name.
		/// </summary>
		public abstract string GetBatchSetVarNode(string internalFieldName);

		public abstract void EnforceTypeChange();
		
		/// <summary>
		/// Tells whether the value stored in the item for this field matches the wrapped value.
		/// </summary>
		public abstract bool IsEqualTo(SPField field, SPListItem item);

		public abstract override string ToString();

		/// <summary>
		/// Dispatches on Type.Name only, so any type whose short name is not listed, including
		/// String, falls to the text mapping.
		/// </summary>
		public static BDLCTypeMapping GetCorrespondingType(Type sourceType)
		{
			switch (sourceType.Name)
			{
				case "Boolean":
					return new BDLCTypeMapping(
						typeof(BDLCBoolean)
						, SPFieldType.Boolean.ToString()
						);
				case "Int":
				case "Int16":
				case "Int32":
				case "UInt":
				case "UInt16":
				case "UInt32":
					return new BDLCTypeMapping(typeof(BDLCInt)
						, SPFieldType.Number.ToString()
						);
				case "Int64":
				case "UInt64":
				case "Long":
					return new BDLCTypeMapping(typeof(BDLCBigInt)
						, SPFieldType.Number.ToString()
						);
				case "Double":
				case "Decimal":
					return new BDLCTypeMapping(typeof(BDLCDouble)
						, SPFieldType.Number.ToString()
						);
				case "DateTime":
					return new BDLCTypeMapping(typeof(BDLCDateTime)
						, SPFieldType.DateTime.ToString()
						);
				default:
					return new BDLCTypeMapping(typeof(BDLCString), SPFieldType.Text.ToString());
			}
		}

		public static BDLCField Create(Type sourceType, Object value, CultureInfo cultureInfo, SPFieldType spFieldType)
		{
			// A missing type gives a text wrapper rather than an exception.
			if (sourceType == null) return new BDLCString(value);

			switch (sourceType.Name)
			{
				case "Boolean": return new BDLCBoolean(value);
				case "Int":
				case "Int16":
				case "Int32":
				case "UInt":
				case "UInt16":
				case "UInt32": return new BDLCInt(value, cultureInfo, spFieldType);
				case "Int64":
				case "UInt64":
				case "Long": return new BDLCBigInt(value, cultureInfo, spFieldType);
				case "Double":
				case "Decimal": return new BDLCDouble(value, cultureInfo, spFieldType);
				case "DateTime": return new BDLCDateTime(value, cultureInfo);
				default: return new BDLCString(value);
			}
		}

		public static BDLCField Create(Type sourceType, Object value, CultureInfo cultureInfo)
		{
			if (sourceType == null) return new BDLCString(value);

			switch (sourceType.Name)
			{
				case "Boolean": return new BDLCBoolean(value);
				case "Int":
				case "Int16":
				case "Int32":
				case "UInt":
				case "UInt16":
				case "UInt32": return new BDLCInt(value, cultureInfo);
				case "Double":
				case "Decimal": return new BDLCDouble(value, cultureInfo);
				case "DateTime": return new BDLCDateTime(value, cultureInfo);
				case "Int64":
				case "UInt64":
				case "Long": return new BDLCBigInt(value, cultureInfo);
				default: return new BDLCString(value);
			}
		}
	}
	/// <summary>
	/// Whole number held as a long, parsed with the given culture when the plain conversion fails.
	/// </summary>
	internal class BDLCBigInt : BDLCField
	{
		long _value;
		CultureInfo _cultureInfo;
		bool _isNull;
		SPFieldType _fieldType;

		public BDLCBigInt(Object value, CultureInfo cultureInfo, SPFieldType spFieldType)
		{
			_cultureInfo = cultureInfo;
			_fieldType = spFieldType;

			if (value != DBNull.Value)
			{
				try
				{
					Boolean boolValue;

					// Only outside Number, Integer and Currency fields may boolean text be
					// accepted, turning "True" into 1 and "False" into 0.
					if (!_fieldType.Equals(SPFieldType.Number) && !_fieldType.Equals(SPFieldType.Integer) && !_fieldType.Equals(SPFieldType.Currency) && Boolean.TryParse(value.ToString(), out boolValue))
					{
						value = boolValue;
					}

					this._value = Convert.ToInt64(value);
				}
				catch (FormatException)
				{
					Decimal numericValue = Convert.ToDecimal(value, _cultureInfo);
					this._value = Convert.ToInt64(numericValue, _cultureInfo);
				}
			}
			else this._isNull = true;
		}

		public BDLCBigInt(Object value, CultureInfo cultureInfo)
		{
			_cultureInfo = cultureInfo;

			if (value != DBNull.Value)
			{
				try
				{
					this._value = Convert.ToInt64(value);
				}
				catch (FormatException)
				{
					Decimal numericValue = Convert.ToDecimal(value, _cultureInfo);
					this._value = Convert.ToInt64(numericValue, _cultureInfo);
				}
			}
			else this._isNull = true;
		}

		public override void EnforceTypeChange()
		{
		}

		public override string GetBatchSetVarNode(string internalFieldName)
		{
			if (Value == null) return String.Format(SET_VAR_FORMAT, internalFieldName, String.Empty);

			// A cloned format with "." as decimal separator and no group separator keeps the
			// output independent of the user's culture.
			NumberFormatInfo numberFormat = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
			numberFormat.NumberDecimalSeparator = ".";
			numberFormat.NumberGroupSeparator = String.Empty;

			string value = Value.Value.ToString(numberFormat);

			// Non-exponent text at least MAXIMUM_DIGITS_FLOAT characters long that contains a
			// separator is cut to that many characters.
			if (!value.ToLower().Contains("e+"))
			{
				if (value.Length >= Constants.MAXIMUM_DIGITS_FLOAT)
				{
					if (value.Contains(".") || value.Contains(","))
						value = value.Substring(0, Constants.MAXIMUM_DIGITS_FLOAT);
				}
			}
			return String.Format(SET_VAR_FORMAT, internalFieldName, value);
		}

		public override string ToString()
		{
			return _isNull ? String.Empty : _value.ToString(_cultureInfo.NumberFormat);
		}

		public long? Value { get { return _isNull ? null : (long?)_value; } }

		public override bool IsEqualTo(SPField field, SPListItem item)
		{
			Object rawValue = item[field.Id];

			// If either side is null, the result is true only when both are null, because
			// Nullable.Equals with no value checks the other side for null.
			if (AtLeastOneValueIsNullOrEmpty(rawValue)) return CompareNullOrEmpty(rawValue);

			// Fields rendered by the control whose type name equals CONST_KVLC_TYPENAME are
			// compared through their lookup list instead of by field type.
			if (field.FieldRenderingControl.GetType().FullName.Equals(Constants.CONST_KVLC_TYPENAME))
				return CompareKeyLookupValue(field, item);

			switch (field.Type)
			{
				case SPFieldType.Text:
				case SPFieldType.Note: return CompareText(rawValue);
				case SPFieldType.Number: return CompareNumber(field, rawValue);
				case SPFieldType.Boolean: return CompareBoolean(field, rawValue);
				case SPFieldType.Currency: return CompareCurrency(field, rawValue);
				case SPFieldType.Lookup: return CompareLookup(rawValue);
				default: return CompareText(rawValue);
			}
		}
		private bool AtLeastOneValueIsNullOrEmpty(Object rawValue)
		{
			if (rawValue != null) return Value == null;

			return true;
		}
		private bool CompareNullOrEmpty(Object rawValue)
		{
			return Value.Equals(rawValue);
		}
		/// <summary>
		/// The raw value is lookup text such as "7;#Name", and only its id, 7, is compared with the
		/// wrapped number.
		/// </summary>
		private bool CompareLookup(Object rawValue)
		{
			SPFieldLookupValue lookupValue = new SPFieldLookupValue(rawValue.ToString());
			return ((long)lookupValue.LookupId).Equals(Value);
		}
		private bool CompareText(Object rawValue)
		{
			NumberFormatInfo numberFormat = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
			numberFormat.NumberDecimalSeparator = ".";
			numberFormat.NumberGroupSeparator = String.Empty;

			long parsedValue;
			string rawValueAsString = rawValue.ToString();

			// Text such as "1234" is parsed with the invariant-style separators and compared
			// numerically; anything unparsable falls back to comparing the two strings.
			if (long.TryParse(rawValueAsString, NumberStyles.Number, numberFormat, out parsedValue))
				return parsedValue == Value;

			return (rawValue.ToString() == Value.ToString());
		}
		private bool CompareCurrency(SPField field, Object rawValue)
		{
			SPFieldCurrency numberField = field as SPFieldCurrency;

			if (numberField == null) return false;

			decimal rawValueAsDecimal = Convert.ToDecimal(rawValue);

			// The stored number is truncated toward zero before comparing, so 12.9 matches a
			// wrapped 12 and -12.9 matches -12.
			return Value.Value.Equals(
				Convert.ToInt64(Decimal.Truncate(rawValueAsDecimal)));
		}
		private bool CompareNumber(SPField field, Object rawValue)
		{
			SPFieldNumber numberField = field as SPFieldNumber;

			if (numberField == null) return false;

			decimal rawValueAsDecimal = Convert.ToDecimal(rawValue);

			return Value.Value.Equals(
				Convert.ToInt64(Decimal.Truncate(rawValueAsDecimal)));
		}
		private bool CompareBoolean(SPField field, Object rawValue)
		{
			SPFieldBoolean booleanField = field as SPFieldBoolean;

			if (booleanField == null) return false;

			// Any non-zero wrapped number counts as true.
			bool value = Convert.ToBoolean(Value.Value);

			return Convert.ToBoolean(rawValue).Equals(value);
		}
		/// <summary>
		/// Reads the LookupList, LookupKeyField and LookupDispField attributes from the field's
		/// schema XML, then scans the lookup list for the item whose key text equals the wrapped
		/// number.
		/// </summary>
		private bool CompareKeyLookupValue(SPField field, SPListItem item)
		{
			bool isEqualTo;

			try
			{
				string valueShareware = "(Shareware Modus)", value = "(Shareware Mode)";
				Object rawValue = item[field.Id];

				SPWeb srcWeb = item.Web;
				XmlDocument doc = new XmlDocument();
				doc.LoadXml(field.SchemaXml);
				String sourceListId = doc.FirstChild.Attributes["LookupList"].Value;
				String keyFieldId = doc.FirstChild.Attributes["LookupKeyField"].Value;
				String displayFieldId = doc.FirstChild.Attributes["LookupDispField"].Value;

				SPList lookupList = srcWeb.Lists[new Guid(sourceListId)];
				String innerValue = String.Empty;
				SPListItemCollection lookupItems = lookupList.Items;

				foreach (SPListItem lookupItem in lookupItems)
				{
					String itemKeyField = lookupItem[new Guid(keyFieldId)] != null
						? lookupItem[new Guid(keyFieldId)].ToString()
						: String.Empty;

					if (itemKeyField.Equals(Value.ToString()))
					{
						innerValue = lookupItem[new Guid(displayFieldId)] as String;
						break;
					}
				}

				String valueToCompare = rawValue.ToString();

				// Both mode marker strings are removed from the stored text and the rest is
				// trimmed before comparing.
				if (valueToCompare.Contains(value) || valueToCompare.Contains(valueShareware))
					valueToCompare = valueToCompare.Replace(valueShareware, String.Empty)
						.Replace(value, String.Empty).Trim();

				// Matches when the stored text equals either the display value of the found lookup
				// item or the number's own text.
				isEqualTo = (valueToCompare.Equals(innerValue) || valueToCompare.Equals(Value.ToString()));
			}
			catch (Exception exception)
			{
				Logger.LogError(LogCategory.Internal, "An error occurred on comparing the KVLC Lookup Value: " + ExceptionMessage.GetUserFriendly(exception), exception);

				// Any failure in the lookup path is logged and the plain text comparison decides
				// instead.
				isEqualTo = this.CompareText(item[field.Id]);
			}

			return isEqualTo;
		}
	}
	/// <summary>
	/// Boolean wrapper; a DBNull source sets the null flag instead of a value.
	/// </summary>
	internal class BDLCBoolean : BDLCField
	{
		bool _value;
		bool _isNull;

		public BDLCBoolean(Object value)
		{

			if (value != DBNull.Value)
			{
				try
				{
					this._value = Convert.ToBoolean(value);
				}
				catch (FormatException)
				{
					// Numeric text such as "1" or "0" fails the boolean conversion and is read as
					// an integer instead, so "1" gives true and "0" false.
					int numericValue = Convert.ToInt32(value);
					this._value = Convert.ToBoolean(numericValue);
				}
			}
			else this._isNull = true;
		}

		public Boolean? Value { get { return _isNull ? null : (Boolean?)_value; } }

		public override void EnforceTypeChange()
		{
		}

		public override string GetBatchSetVarNode(string internalFieldName)
		{
			// A null Value formats as empty text inside the node.
			return String.Format(SET_VAR_FORMAT, internalFieldName, Value);
		}

		public override string ToString()
		{
			return _isNull ? String.Empty : _value.ToString();
		}

		public override bool IsEqualTo(SPField field, SPListItem item)
		{
			Object rawValue = item[field.Id];

			if (AtLeastOneValueIsNullOrEmpty(rawValue)) return CompareNullOrEmpty(rawValue);

			switch (field.Type)
			{
				case SPFieldType.Text:
				case SPFieldType.Note: return rawValue.ToString() == Value.ToString();
				case SPFieldType.Boolean: return CompareBoolean(field, rawValue);
				default: return (rawValue.ToString() == Value.ToString());
			}
		}
		private bool AtLeastOneValueIsNullOrEmpty(Object rawValue)
		{
			if (rawValue != null) return Value == null;

			return true;
		}
		private bool CompareNullOrEmpty(Object rawValue)
		{
			return Value.Equals(rawValue);
		}
		private bool CompareBoolean(SPField field, Object rawValue)
		{
			SPFieldBoolean booleanField = field as SPFieldBoolean;

			if (booleanField == null) return false;

			bool rawValueAsBool = Convert.ToBoolean(rawValue);

			return Value.Value.Equals(rawValueAsBool);
		}
	}
	/// <summary>
	/// Date and time wrapper that drops milliseconds and treats an unspecified kind as UTC.
	/// </summary>
	internal class BDLCDateTime : BDLCField
	{
		DateTime _value;
		CultureInfo _cultureInfo;
		bool _isNull;

		public BDLCDateTime(Object value, CultureInfo cultureInfo)
		{
			_cultureInfo = cultureInfo;

			if (value != DBNull.Value)
			{
				if (value is DateTime)
				{
					this._value = (DateTime)value;
				}
				else
				{
					this._value = Convert.ToDateTime(value, _cultureInfo);
				}

				// Subtracting the millisecond part makes values equal at second precision, e.g.
				// 10:15:30.250 becomes 10:15:30.000.
				if (this._value.Millisecond != 0)
				{
					this._value = this._value.AddMilliseconds(this._value.Millisecond * -1);
				}

				// Only the kind label changes here; the clock value is not shifted.
				if (this._value.Kind == DateTimeKind.Unspecified)
				{
					this._value = DateTime.SpecifyKind(this._value, DateTimeKind.Utc);
				}
			}
			else this._isNull = true;
		}

		/// <summary>
		/// Replaces only the stored date with the text parsed in the wrapper's culture and adjusted
		/// to UTC; null or empty text leaves it unchanged.
		/// </summary>
		public void AsAdjustedUtcValue(Object value)
		{
			if (value == null) return;
			if (String.IsNullOrEmpty(value.ToString())) return;
			this._value = DateTime.Parse(value.ToString(), _cultureInfo, DateTimeStyles.AdjustToUniversal);
		}

		public override void EnforceTypeChange()
		{
		}

		public override string GetBatchSetVarNode(string internalFieldName)
		{
			if (Value == null)
				return String.Format(SET_VAR_FORMAT, internalFieldName, String.Empty);

			// SharePoint's ISO 8601 text is what the batch node carries for dates.
			string isoValue = SPUtility.CreateISO8601DateTimeFromSystemDateTime(Value.Value);

			return String.Format(SET_VAR_FORMAT, internalFieldName, isoValue);
		}

		public override string ToString()
		{
			// Display text uses the thread's current culture, not the culture passed to the
			// constructor.
			return _isNull ? String.Empty :
				_value.ToString(DateTimeFormatInfo.CurrentInfo);
		}

		public DateTime? Value { get { return _isNull ? null : (DateTime?)_value; } }

		public override bool IsEqualTo(SPField field, SPListItem item)
		{
			Object rawValue = item[field.Id];

			if (AtLeastOneValueIsNullOrEmpty(rawValue)) return CompareNullOrEmpty(rawValue);

			switch (field.Type)
			{
				case SPFieldType.Text:
				// Text and Note fields are compared with the same ISO 8601 string the batch node
				// writes.
				case SPFieldType.Note: return Value != null ? (rawValue.ToString() == SPUtility.CreateISO8601DateTimeFromSystemDateTime(Value.Value)) : CompareNullOrEmpty(rawValue);
				case SPFieldType.DateTime: return CompareDateTime(field, rawValue);
				default: return (rawValue.ToString() == Value.ToString());
			}
		}
		private bool AtLeastOneValueIsNullOrEmpty(Object rawValue)
		{
			if (rawValue != null) return Value == null;

			return true;
		}
		private bool CompareNullOrEmpty(Object rawValue)
		{
			return Value.Equals(rawValue);
		}
		private bool CompareDateTime(SPField field, Object rawValue)
		{
			SPFieldDateTime dateTimeField = field as SPFieldDateTime;

			if (dateTimeField == null) return false;

			DateTime rawValueAsDateTime = Convert.ToDateTime(rawValue);

			// Date-only fields compare just the short date strings, so differing times on the same
			// day still match.
			if (dateTimeField.DisplayFormat == SPDateTimeFieldFormatType.DateOnly)
			{
				var valueString = Value.Value.ToShortDateString();
				var rawString = rawValueAsDateTime.ToShortDateString();
				return valueString.Equals(rawString);
			}

			// Other date fields compare the full current-culture strings of both values.
			var valueFormatted = Value.Value.ToString(DateTimeFormatInfo.CurrentInfo);
			var rawValueFormatted = rawValueAsDateTime.ToString(DateTimeFormatInfo.CurrentInfo);

			return valueFormatted.Equals(rawValueFormatted);
		}
	}

	/// <summary>
	/// Decimal wrapper parsed with the given culture; it has no fallback path, so unparsable text
	/// throws from the constructor.
	/// </summary>
	internal class BDLCDecimal : BDLCField
	{
		Decimal _value;
		CultureInfo _cultureInfo;
		bool _isNull;

		public BDLCDecimal(Object value, CultureInfo cultureInfo)
		{
			_cultureInfo = cultureInfo;

			if (value != DBNull.Value)
			{
				this._value = Convert.ToDecimal(value, _cultureInfo);
			}
			else this._isNull = true;
		}

		public override void EnforceTypeChange()
		{
		}

		public override string GetBatchSetVarNode(string internalFieldName)
		{
			if (Value == null) return String.Format(SET_VAR_FORMAT, internalFieldName, String.Empty);

			// Same separator rules and length cut as the long wrapper's batch node.
			NumberFormatInfo numberFormat = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
			numberFormat.NumberDecimalSeparator = ".";
			numberFormat.NumberGroupSeparator = String.Empty;

			string value = Value.Value.ToString(numberFormat);

			if (!value.ToLower().Contains("e+"))
			{
				if (value.Length >= Constants.MAXIMUM_DIGITS_FLOAT)
				{
					if (value.Contains(".") || value.Contains(","))
						value = value.Substring(0, Constants.MAXIMUM_DIGITS_FLOAT);
				}
			}
			return String.Format(SET_VAR_FORMAT, internalFieldName, value);
		}

		public override string ToString()
		{
			return _isNull ? String.Empty : _value.ToString(_cultureInfo.NumberFormat);
		}

		public Decimal? Value { get { return _isNull ? null : (Decimal?)_value; } }

		public override bool IsEqualTo(SPField field, SPListItem item)
		{

			Object rawValue = item[field.Id];

			if (AtLeastOneValueIsNullOrEmpty(rawValue)) return CompareNullOrEmpty(rawValue);

			switch (field.Type)
			{
				case SPFieldType.Text:
				case SPFieldType.Note: return CompareText(rawValue);
				case SPFieldType.Number: return CompareNumber(field, rawValue);
				case SPFieldType.Currency: return CompareCurrency(field, rawValue);
				default: return CompareText(rawValue);
			}
		}
		private bool CompareText(object rawValue)
		{
			NumberFormatInfo numberFormat = (NumberFormatInfo)_cultureInfo.NumberFormat.Clone();
			numberFormat.NumberDecimalSeparator = ".";
			numberFormat.NumberGroupSeparator = String.Empty;

			decimal parsedValue;
			string rawValueAsString = rawValue.ToString();

			// Parsing uses "." as decimal separator, so "3.50" equals a wrapped 3.5 because
			// decimal equality ignores trailing zeros.
			if (decimal.TryParse(rawValueAsString, NumberStyles.Number, numberFormat, out parsedValue))
				return parsedValue == Value;

			return (rawValue.ToString() == Value.ToString());
		}
		private bool AtLeastOneValueIsNullOrEmpty(Object rawValue)
		{
			if (rawValue != null) return Value == null;

			return true;
		}
		private bool CompareNullOrEmpty(Object rawValue)
		{
			return Value.Equals(rawValue);
		}
		private bool CompareCurrency(SPField field, Object rawValue)
		{
			SPFieldCurrency numberField = field as SPFieldCurrency;
			if (numberField == null) return false;

			decimal rawValueAsDecimal = Convert.ToDecimal(rawValue);
			var displayFormat = (int)numberField.DisplayFormat;

			// A non-automatic display format's integer value is used as the decimal places for
			// rounding the wrapped value, e.g. 2 turns 3.456 into 3.46 before comparing.
			if (displayFormat != (int)SPNumberFormatTypes.Automatic)
			{
				return rawValueAsDecimal.Equals(decimal.Round(Value.Value, displayFormat));
			}

			// With automatic format the stored and wrapped decimals must be numerically equal.
			return rawValueAsDecimal.Equals(Value);
		}
		private bool CompareNumber(SPField field, Object rawValue)
		{
			SPFieldNumber numberField = field as SPFieldNumber;
			if (numberField == null) return false;

			decimal rawValueAsDecimal = Convert.ToDecimal(rawValue);
			var displayFormat = (int)numberField.DisplayFormat;

			if (displayFormat != (int)SPNumberFormatTypes.Automatic)
			{
				// Same rounding rule as for currency fields, taken from the number field's display
				// format.
				return rawValueAsDecimal.Equals(decimal.Round(Value.Value, displayFormat));
			}

			return rawValueAsDecimal.Equals(Value);
		}
	}
}
