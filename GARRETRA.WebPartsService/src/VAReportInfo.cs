/*
 * Copies the fields of one ReportMetadata into a serializable summary whose properties have
 * private setters, so outside code can read them but not change them after construction.
 * VAFavoriteInfo builds one of these per report in a folder response.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport;

namespace GARRETRA.WebPartsService
{
    [DataContract]
    public class VAReportInfo
    {
        #region constructors
        /// <summary>
        /// Unlike VAFolderInfo, the dates here are DateTime values; a null rm throws
        /// NullReferenceException before any property is set.
        /// </summary>
        public VAReportInfo(ReportMetadata rm)
        {
            Author = rm.Author;
            Description = rm.Description;
            DisplayName = rm.DisplayName;
            LastModifiedDate = rm.LastModifiedDate;
            LastModifiedBy = rm.LastModifiedBy;
            CreatedBy = rm.CreatedBy;
            CreatedDate = rm.CreatedDate;
            // Stores whatever list reference rm.Keywords returns; no copy is made in this
            // constructor.
            Keywords = rm.Keywords;
            ReportGuid = rm.ReportGuid;
            ShareUrl = rm.ShareUrl;
            ShortName = rm.ShortName;
            StoregeLocation = rm.StoregeLocation;
            Thumbnail = rm.Thumbnail;
            Type = rm.Type;
        }
        #endregion

        #region properties
        [DataMember] public string Author { get; private set; }
        [DataMember] public string Description { get; private set; }
        [DataMember] public string DisplayName { get; private set; }
        [DataMember] public DateTime LastModifiedDate { get; private set; }
        [DataMember] public string LastModifiedBy { get; private set; }
        [DataMember] public DateTime CreatedDate { get; private set; }
        [DataMember] public string CreatedBy { get; private set; }
        /// <summary>
        /// Left null if rm supplies null, since nothing here defaults it to an empty list.
        /// </summary>
        [DataMember] public List<string> Keywords { get; private set; }
        [DataMember] public string ReportGuid { get; private set; }
        [DataMember] public string ShareUrl { get; private set; }
        [DataMember] public string ShortName { get; private set; }
        [DataMember] public string StoregeLocation { get; private set; }
        [DataMember] public string Thumbnail { get; private set; }
        [DataMember] public string Type { get; private set; }
        #endregion
    }
}
