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
            set { Data.MaxLength = value; }
        }
    }

    public class SPFieldMultiLineText : SPField
    {
        internal SPFieldMultiLineText(SPFieldCollection c, FieldData s, FieldData d) : base(c, s, d) { }

        /// <summary>
        /// NumberOfLines, RichText and IsolateStyles drop what is set in this stub, unlike
        /// SharePoint, which keeps them for Update.
        /// </summary>
        public int NumberOfLines
        {
            set { }
        }

        public bool RichText
        {
            set { }
        }

        public SPRichTextMode RichTextMode
        {
            get { return (SPRichTextMode)Data.RichTextMode; }
            set { Data.RichTextMode = (int)value; }
        }

        public bool IsolateStyles
        {
            set { }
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

        /// <summary>
        /// MinimumValue, MaximumValue and ShowAsPercentage drop what is set in this stub, unlike
        /// SharePoint, which keeps them in the field's settings.
        /// </summary>
        public double MinimumValue
        {
            set { }
        }

        public double MaximumValue
        {
            set { }
        }

        public bool ShowAsPercentage
        {
            set { }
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
            // The format set here is dropped, unlike SharePoint, which keeps it.
            set { }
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
