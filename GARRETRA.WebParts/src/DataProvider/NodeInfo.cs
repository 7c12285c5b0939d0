using System;
using GARRETRA.WebParts.ObroVikService;

namespace GARRETRA.WebParts.DataProvider
{
    /// <summary>
    /// What a node of the file selector's tree stands for: a folder or a content item of the server.
    /// Kept in the view state of its ExtendedTreeNode, so it must stay serializable.
    /// </summary>
    [Serializable]
    public class NodeInfo
    {
        #region Constructor
        public NodeInfo(string path, bool isFolder, FolderInfo.FileTypes fileType, DateTime lastModified, string author)
        {
            Path = path;
            IsFolder = isFolder;
            FileType = fileType;
            LastModified = lastModified;
            Author = author;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The metadata path, "/Folder/Sub/Name".
        /// </summary>
        public string Path { get; private set; }

        public bool IsFolder { get; private set; }

        /// <summary>
        /// The content type of an item; None for a folder.
        /// </summary>
        public FolderInfo.FileTypes FileType { get; private set; }

        public DateTime LastModified { get; private set; }

        public string Author { get; private set; }
        #endregion
    }
}
