// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.MenuItemTemplate: one entry of a
// list view's menu.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class MenuItemTemplate : Control
    {
        public string Text { get; set; }

        public string Description { get; set; }

        public string ImageUrl { get; set; }

        /// <summary>The URL the menu entry navigates to when clicked.</summary>
        public string ClientOnClickNavigateUrl { get; set; }
    }
}
