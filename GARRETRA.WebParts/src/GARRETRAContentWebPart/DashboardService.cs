/*
 * Opens and reuses a dashboard session on the metadata server's dashboard web application and
 * fetches a dashboard's markup for the web part to embed. The constructor may restore a session id
 * from the settings cookie, but only if the cookie has not timed out and names the same server and
 * port as the profile. Otherwise the SessionID and TicketID getters call Connect on first use,
 * which parses the session id (and, in DB44 mode, a ticket) from a plain-text reply.
 * RenderDashboard builds the display URL from those values and then rewrites the returned HTML.
 * Every request goes through GetWebRequest, so all of them share one CookieContainer.
 */
namespace GARRETRA.WebParts.GARRETRAContentWebPart
{
    using Microsoft.SharePoint.Administration;
    using GARRETRA.WebParts.ObroVikService;
    using GARRETRA.WebParts.Utilities;
    using System;
    using System.IO;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI.WebControls;

    public class DashboardService
    {
        /// <summary>
        /// Host and port of the incoming page request, read from server variables; the -1 default
        /// is overwritten by the constructor.
        /// </summary>
        private string _httpHost;
        private int _httpPort = -1;
        private string _username;
        private MDProfile _profile;
        private CookieContainer _cookieContainer;
        private string _sessionID;
        private string _ticketID;
        private HttpContext _context;
        private GARRETRAContentWebPart _mainWebPart;
        private string _url;
        /// <summary>
        /// Base for the log message ids; each log call adds its own offset.
        /// </summary>
        private uint logidbase = 4500;
        /// <summary>
        /// Selects the URL scheme: ticket-based (true) or session id in the query string (false).
        /// </summary>
        private bool _isDB44 = true;
        private string _dbCompName = string.Empty;

        public DashboardService(GARRETRAContentWebPart mainWebPart, bool db44orLater)
        {
            Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: DashboardService - Creation");

            _mainWebPart = mainWebPart;
            var request = mainWebPart.WebPartContext.Request;

            _httpHost = request.ServerVariables["HTTP_HOST"];
            _httpPort = Convert.ToInt32(mainWebPart.WebPartContext.Request.ServerVariables["SERVER_PORT"]);

            _context = mainWebPart.WebPartContext;
            _profile = mainWebPart.metaDataProfile;
            _isDB44 = db44orLater;

            // A cookie session id is only trusted if all three checks pass: the stored expiry
            // ticks lie in the future, and Server and Port match the current profile. Otherwise
            // _sessionID stays null and the first SessionID read connects afresh.
            if (request.Cookies["GARRETRAContentWebPartsSettings"] != null)
            {
                long sessionTimeoutTicks = 0;

                if (request.Cookies["GARRETRAContentWebPartsSettings"]["SessionTimeout"] != null)
                {
                    sessionTimeoutTicks = Convert.ToInt64(request.Cookies["GARRETRAContentWebPartsSettings"]["SessionTimeout"]);

                    if (DateTime.Now.Ticks < sessionTimeoutTicks)
                    {
                        if ((request.Cookies["GARRETRAContentWebPartsSettings"]["SessionID"] != null) &&
                            (request.Cookies["GARRETRAContentWebPartsSettings"]["Server"] == _profile.ServerName) &&
                            (request.Cookies["GARRETRAContentWebPartsSettings"]["Port"] == Convert.ToString(_profile.ServerPort)))
                        {
                            // Unprotection uses the web part's Username, not this class's Username
                            // property; a value protected for another user, or a corrupt value,
                            // yields null.
                            this._sessionID = UnprotectSessionID(request.Cookies["GARRETRAContentWebPartsSettings"]["SessionID"], mainWebPart.Username);
                        }
                    }
                }
            }
        }

        public string HttpHost => _httpHost;

        public int HttpPort => _httpPort;

        public string MetadataServer => _profile.ServerName;

        public int MetadataPort => _profile.ServerPort;

