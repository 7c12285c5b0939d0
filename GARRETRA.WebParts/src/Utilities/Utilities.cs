using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.ServiceModel;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using GARRETRA.WebParts.ObroVikService;

namespace GARRETRA.WebParts.Utilities
{
    /// <summary>
    /// Shared helpers of the web parts: logging, localized strings, SharePoint context values, content
    /// path checks, and the calls to the web parts service. Every service call goes to the profile's
    /// service URL with the profile's connection info; an error message that comes back is thrown as a
    /// WebPartsServiceException.
    /// </summary>
    public static class Utilities
    {
        #region Constants
        private const string LogCategory = "GARRETRA Web Parts";
        private const string CorrelationKey = "GARRETRA.WebParts.CorrelationID";
        private const string VAViewerDirective = "VisualAnalyticsViewer";
        private const string LogonManagerDirective = "LogonManager";
        private const string StoredProcessDirective = "StoredProcessWebApp";
        private const string DashboardDirective = "DisplayDashboard";
        private const string FileSelectorPage = "GARRETRAFileSelector.aspx";
        internal const int MaxContentPathLength = 2048;

        private static uint logidbase = 8000;

        private static readonly ResourceManager _resources = new ResourceManager("GARRETRA.WebParts.Resources.GARRETRAWebParts", typeof(Utilities).Assembly);
        #endregion

        #region Logging
        /// <summary>
        /// Writes a trace entry and returns the correlation id of the current request, which is the
        /// same for every entry of one request.
        /// </summary>
        public static Guid LogMsg(uint id, TraceSeverity severity, string message, Exception exc = null)
        {
            Guid correlationID = Guid.NewGuid();
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                if (context.Items[CorrelationKey] == null)
                {
                    context.Items[CorrelationKey] = correlationID;
                }
                correlationID = (Guid)context.Items[CorrelationKey];
            }

            string output = exc == null ? message : string.Format("{0} : {1}", message, exc);
            SPDiagnosticsService.Local.WriteTrace(id, LogCategory, severity, string.Format("{0} [{1}]", output, correlationID));
            return correlationID;
        }

        /// <summary>
        /// Logs the exception and returns the text to show the user, with the correlation id.
        /// </summary>
        public static string LogException(uint id, string message, Exception exc)
        {
            Guid correlationID = LogMsg(id, TraceSeverity.Unexpected, message, exc);
            return string.Format("{0}{1} {2}", GetLocalizedString("ExceptionMessage"), exc.Message, GetCorrelationMsg(correlationID));
        }

        public static string GetCorrelationMsg(Guid correlationID)
        {
            return string.Format(GetLocalizedString("CorrelationID"), correlationID);
        }
        #endregion

