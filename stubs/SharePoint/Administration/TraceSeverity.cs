// Stand-in for SharePoint's Microsoft.SharePoint.Administration.TraceSeverity (ULS log levels).
namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity
    {
        None = 0,
        Unexpected = 10,
        Monitorable = 15,
        High = 20,
        Medium = 50,
        Verbose = 100,
        VerboseEx = 200
    }
}