        public string Username
        {
            get
            {
                // A failed lookup returns empty without caching anything, so the next read tries
                // the lookup again.
                if (string.IsNullOrEmpty(_username))
                {
                    try
                    {
                        _username = Utilities.GetCurrentSharePointUserID();
                    }
                    catch(Exception exc)
                    {
                        Utilities.LogMsg(logidbase + 1, TraceSeverity.High, "ObroVik: DashboardService - Username", exc);
                        return String.Empty;
                    }
                }

                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public string SessionID
        {
            get
            {
                // Lazy connect; after a successful Connect the field is non-empty, so later reads
                // reuse it.
                if (_sessionID == null)
                    this.Connect();

                return _sessionID;
            }
        }

        public string TicketID
        {
            get
            {
                // Only Connect in DB44 mode sets _ticketID, so outside that mode each read
                // reconnects; RenderDashboard reads it only in DB44 mode.
                if(_ticketID == null)
                    this.Connect();

                return _ticketID;
            }
        }

        public long SessionTimeout
        {
            get
            {
                // Ticks of the local time 25 minutes from now, the same kind of value the
                // constructor compares with DateTime.Now.Ticks to decide whether a cookie session
                // has expired.
                return new TimeSpan(DateTime.Now.AddMinutes(25).Ticks).Ticks;
            }
        }

        protected CookieContainer CookieContainer
        {
            get
            {
                // Created once and handed to every request, so cookies set by the connect reply
                // are sent again with later render requests.
                if (_cookieContainer == null)
                {
                    _cookieContainer = new CookieContainer();
                }

                return _cookieContainer;
            }
        }

        public bool Connected
        {
            get
            {
                // Reads the field directly, so unlike SessionID it never triggers a connect.
                return !String.IsNullOrEmpty(_sessionID);
            }
        }

        private string HostName
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(MetadataServer);
                // Port -1 means "no port": server "srv" with port 8561 gives "srv:8561", with -1
                // just "srv".
                if (MetadataPort != -1)
                    sb.AppendFormat(":{0}", MetadataPort);

                return sb.ToString();
            }
        }

        private HttpWebRequest GetWebRequest(string url)
        {
            Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, "ObroVik: DashboardService - GetWebRequest");

            HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;

            req.Method = "GET";
            req.ContentType = "text/html;charset=UTF-8";
            req.Headers["garretra_sharepoint"] = "BIDASHMID";
            req.Accept = "application/xml";
            // The shared container carries server cookies between Connect and RenderDashboard.
            req.CookieContainer = CookieContainer;
            req.AllowAutoRedirect = true;
         
            return req;
        }

        private HttpWebRequest GetWebRequest(string url, string acceptLanguage)
        {
            HttpWebRequest req = GetWebRequest(url);

            // Set on top of the base request so the dashboard is rendered in the caller's
            // language.
            req.Headers.Set("Accept-Language", acceptLanguage);

            return req;
        }

        public void Connect()
        {
            Utilities.LogMsg(logidbase + 3, TraceSeverity.Verbose, "ObroVik: DashboardService - Connect");

            // Cleared first, so if any later step throws, Connected reports false.
            _sessionID = null;
            string db44HTTPUrl = null;

            if (_isDB44)
            {
                string db44HTTPHeight = "";
                string db44HTTPWidth = "";

                if (_mainWebPart != null)
                {
                    // Pixel sizes lose a 60px/45px margin but never drop below it: a height of
                    // 400px gives "340", one of 80px gives "60". Empty or non-pixel sizes leave
                    // the parameter empty.
                    if (!_mainWebPart.Height.IsEmpty && (_mainWebPart.Height.Type == UnitType.Pixel))
                        db44HTTPHeight = Math.Max(60, Convert.ToInt32(_mainWebPart.Height.Value) - 60).ToString();
                    if (!_mainWebPart.Width.IsEmpty && (_mainWebPart.Width.Type == UnitType.Pixel))
                        db44HTTPWidth = Math.Max(45, Convert.ToInt32(_mainWebPart.Width.Value) - 45).ToString(); ;
                }
                
                // getDB44Url also sets _profile.curUser as a side effect. Here the dashboard comes
                // from the web part's ContentFullPath, not from a caller argument.
                db44HTTPUrl = getDB44Url(Username, _mainWebPart.ID, db44HTTPHeight, db44HTTPWidth, _mainWebPart.ContentFullPath);

                // The whole DB44 URL is encoded so it travels intact as the value of the single
                // jsr168url parameter below.
                db44HTTPUrl = HttpUtility.UrlEncode(db44HTTPUrl);
            }

            string connectUrl = string.Format("{0}/displayDashboard.do?jsr168=1&jsr168user={1}", DashboardWebAppUrl, HttpUtility.UrlEncode(Username));

            if (!String.IsNullOrEmpty(db44HTTPUrl))
                connectUrl += string.Format("&jsr168url={0}", db44HTTPUrl);

            string strLogMesg = string.Format("ObroVik: Dashboard Service Connect - url = {0}", connectUrl);
            Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, strLogMesg);