        #region Localization
        /// <summary>
        /// Returns the string in the language of the current web, or the key itself when there is none.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            SPContext context = SPContext.Current;
            CultureInfo culture = context == null ? CultureInfo.CurrentUICulture : new CultureInfo((int)context.Web.Language);
            return _resources.GetString(key, culture) ?? key;
        }

        /// <summary>
        /// Returns the display name of a content type (a FolderInfo.FileTypes name) in the web's language.
        /// </summary>
        public static string getTranslatedType(string contentType, SPContext context)
        {
            CultureInfo culture = new CultureInfo((int)context.Web.Language);
            return _resources.GetString("Type_" + contentType, culture) ?? contentType;
        }

        public static string GetHelpURL()
        {
            return GetLocalizedString("HelpURL");
        }
        #endregion

        #region SharePoint
        public static string GetCurrentSharePointUserID()
        {
            return SPContext.Current.Web.CurrentUser.LoginName;
        }

        public static string GetSharePointSiteUrl()
        {
            return SPContext.Current.Web.Url;
        }

        public static string GetSharePointSiteUrl(HttpContext context)
        {
            return SPContext.GetContext(context).Web.Url;
        }

        public static string GetFileSelectorUrl(string profileID, Page page)
        {
            return string.Format("{0}?profileId={1}", FileSelectorPage, page.Server.UrlEncode(profileID));
        }
        #endregion

        #region Conversions
        public static string ConvertColorToHTMLHexColor(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        public static string ConvertToJavascriptString(string value)
        {
            return SPHttpUtility.EcmaScriptStringLiteralEncode(value);
        }
        #endregion

        #region Content path checks
        public static bool IsBirdReport(string contentType)
        {
            return string.Compare(contentType, FolderInfo.FileTypes.BirdReports.ToString(), true) == 0;
        }

        public static bool IsStoredProcess(string contentType)
        {
            return string.Compare(contentType, FolderInfo.FileTypes.StoredProcesses.ToString(), true) == 0;
        }

        public static bool CheckMaxLen(string path)
        {
            return path.Length <= MaxContentPathLength;
        }

        /// <summary>
        /// A content path is a metadata path ("/Folder/Name") or its SBIP form.
        /// </summary>
        public static bool CheckStartsWith(string path)
        {
            return path.StartsWith("/") || path.StartsWith("SBIP://METASERVER", StringComparison.OrdinalIgnoreCase);
        }

        public static bool CheckValidChars(string path)
        {
            foreach (char c in path)
            {
                if (char.IsControl(c) || "<>\"\\".IndexOf(c) >= 0)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Service calls
        internal static ServiceClient GetServiceClient(string serviceUrl)
        {
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            return new ServiceClient(binding, new EndpointAddress(serviceUrl));
        }

        /// <summary>
        /// Throws the service's error message, localized where the service sent a resource key.
        /// </summary>
        internal static void CheckErrorMessage(string errorMessage)
        {
            if (!string.IsNullOrEmpty(errorMessage))
            {
                string msg = GetLocalizedString(errorMessage);
                Guid correlationID = LogMsg(logidbase, TraceSeverity.High, "ObroVik: Utilities - service error: " + msg);
                throw new WebPartsServiceException(msg, correlationID);
            }
        }

        public static List<string> ParsePath(string path, string serviceUrl)
        {
            string errorMessage;
            using (ServiceClient client = GetServiceClient(serviceUrl))
            {
                List<string> parsed = client.ParsePath(out errorMessage, path);
                CheckErrorMessage(errorMessage);
                return parsed;
            }
        }

        public static ContentInfo GetContentInfo(MDProfile profile, string path, FolderInfo.FileTypes fileType)
        {
            string errorMessage;
            using (ServiceClient client = GetServiceClient(profile.ServiceUrl))
            {
                ContentInfo info = client.GetContentInfo(out errorMessage, profile.getConnectionInfo(), path, fileType);
                CheckErrorMessage(errorMessage);
                return info;
            }
        }

        public static string GetSharedUrl(MDProfile profile, string path)
        {
            string errorMessage;
            using (ServiceClient client = GetServiceClient(profile.ServiceUrl))
            {
                string url = client.GetSharedUrl(out errorMessage, profile.getConnectionInfo(), path);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // A server without a VA transport has no shared links; the caller falls back to the viewer.
                    LogMsg(logidbase + 2, TraceSeverity.Medium, "ObroVik: Utilities - GetSharedUrl: " + errorMessage);
                    return string.Empty;
                }
                return url;
            }
        }

        public static string GetWebAppSoftwareCompName(string directive, string minVer, MDProfile profile)
        {
            string errorMessage;
            using (ServiceClient client = GetServiceClient(profile.ServiceUrl))
            {
                string name = client.GetSoftwareComponentName(out errorMessage, profile.getConnectionInfo(), directive, minVer);
                if (errorMessage == "GARRETRA_WebPartsService_Service_SoftwareComponentNotFound")
                {
                    string msg = string.Format("{0} ({1})", GetLocalizedString(errorMessage), directive);
                    Guid correlationID = LogMsg(logidbase + 1, TraceSeverity.High, "ObroVik: Utilities - GetWebAppSoftwareCompName: " + msg);
                    throw new WebPartsServiceException(msg, new EntryPointNotFoundException(directive), correlationID, WebPartsServiceException.ErrorCode.SoftCompNotFound);
                }
                CheckErrorMessage(errorMessage);
                return name;
            }
        }

        public static string GetWebAppUrl(string componentName, MDProfile profile)
        {
            string errorMessage;
            using (ServiceClient client = GetServiceClient(profile.ServiceUrl))
            {
                string url = client.GetSoftwareComponentURI(out errorMessage, profile.getConnectionInfo(), componentName);
                CheckErrorMessage(errorMessage);
                return url;
            }
        }

        /// <summary>
        /// The URL of the newest web application of the directive at minVer or later, without a
        /// trailing "/"; empty when there is none.
        /// </summary>
        private static string GetWebAppUrlMinVer(string directive, string minVer, MDProfile profile)
        {
            string errorMessage;
            using (ServiceClient client = GetServiceClient(profile.ServiceUrl))
            {
                string url = client.GetSoftwareComponentURIMinVer(out errorMessage, profile.getConnectionInfo(), directive, minVer);
                CheckErrorMessage(errorMessage);
                return (url ?? string.Empty).TrimEnd('/');
            }
        }
        #endregion

        #region Web application URLs
        public static bool IsVA62orLater(MDProfile profile)
        {
            return !string.IsNullOrEmpty(GetWebAppUrlMinVer(VAViewerDirective, "6.2", profile));
        }

        public static bool IsDashboard44orLater(MDProfile profile)
        {
            return !string.IsNullOrEmpty(GetWebAppUrlMinVer(DashboardDirective, "4.4", profile));
        }

        public static string VAViewerSoftwareCompName(MDProfile profile)
        {
            return GetWebAppSoftwareCompName(VAViewerDirective, string.Empty, profile);
        }

        public static string LogonManagerWebAppUrl(MDProfile profile)
        {
            return GetWebAppUrlMinVer(LogonManagerDirective, string.Empty, profile);
        }

        /// <summary>
        /// The viewer of release 6.2 or later, followed by the given query ("/?name=value&...").
        /// </summary>
        public static string VAViewer62Url(string parameters, MDProfile profile)
        {
            return GetWebAppUrlMinVer(VAViewerDirective, "6.2", profile) + parameters;
        }

        /// <summary>
        /// The newest viewer's URL, of any release, for a report given by its full path.
        /// </summary>
        public static string GetVAUrl(string fullPath, MDProfile profile)
        {
            return GetWebAppUrlMinVer(VAViewerDirective, string.Empty, profile) + "/?" + ReportQuery(fullPath);
        }

        /// <summary>
        /// The viewer's query naming a report given by its full path.
        /// </summary>
        internal static string ReportQuery(string fullPath)
        {
            int index = fullPath.LastIndexOf("/");
            return string.Format("reportPath={0}&reportName={1}", HttpUtility.UrlEncode(fullPath.Substring(0, index)), HttpUtility.UrlEncode(fullPath.Substring(index + 1)));
        }

        public static string StoredProcessFullWebAppUrl(string fullPath, MDProfile profile)
        {
            return string.Format("{0}/do?_program={1}", GetWebAppUrlMinVer(StoredProcessDirective, string.Empty, profile), HttpUtility.UrlEncode(fullPath));
        }

        /// <summary>
        /// For viewers before 6.2: logs on through the logon manager with a one-time password of the
        /// web part's user and returns the viewer address it redirects to, for the web part's report.
        /// </summary>
        public static string BirdReportUrl(GARRETRA.WebParts.GARRETRAContentWebPart.GARRETRAContentWebPart webPart)
        {
            MDProfile profile = webPart.metaDataProfile;
            ConnectionInfo connectionInfo = profile.getConnectionInfo(webPart.Username);
            string errorMessage;
            string password;
            using (ServiceClient client = GetServiceClient(profile.ServiceUrl))
            {
                password = client.GetOneTimePassword(out errorMessage, ref connectionInfo);
            }
            CheckErrorMessage(errorMessage);

            GARRETRA.WebParts.GARRETRAContentWebPart.BirdReportService service = new GARRETRA.WebParts.GARRETRAContentWebPart.BirdReportService(profile, connectionInfo.User);
            service.Password = password;
            string url = service.RedirectedURI;
            return url + (url.Contains("?") ? "&" : "?") + ReportQuery(webPart.ContentFullPath);
        }
        #endregion
    }
}
