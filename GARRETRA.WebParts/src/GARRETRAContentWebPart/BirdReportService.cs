/*
 * Logs on to a logon manager web application for one user and keeps the redirect location that the
 * logon manager replies with. The constructor reads the logon manager URL and the viewer
 * application name from the metadata profile once. Connect posts the user name, password and
 * application name as a form to Logon.do with redirects turned off, so the Location header of the
 * reply can be read directly. RedirectedURI runs Connect the first time it is read and returns the
 * cached value after that. Username and Password are read when Connect runs, so they have to be
 * set before the first Connect call or RedirectedURI read.
 */
using GARRETRA.WebParts.Utilities;
using Microsoft.SharePoint.Administration;
using System;
using System.Net;
using System.Web; 


namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
    public class BirdReportService
    {
        /// <summary>
        /// Base for this class's trace event ids; each log call adds its own offset from 0 to 5, so
        /// every message has a distinct id.
        /// </summary>
        private uint logidbase = 6500u; 

        private MDProfile _profile;
        private string _pwd;
        private string _username;
        private string _redirectURI;
        private string _logonMngrWebAppUrl = string.Empty; 
        private string _vaViewerAppName = string.Empty;
        #region Constructors
        /// <summary>
        /// The profile is used right away for the URL, the application name and the log text, so a
        /// null profile fails here rather than later in Connect.
        /// </summary>
        public BirdReportService(MDProfile profile, string userName)
        {
            Utilities.Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: BirdReportService - Creation");
            _profile = profile;
            Username = userName;
            _logonMngrWebAppUrl = Utilities.Utilities.LogonManagerWebAppUrl(_profile);
            _vaViewerAppName = Utilities.Utilities.VAViewerSoftwareCompName(_profile);

            string strMsg = string.Format( "ObroVik: BirdReportService - Creation - params = metadata server = {0} - Port = {1} - logon mgr addr = {2}, vaViewer url = {3}", 
                                                        _profile.ServerName,
                                                        _profile.ServerPort,
                                                        _logonMngrWebAppUrl,
                                                        _vaViewerAppName );

            Utilities.Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, strMsg ); 
        }

        #endregion
        public string MetadataServer
        {
            get { return _profile.ServerName; }
        }

        public int MetadataPort
        {
            get { return _profile.ServerPort; }
        }
        public string Username
        {
            get
            {
                // A null or empty name is logged at Unexpected severity and returned as an empty
                // string, never as null, so Connect always has a string to encode.
                if (string.IsNullOrEmpty(_username))
                {
                    string strMessage = "ObroVik: BirdReportService - Username";
                    Utilities.Utilities.LogMsg(logidbase + 2, TraceSeverity.Unexpected, strMessage);
                    return string.Empty;
                }
                return _username;
            }
            set { _username = value; }
        }

        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; }
        }
        /// <summary>
        /// Builds the logon POST: a form-encoded UTF-8 body, a fixed custom header, XML accepted,
        /// and redirects not followed, because Connect needs the redirect reply itself to read its
        /// Location header.
        /// </summary>
        private HttpWebRequest GetWebRequest(string url)
        {
            // Only the part before the first '?' is logged, so a query string never reaches the
            // trace.
            string strMsg = string.Format( "ObroVik: BirdReportService - GetWebRequest - url = {0}",
                                                        url.Split('?')[0] ); 

            Utilities.Utilities.LogMsg(logidbase + 3, TraceSeverity.Verbose, strMsg);
            HttpWebRequest hReq = WebRequest.Create(url) as HttpWebRequest;
            hReq.Method = "POST";
            hReq.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
            hReq.Headers["garretra_sharepoint"] = "BIRDREPORT";
            hReq.AllowAutoRedirect = false;
            hReq.Accept = "application/xml";
            return hReq;
        }

        public string RedirectedURI
        {
            get
            {
                // A null or empty cached value triggers a new Connect, so a failed logon throws
                // out of this getter.
                if (string.IsNullOrEmpty(_redirectURI)) Connect();
                return _redirectURI;
            }
        }

        public void Connect()
        {
            Utilities.Utilities.LogMsg(logidbase + 4, TraceSeverity.Verbose, "ObroVik: BirdReportService - Connecting to GARRETRA 9.3");
            // The credentials go in the POST body, never in the URL that servers and proxies log.
            string url = string.Format("{0}/Logon.do", LogonManagerWebAppUrl);
            // Each value is URL-encoded so that characters such as '&' or '=' cannot split the
            // form into extra fields; for example, a password 'a&b' is sent as 'a%26b'.
            byte[] form = System.Text.Encoding.UTF8.GetBytes(string.Format("ux={0}&px={1}&_sasapp={2}", HttpUtility.UrlEncode(this.Username), HttpUtility.UrlEncode(this.Password), HttpUtility.UrlEncode(VaViewerAppName)));
            HttpWebRequest hReq = GetWebRequest(url);
            // ContentLength has to be set before the request stream is opened.
            hReq.ContentLength = form.Length;
            using (System.IO.Stream body = hReq.GetRequestStream())
            {
                body.Write(form, 0, form.Length);
            }

            // With auto redirect off, a successful logon is expected to return a Location header;
            // GetResponse itself throws a WebException for error status codes, and that exception
            // leaves this method.
            WebResponse response = hReq.GetResponse();
            try
            {
                _redirectURI = response.Headers["Location"];
                // A reply without Location counts as a failed logon. It is logged and raised as a
                // SecurityException with a localized message, and _redirectURI stays null, so the
                // next RedirectedURI read tries again.
                if (_redirectURI == null)
                {
                    System.Security.SecurityException exc = new System.Security.SecurityException( Utilities.Utilities.GetLocalizedString( "Error_ReportAuthenticationFailed" ) );
                    Utilities.Utilities.LogMsg(logidbase + 5, TraceSeverity.Unexpected, "ObroVik: BirdReportService - Connect - Unable to get redirected Uri", exc);
                    throw exc;
                }
            }
            finally
            {
                // The response is disposed in finally, so the connection is released on the throw
                // path as well.
                if (response != null) ((IDisposable)response).Dispose();
            }
        }

        private string LogonManagerWebAppUrl
        {
            get
            {
                return _logonMngrWebAppUrl;
            }
        }

        private string VaViewerAppName
        {
            get
            {
                return _vaViewerAppName;
            }
        }
    }
}