            HttpWebRequest conReq = GetWebRequest(connectUrl);
            string conContent = string.Empty;

            using (WebResponse webResponse = conReq.GetResponse())
            {
                using (Stream respStream = webResponse.GetResponseStream())
                {
                    Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader readStream = new StreamReader(respStream, encoding);
                    conContent = readStream.ReadToEnd();
                    string logMsg = string.Format("ObroVik: DashboardService - Connect - content length = {0}", conContent.Length);
                    Utilities.LogMsg(logidbase + 4, TraceSeverity.Verbose, logMsg);
                }
            }

            // The server reports a refused user in the body rather than through an HTTP error, so
            // the text is checked before parsing.
            if (conContent.Contains("UNAUTHORIZED_CALL"))
            {
                SecurityException exc = new System.Security.SecurityException(Utilities.GetLocalizedString("Error_DashboardAuthorizationDenied"));
                Utilities.LogMsg(logidbase + 5, TraceSeverity.Unexpected, "ObroVik: DashboardService - Connect - Unauthorized Call", exc);
                throw exc;
            }

            // The reply is treated as key=value lines, and only the position of each value
            // matters. "sessionid=ABC\r\nticket=T1" splits into
            // "sessionid","ABC","","ticket","T1", so the session id is element 1 whatever its key
            // is.
            char[] delimiterChars = { '=', '\r', '\n' };
            string[] contentParts = conContent.Split(delimiterChars);

            if (contentParts.Length < 2 || String.IsNullOrEmpty(contentParts[1]))
                throw new Exception(Utilities.GetLocalizedString("Error_DashboardSessionFailure"));

