using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Caching;
using Microsoft.SharePoint.Administration;
using GARRETRA.WebParts.Layouts.ObroVik;
using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.Utilities;

namespace GARRETRA.WebParts.GARRETRACentralWebPart
{
    /// <summary>
    /// What the Central web part shows: the user's favourites (favourite groups as folders; the
    /// web part's breadcrumb trail holds the SBIPs of the groups entered, the last one is shown) or
    /// the user's recent reports, as GARRETRAContentItemInfo items. Each item's ThumbnailPath is
    /// the image to show: the report's thumbnail through GARRETRACentralImageGeneration.aspx when
    /// thumbnails are on and the report has one, else its type image.
    /// The static members carry out the user's choices on the web part's personalized properties.
    /// </summary>
    public class GARRETRACentralWebPartControl
    {
        #region Constructor

        /// <summary>
        /// Log IDs: +0 creation, +1 building the items, +2 thumbnail, +3 user choices, +4 saving.
        /// </summary>
        private static uint logidbase = 11000;

        // Minutes an unused item list stays in the application cache for the image page.
        private const int CacheMinutes = 20;

        private GARRETRACentralWebPart _webPart;
        private List<GARRETRAContentItemInfo> _items = new List<GARRETRAContentItemInfo>();
        private string _cacheKey;

        /// <summary>
        /// Builds the items at once, so that a failing service call reaches the web part's error
        /// display; nothing is built when no profile is found (the web part shows that error).
        /// </summary>
        public GARRETRACentralWebPartControl(GARRETRACentralWebPart webPart)
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: GARRETRACentralWebPartControl - Creation", null);
            if (webPart == null)
            {
                throw new ArgumentNullException("GARRETRACentralWebPart instance must be passed in.");
            }
            _webPart = webPart;

            if (webPart.IsProfileNotDefined)
            {
                return;
            }
            BuildItems(webPart.metaDataProfile);
        }

        #endregion //Constructor

        #region Properties

        public List<GARRETRAContentItemInfo> Items
        {
            get { return _items; }
        }

        public bool IsFavorites
        {
            get { return _webPart.IsFavorites; }
        }

        public bool IsListView
        {
            get { return _webPart.IsListView; }
        }

        /// <summary>
        /// The application cache key of the item list: per kind of list, user, web part and
        /// favourite group.
        /// </summary>
        public string CacheKey
        {
            get
            {
                if (_cacheKey == null)
                {
                    _cacheKey = string.Format("{0}_{1}_{2}_{3}",
                        IsFavorites ? GARRETRACentralImageGeneration.CACHE_KEY_FAVORITE_DATA : GARRETRACentralImageGeneration.CACHE_KEY_RECENT_DATA,
                        Utilities.Utilities.GetCurrentSharePointUserID(), _webPart.ID, IsFavorites ? CurrentFolderSBIP(_webPart) : string.Empty);
                }
                return _cacheKey;
            }
        }

        #endregion //Properties

        #region Items

