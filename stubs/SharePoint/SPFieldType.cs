// Stand-in for SharePoint's field enumerations: SPFieldType, SPNumberFormatTypes,
// SPDateTimeFieldFormatType, SPUrlFieldFormatType and SPRichTextMode.
namespace Microsoft.SharePoint
{
    public enum SPFieldType
    {
        Invalid = 0,
        Integer = 1,
        Text = 2,
        Note = 3,
        DateTime = 4,
        Counter = 5,
        Choice = 6,
        Lookup = 7,
        Boolean = 8,
        Number = 9,
        Currency = 10,
        URL = 11,
        Computed = 12,
        Threading = 13,
        Guid = 14,
        MultiChoice = 15,
        GridChoice = 16,
        Calculated = 17,
        File = 18,
        Attachments = 19,
        User = 20,
        Recurrence = 21,
        CrossProjectLink = 22,
        ModStat = 23,
        Error = 24,
        ContentTypeId = 25,
        PageSeparator = 26,
        ThreadIndex = 27,
        WorkflowStatus = 28,
        AllDayEvent = 29,
        WorkflowEventType = 30,
        MaxItems = 31
    }

    public enum SPNumberFormatTypes
    {
        Automatic = -1,
        NoDecimal = 0,
        OneDecimal = 1,
        TwoDecimals = 2,
        ThreeDecimals = 3,
        FourDecimals = 4,
        FiveDecimals = 5
    }

    public enum SPDateTimeFieldFormatType
    {
        DateOnly = 0,
        DateTime = 1
    }

    /// <summary>
    /// Only Hyperlink is defined in this stub; SharePoint also has an Image format.
    /// </summary>
    public enum SPUrlFieldFormatType
    {
        Hyperlink = 0
    }

    public enum SPRichTextMode
    {
        Compatible = 0,
        FullHtml = 1,
        HtmlAsXml = 2,
        ThemeHtml = 3
    }
}
