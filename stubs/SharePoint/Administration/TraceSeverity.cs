// Stand-in for SharePoint's Microsoft.SharePoint.Administration.TraceSeverity (ULS log levels).
namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        Unexpected = 10,
        High = 20,
        Medium = 50,
        Verbose = 100
    }
}
