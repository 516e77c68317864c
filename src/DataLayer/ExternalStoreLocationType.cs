/*
 * Enumerates external store locations; EMPTY is -1, below Default's zero.
 */
namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    public enum ExternalStoreLocationType
    {
        Default,
        WebConfig,
        SecureStore,
        EMPTY = -1,
    }
}
