using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.Utilities;

namespace GARRETRA.WebParts.WebPartsCommon
{
  /// <summary>
  /// The part of the tool pane that all GARRETRA editor parts share: the connection profile choice,
  /// its error area, and helpers that build the table rows of the derived editor parts.
  /// </summary>
  public abstract class GARRETRACommonEditorPart : EditorPart
  {
    private uint logidbase = 1200;

    #region Properties
    /// <summary>
    /// The profiles in the order of the dropdown's items.
    /// </summary>
    protected List<MDProfile> CurrentConnectionList { get; private set; }

    protected DropDownList ConnNameDropdown { get; private set; }

    protected HtmlGenericControl ConnNameErrorDiv { get; private set; }

    protected HtmlGenericControl ErrorDiv { get; set; }

    protected HtmlGenericControl OuterDiv { get; private set; }
    #endregion

    public GARRETRACommonEditorPart()
    {
      CurrentConnectionList = new List<MDProfile>();
    }

    #region Child controls
    /// <summary>
    /// Builds the outer div with the profile section; derived parts add their sections to OuterDiv.
    /// </summary>
    protected override void CreateChildControls()
    {
      Utilities.Utilities.LogMsg(this.logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRACommonEditorPart - CreateChildControls", null);

      Controls.Clear();
      OuterDiv = new HtmlGenericControl("div");
      Controls.Add(OuterDiv);

      HtmlTable table = CreateTable(OuterDiv);
      table.Width = "100%";
      CreateCtrlLabel(table, Utilities.Utilities.GetLocalizedString("ConnectionProfile"), 2);

      ConnNameDropdown = new DropDownList() { ID = "GARRETRAConnNameDropdown", AutoPostBack = true };
      ConnNameDropdown.Width = Unit.Percentage(98);
      ConnNameDropdown.SelectedIndexChanged += new EventHandler(ConnNameDropdown_SelectedIndexChanged);
      HtmlTableCell td = CreateCell(CreateRow(table));
      td.ColSpan = 2;
      td.Controls.Add(ConnNameDropdown);
      ConnNameErrorDiv = CreateErrorMessageContainer(td, String.Empty);

      using (ProfileManager profileMgr = new ProfileManager(Context))
      {
        CurrentConnectionList = profileMgr.getProfiles() ?? new List<MDProfile>();
      }
      foreach (MDProfile profile in CurrentConnectionList)
      {
        ConnNameDropdown.Items.Add(new ListItem(profile.ProfileName, profile.ProfileID));
      }
    }

    private void ConnNameDropdown_SelectedIndexChanged(object sender, EventArgs e)
    {
      Utilities.Utilities.LogMsg(this.logidbase + 1, TraceSeverity.Verbose, "ObroVik: GARRETRACommonEditorPart - ConnNameDropdown_SelectedIndexChanged", null);
      HandleConnectionSelectedIndexChanged(CurrentConnectionList[ConnNameDropdown.SelectedIndex]);
    }

    /// <summary>
    /// Called when the user picks another profile.
    /// </summary>
    protected virtual void HandleConnectionSelectedIndexChanged(MDProfile newSelConn)
    {
    }

    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);
      RegisterCustomJavaScript();
    }

    /// <summary>
    /// Registers the scripts a derived editor part needs; called before rendering.
    /// </summary>
    protected virtual void RegisterCustomJavaScript()
    {
    }
    #endregion

    #region ApplyChanges / SyncChanges
    /// <summary>
    /// Derived parts set the web part's values first, then call this to save them.
    /// </summary>
    public override bool ApplyChanges()
    {
      Utilities.Utilities.LogMsg(this.logidbase + 2, TraceSeverity.Verbose, "ObroVik: GARRETRACommonEditorPart - ApplyChanges", null);
      ((GARRETRACommonWebPart)WebPartToEdit).SaveChanges();
      return true;
    }

    /// <summary>
    /// Selects the web part's profile in the dropdown.
    /// </summary>
    public override void SyncChanges()
    {
      Utilities.Utilities.LogMsg(this.logidbase + 3, TraceSeverity.Verbose, "ObroVik: GARRETRACommonEditorPart - SyncChanges", null);
      EnsureChildControls();
      ListItem item = ConnNameDropdown.Items.FindByValue(((GARRETRACommonWebPart)WebPartToEdit).ProfileID);
      if (item != null)
      {
        ConnNameDropdown.ClearSelection();
        item.Selected = true;
      }
    }
    #endregion

    #region Control helpers
    protected HtmlTable CreateTable(Control container)
    {
      HtmlTable table = new HtmlTable();
      container.Controls.Add(table);
      return table;
    }

    protected HtmlTableRow CreateRow(HtmlTable table)
    {
      HtmlTableRow tr = new HtmlTableRow();
      table.Rows.Add(tr);
      return tr;
    }

    protected HtmlTableCell CreateCell(HtmlTableRow tr)
    {
      HtmlTableCell td = new HtmlTableCell();
      tr.Cells.Add(td);
      return td;
    }

    protected Button CreateButton(Control container, string text)
    {
      Button button = new Button() { Text = text, CssClass = "UserButton" };
      container.Controls.Add(button);
      return button;
    }

    protected void AddDottedLine(Control container)
    {
      container.Controls.Add(new LiteralControl("<div class=\"UserDottedLine\" style=\"width:100%\"></div>"));
    }

    /// <summary>
    /// A hidden error div, shown once a message is put in it.
    /// </summary>
    protected HtmlGenericControl CreateErrorMessageContainer(Control container, string message)
    {
      HtmlGenericControl div = new HtmlGenericControl("div");
      div.Attributes["class"] = "garretraErrorDiv";
      div.Style.Add(HtmlTextWriterStyle.Color, "#C00C00");
      div.InnerText = message;
      div.Visible = !String.IsNullOrEmpty(message);
      container.Controls.Add(div);
      return div;
    }

    protected void CreateCtrlLabel(HtmlTable table, string text, int colSpan)
    {
      HtmlTableCell td = CreateCell(CreateRow(table));
      td.ColSpan = colSpan;
      td.Controls.Add(new Label() { Text = text, CssClass = "UserSectionHead" });
    }

    /// <summary>
    /// A read-only text box in a row of its own.
    /// </summary>
    protected TextBox CreateDisabledTextBoxCell(HtmlTable table, Unit width, int maxLength, int colSpan, bool hasBorder)
    {
      HtmlTableCell td = CreateCell(CreateRow(table));
      td.ColSpan = colSpan;
      TextBox tb = new TextBox() { Width = width, MaxLength = maxLength, ReadOnly = true, ForeColor = Color.Gray };
      if (!hasBorder)
      {
        tb.BorderWidth = 0;
      }
      td.Controls.Add(tb);
      return tb;
    }
    #endregion
  }
}
