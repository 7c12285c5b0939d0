using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.WebPartsCommon;
using GARRETRA.WebParts.Utilities;


namespace GARRETRA.WebParts.GARRETRACentralWebPart
{
    /// <summary>
    /// This class creates the editor part, which is the GARRETRA-specified
    /// portion of the tool pane that enables you to change the web
    /// part's settings.
    /// </summary>
    public class GARRETRACentralEditorPart : GARRETRACommonEditorPart
    {
        #region Constructor

        /// <summary>
        /// Log IDs for this class are offsets from this base: +1 ApplyChanges, +2 SyncChanges.
        /// </summary>
        uint logidbase = 1100;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public GARRETRACentralEditorPart()
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRACentralEditorPart - Creation", null);
            
        }

      #endregion //Constructor

        #region ApplyChanges

        public override bool ApplyChanges()
        {
            Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: GARRETRACentralEditorPart - ApplyChanges", null);

            // The cast throws if the edited web part does not derive from GARRETRACommonWebPart;
            // that failure is logged and shown in ErrorDiv instead of escaping.
            try
            {
                ////save webPart values (from dropdown lists) to personalization values
                ((GARRETRACommonWebPart)WebPartToEdit).ProfileID = ConnNameDropdown.SelectedValue;
            }
            catch (Exception ex)
            {
                string msg = Utilities.Utilities.LogException(logidbase + 1, "ObroVik: GARRETRACentralEditorPart - ApplyChanges", ex);

                if (ErrorDiv != null)
                {
                    ErrorDiv.InnerText = msg;
                    ErrorDiv.Visible = true;
                }

                // Returning false keeps the tool pane open with the error visible and skips the
                // base ApplyChanges.
                return false;
            }
            // The new ProfileID is set on the web part before the base call runs.
            return base.ApplyChanges();
        }

      #endregion ApplyChanges

        #region CreateChildControls

        protected override void CreateChildControls()
        {
            try
            {
                // An exception from building the common editor controls is logged and not rethrown,
                // so later members such as ConnNameDropdown or ErrorDiv may be null; ApplyChanges
                // checks ErrorDiv for that reason.
                base.CreateChildControls();
            }
            catch (Exception exc)
            {
                Utilities.Utilities.LogMsg(logidbase + 3, TraceSeverity.Unexpected, "ObroVik: GARRETRACentralEditorPart - CreateChildControls", exc);
            }
        }
        #endregion //CreateChildControls

        #region SyncChanges

        public override void SyncChanges()
        {
            Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, "ObroVik: GARRETRACentralEditorPart - SyncChanges", null);
            //** Ensure ChildControls are set up**
            this.EnsureChildControls();

            // The getter itself adds the profile-not-found error to the web part's controls, so
            // this check also surfaces the message; skipping base sync leaves the dropdown
            // untouched when neither the stored profile nor profile "-1" exists.
            if (((GARRETRACommonWebPart)base.WebPartToEdit).IsProfileNotDefined)
            {
                return;
            }

            // write values to interface
            base.SyncChanges();
        }

      #endregion SyncChanges
    }
}