        private void BuildItems(MDProfile profile)
        {
            Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: GARRETRACentralWebPartControl - BuildItems", null);

            ConnectionInfo connectionInfo = profile.getConnectionInfo();
            string errorMessage;
            using (ServiceClient client = Utilities.Utilities.GetServiceClient(profile.ServiceUrl))
            {
                bool showThumbnails = client.ShowThumbnails(out errorMessage, connectionInfo);
                Utilities.Utilities.CheckErrorMessage(errorMessage);

                List<VAReportInfo> reports;
                List<KeyValuePair<string, bool>> favoriteStates = null;
                if (IsFavorites)
                {
                    VAFavoriteInfo favorites = client.GetFavorites(out errorMessage, connectionInfo, CurrentFolderSBIP(_webPart));
                    Utilities.Utilities.CheckErrorMessage(errorMessage);
                    foreach (VAFolderInfo folder in favorites.folders)
                    {
                        GARRETRAContentItemInfo folderItem = new GARRETRAContentItemInfo(null, GARRETRAContentItemInfo.ContentType.Folder,
                            folder.StoregeLocation, folder.DisplayName, null, folder.StoregeLocation, folder.Created);
                        folderItem.Description = folder.Description;
                        folderItem.ThumbnailPath = folderItem.TypeImageFullPath;
                        if (IsListView)
                        {
                            // The group's content gives the folder's count text in the list view.
                            folderItem.FavoriteInfo = client.GetFavorites(out errorMessage, connectionInfo, folder.StoregeLocation);
                            Utilities.Utilities.CheckErrorMessage(errorMessage);
                        }
                        _items.Add(folderItem);
                    }
                    reports = favorites.reports;
                }
                else
                {
                    reports = client.GetHistory(out errorMessage, connectionInfo);
                    Utilities.Utilities.CheckErrorMessage(errorMessage);
                    favoriteStates = client.IsFavorite(out errorMessage, connectionInfo, reports.ConvertAll(r => r.StoregeLocation));
                    Utilities.Utilities.CheckErrorMessage(errorMessage);
                }

                // Empty when no viewer of release 6.2 or later is registered; the share URL opens
                // the report then.
                string viewer = Utilities.Utilities.VAViewer62Url(string.Empty, profile);
                foreach (VAReportInfo report in reports)
                {
                    GARRETRAContentItemInfo.ContentType contentType;
                    if (!Enum.TryParse(report.Type, true, out contentType))
                    {
                        contentType = GARRETRAContentItemInfo.ContentType.Unknown;
                    }
                    GARRETRAContentItemInfo item = new GARRETRAContentItemInfo(null, contentType, report.StoregeLocation, report.DisplayName, null,
                        report.StoregeLocation, report.Description, report.Author, report.LastModifiedDate, report.ShareUrl, report.CreatedBy,
                        ViewerUrl(viewer, report.StoregeLocation));
                    item.IsFavorite = IsFavorites || favoriteStates.Exists(s => s.Key == report.StoregeLocation && s.Value);
                    if (showThumbnails && !string.IsNullOrEmpty(report.Thumbnail))
                    {
                        item.ContentImage = GetThumbnail(client, connectionInfo, report.Thumbnail);
                        item.ThumbnailPresent = item.ContentImage != null;
                    }
                    item.ThumbnailPath = item.ThumbnailPresent ? ImageUrl(_items.Count) : item.TypeImageFullPath;
                    _items.Add(item);
                }

                if (showThumbnails)
                {
                    HttpRuntime.Cache.Insert(CacheKey, _items, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(CacheMinutes));
                }
            }
        }

