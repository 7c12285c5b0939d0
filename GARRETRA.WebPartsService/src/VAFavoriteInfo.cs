/*
 * Wraps a FolderContentResponse as serializable lists of report and favorite-group summaries,
 * converting each item through VAReportInfo and VAFolderInfo.
 */
using System.Collections.Generic;
using System.Security.Permissions;
using System.Runtime.Serialization;
using GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport;

namespace GARRETRA.WebPartsService
{
    [DataContract]
    public class VAFavoriteInfo
    {
        #region constructors

        public VAFavoriteInfo(FolderContentResponse fcr)
        {
            _reports = new List<VAReportInfo>();
            _folders = new List<VAFolderInfo>();

            // A null response leaves both lists empty rather than null.
            if (fcr != null)
            {
                foreach (ReportMetadata rm in fcr.Reports)
                    _reports.Add(new VAReportInfo(rm));

                foreach (FolderMetadata fm in fcr.FavoriteGroups)
                    _folders.Add(new VAFolderInfo(fm));
            }
        }
        #endregion
        #region props
        [DataMember] public IList<VAReportInfo> reports { get { return _reports; } private set { _reports = new List<VAReportInfo>(value); } }
        /// <summary>
        /// With no access modifier this property is private, yet its DataMember attribute still
        /// makes it part of the serialized data.
        /// </summary>
        [DataMember] IList<VAFolderInfo> folders { get { return _folders; } set { _folders = new List<VAFolderInfo>(value); } }
        #endregion

        #region fields
        List<VAReportInfo> _reports;
        List<VAFolderInfo> _folders;
        #endregion
    }
}
