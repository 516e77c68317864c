// Stand-in for SharePoint's Microsoft.SharePoint.WebControls.MenuItemTemplate: one entry of a
// list view's menu.
using System.Web.UI;

namespace Microsoft.SharePoint.WebControls
{
    public class MenuItemTemplate : Control
    {
        public string Text { set { } }

        public string Description { set { } }

        public string ImageUrl { set { } }

        /// <summary>The URL the menu entry navigates to when clicked.</summary>
        public string ClientOnClickNavigateUrl { get; set; }
    }
}