        /// <summary>
        /// The report's thumbnail, or null when the service has none to give.
        /// </summary>
        private Bitmap GetThumbnail(ServiceClient client, ConnectionInfo connectionInfo, string thumbnailSBIP)
        {
            try
            {
                using (Stream stream = client.GetThumbnail(connectionInfo, thumbnailSBIP))
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    buffer.Position = 0;
                    using (Image image = Image.FromStream(buffer))
                    {
                        // A copy, so the bitmap does not depend on the stream.
                        return new Bitmap(image);
                    }
                }
            }
            catch (Exception ex)
            {
                Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Medium, "ObroVik: GARRETRACentralWebPartControl - GetThumbnail " + thumbnailSBIP, ex);
                return null;
            }
        }

        private string ImageUrl(int index)
        {
            return string.Format("/_Layouts/ObroVik/GARRETRACentralImageGeneration.aspx?{0}={1}&{2}={3}",
                GARRETRACentralImageGeneration.PARAM_CACHE_KEY, HttpUtility.UrlEncode(CacheKey), GARRETRACentralImageGeneration.PARAM_IMAGE_INDEX, index);
        }

        /// <summary>
        /// The viewer's URL of the report "SBIP://METASERVER/Folder/Name(Type)", or null without a viewer.
        /// </summary>
        private static string ViewerUrl(string viewer, string sbip)
        {
            if (string.IsNullOrEmpty(viewer) || string.IsNullOrEmpty(sbip) || sbip.IndexOf("METASERVER/") < 0)
            {
                return null;
            }
            string path = sbip.Substring(sbip.IndexOf("METASERVER/") + 10);
            if (path.EndsWith(")") && path.LastIndexOf('(') > 0)
            {
                path = path.Substring(0, path.LastIndexOf('('));
            }
            return viewer + "/?" + Utilities.Utilities.ReportQuery(path);
        }

        #endregion //Items

        #region Folders

        /// <summary>
        /// The SBIP of the favourite group shown, or null at the top of the favourites.
        /// </summary>
        public static string CurrentFolderSBIP(GARRETRACentralWebPart webPart)
        {
            string[] trail = webPart.favoritesBreadCrumbTrail;
            return (trail == null || trail.Length == 0) ? null : trail[trail.Length - 1];
        }

        /// <summary>
        /// The name of a favourite group: its SBIP's last part without the type, e.g.
        /// "SBIP://METASERVER/Users/alice/Favorites/Picks(FavoritesFolder)" gives "Picks".
        /// </summary>
        public static string FolderTitle(string folderSBIP)
        {
            string name = folderSBIP.Substring(folderSBIP.LastIndexOf('/') + 1);
            return name.EndsWith(")") && name.LastIndexOf('(') > 0 ? name.Substring(0, name.LastIndexOf('(')) : name;
        }

        #endregion //Folders

        #region User choices

        public static void ShowFavorites(GARRETRACentralWebPart webPart, bool isFavorites)
        {
            webPart.IsFavorites = isFavorites;
            Save(webPart, "ShowFavorites");
        }

        public static void ShowListView(GARRETRACentralWebPart webPart, bool isListView)
        {
            webPart.IsListView = isListView;
            Save(webPart, "ShowListView");
        }

        /// <summary>
        /// Enters a favourite group shown in the current one.
        /// </summary>
        public static void OpenFolder(GARRETRACentralWebPart webPart, string folderSBIP)
        {
            List<string> trail = new List<string>(webPart.favoritesBreadCrumbTrail ?? new string[0]);
            trail.Add(folderSBIP);
            webPart.favoritesBreadCrumbTrail = trail.ToArray();
            Save(webPart, "OpenFolder");
        }

        /// <summary>
        /// Goes back to the breadcrumb's entry at level (0 is the top of the favourites).
        /// </summary>
        public static void OpenBreadCrumb(GARRETRACentralWebPart webPart, int level)
        {
            List<string> trail = new List<string>(webPart.favoritesBreadCrumbTrail ?? new string[0]);
            webPart.favoritesBreadCrumbTrail = trail.GetRange(0, Math.Min(level, trail.Count)).ToArray();
            Save(webPart, "OpenBreadCrumb");
        }

        /// <summary>
        /// Adds the report to, or removes it from, the favourite group shown (the top of the
        /// favourites when recent reports are shown).
        /// </summary>
        public static void SetFavorite(GARRETRACentralWebPart webPart, string reportSBIP, bool makeFavorite)
        {
            Utilities.Utilities.LogMsg(logidbase + 3, TraceSeverity.Verbose, "ObroVik: GARRETRACentralWebPartControl - SetFavorite " + reportSBIP + " " + makeFavorite, null);

            MDProfile profile = webPart.metaDataProfile;
            string folderSBIP = webPart.IsFavorites ? CurrentFolderSBIP(webPart) : null;
            string errorMessage;
            using (ServiceClient client = Utilities.Utilities.GetServiceClient(profile.ServiceUrl))
            {
                if (makeFavorite)
                {
                    client.AddToFavorites(out errorMessage, profile.getConnectionInfo(), reportSBIP, folderSBIP);
                }
                else
                {
                    client.RemoveFromFavorites(out errorMessage, profile.getConnectionInfo(), reportSBIP, folderSBIP);
                }
            }
            Utilities.Utilities.CheckErrorMessage(errorMessage);
        }

        /// <summary>
        /// Where personalization cannot be saved (no web part manager on the page) the choice
        /// holds for this response only; that is logged, not shown.
        /// </summary>
        private static void Save(GARRETRACentralWebPart webPart, string choice)
        {
            Utilities.Utilities.LogMsg(logidbase + 3, TraceSeverity.Verbose, "ObroVik: GARRETRACentralWebPartControl - " + choice, null);
            try
            {
                webPart.SaveChanges();
            }
            catch (Exception ex)
            {
                Utilities.Utilities.LogMsg(logidbase + 4, TraceSeverity.Medium, "ObroVik: GARRETRACentralWebPartControl - SaveChanges", ex);
            }
        }

        #endregion //User choices
    }
}
