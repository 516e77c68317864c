/*
 * Adds a menu item for the list update page and shows it only inside a list view web part whose
 * list has an entry in the configuration list of the current web. CreateChildControls builds the
 * item; OnLoad then makes sure it exists, hides it, walks up to the enclosing ListViewWebPart,
 * reads its list id and, when an entry is found, fills in the item's URL and shows it. Any
 * exception on the way leaves the item hidden.
 */
using System;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using Microsoft.SharePoint.WebPartPages;
using Syrilix.SharePoint.UI.Administration.Lists.Configuration;
using Microsoft.SharePoint;

namespace Syrilix.SharePoint.UI.Administration.Lists.Controls
{
    public class UpdateActionControl : System.Web.UI.WebControls.WebControl
    {
        #region member variables
        private MenuItemTemplate _action;
        #endregion

        protected override void CreateChildControls()
        {
            // ClientOnClickNavigateUrl starts as the unfilled pattern; OnLoad replaces it only
            // when a configuration entry is found and hides the item otherwise.
            _action = new MenuItemTemplate
                      {
                          Text = Helpers.GetResource(Constants.RESOURCE_UPDATE_ACTION_TITLE),
                          Description = Helpers.GetResource(Constants.RESOURCE_UPDATE_ACTION_DESCRIPTION),
                          ImageUrl = Constants.URL_UPDATE_ACTION_IMAGE,
                          ClientOnClickNavigateUrl = Constants.URL_UPDATE_ACTION_URLACTION
                      };

            this.Controls.Add(_action);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            try
            {
                EnsureChildControls();
                // Hidden first so that every path finding no web part or no configuration entry
                // ends with the item hidden.
                _action.Visible = false;
                ListViewWebPart currentListPart = GetParentListViewWebPart();
                if (currentListPart != null)
                {
                    // The web part's ListName is read as the list id; the Guid constructor throws
                    // FormatException for any other text, which the catch below turns into a
                    // hidden item.
                    Guid listId = new Guid(currentListPart.ListName);

                    using (BdlcConfigurationList bdlcConfig = new BdlcConfigurationList(SPContext.Current.Web))
                    {
                        BdlcConfigurationListItem configline = bdlcConfig.GetItemBySpWebIdAndSpListId(SPContext.Current.Web.ID, listId);

                        if(configline != null)
                        {
                            _action.Visible = true;
                            _action.ClientOnClickNavigateUrl = string.Format(Constants.URL_UPDATE_ACTION_URLACTION,
                                                                             listId, configline.LinkToList.Url);
                        }
                    
                    }
                }
            }
            catch (Exception)
            {
                _action.Visible = false;
            }
        }
        

        /// <summary>
        /// Returns the parent list view web part if present - otherwise null.
        /// </summary>
        private ListViewWebPart GetParentListViewWebPart()
        {
            // Starts at the parent, so the nearest enclosing ListViewWebPart is the one returned.
            Control current = this.Parent;

            while (current != null)
            {
                if (current is ListViewWebPart)
                {
                    return (ListViewWebPart)current;
                }

                current = current.Parent;
            }

            return null;
        }
    }
}
