/*
 * Tells a Windows user apart from another user kind; WindowsUser is zero.
 */
namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    internal enum ExternalStoreUserType
    {
        WindowsUser,
        User,
    }
}
