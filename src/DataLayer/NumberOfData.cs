/*
 * Row counts; ListProvider sends no limit for All and only schema for Validation.
 */
namespace Syrilix.SharePoint.UI.Administration.Lists.DataLayer
{
    public enum NumberOfData
    {
        Empty = -1,
        All = 0,
        Validation = 1,
        Preview = 10,
        SharewareMode = 25,
    }
}
