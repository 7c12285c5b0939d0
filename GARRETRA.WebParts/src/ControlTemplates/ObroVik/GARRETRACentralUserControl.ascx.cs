using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.GARRETRACentralWebPart;

namespace GARRETRA.WebParts.ControlTemplates.ObroVik
{
    /// <summary>
    /// The Central web part's view (GARRETRACentralUserControl.ascx): the switches between
    /// favourites and recent reports and between list and tiles, the favourites' breadcrumb, and
    /// the items its GARRETRACentralControl built. The user's choices go to the web part.
    /// </summary>
    public class GARRETRACentralUserControl : UserControl
    {
        #region Controls

        /// <summary>
        /// Log IDs: +0 PreRender, +1 a user choice that failed.
        /// </summary>
        uint logidbase = 11100;

        protected LinkButton FavoritesButton;
        protected LinkButton RecentButton;
        protected LinkButton ListViewButton;
        protected LinkButton TileViewButton;
        protected Repeater BreadCrumbRepeater;
        protected Label ErrorLabel;
        protected Repeater ItemsRepeater;

        #endregion //Controls

        #region Properties

        /// <summary>
        /// The web part whose personalized properties the view shows and changes.
        /// </summary>
        public GARRETRA.WebParts.GARRETRACentralWebPart.GARRETRACentralWebPart WebPart { get; set; }

        /// <summary>
        /// The items to show; set by the web part in its PreRender, null when they could not be built.
        /// </summary>
        public GARRETRACentralWebPartControl GARRETRACentralControl { get; set; }

        protected bool IsListView
        {
            get { return WebPart.IsListView; }
        }

        #endregion //Properties

        #region Rendering

        protected override void OnPreRender(EventArgs e)
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRACentralUserControl - OnPreRender", null);
            base.OnPreRender(e);

            FavoritesButton.Text = Utilities.Utilities.GetLocalizedString("GARRETRACentral_Favorites");
            FavoritesButton.Enabled = !WebPart.IsFavorites;
            RecentButton.Text = Utilities.Utilities.GetLocalizedString("GARRETRACentral_Recent");
            RecentButton.Enabled = WebPart.IsFavorites;
            ListViewButton.Text = Utilities.Utilities.GetLocalizedString("GARRETRACentral_ListView");
            ListViewButton.Enabled = !WebPart.IsListView;
            TileViewButton.Text = Utilities.Utilities.GetLocalizedString("GARRETRACentral_TileView");
            TileViewButton.Enabled = WebPart.IsListView;

            // The breadcrumb is shown inside a favourite group: the top of the favourites, then
            // each group entered.
            string[] trail = WebPart.favoritesBreadCrumbTrail ?? new string[0];
            List<string> crumbs = new List<string>();
            crumbs.Add(Utilities.Utilities.GetLocalizedString("GARRETRACentral_Favorites"));
            crumbs.AddRange(Array.ConvertAll(trail, GARRETRACentralWebPartControl.FolderTitle));
            BreadCrumbRepeater.Visible = WebPart.IsFavorites && trail.Length > 0;
            BreadCrumbRepeater.DataSource = crumbs;
            BreadCrumbRepeater.DataBind();

            ItemsRepeater.DataSource = GARRETRACentralControl == null ? new List<GARRETRAContentItemInfo>() : GARRETRACentralControl.Items;
            ItemsRepeater.DataBind();
        }

        protected GARRETRAContentItemInfo Item(RepeaterItem container)
        {
            return (GARRETRAContentItemInfo)container.DataItem;
        }

        /// <summary>
        /// The list view's line under an item: a folder's counts, a report's description and date.
        /// </summary>
        protected string Details(GARRETRAContentItemInfo item)
        {
            if (item.IsContentFolder)
            {
                return item.FolderContentsCountString;
            }
            return string.Format("{0} {1} {2:d}", item.Description, Utilities.Utilities.GetLocalizedString("LastModified"), item.LastModifiedDate);
        }

        #endregion //Rendering

        #region Events

        protected void FavoritesButton_Click(object sender, EventArgs e)
        {
            GARRETRACentralWebPartControl.ShowFavorites(WebPart, true);
        }

        protected void RecentButton_Click(object sender, EventArgs e)
        {
            GARRETRACentralWebPartControl.ShowFavorites(WebPart, false);
        }

        protected void ListViewButton_Click(object sender, EventArgs e)
        {
            GARRETRACentralWebPartControl.ShowListView(WebPart, true);
        }

        protected void TileViewButton_Click(object sender, EventArgs e)
        {
            GARRETRACentralWebPartControl.ShowListView(WebPart, false);
        }

        protected void BreadCrumbRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            GARRETRACentralWebPartControl.OpenBreadCrumb(WebPart, e.Item.ItemIndex);
        }

        protected void ItemsRepeater_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            try
            {
                string sbip = (string)e.CommandArgument;
                if (e.CommandName == "OpenFolder")
                {
                    GARRETRACentralWebPartControl.OpenFolder(WebPart, sbip);
                }
                else
                {
                    GARRETRACentralWebPartControl.SetFavorite(WebPart, sbip, e.CommandName == "AddToFavorites");
                }
            }
            catch (Exception ex)
            {
                ErrorLabel.Text = Utilities.Utilities.LogException(logidbase + 1, "ObroVik: GARRETRACentralUserControl - ItemsRepeater_ItemCommand", ex);
                ErrorLabel.Visible = true;
            }
        }

        #endregion //Events
    }
}
