namespace Syrilix.SharePoint.UI.Administration.Lists
{
    public enum SynchronisationType
    {
        Add,
        Update,
        Delete,
        /// <summary>
        /// Asks DataAccess.GetSyncDataTable for the source's schema only (no rows).
        /// </summary>
        WriteBackChangesToManaged,
        /// <summary>
        /// -1 marks "no type", and the workflow start refuses to run with it.
        /// </summary>
        EMPTY = -1,
    }
}
