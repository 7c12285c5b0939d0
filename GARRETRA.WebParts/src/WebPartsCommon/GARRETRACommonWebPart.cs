/*
 * Provides the shared base for these web parts. It keeps a per-user ProfileID, looks up the
 * matching MDProfile through a ProfileManager built from the request context, and derives the user
 * name to act as from that profile. IsProfileNotDefined checks that a usable profile exists and,
 * when none does, hands an error message to DisplayError, which adds it as a child control. Render
 * writes an expiry notice in place of the output, or a warning above it, based on the current year
 * and month. SaveChanges marks personalization dirty so that changed values are stored.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.Utilities;
using System.Collections.Generic;
using System.Web;
using System.Text;

namespace GARRETRA.WebParts.WebPartsCommon
{
  /// <summary>
  /// A class that defines the functionality required for all 
  /// GARRETRA-specified web part classes.
  /// </summary>
  [ToolboxItem(false)]
  public abstract class GARRETRACommonWebPart : WebPart
  {
    public const int DEFAULT_WEBPART_HEIGHT = 650;
    /// <summary>
    /// Makes DisplayError add only the first error literal for each instance; later messages are
    /// not shown.
    /// </summary>
    bool _displayErrorAdded = false;
    List<MDProfile> _connInfoList;

    #region Constructor
    uint logidbase = 7000;
    /// <summary>
    /// "-1" is the starting value, and IsProfileNotDefined also accepts a profile stored under "-1"
    /// as a fallback.
    /// </summary>
    string _profileID = "-1";
    ContentDirection _direction = ContentDirection.NotSet;

    /// <summary>
    /// Default Constructor
    /// </summary>
    public GARRETRACommonWebPart()
    {
        Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPart - Creation", null);
        
        // set help related attributes
        HelpUrl = Utilities.Utilities.GetHelpURL();
        // Help opens in a separate browser window that does not block the page.
        HelpMode = WebPartHelpMode.Modeless;
        _connInfoList = new List<MDProfile>();
    }
    #endregion

    /// <summary>
    /// Creates the child Controls to be added to the web part 
    /// when the web part is loaded.
    /// </summary>
    protected override void CreateChildControls()
    {
        base.CreateChildControls();
    }


    #region Profile
    public ProfileManager profileManager
    {
        get
        {
            // Each read creates a new ProfileManager over the current HttpContext, so the caller
            // owns it and must dispose it, as the using blocks below do.
            return new ProfileManager(this.Context);
        }
    }

	internal HttpContext WebPartContext
	{
      get
      {
          return this.Context;
      }
	}


    /// <summary>
    /// The list starts empty from the constructor, and the setter stores the given reference as is,
    /// so assigning null makes the getter return null.
    /// </summary>
    public List<MDProfile> ConnectionInfoList
    {
        set
        {
            _connInfoList = value;
        }
        get
        {
            return _connInfoList;
        }
    }
    #endregion //Profile


    #region Render
    
    protected override void Render(HtmlTextWriter writer)
    {
        Utilities.Utilities.LogMsg(logidbase+2, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPart - Render", null);

        //Show a message if this tool is expiring soon or has already expired.
        int expiredYear = 2032;
        int expiredMonth = 12;
        System.DateTime today = System.DateTime.Now;
        string todayString = string.Empty;

        // Only year and month are compared. From expiredMonth of expiredYear onward, or in any
        // later year, just the expired notice is written and base.Render is skipped, so no child
        // controls appear.
        if ( ((today.Year ==  expiredYear) && 
              (today.Month >= expiredMonth)) || 
              today.Year > expiredYear )
        {
            todayString = string.Empty;
            todayString = string.Format(Utilities.Utilities.GetLocalizedString("ExpiredFormat"), Convert.ToString(expiredYear));
            Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Monitorable, todayString, null);
            writer.WriteLine(string.Format("<div style='font-style:italic; color:#a00; margin:3px;'>{0}</div>", todayString));
            return;
        }
        else if ((today.Year == expiredYear) &&
                  (today.Month == (expiredMonth-1)) )
        {
            todayString = string.Format(Utilities.Utilities.GetLocalizedString("ExpiringSoonFormat"), Convert.ToString(expiredYear));
            Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Monitorable, todayString, null);
            writer.WriteLine(string.Format("<div style='font-style:italic; color:#a00; margin:3px;'>{0}</div>", todayString));
            base.Render(writer);
            return;
        }

        //Write out the html to the page for the webpart to be displayed.
        base.Render(writer);
    }

    /// <summary>
    /// Renders the error msg.
    /// Without rendering the error msg; the web part acts as if it isn't on the page.
    /// this was becaue a labelcontrol was being added as a web control.
    /// </summary>
    /// <param name="msg">error message to display</param>
    protected void DisplayError(string msg)
    {
        StringBuilder outHtml = new StringBuilder();
        outHtml.Append("<p><div id=\"webPartErrorDiv\" class='configErrorDiv'>").Append(msg).Append("</div></p>");
        
        LiteralControl errorMsgLabel = new LiteralControl(outHtml.ToString());

         // The literal joins Controls, so it is only written when Render reaches base.Render.
         if (!_displayErrorAdded)
            {
                this.Controls.Add(errorMsgLabel);
                _displayErrorAdded = true;
            }
    }
    #endregion  //Render

    #region DefaultValues
    /// <summary>
    /// Reading this property has side effects: when it returns true, it logs and adds an error
    /// control through DisplayError. It is true when a lookup throws, or when neither ProfileID nor
    /// "-1" resolves to a profile.
    /// </summary>
    public bool IsProfileNotDefined
    {
        get
        {
            bool status = false;
            string errMsg = string.Empty;

            //** Display  error message if Profile not found **
            try
            {
                using (ProfileManager profileMgr = profileManager)
                {
                    // For example, with ProfileID "7", no profile "7" and a profile "-1" present,
                    // status stays false, yet metaDataProfile still returns null for "7".
                    if ((profileMgr.getProfile(ProfileID) == null) &&
                        (profileMgr.getProfile("-1")) == null)
                    {
                        errMsg = Utilities.Utilities.GetLocalizedString("Error_ProfileNotFound");
                        status = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Utilities.LogMsg(logidbase + 4, TraceSeverity.Unexpected, ex.Message, ex);
                // The exception text becomes errMsg so that the block below also logs it and shows
                // it with a correlation message.
                errMsg = ex.Message;
                status = true;
            }

            if (!string.IsNullOrEmpty(errMsg))
            {
                // LogMsg returns a Guid that is turned into the correlation text shown to the
                // user, which ties the displayed error to this log entry.
                Guid correlationMsgID = Utilities.Utilities.LogMsg(logidbase + 4, TraceSeverity.Unexpected, errMsg, null);
                string correlationMsg = Utilities.Utilities.GetCorrelationMsg(correlationMsgID);
                string strErrorwithCorrelationMsg = string.Format("{0} : {1}", errMsg, correlationMsg);
                DisplayError(strErrorwithCorrelationMsg);
                status = true;
            }

            return status;
        }
    }
    #endregion

    #region Utilities

    #region SaveChanges

    public void SaveChanges()
    {
        Utilities.Utilities.LogMsg(logidbase+3, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPart - SaveChanges", null);
        // Flags the personalization data as changed so that values such as ProfileID are saved for
        // this user.
        SetPersonalizationDirty();
    }


    #endregion  //SaveChanges

    /// <summary>
    /// User scope gives each user their own ProfileID, and WebBrowsable(false) keeps it out of the
    /// generic property pane, so the editor part sets it instead.
    /// </summary>
    [Personalizable(PersonalizationScope.User)]
    [WebBrowsable(false)]
    public string ProfileID
    {
        get { return _profileID; }
        set { _profileID = value; }
    }

    /// <summary>
    /// A plain stored value, as the base WebPart keeps it.
    /// </summary>
    public override ContentDirection Direction
    {
        get { return _direction; }
        set { _direction = value; }
    }

    public MDProfile metaDataProfile
    {
        get
        {
            Utilities.Utilities.LogMsg(logidbase+1, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPart - metaDataProfile", null);

            using (ProfileManager profileMgr = profileManager)
            {
                // The profile is returned from inside the using block, so the manager is disposed
                // before the caller works with the MDProfile.
                return profileMgr.getProfile(ProfileID);
            }
        }
    }

    public string Username
    {
        get
        {
            Utilities.Utilities.LogMsg(logidbase+1, TraceSeverity.Verbose, "ObroVik: GARRETRACommonWebPart - Username", null);

            // Each read of metaDataProfile builds, logs and disposes a new ProfileManager. If the
            // profile is missing or its ImpersonationID is empty, the current SharePoint user ID
            // is returned.
            if (metaDataProfile == null || string.IsNullOrEmpty(metaDataProfile.ImpersonationID))
            {
                return Utilities.Utilities.GetCurrentSharePointUserID();
            }
            return metaDataProfile.ImpersonationID;
        }
    }

    #endregion  //Utilities
  }
}
