using System.ComponentModel;

namespace Syrilix.SharePoint.UI.Administration.Lists.Logging
{
    /// <summary>
    /// The area a log entry belongs to; Logger writes the Description text as the entry's category.
    /// </summary>
    public enum LogCategory
    {
        [Description("BDLC Unknown Message")]
        UnknownMessage,
        [Description("BDLC Unknown Error")]
        UnknownError,
        [Description("BDLC Internal")]
        Internal,
        [Description("BDLC Debug")]
        Debug,
        [Description("BDLC Settings")]
        Settings,
        [Description("BDLC Write Back")]
        WriteBack,
        [Description("BDLC Update")]
        Update,
        [Description("BDLC Timer Job")]
        TimerJob,
        [Description("BDLC Configuration List")]
        ConfigList,
        [Description("BDLC Field Mapping")]
        Mapping,
        [Description("BDLC License")]
        License,
        [Description("BDLC Security")]
        Security,
    }
}
