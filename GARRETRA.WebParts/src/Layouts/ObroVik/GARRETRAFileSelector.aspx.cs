using System;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;

using GARRETRA.WebParts.DataProvider;
using GARRETRA.WebParts.Utilities;

namespace GARRETRA.WebParts.Layouts.ObroVik
{
    /// <summary>
    /// The file selector dialog the content editor part opens with window.showModalDialog: a tree of
    /// the profile's server content (folders populated on demand), the current file selected where
    /// it is found. OK hands back the selected item as [path, translated type, last modified, author,
    /// raw type] through window.returnValue; Cancel hands back nothing.
    /// Query: profileId, file (with ' written as &amp;apst;), lcid.
    /// </summary>
    public class GARRETRAFileSelector : LayoutsPageBase
    {
        #region Constants
        public const string PARAM_PROFILE_ID = "profileId";
        public const string PARAM_FILE = "file";
        public const string PARAM_LCID = "lcid";
        #endregion

        #region Controls
        protected ExtendedTreeView FileTree;
        protected Label ErrorLabel;
        #endregion

        #region Members
        private uint logidbase = 12000;
        private FolderTreeProvider _provider;
        #endregion

        #region Page events
        protected override void OnLoad(EventArgs e)
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRAFileSelector - OnLoad", null);
            base.OnLoad(e);

            if (!IsPostBack)
            {
                try
                {
                    AddNodes(FileTree.Nodes, FolderTreeProvider.RootPath);
                    SelectFile(CurrentFile);
                }
                catch (Exception ex)
                {
                    ShowError(logidbase + 1, "ObroVik: GARRETRAFileSelector - OnLoad", ex);
                }
            }
        }

        /// <summary>
        /// Writes the selected item's result array for the OK button's script (null when no item is
        /// selected).
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string[] results = SelectResults;
            string array = results == null ? "null"
                : "['" + string.Join("','", results.Select(r => Utilities.Utilities.ConvertToJavascriptString(r)).ToArray()) + "']";
            ClientScript.RegisterClientScriptBlock(GetType(), "GARRETRASelectResults", "var GARRETRA_selectResults = " + array + ";", true);
        }

        /// <summary>
        /// Populates an expanded folder with its subfolders and items.
        /// </summary>
        protected void FileTree_TreeNodePopulate(object sender, TreeNodeEventArgs e)
        {
            Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, "ObroVik: GARRETRAFileSelector - FileTree_TreeNodePopulate", null);
            try
            {
                NodeInfo info = (NodeInfo)((ExtendedTreeNode)e.Node).NodeInfo;
                AddNodes(e.Node.ChildNodes, info.Path);
            }
            catch (Exception ex)
            {
                ShowError(logidbase + 2, "ObroVik: GARRETRAFileSelector - FileTree_TreeNodePopulate", ex);
            }
        }
        #endregion

        #region Selection
        /// <summary>
        /// The selected item as the opener's script reads it: [path, translated type, last modified,
        /// author, raw type]; null when no item is selected.
        /// </summary>
        public string[] SelectResults
        {
            get
            {
                ExtendedTreeNode node = FileTree.SelectedNode as ExtendedTreeNode;
                NodeInfo info = node == null ? null : node.NodeInfo as NodeInfo;
                if (info == null || info.IsFolder)
                {
                    return null;
                }

                string type = info.FileType.ToString();
                string lastModified = info.LastModified == DateTime.MinValue ? string.Empty
                    : info.LastModified.ToLocalTime().ToString(DisplayCulture);
                return new string[] { info.Path, Utilities.Utilities.getTranslatedType(type, SPContext.Current), lastModified, info.Author, type };
            }
        }

        /// <summary>
        /// Opens the folders along the file's path and selects the file, as far as they are found.
        /// </summary>
        private void SelectFile(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                return;
            }

            TreeNodeCollection nodes = FileTree.Nodes;
            string[] names = file.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            string path = string.Empty;
            for (int i = 0; i < names.Length; i++)
            {
                path += "/" + names[i];
                bool isFolder = i < names.Length - 1;
                ExtendedTreeNode node = nodes.OfType<ExtendedTreeNode>().FirstOrDefault(n =>
                    ((NodeInfo)n.NodeInfo).IsFolder == isFolder && string.Equals(((NodeInfo)n.NodeInfo).Path, path, StringComparison.OrdinalIgnoreCase));
                if (node == null)
                {
                    return;
                }

                if (isFolder)
                {
                    // Filled here rather than by the populate event, so it is not asked for again.
                    AddNodes(node.ChildNodes, path);
                    node.PopulateOnDemand = false;
                    node.Expanded = true;
                    nodes = node.ChildNodes;
                }
                else
                {
                    node.Selected = true;
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// The file the editor part holds, with its single quotes restored.
        /// </summary>
        private string CurrentFile
        {
            get { return (Context.Request.QueryString[PARAM_FILE] ?? string.Empty).Replace("&apst;", "'").Trim(); }
        }

        /// <summary>
        /// The culture of the lcid parameter, else the current UI culture.
        /// </summary>
        private CultureInfo DisplayCulture
        {
            get
            {
                int lcid;
                if (int.TryParse(Context.Request.QueryString[PARAM_LCID], out lcid))
                {
                    try
                    {
                        return new CultureInfo(lcid);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                return CultureInfo.CurrentUICulture;
            }
        }

        private FolderTreeProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    MDProfile profile;
                    using (ProfileManager profileManager = new ProfileManager(Context))
                    {
                        profile = profileManager.getProfile(Context.Request.QueryString[PARAM_PROFILE_ID]);
                    }
                    if (profile == null)
                    {
                        throw new InvalidOperationException(Utilities.Utilities.GetLocalizedString("Error_ProfileNotFound"));
                    }
                    _provider = new FolderTreeProvider(profile);
                }
                return _provider;
            }
        }

        private void AddNodes(TreeNodeCollection nodes, string folderPath)
        {
            foreach (ExtendedTreeNode node in Provider.GetNodes(folderPath))
            {
                nodes.Add(node);
            }
        }

        private void ShowError(uint id, string message, Exception ex)
        {
            ErrorLabel.Text = HttpUtility.HtmlEncode(Utilities.Utilities.LogException(id, message, ex));
            ErrorLabel.Visible = true;
        }

        /// <summary>
        /// A localized string for the markup.
        /// </summary>
        protected static string Localized(string key)
        {
            return Utilities.Utilities.GetLocalizedString(key);
        }
        #endregion
    }
}
