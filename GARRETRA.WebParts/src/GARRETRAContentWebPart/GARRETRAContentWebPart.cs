/*
 * Holds one chosen content item in shared personalized properties and hands it to a control picked
 * by its type name. CreateChildControls compares ContentType, ignoring case, with the
 * FolderInfo.FileTypes names: a stored process or report control goes into _contentControl, which
 * adds verbs and renders in RenderContents, while a dashboard control goes into _dashboardControl
 * and is only called during PreRender. With no profile or an unmatched type, neither control is
 * made and only the base part's verbs and rendering remain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.WebPartsCommon;

namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
  /// <summary>
  /// Shows one stored process, report or dashboard of the server. The content is chosen in the
  /// editor part; the control for its type renders it.
  /// </summary>
  [ToolboxItem(false)]
  public class GARRETRAContentWebPart : GARRETRACommonWebPart
  {
    /// <summary>
    /// Log IDs: +0 creation, +1 CreateChildControls, +2 RenderContents.
    /// </summary>
    uint logidbase = 2000;

    private string _contentFullPath = string.Empty;
    private string _contentType = string.Empty;
    private string _lastModified = string.Empty;
    private string _author = string.Empty;
    private bool _showComments = false;
    private bool _disableTimeout = false;

    /// <summary>
    /// Set in CreateChildControls for stored processes and reports; at most one of the two controls
    /// is set.
    /// </summary>
    private GARRETRACommonWebPartControl _contentControl;
    private DashboardWebPartControl _dashboardControl;

    public GARRETRAContentWebPart()
    {
      Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRAContentWebPart - Creation", null);
    }

    #region Personalized properties
    [Personalizable(PersonalizationScope.Shared)]
    [WebBrowsable(false)]
    public string ContentFullPath
    {
      get { return _contentFullPath; }
      set { _contentFullPath = value; }
    }

    /// <summary>
    /// The untranslated FolderInfo.FileTypes name of the content.
    /// </summary>
    [Personalizable(PersonalizationScope.Shared)]
    [WebBrowsable(false)]
    public string ContentType
    {
      get { return _contentType; }
      set { _contentType = value; }
    }

    [Personalizable(PersonalizationScope.Shared)]
    [WebBrowsable(false)]
    public string LastModified
    {
      get { return _lastModified; }
      set { _lastModified = value; }
    }

    [Personalizable(PersonalizationScope.Shared)]
    [WebBrowsable(false)]
    public string Author
    {
      get { return _author; }
      set { _author = value; }
    }

    [Personalizable(PersonalizationScope.Shared)]
    [WebBrowsable(false)]
    public bool ShowComments
    {
      get { return _showComments; }
      set { _showComments = value; }
    }

    [Personalizable(PersonalizationScope.Shared)]
    [WebBrowsable(false)]
    public bool DisableTimeout
    {
      get { return _disableTimeout; }
      set { _disableTimeout = value; }
    }

    /// <summary>
    /// True for both a null and an empty path.
    /// </summary>
    public bool IsContentPathEmtpy
    {
      get { return string.IsNullOrEmpty(ContentFullPath); }
    }
    #endregion

    #region Editor and verbs
    public override EditorPartCollection CreateEditorParts()
    {
      GARRETRAContentEditorPart editorPart = new GARRETRAContentEditorPart();
      // Suffixing the part's own ID keeps editor part IDs apart when a page holds several of these
      // parts.
      editorPart.ID = this.ID + "garretraEditorPart";
      return new EditorPartCollection(new List<EditorPart>() { editorPart });
    }

    public override WebPartVerbCollection Verbs
    {
      get
      {
        // Verbs can be read before child controls exist; without this, _contentControl would still
        // be null and only the base verbs would show.
        EnsureChildControls();
        // Dashboards, unmatched types and a missing profile all fall back to the base verbs.
        return _contentControl == null ? base.Verbs : _contentControl.Verbs(base.Verbs);
      }
    }
    #endregion

    #region Rendering
    /// <summary>
    /// Picks the control for the content type, unless no profile can be found.
    /// </summary>
    protected override void CreateChildControls()
    {
      Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: GARRETRAContentWebPart - CreateChildControls", null);
      base.CreateChildControls();

      // Leaves both controls null, so Verbs and RenderContents keep only the base behaviour.
      if (IsProfileNotDefined)
      {
        return;
      }

      // Ignoring case lets "storedprocesses" match StoredProcesses; an empty or unknown
      // ContentType matches none of the three branches.
      if (string.Compare(ContentType, FolderInfo.FileTypes.StoredProcesses.ToString(), true) == 0)
      {
        _contentControl = new StoredProcessWebPartControl(this);
      }
      else if (string.Compare(ContentType, FolderInfo.FileTypes.BirdReports.ToString(), true) == 0)
      {
        _contentControl = new BirdReportWebPartControl(this);
      }
      else if (string.Compare(ContentType, FolderInfo.FileTypes.Dashboards.ToString(), true) == 0)
      {
        // Kept apart from _contentControl, so a dashboard adds no verbs and is not rendered in
        // RenderContents.
        _dashboardControl = new DashboardWebPartControl(this);
      }
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      // The dashboard control is made in CreateChildControls, so it must exist before the check
      // below.
      EnsureChildControls();
      if (_dashboardControl != null)
      {
        _dashboardControl.Dashboard_OnPreRender(e);
      }
    }

    protected override void RenderContents(HtmlTextWriter writer)
    {
      Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, "ObroVik: GARRETRAContentWebPart - RenderContents", null);
      base.RenderContents(writer);
      if (_contentControl != null)
      {
        _contentControl.RenderContents(writer);
      }
    }
    #endregion
  }
}
