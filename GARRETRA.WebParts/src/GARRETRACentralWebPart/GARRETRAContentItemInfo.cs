/*
 * Describes one item shown by the Central web part: a favourite group (a folder) or a report, as
 * built by GARRETRACentralWebPartControl.BuildItems. The public constructors chain down to a
 * private one. That one stores the shared fields, marks Folder items as folders, and chooses the
 * type image from the content type. Folders in list view carry a VAFavoriteInfo, from which the
 * count and name texts are built. Report items carry their description, author, dates and URLs.
 * Items compare equal by SBIP alone. The items are Serializable, and when thumbnails are on, a
 * list of them is put in the application cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.ServiceModel;
using GARRETRA.WebParts.Utilities;
using System.Xml.Serialization;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using GARRETRA.WebParts.ObroVikService;
using System.Web;


namespace GARRETRA.WebParts.GARRETRACentralWebPart
{
    [Serializable]
    public class GARRETRAContentItemInfo : IDisposable
    {
        /// <summary>
        /// content Type
        /// </summary>
        public enum ContentType
        {
            /// <summary>
            /// BuildItems maps the service's type string to this enum with a case-insensitive
            /// TryParse; an unmatched string becomes Unknown.
            /// </summary>
            Folder,
            Indicator,
            Dashboard,
            Report,
            StoredProcess,
            Revenue,
            ExploreBarGraph,
            TargetedBar,
            AreaChart,
            TableOverGraph,
            PieGraph,
            Table,
            Unknown,
            StoredProcessReport
        }

        //informational fields                
        private ContentType _contentType = ContentType.Unknown;
        /// <summary>
        /// Set from the content type by the constructor, but it can be changed on its own; the
        /// clone copies it explicitly.
        /// </summary>
        private bool _isContentFolder = false;
        private List<GARRETRAContentItemInfo> _childrenItems;
        private GARRETRAContentItemInfo _parentItem;
        /// <summary>
        /// BuildItems sets this only for folders in list view; where it is null, the count and name
        /// texts below are empty.
        /// </summary>
        private VAFavoriteInfo _vaFavoriteInfo;
        string _thumbnailPath;

        string _SBIP;
        string _DNA;
        string _contentTitle;
        Bitmap _contentImage;
        bool _thumbnailPresent;

        //This field must be informational only to avoid exposing meta server location info
        string _contentFullPath;

        //Attributes of the VAReport Object
        string _description;
        //StoredProcess and VAReport
        DateTime _lastModDate;
        //StoredProcess and VAReport
        string _author;
        string _typeImageFullPath;
        bool _isFavorite = false;

        public ContentType BIContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        public bool IsContentFolder
        {
            get { return _isContentFolder; }
            set { _isContentFolder = value; }
        }

        /// <summary>
        /// Only used for Presentation layer and has no meaning in the webservice
        /// </summary>
        public List<GARRETRAContentItemInfo> ChildrenItems
        {
            get { return _childrenItems; }
            set { _childrenItems = value; }
        }

        /// <summary>
        /// ViewerUrl and ShareUrl are set only by the longest constructor; folders keep them null.
        /// </summary>
        public string ViewerUrl { get; private set; }
        public string ShareUrl { get; private set; }

        /// <summary>
        /// Example: a group with 3 reports and 1 subfolder gives the plural item text formatted
        /// with 3 and the singular subfolder text formatted with 1, joined by
        /// FolderItemAndSubfolderCountText. This assumes both lists of the favourite info are
        /// non-null.
        /// </summary>
        public string FolderContentsCountString
        {
            get
            {
                string res = string.Empty;

                if (_vaFavoriteInfo != null)
                {
                    int resCount = _vaFavoriteInfo.reports.Count;
                    string itemCountText = resCount == 1 ? string.Format(Utilities.Utilities.GetLocalizedString("FolderItemCountText_Singular"), resCount) : string.Format(Utilities.Utilities.GetLocalizedString("FolderItemCountText_Plural"), resCount);
                    int foldCount = _vaFavoriteInfo.folders.Count;
                    string subFolderCountText = foldCount == 1 ? string.Format(Utilities.Utilities.GetLocalizedString("FolderSubFolderCountText_Singular"), foldCount) : string.Format(Utilities.Utilities.GetLocalizedString("FolderSubFolderCountText_Plural"), foldCount);

                    res = string.Format(Utilities.Utilities.GetLocalizedString("FolderItemAndSubfolderCountText"), itemCountText, subFolderCountText);
                }
                return res;
            }
        }

        /// <summary>
        /// Joins the short names of the group's subfolders with "/", e.g. "A/B/C". It is empty for
        /// a non-folder or without favourite info; the if has no braces and covers the whole
        /// foreach.
        /// </summary>
        public string FolderFolderContents
        {
            get
            {
                string res = string.Empty;

                if (IsContentFolder)
                {
                    StringBuilder sbRes = new StringBuilder();
                    VAFavoriteInfo favInfo = FavoriteInfo;
                    if (favInfo != null)
                        foreach (var folder in favInfo.folders)
                        {
                            // The first name gets no leading slash, so the separator appears only
                            // between names.
                            if(sbRes.Length == 0)
                              sbRes.Append(folder.ShortName);
                            else
                                sbRes.Append(string.Format("/{0}", folder.ShortName));
                        }
                    res = sbRes.ToString();
                }
                return res;
            }
        }

        /// <summary>
        /// Same joining as FolderFolderContents, over the group's reports instead of its
        /// subfolders.
        /// </summary>
        public string FolderReportContents
        {
            get
            {
                string res = string.Empty;
                if (IsContentFolder)
                {
                    StringBuilder sbRes = new StringBuilder();
                    VAFavoriteInfo favInfo = FavoriteInfo;
                    if (favInfo != null)
                        foreach (var report in favInfo.reports)
                        {
                           if(sbRes.Length == 0)
                              sbRes.Append(report.ShortName);
                            else
                               sbRes.Append(string.Format("/{0}", report.ShortName)); 
                        }
                    res = sbRes.ToString();
                }
                return res;
            }
        }

        public GARRETRAContentItemInfo ParentItem
        {
            get { return _parentItem; }
            set { _parentItem = value; }
        }

        public VAFavoriteInfo FavoriteInfo
        {
            get { return _vaFavoriteInfo; }
            set { _vaFavoriteInfo = value; }
        }

        /// <summary>
        /// Path to the thumbnail to be displayed if available
        /// </summary>
        public string ThumbnailPath
        {
            // BuildItems sets this to the image page's URL for the item's index when a thumbnail
            // was fetched, otherwise to TypeImageFullPath; the constructors receive null from
            // BuildItems.
            get { return _thumbnailPath; }
            set { _thumbnailPath = value; }
        }

        /// <summary>
        /// Returns the Read-Only SBIP of the VABase object in the metadata server
        /// To be used for building pop-out/report URLS
        /// </summary>
        public string SBIP
        {
            get { return _SBIP; }
            set { _SBIP = value; }
        }

        public string DNA
        {
            get { return _DNA; }
            set { _DNA = value; }
        }

        /// <summary>
        /// Readonly title of VABase object in metadata
        /// </summary>
        public string ContentTitle
        {
            get { return _contentTitle; }
            set { _contentTitle = value; }
        }

        /// <summary>
        /// Readonly image associated with the object
        /// Manipulated via thumbnail path
        /// </summary>
        public Bitmap ContentImage
        {
            // Holds the fetched thumbnail; the list holding it is what BuildItems caches under
            // CacheKey for the image page.
            get { return _contentImage; }
            set { _contentImage = value; }
        }

        /// <summary>
        /// True only when the thumbnail fetch returned a bitmap; a failed fetch leaves it false, so
        /// the type image is shown.
        /// </summary>
        public bool ThumbnailPresent
        {
            get { return _thumbnailPresent; }
            set { _thumbnailPresent = value; }
        }

        /// <summary>
        /// Meta physical path to the object
        /// This must remain here as a Read-Only informational field; don't expose to end-user
        /// as it may expose self-service Virtual Server meta physical path
        /// this field is used mostly to get the extended attribute of the object
        /// Path to physical file location on Meta server for Reports and StoredProcess
        /// </summary>
        public string ContentFullPath
        {
            get
            {
                string res = _contentFullPath;
                // A path that was never set is returned as null.
                if (_contentFullPath != null && _contentFullPath.Contains("METASERVER"))
                {
                    res = _contentFullPath.Substring(_contentFullPath.IndexOf("METASERVER") + 10);
                }
                return res;
            }
            set { _contentFullPath = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public DateTime LastModifiedDate
        {
            get { return _lastModDate; }
            set { _lastModDate = value; }
        }

        public string FavoriteImageToolTip
        {
            get
            {
                // The tooltip offers the opposite of the current state: add when the item is not a
                // favourite, remove when it is.
                if (!_isFavorite)
                {
                    return Utilities.Utilities.GetLocalizedString("AddToFavorites");
                }

                return Utilities.Utilities.GetLocalizedString("RemoveFromFavorites");
            }
        }

        public string FavoriteImagePath
        {
            get
            {
                StringBuilder sbres = new StringBuilder();
                // The icon URL is the site URL followed by the layouts image path, with the file
                // chosen by the favourite state.
                sbres.Append(Utilities.Utilities.GetSharePointSiteUrl());

                if (_isFavorite)
                {
                    sbres.Append(@"/_Layouts/Images/ObroVik/").Append("Favorite.png");
                }
                else
                {
                    sbres.Append(@"/_Layouts/Images/ObroVik/").Append("FavoriteNotSelected.png");
                }
                
                return sbres.ToString();
            }
        }

        public string Author
        {
            get { return _author; }
            set { _author = value; }
        }

        public string TypeImageFullPath
        {
            get { return _typeImageFullPath; }
            set { _typeImageFullPath = value; }
        }

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set { _isFavorite = value; }
        }

        /// <summary>
        /// BuildItems passes folder.Created for folders and report.CreatedBy for reports; the empty
        /// default is replaced by whatever the constructor gets, null included.
        /// </summary>
        public string CreatedInfo { get { return _createdInfo; } }
        private string _createdInfo = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="contentType">content type</param>
        public GARRETRAContentItemInfo(GARRETRAContentItemInfo parentItem, ContentType contentType,
                                 string sbip,
                                 string contentTitle,
                                 string thumbnailPath,
                                 string contentFullPath, string desc, string author, DateTime lastModDate,
                                 string shareUrl, string createdInfo, string viewerUrl)
            :
            this(parentItem, contentType, sbip, contentTitle, thumbnailPath, contentFullPath, createdInfo)
        {
            //Attributes of the VAReport Object
            _description = string.IsNullOrEmpty(desc)?Utilities.Utilities.GetLocalizedString("DescriptionNotAvailable"):desc;
            //StoredProcess and VAReport
            _author = author;
            //StoredProcess and VAReport
            _lastModDate = lastModDate;
            // Only this constructor fills these fields; the localized not-available text above
            // replaces an empty or null description for reports.
            ShareUrl = shareUrl;
            ViewerUrl = viewerUrl;
        }

        /// <summary>
        /// Used by BuildItems for folders; description, author, date and URLs keep their defaults.
        /// </summary>
        public GARRETRAContentItemInfo(GARRETRAContentItemInfo parentItem, ContentType contentType,
                                  string sbip,
                                  string contentTitle,
                                  string thumbnailPath,
                                  string contentFullPath, string createdInfo)
            :
            this(parentItem, contentType, sbip, contentTitle, thumbnailPath, createdInfo)
        {
            // Stored as given; the getter trims the part up to "METASERVER" on each read.
            _contentFullPath = contentFullPath;
            
        }

        private GARRETRAContentItemInfo(GARRETRAContentItemInfo parentItem, ContentType contentType,
                         string sbip,
                         string contentTitle,
                         string thumbnailPath, string createdInfo)
        {
            _parentItem = parentItem;
            // Folder is the only type that makes an item a folder here.
            _isContentFolder = ContentType.Folder == contentType;
            _SBIP = sbip;
            _createdInfo = createdInfo;

            _thumbnailPath = thumbnailPath;
            _contentTitle = contentTitle;
            BIContentType = contentType;
            // Starts each item with an empty, non-null child list.
            _childrenItems = new List<GARRETRAContentItemInfo>();
            string siteUrl = Utilities.Utilities.GetSharePointSiteUrl();
            // Report, Folder, StoredProcess and StoredProcessReport get their own image; every
            // other type, Unknown included, gets UnknownType.gif. Example: a Report gets the site
            // URL plus "/_Layouts/Images/ObroVik/GARRETRAReport2g.png".
            switch (contentType)
            {
                case ContentType.Report:
                    _typeImageFullPath = string.Format("{0}{1}{2}", siteUrl, @"/_Layouts/Images/ObroVik/", "GARRETRAReport2g.png");
                    break;
                case ContentType.Folder:
                    _typeImageFullPath = string.Format("{0}{1}{2}", siteUrl, @"/_Layouts/Images/ObroVik/", "FavoritesFolderThumbnail.png");
                    break;
                case ContentType.StoredProcess:
                    _typeImageFullPath = string.Format("{0}{1}{2}", siteUrl, @"/_Layouts/Images/ObroVik/", "StoredProcess.png");
                    break;
                case ContentType.StoredProcessReport:
                    _typeImageFullPath = string.Format("{0}{1}{2}", siteUrl, @"/_Layouts/Images/ObroVik/", "StoredProcessReport.png");
                    break;
                default:
                    _typeImageFullPath = string.Format("{0}{1}{2}", siteUrl, @"/_Layouts/Images/ObroVik/", "UnknownType.gif");
                    break;
            }
        }

        public static GARRETRAContentItemInfo CloneGARRETRAContentItemInfo(GARRETRAContentItemInfo contentItemInfo)
        {
            // Goes through the seven-argument constructor, so description, author, dates, URLs,
            // image, thumbnail flag and favourite state are not copied, and the type image is
            // rebuilt from the type. ContentFullPath comes through its getter, already trimmed.
            // FavoriteInfo and ChildrenItems are the source's same objects, not copies.
            return new GARRETRAContentItemInfo(contentItemInfo.ParentItem, contentItemInfo.BIContentType, contentItemInfo.SBIP, contentItemInfo.ContentTitle, contentItemInfo.ThumbnailPath, contentItemInfo.ContentFullPath, contentItemInfo.CreatedInfo) { IsContentFolder = contentItemInfo.IsContentFolder, FavoriteInfo = contentItemInfo.FavoriteInfo, ChildrenItems = contentItemInfo.ChildrenItems };
        }

        public void Dispose()
        {

        }

        /// <summary>
        /// Defers to ==, so any two items with the same SBIP are equal; an object of another type
        /// becomes null under "as" and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // An object of another type is not equal.
            return this == (obj as GARRETRAContentItemInfo);
        }

        /// <summary>
        /// Two nulls are equal, and one null is not; otherwise the SBIP strings are compared
        /// ordinally and case-sensitively, so two items both with a null SBIP are equal.
        /// </summary>
        public static bool operator ==(GARRETRAContentItemInfo x, GARRETRAContentItemInfo y)
        {
            if ((object)x == null)
            {
                return (object)y == null;
            }
            if ((object)y == null)
            {
                return false;
            }
            return x.SBIP == y.SBIP;
        }

        /// <summary>
        /// Mirrors == case by case, so that != is always its exact negation.
        /// </summary>
        public static bool operator !=(GARRETRAContentItemInfo x, GARRETRAContentItemInfo y)
        {
            if ((object)x == null)
            {
                return (object)y != null;
            }
            if ((object)y == null)
            {
                return true;
            }
            return x.SBIP != y.SBIP;
        }

        public override int GetHashCode()
        {
            // Must stay consistent with the == operator by hashing only SBIP; a null SBIP hashes
            // to 0.
            return this.SBIP == null ? 0 : this.SBIP.GetHashCode();
        }
    }
}
