/*
 * Copies the fields of one FolderMetadata into a serializable summary whose setters are private,
 * so values are fixed once the constructor has run.
 */
using System.Runtime.Serialization;
using GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport;

namespace GARRETRA.WebPartsService
{
    [DataContract]
    public class VAFolderInfo
    {
        #region constructors
        /// <summary>
        /// Dates arrive and stay as strings here, with no parsing; a null fm throws
        /// NullReferenceException at the first read.
        /// </summary>
        public VAFolderInfo(FolderMetadata fm) {
            Created = fm.Created;
            Description = fm.Description;
            DisplayName = fm.DisplayName;
            FolderType = fm.FolderType;
            Modified = fm.Modified;
            ShortName = fm.ShortName;
            StoregeLocation = fm.StoregeLocation;
        }
        #endregion

        #region properties
        [DataMember] public string Created { get; private set; }
        [DataMember] public string Description { get; private set; }
        [DataMember] public string DisplayName { get; private set; }
        [DataMember] public string FolderType { get; private set; }
        [DataMember] public string Modified { get; private set; }
        [DataMember] public string ShortName { get; private set; }
        [DataMember] public string StoregeLocation { get; private set; }
        #endregion
    }
}
