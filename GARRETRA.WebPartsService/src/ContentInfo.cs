/*
 * Builds a serializable summary of one directory object from an OMBase: name, description, dates,
 * who created and last changed it, and a file-type flag. The internal constructor is the class's
 * only constructor; it reads responsible-party roles to fill the names and tests the object's
 * runtime class to pick the type.
 */
using System;
using System.Runtime.Serialization;
using GARRETRA.EC.Directory.Model;

namespace GARRETRA.WebPartsService
{
    [DataContract]
    public class ContentInfo
    {
        [DataMember]
        public string DisplayName;

        [DataMember]
        public DateTime LastModified = DateTime.MinValue;

        [DataMember]
        public string LastModifiedBy;

        [DataMember]
        public string CreatedBy;

        [DataMember]
        public DateTime CreatedOn = DateTime.MinValue;

        [DataMember]
        public FolderInfo.FileTypes fileType;

        [DataMember]
        public string Description;

        internal ContentInfo(OMBase omBase)
        {
            DisplayName = omBase.DisplayName;

            // Author names start empty rather than null, so callers get an empty string when no
            // matching role is found.
            LastModifiedBy = String.Empty;
            CreatedBy = String.Empty;

            if ((omBase.ResponsibleParties != null) && (omBase.ResponsibleParties.Count > 0))
            {
                string owner = String.Empty;
                foreach (OMBase.ResponsibleParty rp in omBase.ResponsibleParties)
                {
                    // Roles match case-insensitively, so "Modified By" hits the first case; for a
                    // repeated role the last party wins, and unknown roles are ignored.
                    switch (rp.Role.ToLower(System.Globalization.CultureInfo.InvariantCulture))
                    {
                        case "modified by":
                            LastModifiedBy = rp.DisplayName;
                            break;
                        case "owner":
                            owner = rp.DisplayName;
                            break;
                        case "created by":
                            CreatedBy = rp.DisplayName;
                            break;
                        default:
                            break;
                    }
                }
                // Owner is a fallback for the modifier only: roles {owner: A} give LastModifiedBy
                // A while CreatedBy stays empty.
                if (String.IsNullOrEmpty(LastModifiedBy))
                {
                    LastModifiedBy = owner;
                }
            }

            // Tests run in this order, so an object matching several types gets the first;
            // anything else gets None.
            if (omBase is BIReport)
                fileType = FolderInfo.FileTypes.BirdReports;
            else if (omBase is Dashboard)
                fileType = FolderInfo.FileTypes.Dashboards;
            else if (omBase is Indicator)
                fileType = FolderInfo.FileTypes.Indicators;
            else if (omBase is StoredProcess)
                fileType = FolderInfo.FileTypes.StoredProcesses;
            else
                fileType = FolderInfo.FileTypes.None;

            Description = omBase.Description;
            LastModified = omBase.LastModified;
            CreatedOn = omBase.Created;
        }
    }
}
