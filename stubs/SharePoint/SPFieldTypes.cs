// Stand-in for SharePoint's typed field classes: SPFieldText, SPFieldMultiLineText, SPFieldNumber
// (Number and Integer fields), SPFieldCurrency, SPFieldBoolean, SPFieldDateTime, SPFieldUrl,
// SPFieldMultiChoice and SPFieldChoice.
using System.Collections.Specialized;

namespace Microsoft.SharePoint
{
    public class SPFieldText : SPField
    {
        internal SPFieldText(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        public int MaxLength
        {
            get { return Data.MaxLength; }
            set { Data.MaxLength = value; }
        }
    }

    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        public int NumberOfLines
        {
            get { return Data.NumberOfLines; }
            set { Data.NumberOfLines = value; }
        }

        public bool RichText
        {
            get { return Data.RichText; }
            set { Data.RichText = value; }
        }

        public SPRichTextMode RichTextMode
        {
            get { return (SPRichTextMode)Data.RichTextMode; }
            set { Data.RichTextMode = (int)value; }
        }

        public bool IsolateStyles
        {
            get { return Data.IsolateStyles; }
            set { Data.IsolateStyles = value; }
        }
    }

    public class SPFieldNumber : SPField
    {
        internal SPFieldNumber(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        public SPNumberFormatTypes DisplayFormat
        {
            get { return (SPNumberFormatTypes)Data.NumberFormat; }
            set { Data.NumberFormat = (int)value; }
        }

        public double MinimumValue
        {
            get { return Data.MinimumValue; }
            set { Data.MinimumValue = value; }
        }

        public double MaximumValue
        {
            get { return Data.MaximumValue; }
            set { Data.MaximumValue = value; }
        }

        public bool ShowAsPercentage
        {
            get { return Data.ShowAsPercentage; }
            set { Data.ShowAsPercentage = value; }
        }
    }

    public class SPFieldCurrency : SPFieldNumber
    {
        internal SPFieldCurrency(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }
    }

    public class SPFieldBoolean : SPField
    {
        internal SPFieldBoolean(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }
    }

    public class SPFieldDateTime : SPField
    {
        internal SPFieldDateTime(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        public SPDateTimeFieldFormatType DisplayFormat
        {
            get { return (SPDateTimeFieldFormatType)Data.DateTimeFormat; }
            set { Data.DateTimeFormat = (int)value; }
        }
    }

    public class SPFieldUrl : SPField
    {
        internal SPFieldUrl(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        public SPUrlFieldFormatType DisplayFormat
        {
            get { return (SPUrlFieldFormatType)Data.UrlFormat; }
            set { Data.UrlFormat = (int)value; }
        }
    }

    public class SPFieldMultiChoice : SPField
    {
        internal SPFieldMultiChoice(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        public StringCollection Choices { get { return Data.Choices; } }
    }

    public class SPFieldChoice : SPFieldMultiChoice
    {
        internal SPFieldChoice(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }
    }
}
