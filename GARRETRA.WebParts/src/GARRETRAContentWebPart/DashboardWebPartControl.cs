/*
 * Renders a dashboard into the host web part through an ASP.NET asynchronous page task. During
 * pre-render it creates a DashboardService for the profile and registers the task. The begin
 * handler starts the service's RenderDashboard through a delegate. The end handler writes the
 * session details to a response cookie, wraps the returned markup in a sized div and adds it to
 * the web part's controls. A timeout or an exception produces a short error div instead, with a
 * correlation id when one was logged. The service and the rendered markup live in fields shared by
 * the handlers, so pre-render has to run before the begin and end handlers.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using GARRETRA.WebParts.Utilities;
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
    public class DashboardWebPartControl
    {
        /// <summary>
        /// Trace id base for this class; the messages below add offsets 1 to 5.
        /// </summary>
        private uint logidbase = 4000u;

        /// <summary>
        /// Assigned only in the constructor, and never null after it.
        /// </summary>
        GARRETRAContentWebPart mainWebPart;

        //##########################################################################
        //
        //  Constructor
        //
        //##########################################################################
        #region Constructor
        public DashboardWebPartControl(GARRETRAContentWebPart mainWebPart)
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: DashboardWebPartControl - Creation");
            // Rejecting a missing web part at construction lets every handler below use
            // mainWebPart without checking it.
            if (mainWebPart == null)
            {
                throw new ArgumentNullException("GARRETRAContentWebPart instance must be passed in.");
            }

            this.mainWebPart = mainWebPart;
        }
        #endregion


        //##########################################################################
        //
        //  Custom Control Event Handlers 
        //
        //##########################################################################
        #region Custom Control Event Handlers

        internal void Dashboard_OnPreRender(EventArgs e)
        {
            // With no content path, nothing is registered or rendered. With a path but no profile,
            // only a localized error div is added.
            if (!mainWebPart.IsContentPathEmtpy)
            {

                Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: DashboardWebPartControl - Dashboard_OnPreRender");
                MDProfile _profile = mainWebPart.metaDataProfile;
                if (_profile != null)
                {
                    // Whether the service includes the selector depends on this profile version
                    // check, which is passed to the DashboardService constructor.
                    bool containsDashboardSelector = Utilities.Utilities.IsDashboard44orLater( _profile ); 
                    _dashboardService = new DashboardService( mainWebPart, containsDashboardSelector );

                    var profileManager = mainWebPart.profileManager;
                    _dashboardService.Username = mainWebPart.Username;
                    // The page's async timeout is raised to at least 30 seconds and never lowered;
                    // a page that already allows 60 seconds keeps 60.
                    TimeSpan newTimeout = new TimeSpan(0, 0, 30);
                    if (mainWebPart.Page.AsyncTimeout < newTimeout)
                    {
                        mainWebPart.Page.AsyncTimeout = newTimeout;
                    }
                    // Registered with no state object and with executeInParallel set to true.
                    // ASP.NET calls the begin handler later in the page lifecycle, calls the end
                    // handler when the delegate completes, and calls the timeout handler if
                    // AsyncTimeout passes first.
                    mainWebPart.Page.RegisterAsyncTask(
                        new PageAsyncTask(
                            new BeginEventHandler(BeginRenderRequest),
                            new EndEventHandler(EndRenderRequest),
                            new EndEventHandler(RenderRequestTimeout),
                            null,
                            true));
                }
                else
                {
                    CreateErrorDiv(mainWebPart.Controls, Utilities.Utilities.GetLocalizedString("Error_ProfileNotFound"));
                }
            }
        }
        /// <summary>
        /// Matches the signature of DashboardService.RenderDashboard, so BeginInvoke and EndInvoke
        /// can run it away from the request thread.
        /// </summary>
        private delegate string AsyncRenderDashboard(string DashboardID, string webPartID, string userId, string acceptLanguage);

        /// <summary>
        /// The user id and the Accept-Language header are read here on the request thread. The
        /// delegate itself is passed as the async state, so EndRenderRequest can recover it and
        /// call EndInvoke.
        /// </summary>
        public IAsyncResult BeginRenderRequest(object caller, EventArgs args, AsyncCallback callback, object state)
        {
            AsyncRenderDashboard del = new AsyncRenderDashboard(_dashboardService.RenderDashboard);
            string sUserID = Utilities.Utilities.GetCurrentSharePointUserID();

            return del.BeginInvoke(mainWebPart.ContentFullPath, mainWebPart.ID, sUserID, mainWebPart.WebPartContext.Request.Headers.Get("Accept-Language"), callback, del);
        }

        private void EndRenderRequest(IAsyncResult asyncResult)
        {
            try
            {
                Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, "ObroVik: DashboardWebPartControl - EndRenderRequest");

                HttpCookie obroVikCookie = mainWebPart.WebPartContext.Response.Cookies["GARRETRAContentWebPartsSettings"];
                // update cookie if it's empty or if the session ID has changed.
                if (obroVikCookie == null || obroVikCookie["SessionID"] == null || obroVikCookie["SessionID"] != _dashboardService.SessionID)
                {
                    // The session id is stored in its protected form, tied to the user name,
                    // together with the session timeout and the profile's server and port.
                    mainWebPart.WebPartContext.Response.Cookies["GARRETRAContentWebPartsSettings"]["SessionID"] = DashboardService.ProtectSessionID(_dashboardService.SessionID, _dashboardService.Username);
                    mainWebPart.WebPartContext.Response.Cookies["GARRETRAContentWebPartsSettings"]["SessionTimeout"] = Convert.ToString(_dashboardService.SessionTimeout);
                    mainWebPart.WebPartContext.Response.Cookies["GARRETRAContentWebPartsSettings"]["Server"] = mainWebPart.metaDataProfile.ServerName;
                    mainWebPart.WebPartContext.Response.Cookies["GARRETRAContentWebPartsSettings"]["Port"] = Convert.ToString(mainWebPart.metaDataProfile.ServerPort);
                }

                // AsyncState is the delegate passed to BeginInvoke. EndInvoke returns the markup
                // from RenderDashboard or rethrows its exception, and the catch blocks below turn
                // that exception into an error div.
                AsyncRenderDashboard del = (AsyncRenderDashboard)asyncResult.AsyncState;

                _renderResult = del.EndInvoke(asyncResult);
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.Append("<div ");
                System.Web.UI.WebControls.Unit unitHeight;
                // Without a configured height the outer div is 400 pixels high; a width is written
                // only when the web part has one.
                if (mainWebPart.Height.IsEmpty)
                {
                    unitHeight = new System.Web.UI.WebControls.Unit(400, System.Web.UI.WebControls.UnitType.Pixel);
                }
                else
                {
                    unitHeight = mainWebPart.Height;
                }
                if (mainWebPart.Width.IsEmpty)
                {
                    builder.AppendFormat("style='height:{0};'", unitHeight.ToString());
                }
                else
                {
                    builder.AppendFormat("style='height:{0}; width:{1};'", unitHeight.ToString(), mainWebPart.Width.ToString());
                }

                // Only a size in pixels leaves room for the border; other units are kept as they are.
                System.Web.UI.WebControls.Unit unitDashboardHeight = unitHeight.Type == UnitType.Pixel ? new Unit(unitHeight.Value - 2, UnitType.Pixel) : unitHeight;
                // The inner size fills the %styles% placeholder in the rendered markup. Example: a
                // 400px outer height gives 398px inside, a height of 50% stays 50%, and a missing
                // width becomes width: 100%.
                StringBuilder sbDashboardSize = new StringBuilder();
                if (mainWebPart.Width.IsEmpty)
                {
                    sbDashboardSize.AppendFormat("height:{0}; width: 100%", unitDashboardHeight.ToString());
                }
                else
                {
                    // A pixel width also loses 2 pixels, so 600px becomes 598px; other unit types
                    // pass through unchanged.
                    Unit unitDashboardWidth = mainWebPart.Width.Type == UnitType.Pixel ? new Unit(mainWebPart.Width.Value - 2, UnitType.Pixel) : mainWebPart.Width;
                    sbDashboardSize.AppendFormat("height:{0}; width:{1}", unitDashboardHeight.ToString(), unitDashboardWidth.ToString());
                }
                // Every %styles% in the returned markup is replaced, and markup without it is left
                // as it is.
                _renderResult = _renderResult.Replace("%styles%", sbDashboardSize.ToString());

                builder.AppendFormat(" >{0}</div>", _renderResult);
                // A LiteralControl writes the wrapped markup to the page exactly as built here.
                LiteralControl htmlLit = new LiteralControl(builder.ToString());
                mainWebPart.Controls.Add(htmlLit);
            }
            catch (System.Security.SecurityException aex)
            {
                string strMethodname = "ObroVik: DashboardWebPartControl - EndRenderRequest - ERROR:";
                // Security failures get their own message. The Guid returned by LogMsg is shown as
                // a correlation id, so the text on the page can be matched to the trace log.
                Guid corrID = Utilities.Utilities.LogMsg(logidbase + 3, TraceSeverity.Unexpected, strMethodname, aex);
                CreateErrorDiv(mainWebPart.Controls, Utilities.Utilities.GetLocalizedString("Error_DashboardSecurity"), corrID.ToString());
            }
            catch (Exception exc)
            {
                string strMethodname = "ObroVik: DashboardWebPartControl - EndRenderRequest - ERROR:";
                // Any other failure is logged with the next offset and shown with a general
                // message and its correlation id.
                Guid corrID = Utilities.Utilities.LogMsg(logidbase + 4, TraceSeverity.Unexpected, strMethodname, exc);
                CreateErrorDiv(mainWebPart.Controls, Utilities.Utilities.GetLocalizedString("Error_DashboardGeneral"), corrID.ToString());
            }
        }

        private void RenderRequestTimeout(IAsyncResult result)
        {
            // Called when AsyncTimeout passes before the render finishes; the timeout message is
            // shown without a correlation id.
            Utilities.Utilities.LogMsg(logidbase + 5, TraceSeverity.High, "ObroVik: DashboardWebPartControl - RenderRequestTimeout");
            CreateErrorDiv(mainWebPart.Controls, Utilities.Utilities.GetLocalizedString("Error_DashboardRetrievalTimeOut"));
        }

        protected void CreateErrorDiv(ControlCollection controls, string message)
        {
            // Adds one bold grey div holding the message to the given collection.
            LiteralControl htmlLit = new LiteralControl(string.Format("<div style='font-weight:bold; margin-top:12px; margin-left:12px; margin-bottom: 12px; color:#4C4C4C;'>{0}</div>", message));
            controls.Add(htmlLit);
        }

        protected void CreateErrorDiv(ControlCollection controls, string message, string corrID)
        {
            // The localized CorrelationID text is used as a format string with corrID as {0}. The
            // second div is added to mainWebPart.Controls; every caller here also passes
            // mainWebPart.Controls, so both divs land in the same collection.
            CreateErrorDiv(controls, message);

            string correlationText = string.Format(Utilities.Utilities.GetLocalizedString( "CorrelationID" ), corrID);
            LiteralControl subHead = new LiteralControl("<div style='font-style:italic; margin-left:12px; margin-bottom: 12px; color:#4C4C4C;'>" + correlationText + "</div>");
            mainWebPart.Controls.Add(subHead);
        }

        #endregion 

        //##########################################################################
        //
        //  Custom Properties 
        //
        //##########################################################################
        #region Custom Properties 
        
        private bool _displayDashboardSelector = false;
        /// <summary>
        /// Personalized at shared scope and hidden from the tool pane by WebBrowsable(false).
        /// </summary>
        [WebDescription("Determines whether or not the dashboard selector drop-down is included at the bottom of the web part.")]
        [WebBrowsable(false)]
        [WebDisplayName("Display Dashboard Selector")]
        [Personalizable(PersonalizationScope.Shared)]
        public bool DisplayDashboardSelector
        {
            get { return _displayDashboardSelector; }
            set { _displayDashboardSelector = value; }
        }

        #endregion 
        
        
        /// <summary>
        /// Created anew on each pre-render that has a profile, and read by both async handlers.
        /// </summary>
        private DashboardService _dashboardService;

        /// <summary>
        /// Holds the markup from EndInvoke while it is sized and wrapped.
        /// </summary>
        private string _renderResult;
    }
}
