/*
 * Hosts the Central user control and keeps each user's personalized view state: favourites or
 * recent reports, list view or not, and the trail of favourite groups entered. CreateChildControls
 * loads the .ascx and gives it a back-reference to this web part. OnPreRender then builds a new
 * GARRETRACentralWebPartControl, which reads these properties and fetches items through the
 * service. That control's static methods change the properties and save them. In preview or design
 * mode, only a localized message is shown. Errors from either step go to DisplayError.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceModel;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.Security;
using Microsoft.SharePoint;
using GARRETRA.WebParts.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using System.Security.Principal;
using GARRETRA.WebParts.WebPartsCommon;
using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.ControlTemplates.ObroVik;
namespace GARRETRA.WebParts.GARRETRACentralWebPart
{
    [ToolboxItem(false)]
    public class GARRETRACentralWebPart : GARRETRACommonWebPart
    {
        private GARRETRACentralUserControl _garretraCentralUserControl;
        /// <summary>
        /// Holds the SBIPs of the favourite groups entered, with the last one shown; null or empty
        /// means the top of the favourites.
        /// </summary>
        private string[] _favoritesBreadCrumbTrail = null;
        /// <summary>
        /// Base of this class's log IDs; base + 1 is the preview-mode message in OnPreRender.
        /// </summary>
        uint logidbase = 10000;
        private bool _isFavorites = false;
        private bool _isListView = false;
        public GARRETRACentralWebPart()
        {
            //Set help URL and help mode
            HelpUrl = Utilities.Utilities.GetHelpURL();
            // Modeless help opens without blocking the page.
            HelpMode = WebPartHelpMode.Modeless;
        }

        protected override void CreateChildControls()
        {

            // Override the CreateChildControls method.
            if ((this.Parent is WebPartPreview) || (DesignMode))
            {
                // Only this message is rendered, so no service call or control load happens while
                // the part is previewed or designed.
                this.Controls.Add(new Literal()
                {
                    Text = GARRETRA.WebParts.Utilities.Utilities.GetLocalizedString("GARRETRACentralPreviewMsg")
                });
                return;
            }

            try
            {
                base.CreateChildControls();

                // Discards any controls the base call added, so the user control is the only
                // child.
                this.Controls.Clear();
                // The "as" cast gives null for a control of another type, and the next lines then
                // throw; that exception is caught below and displayed.
                _garretraCentralUserControl = Page.LoadControl(@"/_ControlTemplates/ObroVik/GARRETRACentralUserControl.ascx") as GARRETRACentralUserControl;
                this.Controls.Add(_garretraCentralUserControl);
                // The back-reference lets the user control read this part's personalized
                // properties and pass it to the static choice methods.
                _garretraCentralUserControl.WebPart = this;
            }
            catch (Exception ex)
            {
                // The message is the localized prefix followed by the exception text in italics.
                DisplayError(string.Format("{0} <i>{1}</i>", Utilities.Utilities.GetLocalizedString("ExceptionMessage"), ex.Message));
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnUnload(EventArgs e)
        {
            base.OnUnload(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            if ((this.Parent is WebPartPreview) || (DesignMode))
            {
                // Returns before base.OnPreRender, so nothing else of pre-render runs in preview.
                Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: GARRETRACentralWebPart - OnPreRender - Preview Mode", null);

                return;
            }
            base.OnPreRender(e);
            try
            {
                // Made here rather than in OnLoad because postback event handlers run between Load
                // and PreRender; choices they saved are therefore already on the properties when
                // the items are built.
                _garretraCentralUserControl.GARRETRACentralControl = new GARRETRACentralWebPartControl(this);
            }
            catch (Exception ex)
            {
                DisplayError(string.Format("{0} <i>{1}</i>", Utilities.Utilities.GetLocalizedString("ExceptionMessage"), ex.Message));
            }
        }

        // Web Part Property Implementations

        /// <summary>
        /// Create the EditorPart for my Web Part's custom properties.
        /// </summary>
        /// <returns>An EditorPartCollection object</returns>
        public override EditorPartCollection CreateEditorParts()
        {
            // Create a generic collection to hold the EditorPart objects.
            List<EditorPart> partArray = new List<EditorPart>();

            // Create an instance of the EditorPart class.
            GARRETRACentralEditorPart editorPart = new GARRETRACentralEditorPart();
            // Prefixing this part's ID keeps the editor part's ID unique when several of these
            // parts share a page.
            editorPart.ID = this.ID + "garretraEditorPart";

            // Add the new editor part to the array of editor parts.
            partArray.Add(editorPart);

            // Create and return the standard editor part collection.
            return new EditorPartCollection(partArray);
        }

        /// <summary>
        /// User scope gives each user their own value; WebBrowsable(false) keeps it out of the
        /// property pane, since only the static choice methods change it.
        /// </summary>
        [Personalizable(PersonalizationScope.User)]
        [WebBrowsable(false)]
        public string[] favoritesBreadCrumbTrail { get { return _favoritesBreadCrumbTrail; } set { _favoritesBreadCrumbTrail = value; } }

        [Personalizable(PersonalizationScope.User)]
        [WebBrowsable(false)]
        public bool IsFavorites { get { return _isFavorites; } set { _isFavorites = value; } }

        [Personalizable(PersonalizationScope.User)]
        [WebBrowsable(false)]
        public bool IsListView { get { return _isListView; } set { _isListView = value; } }
    }
}
