/*
 * Defines the stored-process version of the common web part control. It passes the owning content
 * web part to its base class and overrides only two things: how the content's full URL is built
 * and how the iframe ID is built from that web part.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GARRETRA.WebParts.Utilities;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.WebPartsCommon ;

namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
    /// <summary>
    ///  GARRETRA specific control embedded in the WebForm.
    /// </summary>
    public class StoredProcessWebPartControl : GARRETRACommonWebPartControl
    {
      /// <summary>
      /// Log IDs for this class start at 3000. The constructor logs with the base value and the URL
      /// getter adds 1.
      /// </summary>
      private uint logidbase = 3000;

      ///*********************************************************************
      /// <summary>
      /// Constructor
      /// </summary>
      public StoredProcessWebPartControl( GARRETRAContentWebPart mainWebPart )
        : base(mainWebPart)
      {
        Utilities.Utilities.LogMsg(this.logidbase, TraceSeverity.Verbose, "ObroVik: StoredProcessWebPartControl - Creation", null);
      }

      //**********************************************************************
      /// <summary>
      /// Return the full url for the report.
      /// </summary>
      protected override string ContentFullWebAppURL
      {
        get
        {   
            string url = string.Empty;

            // Combines the saved content path with the web part's metadata profile. The result is
            // traced verbatim at verbose level.
            url = Utilities.Utilities.StoredProcessFullWebAppUrl( this.mainWebPart.ContentFullPath, 
                                                                  this.mainWebPart.metaDataProfile);

            Utilities.Utilities.LogMsg(this.logidbase + 1, TraceSeverity.Verbose, "ObroVik: StoredProcessWebPartControl - ContentFullWebAppURL - url = " + url, null);

            return url;
        }
      }

      //**********************************************************************
      /// <summary>
      /// IFrame's Id
      /// </summary>
      protected override string IFrameId
      {
        get
        {
          // Adds the owning web part's ClientID to keep the ID unique when several parts share a
          // page. For example, a ClientID of WebPart1 gives _SASstpIframe_WebPart1.
          return String.Format("_SASstpIframe_{0}",this.mainWebPart.ClientID);
        }
      }

    }
}
