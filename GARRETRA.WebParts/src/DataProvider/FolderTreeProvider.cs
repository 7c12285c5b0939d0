using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.Utilities;

namespace GARRETRA.WebParts.DataProvider
{
    /// <summary>
    /// Turns the profile's GetFolderInfo results into the file selector's tree nodes: the root "/"
    /// gives its folders; a folder gives its subfolders, then its stored processes, reports and
    /// dashboards. Folders are populated on demand; items are the nodes that can be selected.
    /// </summary>
    public class FolderTreeProvider
    {
        #region Constants
        public const string RootPath = "/";

        /// <summary>
        /// The content types the file selector offers.
        /// </summary>
        public const FolderInfo.FileTypes ContentTypes = FolderInfo.FileTypes.StoredProcesses | FolderInfo.FileTypes.BirdReports | FolderInfo.FileTypes.Dashboards;
        #endregion

        #region Members
        private uint logidbase = 12100;
        private MDProfile _profile;
        #endregion

        #region Constructor
        public FolderTreeProvider(MDProfile profile)
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: FolderTreeProvider - Creation", null);
            _profile = profile;
        }
        #endregion

        #region Nodes
        /// <summary>
        /// The child nodes of a folder path ("/" for the root), folders first. A service error
        /// (e.g. a missing folder) is thrown as a WebPartsServiceException.
        /// </summary>
        public List<ExtendedTreeNode> GetNodes(string folderPath)
        {
            Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: FolderTreeProvider - GetNodes: " + folderPath, null);

            string errorMessage;
            FolderInfo folderInfo;
            using (ServiceClient client = Utilities.Utilities.GetServiceClient(_profile.ServiceUrl))
            {
                folderInfo = client.GetFolderInfo(out errorMessage, _profile.getConnectionInfo(), folderPath, ContentTypes);
            }
            Utilities.Utilities.CheckErrorMessage(errorMessage);

            List<ExtendedTreeNode> nodes = new List<ExtendedTreeNode>();
            if (folderInfo == null)
            {
                return nodes;
            }

            foreach (string folder in folderInfo.Folders ?? new string[0])
            {
                NodeInfo info = new NodeInfo(CombinePath(folderPath, folder), true, FolderInfo.FileTypes.None, DateTime.MinValue, string.Empty);
                ExtendedTreeNode node = CreateNode(folder, folder, info);
                node.SelectAction = TreeNodeSelectAction.Expand;
                node.PopulateOnDemand = true;
                node.Expanded = false;
                nodes.Add(node);
            }

            foreach (FileInfo file in folderInfo.FileInfoList ?? new FileInfo[0])
            {
                NodeInfo info = new NodeInfo(CombinePath(folderPath, file.DisplayName), false, file.FileType, file.LastModified, file.Owner);
                // The type in the value keeps items of the same name apart.
                ExtendedTreeNode node = CreateNode(file.DisplayName, string.Format("{0}({1})", file.DisplayName, file.FileType), info);
                node.SelectAction = TreeNodeSelectAction.Select;
                node.ToolTip = Utilities.Utilities.getTranslatedType(file.FileType.ToString(), SPContext.Current);
                nodes.Add(node);
            }
            return nodes;
        }

        private static ExtendedTreeNode CreateNode(string text, string value, NodeInfo info)
        {
            ExtendedTreeNode node = new ExtendedTreeNode(text);
            node.Value = value;
            node.NodeInfo = info;
            return node;
        }

        public static string CombinePath(string folderPath, string name)
        {
            return folderPath.TrimEnd('/') + "/" + name;
        }
        #endregion
    }
}
