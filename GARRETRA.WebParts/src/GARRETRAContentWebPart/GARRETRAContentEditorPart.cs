/*
 * Builds the tool-pane editor for the content web part. It shows a read-only content path with a
 * Browse button, two option checkboxes that appear only for BirdReports content, and read-only
 * boxes for type, last-modified and author. A Browse click posts back, builds a file-selector URL
 * and stores it through DisplaySelectDialog. RegisterCustomJavaScript then emits a script that
 * opens that URL in a modal dialog on page load and copies the returned values into the boxes.
 * SyncChanges fills the controls from the saved web part properties, and ApplyChanges validates
 * the path through ContentPath and writes the controls back. CreateChildControls must build the
 * controls first, because most members read them without checking for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Drawing;

using GARRETRA.WebParts.Utilities;
using GARRETRA.WebParts.ObroVikService;

using GARRETRA.WebParts.WebPartsCommon ;

namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
  public class GARRETRAContentEditorPart : GARRETRACommonEditorPart
  {
    // WebPart control to define GARRETRA Folder Path 
    private TextBox _contentPathTB = null;
    public TextBox ContentPathTextBox
    {
      get { return this._contentPathTB; }
      private set { this._contentPathTB = value; }
    }

    // WebPart control to display the GARRETRA Content Type
    private TextBox _contentTypeValueTB = null;
    /// <summary>
    /// Holds the translated type name for display only. The raw type value sits in
    /// HiddenTypeValueTB, and that raw value is the one ApplyChanges saves and the dialog script
    /// compares against 'BirdReports'.
    /// </summary>
    public TextBox ContentTypeValueTB
    {
      get { return this._contentTypeValueTB; }
      private set { this._contentTypeValueTB = value; }
    }

    // Hidden WebPart control to display the GARRETRA Content Type
    public TextBox HiddenTypeValueTB
    {
      get;
      private set;
    }

    // WebPart control to choose whether or not the comments should be shown to viewer
    private HtmlGenericControl showCommentsDiv = null;
    /// <summary>
    /// The checkbox sits inside showCommentsDiv. The code toggles the div's display style, both on
    /// the server and in the dialog script, rather than the checkbox itself.
    /// </summary>
    public CheckBox ShowCommentsCB
    {
      get;
      private set;
    }

    // WebPart control to choose whether or not the GARRETRA timeout should be disabled
    private HtmlGenericControl GARRETRADisableTODiv = null;
    /// <summary>
    /// Lives inside GARRETRADisableTODiv, which is shown or hidden by the same BirdReports rule as
    /// the show-comments option.
    /// </summary>
    public CheckBox DisableGARRETRATimeOutCB
    {
      get;
      private set;
    }

    // WebPart control to display the GARRETRA Last Modified attribute
    private TextBox _lastModValueTB = null;
    public TextBox LastModValueTB
    {
      get { return this._lastModValueTB; }
      private set { this._lastModValueTB = value; }
    }
    
    // WebPart control to display the GARRETRA Author
    private TextBox _authorValueTB = null;
    public TextBox AuthorValueTB
    {
      get { return this._authorValueTB; }
      private set { this._authorValueTB = value; }
    }

    // Button to call the BIP Folder Selector dialog
    private Button _browseButton = null;
    /// <summary>
    /// Stays empty until DisplaySelectDialog sets it during a Browse postback.
    /// RegisterCustomJavaScript emits the dialog script only when it is non-empty. _selectResultsID
    /// holds the client ID of the box that receives the chosen path.
    /// </summary>
    private string _selectDialogUrl = null;
    private string _selectResultsID = null;

    // Border color of the empty content path
    private string _contentPathBorderColor = null;

    // Logging base
    private uint logidbase = 1000;

    ///*********************************************************************
    /// <summary>
    /// Constructor
    /// </summary>
    public GARRETRAContentEditorPart()
      : base()
    {
      // Log IDs are logidbase plus a per-method offset: 0 here, 1 in CreateChildControls, 5 in
      // ApplyChanges, and so on. Each trace entry can therefore be matched to its method.
      Utilities.Utilities.LogMsg(this.logidbase, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - Creation", null);

      this.Title = Utilities.Utilities.GetLocalizedString("ConnectionProfile");

      _selectDialogUrl = string.Empty;
      _selectResultsID = string.Empty;
      // A four-value CSS border-color, applied in top, right, bottom, left order: a dark top edge
      // and plain control-colored sides, which gives an inset look. SetContentPathValue uses it to
      // outline the path box when the path is empty.
      _contentPathBorderColor = String.Format("{0} {1} {2} {3}",
        Utilities.Utilities.ConvertColorToHTMLHexColor(SystemColors.ControlDark),
        Utilities.Utilities.ConvertColorToHTMLHexColor(SystemColors.Control),
        Utilities.Utilities.ConvertColorToHTMLHexColor(SystemColors.Control),
        Utilities.Utilities.ConvertColorToHTMLHexColor(SystemColors.Control));
    }

    ///*********************************************************************
    /// <summary>
    /// ApplyChanges
    /// </summary>
    /// <returns></returns>
    public override bool ApplyChanges()
    {
      Utilities.Utilities.LogMsg(this.logidbase + 5, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - ApplyChanges", null);

      try
      {
        // If the edited part is not a GARRETRAContentWebPart, the cast gives null. The next line
        // then throws, the catch below handles it, and the method returns false.
        GARRETRAContentWebPart webPart = this.WebPartToEdit as GARRETRAContentWebPart;

        // Get the new value and set the webpart
        webPart.ContentFullPath = ContentPath;

        // These lines run only if the ContentPath getter above passed validation. When it throws,
        // no property on the web part is written, including the path.
        webPart.ShowComments = ShowCommentsCB.Checked;
        webPart.DisableTimeout = DisableGARRETRATimeOutCB.Checked;
        // Saves the raw type from the hidden box, not the translated text shown to the user.
        webPart.ContentType = HiddenTypeValueTB.Text.Trim();
        webPart.LastModified = LastModValueTB.Text.Trim();
        webPart.Author = AuthorValueTB.Text.Trim();
        // The profile is looked up by dropdown position, so this depends on CurrentConnectionList
        // having the same order as the dropdown items.
        MDProfile selectedConn = this.CurrentConnectionList[this.ConnNameDropdown.SelectedIndex];
        webPart.ProfileID = selectedConn.ProfileID;
      }
      catch (Exception ex)
      {
        string error = Utilities.Utilities.LogException(this.logidbase + 5, "ObroVik: ContentEditorPart - ApplyChanges", ex);
        // ErrorDiv is null-checked because an exception can come before CreateSectionForObject has
        // built it.
        if ( ErrorDiv != null ){
          ErrorDiv.InnerText = error;
          ErrorDiv.Visible = true;
        }

        // Returning false reports that the changes were not applied, and base.ApplyChanges is
        // skipped.
        return false;
      }
      return base.ApplyChanges();
    }

    ///*********************************************************************
    /// <summary>
    /// CreateChildControls
    /// </summary>
    protected override void CreateChildControls()
    {
      Utilities.Utilities.LogMsg(this.logidbase + 1, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - CreateChildControls", null);

      // When the base cannot build its controls, the error is logged and the content section is
      // not created, so later members that use these text boxes would find them null.
      try {
        // Prefill child controls values
        base.CreateChildControls();
      }
      catch (Exception exc) {
        Utilities.Utilities.LogMsg(this.logidbase + 1, TraceSeverity.Unexpected, "ObroVik: ContentEditorPart - CreateChildControls", exc);
        return;
      }

      // Cancel is made to skip page validation, so an invalid entry cannot block it. Its click
      // handler puts the saved path back into the box.
      ToolPane containerPage = Zone as ToolPane;
      if (containerPage != null)
      {
        containerPage.Cancel.CausesValidation = false;
        containerPage.Cancel.Click += new EventHandler(Cancel_Click);
      }

      // Adds the content section to the OuterDiv built by the base class and wires Browse to
      // BrowseButton_Click.
      CreateSectionForObject(OuterDiv, new EventHandler(BrowseButton_Click));
    }

    protected override void HandleConnectionSelectedIndexChanged(MDProfile newSelConn)
    {
      // If the newly chosen profile is the one already saved on the web part, the saved file
      // details are shown again. Otherwise they are blanked, because they belong to another
      // connection.
      string connID = newSelConn.ProfileID;
      if (connID == ((GARRETRACommonWebPart)this.WebPartToEdit).ProfileID)
      {
        // DisplaySavedValues leaves both checkboxes as they are, while ClearDisplayedValues also
        // unchecks them.
        DisplaySavedValues();
      }
      else
      {
        ClearDisplayedValues();
      }
    }

    #region Register 

    ///*********************************************************************
    /// <summary>
    /// Register custom JavaScript for our toolpart control.
    /// </summary>
    protected override void RegisterCustomJavaScript()
    {
      // Register Browse (on click)     
      Utilities.Utilities.LogMsg(this.logidbase + 9, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - RegisterCustomJavaScript", null);

      // The button is null when CreateChildControls returned early, so no script is registered in
      // that case.
      if (this._browseButton != null)
      {
        StringBuilder sb = new StringBuilder();
        string script;
        Type t = this.GetType();
        // True only in the request where Browse was clicked, so the dialog opens once per Browse
        // postback.
        if (!String.IsNullOrEmpty(this._selectDialogUrl))
        {
          sb = new StringBuilder();
          sb.AppendLine("<script type=\"text/javascript\" language=\"javascript\">");
          sb.AppendLine("function _GARRETRA_showSelectDialog()");
          sb.AppendLine("{");

          // Reads the current raw type first, so that if the dialog is cancelled, the visibility
          // rules below still use the existing type.
          sb.AppendFormat("  var UnTransTypeTB = document.getElementById('{0}');{1}", this.HiddenTypeValueTB.ClientID, System.Environment.NewLine);
          sb.AppendLine("  var contentType = UnTransTypeTB.value;");
          // Saves and clears window.returnValue so that a value passed back through it can be told
          // apart from an old one. It is restored after the dialog closes.
          sb.AppendLine("  var prevReturnVal = window.returnValue;");
          sb.AppendLine("  window.returnValue = undefined");
          string dialogUrl = Utilities.Utilities.ConvertToJavascriptString(_selectDialogUrl);
          string sharePointSiteUrl = Utilities.Utilities.GetSharePointSiteUrl(Context);

          // The dialog page is loaded from the site's /_Layouts/ObroVik/ path. dialogUrl has
          // already been escaped for use inside the single-quoted JavaScript string.
          sb.AppendLine(String.Format("  var selectResults = window.showModalDialog('" + sharePointSiteUrl + "/_Layouts/ObroVik/{0}', '', 'dialogWidth:600px;dialogHeight:400px;resizable:yes;status:no;scroll:no');", dialogUrl));
          sb.AppendLine("  if (selectResults == undefined) { selectResults = window.returnValue; }");
          sb.AppendLine("  window.returnValue = prevReturnVal");
          // The results array is read by position: [0] path, [1] display type, [2] last modified,
          // [3] author, [4] raw type.
          sb.AppendLine("  if (selectResults != null && selectResults.length > 0)");
          sb.AppendLine("  {");
          sb.AppendFormat("    var contentPathTB = document.getElementById('{0}');{1}", this._selectResultsID, System.Environment.NewLine);
          sb.AppendLine("    contentPathTB.value = selectResults[0];");
          // Removes the empty-path border once a path is filled in, matching how
          // SetContentPathValue styles a non-empty path.
          sb.AppendLine("    contentPathTB.style.border = '0px solid #FFFFFF';");
          sb.AppendFormat("    contentPathTB.title = selectResults[0];");
          sb.AppendFormat("    var contentTypeVal = document.getElementById('{0}');{1}", this.ContentTypeValueTB.ClientID, System.Environment.NewLine);
          sb.AppendLine("    contentTypeVal.value = selectResults[1];");
          // The raw type from [4] goes into the hidden box and also drives the show/hide checks
          // below.
          sb.AppendLine("    contentType = selectResults[4];");
          sb.AppendLine("    UnTransTypeTB.value = contentType;");
          sb.AppendFormat("    var lastModVal = document.getElementById('{0}');{1}", this.LastModValueTB.ClientID, System.Environment.NewLine);
          sb.AppendLine("    lastModVal.value = selectResults[2];");
          sb.AppendFormat("    var authorVal = document.getElementById('{0}');{1}", this.AuthorValueTB.ClientID, System.Environment.NewLine);
          sb.AppendLine("    authorVal.value = selectResults[3];");
          sb.AppendLine("  }");

          // The lookups are null-checked because a div whose Visible is false on the server is not
          // rendered at all.
          sb.AppendFormat("  var showCommentsDiv = document.getElementById('{0}');{1}", this.showCommentsDiv.ClientID, System.Environment.NewLine);
          sb.AppendLine("  if ( showCommentsDiv != null ){");
          sb.AppendLine("    if ( contentType != 'BirdReports' ){");
          sb.AppendLine("      showCommentsDiv.style['display'] = 'none';");
          sb.AppendLine("    }");
          sb.AppendLine("    else{");
          sb.AppendLine("      showCommentsDiv.style['display'] = '';");
          sb.AppendLine("    }");
          sb.AppendLine("  }");

          sb.AppendFormat("  var disableTODiv = document.getElementById('{0}');{1}", this.GARRETRADisableTODiv.ClientID, System.Environment.NewLine);
          sb.AppendLine("  if ( disableTODiv != null ){");
          sb.AppendLine("    if ( contentType != 'BirdReports' ){");
          sb.AppendLine("      disableTODiv.style['display'] = 'none';");
          sb.AppendLine("    }");
          sb.AppendLine("    else{");
          sb.AppendLine("      disableTODiv.style['display'] = '';");
          sb.AppendLine("    }");
          sb.AppendLine("  }");

          sb.AppendLine("}");

          // Pushes the function onto SharePoint's _spBodyOnLoadFunctionNames list, so the dialog
          // opens by itself once the postback page has loaded.
          sb.AppendLine("_spBodyOnLoadFunctionNames.push('_GARRETRA_showSelectDialog');");
          sb.AppendLine("</script>");
          script = "_GARRETRA_showSelectDialog";
          // The check is keyed by type and name, so the block is added at most once per page.
          if (!Page.ClientScript.IsClientScriptBlockRegistered(t, script))
          {
            // Register code to handle click event on server side to display Dialog.         
            Page.ClientScript.RegisterClientScriptBlock(t, script, sb.ToString());
          }
        }
      }
    }

    #endregion Register

    ///*********************************************************************
    /// <summary>
    /// SyncChanges
    /// </summary>
    public override void SyncChanges()
    {
      Utilities.Utilities.LogMsg(this.logidbase + 3, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - SyncChanges", null);

      // Makes sure the text boxes and checkboxes exist before they are filled.
      this.EnsureChildControls();

      GARRETRAContentWebPart stpWebPart = (GARRETRAContentWebPart)this.WebPartToEdit;
      // With no metadata profile, the method returns and the controls are left as they were built.
      if (stpWebPart.metaDataProfile == null) { return; }

      SetContentPathValue(stpWebPart.ContentFullPath);
      base.SyncChanges();

      Utilities.Utilities.LogMsg(this.logidbase + 4, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - SyncChanges - update file info properties", null);

      string contentType = stpWebPart.ContentType;
      if (!String.IsNullOrEmpty(contentType))
      {
        // The type is translated through the web part's own SharePoint context for display. The
        // untranslated value goes into the hidden box for saving.
        SPContext currContext = SPContext.GetContext(stpWebPart.WebPartContext);
        ContentTypeValueTB.Text = Utilities.Utilities.getTranslatedType(contentType, currContext);
        HiddenTypeValueTB.Text = contentType;
      }
      else
      {
        ContentTypeValueTB.Text = String.Empty;
        HiddenTypeValueTB.Text = String.Empty;
      }
      LastModValueTB.Text = stpWebPart.LastModified;
      AuthorValueTB.Text = stpWebPart.Author;

      ShowCommentsCB.Checked = stpWebPart.ShowComments;

      DisableGARRETRATimeOutCB.Checked = stpWebPart.DisableTimeout;

      // Sets visibility from the saved type, so the options show only when BirdReports content is
      // saved.
      this.ShowOrHideShowCommentsCheckBox(stpWebPart);

      this.ShowOrHideDisableTimeOutCheckBox(stpWebPart);


    }

    //**********************************************************************
    /// <summary>
    /// Build the file selector url and prepare the select dialog.
    /// </summary>
    private void BrowseButton_Click(object sender, EventArgs args)
    {
      try
      {
        Utilities.Utilities.LogMsg(this.logidbase + 11, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - BrowseButton_Click", null);

        // The selector URL is based on the value of the connection chosen in the dropdown.
        string selectorUrl = Utilities.Utilities.GetFileSelectorUrl(ConnNameDropdown.SelectedValue, Page);
        // ReadChanges runs the ContentPath validation, so an invalid path throws here and the
        // message goes to ErrorDiv.
        string contentPath = ReadChanges();
        // Apostrophes become the literal "&apst;" before URL encoding. For example, a'b becomes
        // a&apst;b, which encodes as a%26apst%3bb.
        contentPath = contentPath.Replace("'", "&apst;");
        selectorUrl += String.Format("&{0}={1}", "file", Page.Server.UrlEncode(contentPath));
        // Passes the web's language ID so the selector can use the same language.
        selectorUrl += String.Format("&{0}={1}", "lcid", Page.Server.UrlEncode(SPContext.Current.Web.Language.ToString()));

        // The path box's client ID is what the dialog script later fills with the chosen path.
        DisplaySelectDialog(selectorUrl, ContentPathTextBox.ClientID);
      }
      catch (Exception ex)
      {
        string error = Utilities.Utilities.LogException(this.logidbase + 11, "ObroVik: ContentEditorPart - BrowseButton_Click", ex);
        ErrorDiv.InnerText = error;
        ErrorDiv.Visible = true;
      }
    }

    //**********************************************************************
    /// <summary>
    /// Restore the saved content path when the edition is cancelled.
    /// </summary>
    private void Cancel_Click(object sender, EventArgs e)
    {
      Utilities.Utilities.LogMsg(this.logidbase + 2, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - Cancel_Clicked", null);

      GARRETRAContentWebPart webPart = this.WebPartToEdit as GARRETRAContentWebPart;
      // Only the path box is restored. The other boxes keep whatever the dialog last wrote into
      // them.
      SetContentPathValue(webPart.ContentFullPath);
    }

    #region Set Content Full Path methods


    /// <summary>
    /// Returns the trimmed path from the box. An empty path is returned without checks, and leaves
    /// ErrorDiv's visibility unchanged.
    /// </summary>
    private string ContentPath
    {
      get
      {
        string url = String.Empty;
        try
        {       
            // Get the url from the text box
            url = ContentPathTextBox.Text.Trim();

            if (String.IsNullOrEmpty(url))
            {
                // SASSTPUI_040
                return url;
            }

            // Check that the reports URLs are valid
            string type = HiddenTypeValueTB.Text.Trim();

            // Only BirdReports or stored-process content is checked. The checks run in order
            // (length, required prefix, allowed characters), and the first failure stops the rest.
            if (Utilities.Utilities.IsBirdReport(type) || Utilities.Utilities.IsStoredProcess(type))
            {

                // First check that the url is not too long : SASSTPUI_050
                if (!Utilities.Utilities.CheckMaxLen(url))
                {
                    // The localized message is formatted with MaxContentPathLength as its {0}
                    // argument.
                    string error = String.Format(Utilities.Utilities.GetLocalizedString("Error_StoredProcessReportMaxLen"), Utilities.Utilities.MaxContentPathLength);
                    ErrorDiv.InnerText = error;
                    throw new ApplicationException(error);
                }

                // Then check that the url starts with the server name and the app name : SASSTPUI_060
                if (!Utilities.Utilities.CheckStartsWith(url))
                {
                    string error = Utilities.Utilities.GetLocalizedString("Error_StoredProcessReportStartsWith");
                    ErrorDiv.InnerText = error;
                    throw new ApplicationException(error);
                }

                // Then check that the url doesn't contains unsafe chars : SASSTPUI_070
                if (!Utilities.Utilities.CheckValidChars(url))
                {
                    string error = Utilities.Utilities.GetLocalizedString("Error_StoredProcessReportContains");
                    ErrorDiv.InnerText = error;
                    throw new ApplicationException(error);
                }
            }
            // All checks passed, so any earlier error is hidden.
            ErrorDiv.Visible = false;
        }
        catch (Exception e)
        {
          // Logs the error, shows ErrorDiv and rethrows, so ApplyChanges and BrowseButton_Click
          // can handle the failure.
          Utilities.Utilities.LogMsg(this.logidbase + 10, TraceSeverity.Unexpected, "ObroVik: ContentEditorPart - ReadContentPath", e);
          ErrorDiv.Visible = true;
          throw e;
        }

        return url;
      }

    }

    private void AddGARRETRAContentLabelAndTextBox(HtmlTable table)
    {
      ContentPathTextBox = new TextBox()
      {
        ID = "SASwpContentPath",
        CssClass = "garretraReadOnlyTxt"
      };

      HtmlTableRow tr = base.CreateRow(table);
      HtmlTableCell td = base.CreateCell(tr);
      td.ColSpan = 2;

      Label GARRETRAContentLabel = new Label()
      {
        Text = Utilities.Utilities.GetLocalizedString("GARRETRAContent"),
        AssociatedControlID = ContentPathTextBox.ID,
        CssClass="UserSectionHead",
      };

      td.Controls.Add(GARRETRAContentLabel);

      HtmlTableRow tr1 = base.CreateRow(table);
      HtmlTableCell td1 = base.CreateCell(tr1);
      td1.ColSpan = 2;

      // The box is gray and read-only by default. DisplaySelectDialog clears ReadOnly so the value
      // written by the dialog script is read on postback.
      ContentPathTextBox.MaxLength = 260;
      ContentPathTextBox.Width = Unit.Percentage(98);
      ContentPathTextBox.BorderWidth = 0;
      ContentPathTextBox.ForeColor = Color.Gray;
      ContentPathTextBox.ReadOnly = true;

      td1.Controls.Add(ContentPathTextBox);
    }

    private void AddBrowseButton(HtmlTable table, EventHandler handler)
    {
      HtmlTableRow tr1 = base.CreateRow(table);
      HtmlTableCell td1 = base.CreateCell(tr1);
      td1.Style.Add(HtmlTextWriterStyle.TextAlign, "right");
      td1.Style.Add(HtmlTextWriterStyle.PaddingRight, "0px");
      td1.Style.Add(HtmlTextWriterStyle.PaddingTop, "5px");
      // The base class creates the button inside this right-aligned cell. The click handler is
      // supplied by the caller.
      this._browseButton = base.CreateButton(td1, Utilities.Utilities.GetLocalizedString("Browse"));
      _browseButton.ToolTip = Utilities.Utilities.GetLocalizedString("GARRETRAContentSelect");
      _browseButton.Click += handler;
    }
    #endregion Set Content Path Methods

    //**********************************************************************
    /// <summary>
    /// Create a hidden TextBox control including its cell. 
    /// The control is added to the cell , the cell to the given container.
    /// </summary>
    /// <param name="container"></param>
    /// <returns></returns>
    private TextBox CreateHiddenTextBoxCell(HtmlTable container)
    {
      HtmlTableRow tr = base.CreateRow(container);
      HtmlTableCell td = base.CreateCell(tr);
      // The box is hidden only through its CSS class. It still renders and posts back, which lets
      // the script and ApplyChanges use it.
      TextBox tb = new TextBox();
      td.Controls.Add(tb);
      tb.CssClass = "SASwpHiddenType";
      return tb;
    }

    #region Show/Hide GARRETRA Timeout CheckBoxes
    private void ShowOrHideDisableTimeOutCheckBox(GARRETRAContentWebPart webPart)
    {
      bool visible = false;
      // The div is null when the section was never built, so there is nothing to toggle.
      if (this.GARRETRADisableTODiv == null) { return; };

      string birdReports = FolderInfo.FileTypes.BirdReports.ToString();
      // The comparison ignores case. A null or empty ContentType never matches, so the option
      // stays hidden.
      visible = (0 == String.Compare(webPart.ContentType, birdReports,true));

      if (!visible)
      {
        // Uses display:none instead of Visible=false, so the element is still rendered and the
        // dialog script can show it again.
        this.GARRETRADisableTODiv.Style.Add(HtmlTextWriterStyle.Display, "none");
      }
      else
      {
        this.GARRETRADisableTODiv.Style.Remove(HtmlTextWriterStyle.Display);
      }
    }

    private void AddDisableGARRETRATimeout(HtmlTable table)
    {
      HtmlTableRow tr = base.CreateRow(table);
      HtmlTableCell td = base.CreateCell(tr);
      td.ColSpan = 2;
      GARRETRADisableTODiv = new HtmlGenericControl("div")
      {
        ID = "GARRETRADisableTODiv",
      };
      td.Controls.Add(GARRETRADisableTODiv);

      string labelText = Utilities.Utilities.GetLocalizedString("DisableGARRETRATimeout");
      string toolTip = Utilities.Utilities.GetLocalizedString("DisableGARRETRATimeoutToolTip");
      this.DisableGARRETRATimeOutCB = new CheckBox()
      {
        ID = "GARRETRADisableTOCB",
        Text = labelText,
        ToolTip = toolTip,
        Checked = false,
      };

      GARRETRADisableTODiv.Controls.Add(DisableGARRETRATimeOutCB);
      DisableGARRETRATimeOutCB.Width = new Unit("100%");

      // When another part type is being edited, Visible=false stops the div from rendering at all.
      if (this.WebPartToEdit is GARRETRAContentWebPart)
      {
        GARRETRAContentWebPart webPart = (GARRETRAContentWebPart)this.WebPartToEdit;
        DisableGARRETRATimeOutCB.Checked = webPart.DisableTimeout;
        this.ShowOrHideDisableTimeOutCheckBox(webPart);
      }
      else
      {
        GARRETRADisableTODiv.Visible = false;
      }
    }
    private void ShowOrHideShowCommentsCheckBox(GARRETRAContentWebPart webPart)
    {
      bool visible = false;
      // Same rule as the timeout option: the comments option is shown only for BirdReports
      // content.
      if (this.showCommentsDiv == null){ return ;};

      string birdReports = FolderInfo.FileTypes.BirdReports.ToString();
      visible = (0 == String.Compare(webPart.ContentType, birdReports,true));

      if (!visible)
      {
        this.showCommentsDiv.Style.Add(HtmlTextWriterStyle.Display, "none");
      }
      else
      {
        this.showCommentsDiv.Style.Remove(HtmlTextWriterStyle.Display);
      }
    }

    private void AddShowCommentsCheckBox( HtmlTable table)
    {
      HtmlTableRow tr = base.CreateRow(table);
      HtmlTableCell td = base.CreateCell(tr);
      td.ColSpan = 2;
      showCommentsDiv = new HtmlGenericControl("div")
      {
        ID = "GARRETRAShowCommentsDiv",
      };
      td.Controls.Add(showCommentsDiv);

      string labelText = Utilities.Utilities.GetLocalizedString("ShowCommentsOption");
      string toolTip = Utilities.Utilities.GetLocalizedString("ShowCommentsToolTip");
      this.ShowCommentsCB = new CheckBox()
      {
        ID = "GARRETRAShowCommentsCB",
        Text = labelText,
        ToolTip = toolTip,
        Checked = false,
      };

      showCommentsDiv.Controls.Add(ShowCommentsCB);
      ShowCommentsCB.Width = new Unit("100%");

      if (this.WebPartToEdit is GARRETRAContentWebPart)
      {
        GARRETRAContentWebPart webPart = (GARRETRAContentWebPart)this.WebPartToEdit;
        // The checkbox starts from the saved ShowComments value, and SyncChanges sets it again
        // later.
        ShowCommentsCB.Checked = webPart.ShowComments;
        this.ShowOrHideShowCommentsCheckBox(webPart);
      }
      else
      {
        showCommentsDiv.Visible = false;
      }
    }

    #endregion Show/Hide GARRETRA Timeout CheckBoxes

    //**********************************************************************
    /// <summary>
    /// Create Object selection section of the toolpart. 
    /// </summary>
    /// <param name="outerDiv"></param>
    protected void CreateSectionForObject(
        HtmlGenericControl outerDiv,
        EventHandler handler)
    {
      Utilities.Utilities.LogMsg(this.logidbase + 7, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - CreateSectionForObject", null);

      // Rows are added in display order: path label, path box, Browse, both options, error area,
      // then type, hidden type, last modified and author.
      base.AddDottedLine(outerDiv);

      // Create a HtmlTable to hold the controls
      HtmlTable table = base.CreateTable(outerDiv);
      table.Width = "100%";
      AddGARRETRAContentLabelAndTextBox(table);
      AddBrowseButton(table, handler);

      #region Add the Other GARRETRA properties section

      AddShowCommentsCheckBox(table);
      AddDisableGARRETRATimeout(table);

      HtmlTableRow tr = base.CreateRow(table);
      HtmlTableCell td = base.CreateCell(tr);
      // ErrorDiv is created here, and the ContentPath validation writes into it, so this must run
      // before any validation.
      ErrorDiv = base.CreateErrorMessageContainer(td, String.Empty);

      // GARRETRAContentType
      CreateCtrlLabel(table, Utilities.Utilities.GetLocalizedString("ContentType"), 2);
      ContentTypeValueTB = base.CreateDisabledTextBoxCell(table, Unit.Percentage(98), 260, 2, false);
      // The hidden raw-type box comes right after the display box whose translated value it pairs
      // with.
      HiddenTypeValueTB = this.CreateHiddenTextBoxCell(table);

      // SASlastModified
      CreateCtrlLabel(table, Utilities.Utilities.GetLocalizedString("LastModified"), 2);
      LastModValueTB = base.CreateDisabledTextBoxCell(table, Unit.Percentage(98), 260, 2, false);

      // GARRETRALastModifiedBy
      CreateCtrlLabel(table, Utilities.Utilities.GetLocalizedString("LastModifiedBy"), 2);
      AuthorValueTB = base.CreateDisabledTextBoxCell(table, Unit.Percentage(98), 260, 2, false);
      #endregion Add the Other GARRETRA properties section
    }

    #region Pre-fill TextBox methods

    private void DisplaySavedValues()
    {
      GARRETRAContentWebPart contentWebPart = (GARRETRAContentWebPart)this.WebPartToEdit;

      SetContentPathValue(contentWebPart.ContentFullPath);
      // Translates through SPContext.Current, whereas SyncChanges uses the web part's own context.
      ContentTypeValueTB.Text = Utilities.Utilities.getTranslatedType(contentWebPart.ContentType, SPContext.Current);
      HiddenTypeValueTB.Text = contentWebPart.ContentType;
      LastModValueTB.Text = contentWebPart.LastModified;
      AuthorValueTB.Text = contentWebPart.Author;
    }

    private void ClearDisplayedValues()
    {
      SetContentPathValue(String.Empty);
      ContentTypeValueTB.Text = String.Empty;
      HiddenTypeValueTB.Text = String.Empty;
      LastModValueTB.Text = String.Empty;
      AuthorValueTB.Text = String.Empty;
      ShowCommentsCB.Checked = false;
      DisableGARRETRATimeOutCB.Checked = false;
    }
    #endregion Pre-fill TextBox methods

    //**********************************************************************
    /// <summary>
    /// Used by WebPart to tell the editor what URL to display
    /// in the project data "dialog" (IFRAME).
    /// </summary>
    /// <param name="selectDialogUrl"></param>
    /// <param name="selectResultsID"></param>
    public void DisplaySelectDialog(string selectDialogUrl, string selectResultsID)
    {
      Utilities.Utilities.LogMsg(this.logidbase + 6, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - DisplaySelectDialog", null);

      // An ASP.NET TextBox marked ReadOnly ignores posted values. Clearing the flag lets the
      // values the dialog script writes survive the next postback.
      LastModValueTB.ReadOnly = false;
      ContentPathTextBox.ReadOnly = false;
      AuthorValueTB.ReadOnly = false;

      // Stored for RegisterCustomJavaScript, which builds the dialog script later in the same
      // request.
      _selectDialogUrl = selectDialogUrl;
      _selectResultsID = selectResultsID;
    }

    //**********************************************************************
    /// <summary>
    /// Read the selected connection index.
    /// </summary>
    /// <returns></returns>
    private int ReadConnectionIndex()
    {
      int connIndex = 0;
      try
      {
        // Any failure is shown in ConnNameErrorDiv with the localized prefix and then rethrown to
        // the caller.
        connIndex = ConnNameDropdown.SelectedIndex;
        ConnNameErrorDiv.Visible = false;
      }
      catch (Exception e)
      {
        ConnNameErrorDiv.InnerText = String.Format("{0}{1}",
                        Utilities.Utilities.GetLocalizedString("ExceptionMessage"), 
                        e.Message);
        ConnNameErrorDiv.Visible = true;
        throw e;
      }
      return connIndex;
    }

    private string ReadConnectionName()
    {
      string connName = String.Empty;
      try
      {
        // With no item selected, SelectedItem is null. The resulting exception is shown in
        // ConnNameErrorDiv and rethrown.
        connName = ConnNameDropdown.SelectedItem.Text;
        ConnNameErrorDiv.Visible = false;
      }
      catch (Exception e)
      {
        ConnNameErrorDiv.InnerText = String.Format("{0}{1}",
                        Utilities.Utilities.GetLocalizedString("ExceptionMessage"), 
                        e.Message);
        ConnNameErrorDiv.Visible = true;
        throw e;
      }
      return connName;
    }

    private string ReadChanges()
    {
      Utilities.Utilities.LogMsg(this.logidbase + 12, TraceSeverity.Verbose, "ObroVik: ContentEditorPart - ReadChanges", null);

      this.EnsureChildControls();
      
      // Hides any old error first. The ContentPath getter shows it again if validation fails.
      ErrorDiv.Visible = false;

      return ContentPath;
    }

    //**********************************************************************
    /// <summary>
    /// Fill in the Path textbox with the given value.
    /// </summary>
    /// <param name="value"></param>
    private void SetContentPathValue(string value)
    {
      // A null value is treated as empty, so it gets the empty-path border styling.
      if (value == null) { value = String.Empty; };
      
      ContentPathTextBox.Text = value;
      ContentPathTextBox.ToolTip = Utilities.Utilities.GetLocalizedString("GARRETRAContent"); 
      // An empty path gets a 1px border in the inset color built in the constructor. A non-empty
      // path shows no border.
      if (value == String.Empty)
      {
        ContentPathTextBox.BorderWidth = 1;
        ContentPathTextBox.Style.Add(HtmlTextWriterStyle.BorderColor, _contentPathBorderColor);
      }
      else
      {
        ContentPathTextBox.BorderWidth = 0;
      }
    }
  }
}
