/*
 * Declares the WCF contract for browsing directory folders, finding software component URLs and
 * managing favorites, history and thumbnails. Most operations report failure through an out
 * errorMessage and return an empty or null result instead of throwing. Service opens a fresh
 * connection or transport session per call, so calls share no state.
 */
using GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;

namespace GARRETRA.WebPartsService
{
	[ServiceContract]
    public interface IService
    {
        /// <summary>
        /// Trims the path and splits it on "/" after dropping one leading and one trailing slash.
        /// For example, "/a/b/" gives ["a","b"], and "/" or empty gives an empty array.
        /// </summary>
        [OperationContract]
        string[] ParsePath(out string errorMessage, string path);

        [OperationContract]
        FolderInfo GetFolderInfo(out string errorMessage, ConnectionInfo connectionInfo, string path, FolderInfo.FileTypes filter);

        [OperationContract]
        string GetSoftwareComponentURI(out string errorMessage, ConnectionInfo connectionInfo, string component);

		[OperationContract]
		string GetSoftwareComponentName(out string errorMessage, ConnectionInfo connectionInfo, string directive, string minVer);

		[OperationContract]
		string GetSoftwareComponentURIMinVer(out string errorMessage, ConnectionInfo connectionInfo, string directive, string minVer);

        /// <summary>
        /// Service overwrites connectionInfo's User and Password with the one-time token's values,
        /// and the transport session logs on with them.
        /// </summary>
        [OperationContract]
        string GetOneTimePassword(out string errorMessage, ref ConnectionInfo connectionInfo);

        /// <summary>
        /// In Service, a failed connection throws rather than returning false.
        /// </summary>
        [OperationContract]
        bool TestConnection(ConnectionInfo connectionInfo);

        [OperationContract]
        bool ConfirmObjectExists(out string errorMessage, ConnectionInfo connectionInfo, string fullPath, FolderInfo.FileTypes type);

        [OperationContract]
        bool ShowThumbnails(out string errorMessage, ConnectionInfo connectionInfo);

        [OperationContract]
        ContentInfo GetContentInfo(out string errorMessage, ConnectionInfo connectionInfo, string contentSBIP, FolderInfo.FileTypes fileType);

        [OperationContract]
        string GetSharedUrl(out string errorMessage, ConnectionInfo connectionInfo, string fullSbip);

		[OperationContract]
		VAFavoriteInfo GetFavorites(out string errorMessage, ConnectionInfo connectionInfo, string folderGroupSBIP);

        [OperationContract]
        IList<KeyValuePair<string, bool>> IsFavorite(out string errorMessage, ConnectionInfo connectionInfo, IList<string> ReportList);

        [OperationContract]
        TransportResponse AddToFavorites(out string errorMessage, ConnectionInfo connectionInfo, string favoriteSBIP, string favFolderSBIP = null);

        [OperationContract]
        TransportResponse RemoveFromFavorites(out string errorMessage, ConnectionInfo connectionInfo, string favoriteSBIP, string favFolderSBIP = null);

		[OperationContract]
		IList<VAReportInfo> GetHistory(out string errorMessage, ConnectionInfo connectionInfo);

		/// <summary>
		/// There is no errorMessage here; any failure yields null.
		/// </summary>
		[OperationContract]
		Stream GetThumbnail(ConnectionInfo connectionInfo, string sbip);
    }
}
