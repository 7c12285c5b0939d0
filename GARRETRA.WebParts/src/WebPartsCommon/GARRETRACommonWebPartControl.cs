/*
 * Shared rendering for content web parts that show their content in an iframe. Subclasses supply
 * the iframe id and the URL to load. RenderContents writes the stylesheet, the jQuery and common
 * script includes, a small refresh function named after the iframe id, a details bar for bird
 * reports, and then the iframe pointing at that URL. Verbs adds a Refresh menu entry whose script
 * calls that same function, so the entry works on pages where RenderContents has written the
 * function. Rendering errors are logged and replaced by a red message carrying a correlation id.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using GARRETRA.WebParts.GARRETRAContentWebPart;
using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.Text; 
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace GARRETRA.WebParts.WebPartsCommon
{
    public abstract class GARRETRACommonWebPartControl
    {
        /// <summary>
        /// Trace id base for this class; the messages below add offsets 1 and 2.
        /// </summary>
        private uint logidbase = 5000u;

        /// <summary>
        /// The host web part. It is never null after construction, and subclasses read their
        /// settings and profile from it.
        /// </summary>
        protected GARRETRA.WebParts.GARRETRAContentWebPart.GARRETRAContentWebPart mainWebPart;

        #region Abstract Attribute definitions
        //##########################################################################
        //
        //  Abstract Attribute definitions
        //
        //##########################################################################

        protected abstract string IFrameId { get; }
        /// <summary>
        /// Read once per render; the value goes both into the iframe src and into the refresh
        /// script.
        /// </summary>
        protected abstract string ContentFullWebAppURL { get; }

        /// <summary>
        /// Subclasses may override this; the base returns an empty title.
        /// </summary>
        protected virtual string ContentTitle
        {
            get
            {
                return string.Empty;
            }
        }

        #endregion

        #region Constructor
        //##########################################################################
        //
        //  Constructor
        //
        //##########################################################################
        public GARRETRACommonWebPartControl( GARRETRA.WebParts.GARRETRAContentWebPart.GARRETRAContentWebPart mainWebPart )
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPartControl - Creation");
            // Rejecting null here lets every member, and every subclass, use mainWebPart without
            // checking it.
            if (mainWebPart == null)
            {
                throw new ArgumentNullException("GARRETRAContentWebPart instance must be passed in.");
            }

            this.mainWebPart = mainWebPart;
        }
        #endregion

        //Create a new custom verb for the base class.
        #region Verbs

        //##########################################################################
        //
        //  Verbs
        //
        //##########################################################################
        /// <summary>
        /// Adds the "Refresh" verb, which reloads the content of the iframe, to the existing verbs.
        /// </summary>
        internal WebPartVerbCollection Verbs(WebPartVerbCollection existingVerbs)
        {
            Utilities.Utilities.LogMsg(logidbase+1, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPartControl - Verbs" );

            string strScript;

              // The name has to match the function that RenderContents writes (_GARRETRA_Refresh_
              // plus IFrameId), or the verb calls an undefined function.
              strScript = "javascript: _GARRETRA_Refresh_" + this.IFrameId + "( );";

            // The web part ID prefix makes the verb id unique per web part; the existing verbs are
            // kept and Refresh is added after them.
            WebPartVerb refreshVerb = new WebPartVerb(mainWebPart.ID + "_RefreshVerb",
                                                      strScript
                                                      );

            refreshVerb.Description = Utilities.Utilities.GetLocalizedString("RefreshDescription");
            refreshVerb.Text = Utilities.Utilities.GetLocalizedString("Refresh");

            return new WebPartVerbCollection(existingVerbs, new WebPartVerb[] { refreshVerb });
        }

        #endregion
        #region Rendering Controls

        //##########################################################################
        //
        //  Rendering Controls
        //
        //##########################################################################
        /// <summary>
        ///  It will render the Iframe contents for the File chosen.
        /// </summary>
        internal void RenderContents(HtmlTextWriter writer)
        {
            //If Selected File is empty, nothing to render.
            if (!mainWebPart.IsContentPathEmtpy)
            {

                Utilities.Utilities.LogMsg(logidbase+2, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPartControl - RenderContents" );
                try
                {
                    //This is what will be displayed with Iframe.
                    string IFrameContent = this.ContentFullWebAppURL;

                    // Force the height of the web part to be 650 pixels
                    mainWebPart.Height = new System.Web.UI.WebControls.Unit(GARRETRACommonWebPart.DEFAULT_WEBPART_HEIGHT);
                    
                    //local function name that will be called when Content is refreshed.
                    string sRefreshMethodName = "_GARRETRA_Refresh_" + this.IFrameId ;

                    //Refresh Logic
                    StringBuilder strBuilder = new StringBuilder(); 
                        // The stylesheet and both scripts are written on every render, with jQuery
                        // included before the common script.
                        strBuilder.AppendLine("<link rel=\"stylesheet\" type=\"text/css\" href=\"/_Layouts/ObroVik/Styles/ObroViktyles.css\" />"); 
                        strBuilder.AppendLine("<script type=\"text/javascript\" src=\"/_Layouts/ObroVik/JScripts/jquery-1.11.1.min.js\" >"); 
                        strBuilder.AppendLine("</script>"); 
                        strBuilder.AppendLine("<script type=\"text/javascript\" src=\"/_Layouts/ObroVik/JScripts/GARRETRACommonJScript.js\" >"); 
                        strBuilder.AppendLine("</script>"); 

                        strBuilder.AppendLine("<script type=\"text/javascript\" language=\"javascript\" >"); 
                        // The function resets the iframe's src to the same URL the iframe is given
                        // below, which reloads its content. It does nothing when no element has
                        // that id.
                        strBuilder.AppendLine("function " + sRefreshMethodName + "()"); 
                        strBuilder.AppendLine("{"); 
                        strBuilder.AppendLine("   var iframe = document.getElementById( '" + this.IFrameId + "' );"); 
                        strBuilder.AppendLine("   if ( iframe ) { iframe.src = \"" + IFrameContent + "\"; }"); 
                        strBuilder.AppendLine("}"); 
                        strBuilder.AppendLine() ; 
                        strBuilder.AppendLine("</script>"); 

                        // The script block is written before the iframe, so the function exists by
                        // the time the verb can be clicked.
                        writer.Write(strBuilder); 

                    // The iframe takes 98% of the height by default. Bird reports use 90% to leave
                    // room for the title bar written above the iframe.
                    string height = "98%";
                    // A case-insensitive comparison with the name of the BirdReports enum value.
                    if (string.Compare(mainWebPart.ContentType, FolderInfo.FileTypes.BirdReports.ToString(), true) == 0)
                    {
                        string filepath = mainWebPart.ContentFullPath;
                        ContentInfo cvInfo = Utilities.Utilities.GetContentInfo(mainWebPart.metaDataProfile, filepath, FolderInfo.FileTypes.BirdReports);
                        height = "90%";
                        string visUrl = Utilities.Utilities.GetVAUrl(filepath, mainWebPart.metaDataProfile);
                        string linkUrl = Utilities.Utilities.GetSharedUrl(mainWebPart.metaDataProfile, filepath);
                        // When no shared link is returned, the open-viewer link falls back to the
                        // viewer URL.
                        if (string.IsNullOrEmpty(linkUrl))
                        {
                            linkUrl = visUrl;
                        }
                        string linkText = Utilities.Utilities.GetLocalizedString("openViewer");
                        string garretraCVDetailsID = string.Format("{0}_{1}", "garretraCVDetailsID",mainWebPart.ClientID);
                        string detailsText = Utilities.Utilities.GetLocalizedString("details");
                        string labelHTMLType = Utilities.Utilities.GetLocalizedString("GARRETRACentral_Type");
                        string typeString = Utilities.Utilities.getTranslatedType(mainWebPart.ContentType, SPContext.Current);
                        string labelHTMLDesc = Utilities.Utilities.GetLocalizedString("GARRETRACentral_Desc");
                        // Text taken from the content info is HTML-encoded before it goes into the
                        // title bar template, and a missing description is replaced by a localized
                        // placeholder.
                        string rawDesc = string.IsNullOrEmpty(cvInfo.Description) ? Utilities.Utilities.GetLocalizedString("DescriptionNotAvailable") : cvInfo.Description;
                        string desc = HttpUtility.HtmlEncode(rawDesc);

                        string labelHTMLLoc = Utilities.Utilities.GetLocalizedString("Location"); ;
                        string labelHTMLModified = Utilities.Utilities.GetLocalizedString("LastModified"); ;
                        string author = HttpUtility.HtmlEncode(cvInfo.LastModifiedBy);
                        // Each cell reads 'author, date', or only the part that is present.
                        string modified = GetAuthorDateCell(author, cvInfo.LastModified);

                        string labelHTMLCreated = Utilities.Utilities.GetLocalizedString("CreatedBy"); ;
                        string createdby = HttpUtility.HtmlEncode(cvInfo.CreatedBy);
                        string created = GetAuthorDateCell(createdby, cvInfo.CreatedOn);

                        string locString = HttpUtility.HtmlEncode(cvInfo.DisplayName);
                        string locUrl = HttpUtility.HtmlEncode(filepath);
                        // The 16 arguments fill the template's numbered slots by position, 0
                        // through 15, so any change to their order or count has to match the
                        // template.
                        string cvTitleBar = string.Format(HTMLNoTranslate.cvTitleBarHTML, 
                                                linkUrl, 
                                                linkText,
                                                garretraCVDetailsID,
                                                detailsText,
                                                labelHTMLType,
                                                typeString,
                                                labelHTMLDesc,
                                                desc,
                                                labelHTMLLoc,
                                                locUrl,
                                                labelHTMLCreated,
                                                created,
                                                labelHTMLModified,
                                                modified,
                                                locString,
                                                visUrl );
                        writer.Write(cvTitleBar);
                    }

                    // WriteAttribute HTML-encodes the title through its third argument, and the
                    // other attributes are written as given. The div inside the iframe is fallback
                    // text for browsers that cannot show iframes.
                    writer.WriteBeginTag("iframe");
                            writer.WriteAttribute("title", mainWebPart.Title, true);
                            writer.WriteAttribute("id", this.IFrameId );
                            writer.WriteAttribute("frameBorder", "0");
                            writer.WriteAttribute("width", "100%");
                            writer.WriteAttribute("height", height );

                            writer.WriteAttribute("src", IFrameContent);
                            writer.Write(HtmlTextWriter.TagRightChar);
                                  writer.WriteFullBeginTag("div");
                                        writer.Write(Utilities.Utilities.GetLocalizedString("Error_NoIframeSupport")); 
                                  writer.WriteEndTag("div");
                    writer.WriteEndTag("iframe");
                }
                catch (Exception exc)
                {
                    // Any error while building or writing the content, including one from
                    // ContentFullWebAppURL, is logged and shown as a red div. Markup already
                    // written before the failure stays in the output.
                    string strMethodname = string.Format("ObroVik: GARRETRACommonWebPartControl - RenderContents - WebPart {0}", this.GetType().ToString() );
                    Guid guidCorrelationID = Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Unexpected, strMethodname, exc);
                    writer.WriteBeginTag("div");
                    writer.WriteAttribute("class", "UserGeneric");
                    writer.WriteAttribute("style", "color: #C00C00;");
                    writer.Write(HtmlTextWriter.TagRightChar);
                    writer.Write(string.Format("{0} <i>{1}</i>", Utilities.Utilities.GetLocalizedString("Error_InternalWebServiceForUri"), mainWebPart.Page.Server.HtmlEncode(guidCorrelationID.ToString())));
                    writer.WriteEndTag("div");
                }
            }      
        }

        /// <summary>
        /// If author is not empty, returns a string combining the author and the local date.
        /// Otherwise, just returns the date as the string.
        /// </summary>
        /// <param name="author"></param>
        /// <param name="dtUTC"></param>
        /// <returns></returns>
        private string GetAuthorDateCell(string author, DateTime dtUTC)
        {
            string retString = null;
            // DateTime.MinValue marks a missing date: it is not converted and yields an empty date
            // string. Any other value is converted from UTC to local time, formatted with the
            // current UI culture and HTML-encoded.
            DateTime localTime = (dtUTC == DateTime.MinValue) ? dtUTC : dtUTC.ToLocalTime();
            string sDateString = (localTime == DateTime.MinValue) ? "" : localTime.ToString(System.Globalization.CultureInfo.CurrentUICulture);
            if (!string.IsNullOrEmpty(sDateString))
            {
                sDateString = HttpUtility.HtmlEncode(sDateString);
            }
            
            // With both the author and the date missing, the result is an empty string.
            if ((!string.IsNullOrEmpty(author) ) && (!string.IsNullOrEmpty(sDateString) ))
            {
                retString = string.Format("{0}, {1}", author, sDateString);
            }
            else if ( !string.IsNullOrEmpty( author ) )
            {
                retString = author;
            }
            else
            {
                retString = sDateString;
            }
            return retString;
        }
        #endregion
    }
}
