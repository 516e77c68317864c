// Stand-in for SharePoint's field value handling: turns a value given to an item (typed object or
// batch text) into the value SharePoint stores for the field's type, and back into the text
// form that event receivers see in AfterProperties.
using System;
using System.Globalization;
using System.Text;

namespace Microsoft.SharePoint
{
    internal static class FieldValueConverter
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>Converts a value to the stored form; throws SPException for a value the type cannot take.</summary>
        internal static object ToStored(FieldData field, object value)
        {
            if (value == null || value == DBNull.Value)
                return null;
            if (value is string && ((string)value).Length == 0)
                return null;

            switch (field.Type)
            {
                case SPFieldType.Number:
                case SPFieldType.Currency:
                    return ToDouble(field, value);
                case SPFieldType.Integer:
                case SPFieldType.Counter:
                    {
                        double number = ToDouble(field, value);
                        if (number != Math.Floor(number) || number > int.MaxValue || number < int.MinValue)
                            throw InvalidValue(field, value);
                        return (int)number;
                    }
                case SPFieldType.Boolean:
                case SPFieldType.Attachments:
                    return ToBoolean(field, value);
                case SPFieldType.DateTime:
                    return ToDateTime(field, value);
                case SPFieldType.Text:
                    {
                        string text = Convert.ToString(value, Invariant);
                        int maxLength = field.MaxLength > 0 && field.MaxLength < 255 ? field.MaxLength : 255;
                        if (text.Length > maxLength)
                            throw new SPException(string.Format("The value of the field '{0}' is longer than the {1} characters this field allows.", field.Title, maxLength));
                        return text;
                    }
                case SPFieldType.Guid:
                    return value is Guid ? value : new Guid(value.ToString());
                default:
                    // Note, Choice, URL, Lookup and User values are held in their text form, such
                    // as "url, description" or "id;#text".
                    return Convert.ToString(value, Invariant);
            }
        }

        /// <summary>The stored form of a field's default value ("[today]" is today's date); null when the type cannot take it.</summary>
        internal static object DefaultValue(FieldData field)
        {
            if (field.Type == SPFieldType.DateTime && string.Equals(field.DefaultValue, "[today]", StringComparison.OrdinalIgnoreCase))
                return DateTime.Today;
            try
            {
                return ToStored(field, field.DefaultValue);
            }
            catch (SPException)
            {
                return null;
            }
        }

        /// <summary>The text form of a stored value, as AfterProperties and BeforeProperties carry it.</summary>
        internal static string ToEventString(object stored)
        {
            if (stored == null)
                return null;
            if (stored is DateTime)
                return Utilities.SPUtility.CreateISO8601DateTimeFromSystemDateTime((DateTime)stored);
            if (stored is bool)
                return (bool)stored ? "1" : "0";
            if (stored is double)
                return ((double)stored).ToString("R", Invariant);
            return Convert.ToString(stored, Invariant);
        }

        private static double ToDouble(FieldData field, object value)
        {
            if (value is string)
            {
                double parsed;
                if (double.TryParse((string)value, NumberStyles.Float, Invariant, out parsed))
                    return parsed;
                throw InvalidValue(field, value);
            }
            if (value is bool)
                return (bool)value ? 1 : 0;
            try
            {
                return Convert.ToDouble(value, Invariant);
            }
            catch (Exception ex)
            {
                if (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                    throw InvalidValue(field, value);
                throw;
            }
        }

        private static bool ToBoolean(FieldData field, object value)
        {
            if (value is bool)
                return (bool)value;
            if (value is string)
            {
                switch (((string)value).Trim().ToLowerInvariant())
                {
                    case "1":
                    case "true":
                    case "yes":
                        return true;
                    case "0":
                    case "false":
                    case "no":
                        return false;
                }
                throw InvalidValue(field, value);
            }
            try
            {
                return Convert.ToDouble(value, Invariant) != 0;
            }
            catch (InvalidCastException)
            {
                throw InvalidValue(field, value);
            }
        }

        private static DateTime ToDateTime(FieldData field, object value)
        {
            DateTime result;
            if (value is DateTime)
            {
                result = (DateTime)value;
            }
            else
            {
                string text = value.ToString().Trim();
                // ISO 8601 text as batches carry it keeps its clock time, as SharePoint does.
                if (!DateTime.TryParseExact(text.TrimEnd('Z'), new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm", "yyyy-MM-dd" },
                        Invariant, DateTimeStyles.None, out result)
                    && !DateTime.TryParse(text, Invariant, DateTimeStyles.None, out result))
                    throw InvalidValue(field, value);
            }
            // SharePoint keeps dates to the second.
            result = new DateTime(result.Ticks - result.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Local);
            return result;
        }

        private static SPException InvalidValue(FieldData field, object value)
        {
            return new SPException(string.Format("Invalid {0} value '{1}' for the field '{2}'. The field contains invalid data. Please check the value and try again.",
                field.Type, value, field.Title));
        }

        /// <summary>
        /// Builds an internal name from a display name as SharePoint does: characters other than
        /// ASCII letters, digits and '_' become _xHHHH_, the name is cut to 32 characters and made
        /// unique with a number.
        /// </summary>
        internal static string MakeInternalName(ListData list, string displayName)
        {
            var builder = new StringBuilder();
            foreach (char c in displayName)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
                    builder.Append(c);
                else
                    builder.AppendFormat("_x{0:x4}_", (int)c);
            }
            string name = builder.ToString();
            if (name.Length > 32)
                name = name.Substring(0, 32);
            if (name.Length == 0)
                name = "Field";
            string unique = name;
            for (int i = 0; list.Fields.Exists(f => string.Equals(f.InternalName, unique, StringComparison.OrdinalIgnoreCase)); i++)
                unique = name + i.ToString(Invariant);
            return unique;
        }
    }
}
