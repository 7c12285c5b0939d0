using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.UI;

using GARRETRA.WebParts.Utilities;
using GARRETRA.WebParts.GARRETRACentralWebPart;

namespace GARRETRA.WebParts.Layouts.ObroVik
{
    /// <summary>
    /// Serves one cached content item's image as PNG, picked by the cachedKey and imgIndex query
    /// parameters.
    /// </summary>
    public class GARRETRACentralImageGeneration : LayoutsPageBase
    {
        // Store the key to retrieve CMS's recent data from the application cache.
        public const string CACHE_KEY_RECENT_DATA = "GARRETRARecentData";

        // Store the key to retrieve CMS's favorite data from the application cache.
        public const string CACHE_KEY_FAVORITE_DATA = "GARRETRAFavoriteData";

        // Store the name of the URL query string parameter name -- imgIndex.
        public const string PARAM_IMAGE_INDEX = "imgIndex";

        // Store the name of the URL query string parameter name -- cachedKey.
        public const string PARAM_CACHE_KEY = "cachedKey";

        /// <summary>
        /// Event id passed to every log call from this page.
        /// </summary>
        private uint logidbase = 9000;

        /// <summary>
        /// This function reads the image data from the application cache and dynamically
        /// obtains the image data and return it to the client as the binary content.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Clears anything already buffered so the response body holds only the image bytes.
            this.Response.Clear();

            this.Response.ContentType = "image/png";
            this.Response.BufferOutput = true;

            // Retrieve the cache key
            String cacheKey = this.Request.QueryString[PARAM_CACHE_KEY];

            // Retrieving the data from the cache.
            List<GARRETRAContentItemInfo> listContent = this.Context.Cache[cacheKey] as List<GARRETRAContentItemInfo>;
            // A null list covers both a missing or expired cache entry and an entry of another
            // type, since the as-cast yields null for either; only this case is logged.
            if (listContent == null)
            {
                Utilities.Utilities.LogMsg(logidbase, TraceSeverity.High, "ObroVik:" + this.GetType().FullName +
                    " - Page_Load.  Cannot retrieve the GARRETRA Central data from the cache.", null);

                return;
            }

            // An empty list ends the request silently with an empty body.
            if (listContent.Count == 0)
            {
                return;
            }

            // Retrieve the image index to be displayed
            String strImgIndex = this.Request.QueryString[PARAM_IMAGE_INDEX];
            // Default to 0 if the index is not specified!
            strImgIndex = string.IsNullOrEmpty(strImgIndex) ? "0" : strImgIndex;

            // Convert the image index to Int32
            Int32 imgIndex = Int16.Parse(strImgIndex);

            Bitmap bitmap = null;

            try
            {
                // Retrieve the image from the cached list of GARRETRAContentItemInfo
                bitmap = new Bitmap(listContent[imgIndex].ContentImage);

                // Write back the image as the PNG format.
                bitmap.Save(this.Response.OutputStream, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including an index beyond the list or a missing
                // image, is logged here and answered with an empty PNG response rather than an
                // error page.
                Utilities.Utilities.LogException(logidbase, "GARRETRACentralImageGeneration.Page_Load", ex);
            }
            finally
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                }

                // Runs on success and failure alike, so the client always gets the buffered
                // response, empty if nothing was saved.
                this.Response.Flush();
            }
        }
    }
}
