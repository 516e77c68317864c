// Stand-in for SharePoint namespaces the product imports without using a type of them:
// Microsoft.SharePoint.Security, Microsoft.BusinessData.MetadataModel and Microsoft.BusinessData.Runtime.
namespace Microsoft.SharePoint.Security
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.BusinessData.MetadataModel
{
    internal static class NamespaceMarker
    {
    }
}

namespace Microsoft.BusinessData.Runtime
{
    internal static class NamespaceMarker
    {
    }
}
