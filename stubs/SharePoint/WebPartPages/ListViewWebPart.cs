// Stand-in for SharePoint's Microsoft.SharePoint.WebPartPages.ListViewWebPart: the web part that
// shows a list on a page; ListName holds the list's id in braces.
using System.Web.UI;

namespace Microsoft.SharePoint.WebPartPages
{
    public class ListViewWebPart : Control
    {
        public string ListName { get; set; }
    }
}