            _sessionID = contentParts[1];
            if (_isDB44)
            {
                // Scans from element 2 for a "ticket" key, ignoring case; i is already past the
                // key when the loop breaks. In the example above, element 3 matches, i becomes 4,
                // and the ticket is "T1".
                int i = 2;
                while (i < contentParts.Length)
                {
                    if (String.Compare(contentParts[i++], "ticket", true) == 0)
                        break;
                }
                _ticketID = contentParts[i];
            }
        }

        /// <summary>
        /// Builds the display URL shared by Connect and the DB44 branch of RenderDashboard, without
        /// any session or ticket parameter. Callers add those separately.
        /// </summary>
        private string getDB44Url(string userId, string ID,  string height, string width, string DashboardID)
        {
            StringBuilder strDashboardUrl = new StringBuilder();
            _profile.curUser = userId;            
            
            strDashboardUrl.AppendFormat("{0}/displayDashboard.do?jsr168=1", DashboardWebAppUrl);
            strDashboardUrl.AppendFormat("&sasportal_portletid={0}&ddid={0}", ID);
            strDashboardUrl.AppendFormat("&sasportal_portletid_ext={0}", "XYZ");
            strDashboardUrl.AppendFormat("&saspfs_sessionrequest={0}", "jsr168request");
            strDashboardUrl.AppendFormat("&frameHeight={0}&frameWidth={1}", height, width);
            string dashboardId = DashboardID;
            if (!dashboardId.StartsWith("SBIP://METASERVER"))
            {
                dashboardId = "SBIP://METASERVER" + dashboardId;
            }
            strDashboardUrl.AppendFormat("&dashboard={0}", HttpUtility.UrlEncode(dashboardId));
            strDashboardUrl.Append("&dropdown=no");

            return strDashboardUrl.ToString();
        }



        /// <summary>
        /// userId only fills the URL's user and _profile.curUser; the session or ticket used may
        /// have been opened for Username in Connect or restored from the cookie.
        /// </summary>
        public string RenderDashboard(string DashboardID, string ID, string userId, string acceptLanguage)
        {
            Utilities.LogMsg(logidbase + 6, TraceSeverity.Verbose, "ObroVik: DashboardService - RenderDashboard");

            string db44HTTPHeight = "";
            string db44HTTPWidth = "";

            if (_mainWebPart != null)
            {
                if (!_mainWebPart.Height.IsEmpty && (_mainWebPart.Height.Type == UnitType.Pixel))
                    db44HTTPHeight = Math.Max(60, Convert.ToInt32(_mainWebPart.Height.Value) - 60).ToString();
                if (!_mainWebPart.Width.IsEmpty && (_mainWebPart.Width.Type == UnitType.Pixel))
                    db44HTTPWidth = Math.Max(45, Convert.ToInt32(_mainWebPart.Width.Value) - 45).ToString(); ;
            }
            string strDashboardUrl = null;

            if (_isDB44)
            {
                strDashboardUrl = getDB44Url(userId, ID, db44HTTPHeight, db44HTTPWidth, DashboardID);
                // Reading TicketID may run Connect, which also refreshes _sessionID before the
                // header below reads it.
                strDashboardUrl += string.Format("&ticket={0}", TicketID);
            }
            else
            {
                // Mirrors getDB44Url, but passes the session id in two query parameters instead of
                // adding a ticket.
                StringBuilder strbldrDashboardUrl = new StringBuilder();
                _profile.curUser = userId;

                strbldrDashboardUrl.AppendFormat("{0}/displayDashboard.do?jsr168=1", DashboardWebAppUrl);
                strbldrDashboardUrl.AppendFormat("&sasportal_portletid={0}&ddid={0}", ID);
                strbldrDashboardUrl.AppendFormat("&sasportal_portletid_ext={0}", "XYZ");
                strbldrDashboardUrl.AppendFormat("&saspfs_sessionid={0}&com.garretra.bip.sessionid={0}", SessionID);
                strbldrDashboardUrl.AppendFormat("&saspfs_sessionrequest={0}", "jsr168request");
                strbldrDashboardUrl.AppendFormat("&frameHeight={0}&frameWidth={1}", db44HTTPHeight, db44HTTPWidth);
                string dashboardId = DashboardID;
                if (!dashboardId.StartsWith("SBIP://METASERVER"))
                {
                    dashboardId = "SBIP://METASERVER" + dashboardId;
                }
                strbldrDashboardUrl.AppendFormat("&dashboard={0}", HttpUtility.UrlEncode(dashboardId));
                strbldrDashboardUrl.Append("&dropdown=no");

                strDashboardUrl = strbldrDashboardUrl.ToString();
            }

            HttpWebRequest webReq = GetWebRequest(strDashboardUrl, acceptLanguage);
            // The session id is sent as a header as well, in both modes; reading SessionID here
            // can connect if none is held yet.
            webReq.Headers["saspfs_sessionid"] = SessionID;
            string content = string.Empty;

            using (WebResponse webResponse = webReq.GetResponse())
            {
                using (Stream respStream = webResponse.GetResponseStream())
                {
                    Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
                    StreamReader readStream = new StreamReader(respStream, encoding);

                    content = readStream.ReadToEnd();
                }
            }

            // Leaves the literal %styles% token in each iframe's style attribute. It also drops
            // the fixed 250x700 size from empty-src iframes and gives table header rows a 30px
            // height.
            content = content.Replace("<iframe ", "<iframe style=\"%styles%; \" ");
            content = content.Replace("src=\"\" height=\"250\" width=\"700\" ", "src=\"\" ");
            content = content.Replace("<tr class=\"spm_tableHeader\"", "<tr class=\"spm_tableHeader\" style=\"height:30px;\"");

            string logDashContMsg = string.Format("ObroVik: DashboardService - RenderDashboard - content = {0}", content);
            Utilities.LogMsg(logidbase + 7, TraceSeverity.Verbose, logDashContMsg);

            string divIndicator = "<table ";

            int tblStartPos = content.IndexOf(divIndicator, 0);

            StringBuilder strConfigdBufffer = new StringBuilder();

            // Only the first "<table " gets a 100% height, and only when it starts after position
            // 1. "<div><table class=x>" (found at 5) becomes "<div><table style=\"height:100%\"
            // class=x>", while markup with no table (-1) or one starting at 0 or 1 is returned
            // unchanged.
            if (tblStartPos > 1)
            {
                strConfigdBufffer.AppendFormat("{0}{1}style=\"height:100%\" {2}",
                                            content.Substring(0, tblStartPos), divIndicator, content.Substring(tblStartPos + divIndicator.Length));
            }
            else
                strConfigdBufffer.Append(content);

            string logMessage = string.Format("ObroVik: DashboardService - RenderDashboard - finalContent = {0}", strConfigdBufffer);
            Utilities.LogMsg(logidbase + 8, TraceSeverity.Verbose, logMessage);

            return strConfigdBufffer.ToString();
        }

        /// <summary>
        /// The session id as the settings cookie keeps it: protected by the server's machine key for
        /// the user it was opened for, so a cookie cannot hand the session to another user.
        /// </summary>
        public static string ProtectSessionID(string sessionID, string user)
        {
            // The purpose string and user passed here must match those in UnprotectSessionID, or
            // unprotection fails. UrlTokenEncode keeps the protected bytes safe to store as a
            // cookie value.
            return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(sessionID), "GARRETRAContentWebPartsSettings", user));
        }

        /// <summary>The session id of a cookie value that ProtectSessionID made for user; otherwise null.</summary>
        private static string UnprotectSessionID(string cookieValue, string user)
        {
            try
            {
                // Any failure, such as a bad token, a different user or a different machine key,
                // ends in the catch and yields null rather than an exception.
                return Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(cookieValue), "GARRETRAContentWebPartsSettings", user));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string DBCompName
        {
            get
            {
                // Cached after the first non-empty lookup; an empty result is looked up again on
                // the next read.
                if(String.IsNullOrEmpty(_dbCompName)) {
                    _dbCompName = Utilities.GetWebAppSoftwareCompName("DisplayDashboard", "4.3", _profile);
                }
                return _dbCompName;
            }
        }

        private ConnectionInfo CreateConnectionInfo(string User)
        {
          // Combines the profile's server and trusted credentials with the given user.
          return new ConnectionInfo() { Machine = _profile.ServerName,
                                        Port = _profile.ServerPort,
                                        TrustedUser = _profile.GARRETRATrustID,
                                        Password = _profile.GARRETRATrustPW,
                                        User = User };
        }

        private string DashboardWebAppUrl 
        {
           get
           {
              // Resolved through DBCompName once and then cached; the log message is written only
              // when a lookup happens.
              if(String.IsNullOrEmpty(_url))
              {
                 _url = Utilities.GetWebAppUrl(DBCompName, _profile);

                 string logmsg = string.Format("ObroVik: DashboardService - DashboardWebAppUrl - url = {0}", _url);
                 Utilities.LogMsg(logidbase + 9, TraceSeverity.Verbose, logmsg);
              }
              return _url;
           }
      }
    }
}
