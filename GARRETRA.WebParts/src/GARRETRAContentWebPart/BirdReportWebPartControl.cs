/*
 * Supplies the parts that the shared iframe web part control needs to show one bird report: the
 * URL to load, the iframe id and a display title. For profiles that IsVA62orLater accepts, the URL
 * is built here. The content path is split into folder and report name, and viewer options taken
 * from the web part's settings are added. For other profiles, a helper builds the URL from the web
 * part. The base class reads the URL and the iframe id while it renders.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using GARRETRA.WebParts.WebPartsCommon;
using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
    public class BirdReportWebPartControl : GARRETRACommonWebPartControl
    {
        /// <summary>
        /// Trace id base for this class; the messages below add offsets 1 to 4.
        /// </summary>
        private uint logidbase = 6000u;

        #region Constructor
        /// <summary>
        /// The null check and the storing of the web part happen in the base constructor.
        /// </summary>
        public BirdReportWebPartControl( GARRETRAContentWebPart mainWebPart ) : base ( mainWebPart )
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: BirdReportWebPartControl - Creation");
        }
        #endregion


        #region Abstract Attribute Overrides
        //##########################################################################
        //
        //  Abstract Attribute Overrides
        //
        //##########################################################################
        protected override string ContentFullWebAppURL
        {
            get
            {
                string strApplicationURL = null;

                Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: BirdReportWebPartControl - ContentFullWebAppURL");

                if ( Utilities.Utilities.IsVA62orLater(mainWebPart.metaDataProfile) )
                {
                    string fullpath = mainWebPart.ContentFullPath;
                    // The path is split at the last '/'. For '/Shared Data/Reports/Sales' the name
                    // is 'Sales' and the path is '/Shared Data/Reports'. A path with no '/' makes
                    // LastIndexOf return -1, and Substring(0, -1) then throws
                    // ArgumentOutOfRangeException.
                    int index = fullpath.LastIndexOf("/");
                    string reportName = fullpath.Substring(index + 1);
                    string reportPath = fullpath.Substring(0, index );

                    StringBuilder sbParams = new StringBuilder();
                    // Both values are URL-encoded because paths can hold spaces and '/'. The query
                    // starts with '/?', always asks for view-only mode, and is passed to
                    // VAViewer62Url together with the profile.
                    sbParams.AppendFormat("/?{0}={1}", "reportPath", HttpUtility.UrlEncode(reportPath))
                             .AppendFormat("&{0}={1}&reportViewOnly=true", "reportName", HttpUtility.UrlEncode(reportName));
                    // Hiding comments also turns off the properties panel in the same step.
                    if (!mainWebPart.ShowComments)
                    {
                        sbParams.Append("&commentsEnabled=false&propertiesEnabled=false");
                    }

                    if (mainWebPart.DisableTimeout)
                    {
                        sbParams.Append("&timeoutEnabled=false");
                    }
                                        
                    // The app switcher is turned off in every case, whatever the other settings
                    // are.
                    sbParams.Append("&appSwitcherDisabled=true");
                    strApplicationURL = Utilities.Utilities.VAViewer62Url( sbParams.ToString(), mainWebPart.metaDataProfile );
                }
                else
                {
                    // For other versions the whole URL comes from the helper, and it is logged in
                    // full here.
                    strApplicationURL = Utilities.Utilities.BirdReportUrl(mainWebPart); 
                    string strMessage = string.Format( "ObroVik: BirdReportWebPartControl - ContentFullWebAppURL - Bird Report Url = {0}", 
                                                        strApplicationURL);
                    Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, strMessage);

                }             
                return strApplicationURL;
            }
        }

        protected override string IFrameId
        {
            get
            {
                Utilities.Utilities.LogMsg(logidbase + 3, TraceSeverity.Verbose, "ObroVik: BirdReportWebPartControl - IFrameId");
                // The web part's ClientID makes the id unique per web part, so two reports on one
                // page get separate iframes and separate refresh functions.
                string result = string.Format( "_GARRETRAReportIframe_{0}", mainWebPart.ClientID ); 
                Utilities.Utilities.LogMsg(logidbase + 4, TraceSeverity.Verbose, "ObroVik: BirdReportWebPartControl - IFrameId - GARRETRAReportFrame = " + result);
                return result;
            }
        }

        protected override string ContentTitle
        {
            get
            {
                string strT = mainWebPart.ContentFullPath;

                Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: BirdReportWebPartControl - ContentTitle");

                try
                {
                    // When ParsePath returns more than one element, the last element becomes the
                    // title. When it returns null or a single element, or throws, the full content
                    // path is returned unchanged.
                    List<String> parsed = Utilities.Utilities.ParsePath(strT, mainWebPart.metaDataProfile.ServiceUrl);
                    if (parsed != null && parsed.Count > 1)
                    {
                        strT = parsed[parsed.Count - 1];
                    }
                }
                catch (Exception exc)
                {
                    // Errors are logged and swallowed, so a title is always returned.
                    Utilities.Utilities.LogException(logidbase + 1, "ObroVik: BirdReportWebPartControl - ContentTitle", exc);
                }

                return strT;
            }
        }
        #endregion 
    }
}
