// Stand-in for the BI server's web applications that the web parts call over HTTP (they are the
// server's, not this project's): the logon manager (LogonManager/Logon.do), the dashboard web
// application (Dashboard/displayDashboard.do: opening a session, rendering a dashboard), the stored
// process web application (StoredProcess/do?_program=) and the Visual Analytics viewer
// (VisualAnalyticsViewer/?reportPath=&reportName=). It listens on 127.0.0.1 at the prefix of App.config
// (sample http://127.0.0.1:8732/); every answer is made from what the request sends, and the session
// ids and tickets it issues are kept in memory only.
// A plain TcpListener speaking HTTP/1.1, not an HttpListener: Mono's HttpListener refuses (411) a POST
// without Content-Length, which Mono's HttpWebRequest sends for a POST with no body.
namespace GARRETRA.Stubs.BIWebApps
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Web;

    public static class Program
    {
        // issued id -> user it was issued to
        private static readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> _tickets = new ConcurrentDictionary<string, string>();

        private sealed class Reply
        {
            public int Status = 200;
            public string ContentType = "text/html";
            public string Body = string.Empty;
            public string Header;       // one extra "Name: value" header, or null
        }

        #region Hosting
        public static void Main()
        {
            string prefix = ConfigurationManager.AppSettings["ListenerPrefix"];
            if (string.IsNullOrEmpty(prefix))
                throw new ConfigurationErrorsException("appSettings \"ListenerPrefix\" is missing");

            Start(prefix);
            Console.WriteLine("BI web applications stand-in listening on {0}", prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Starts answering at prefix (e.g. http://127.0.0.1:8732/); Stop the listener to end.</summary>
        public static TcpListener Start(string prefix)
        {
            Uri root = new Uri(prefix.EndsWith("/") ? prefix : prefix + "/");
            IPAddress address;
            TcpListener listener = new TcpListener(IPAddress.TryParse(root.Host, out address) ? address : IPAddress.Loopback, root.Port);
            listener.Start();

            Thread thread = new Thread(() => Listen(listener, root)) { IsBackground = true, Name = "BIWebApps" };
            thread.Start();
            return listener;
        }

        private static void Listen(TcpListener listener, Uri root)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;     // stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(client, root));
            }
        }

        private static void Answer(TcpClient client, Uri root)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                Reply reply;
                try
                {
                    stream.ReadTimeout = 10000;
                    string[] lines = ReadHead(stream).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    string[] requestLine = lines[0].Split(' ');
                    NameValueCollection headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
                    for (int i = 1; i < lines.Length; i++)
                    {
                        int colon = lines[i].IndexOf(':');
                        if (colon > 0)
                            headers.Add(lines[i].Substring(0, colon).Trim(), lines[i].Substring(colon + 1).Trim());
                    }
                    int length;
                    string form = string.Empty;
                    if (int.TryParse(headers["Content-Length"], out length))
                    {
                        byte[] body = new byte[length];
                        for (int n = 0, r; n < length && (r = stream.Read(body, n, length - n)) > 0; n += r) { }
                        form = Encoding.UTF8.GetString(body);
                    }

                    string target = requestLine.Length > 1 ? requestLine[1] : "/";
                    int q = target.IndexOf('?');
                    string path = HttpUtility.UrlDecode(q < 0 ? target : target.Substring(0, q));
                    NameValueCollection query = HttpUtility.ParseQueryString(q < 0 ? string.Empty : target.Substring(q + 1));
                    string route = path.StartsWith(root.AbsolutePath, StringComparison.Ordinal) ? path.Substring(root.AbsolutePath.Length).TrimEnd('/') : null;

                    switch (route)
                    {
                        case "LogonManager/Logon.do": reply = Logon(requestLine[0], HttpUtility.ParseQueryString(form), root); break;
                        case "Dashboard/displayDashboard.do": reply = Dashboard(headers, query); break;
                        case "StoredProcess/do": reply = StoredProcess(query); break;
                        case "VisualAnalyticsViewer": reply = Viewer(query); break;
                        default: reply = Text(404, "Not found: " + path); break;
                    }
                }
                catch (Exception exc)
                {
                    reply = Text(500, exc.Message);
                }

                try
                {
                    Send(stream, reply);
                }
                catch (IOException) { }     // the caller went away
            }
        }
        #endregion

        #region Web applications
        // Logon manager: POST Logon.do with the form ux=&px=&_sasapp= -> 302 to the viewer with a new ticket; no
        // Location when refused.
        private static Reply Logon(string method, NameValueCollection form, Uri root)
        {
            if (method != "POST")
                return new Reply { Status = 405, ContentType = "text/plain", Body = "Logon.do takes POST", Header = "Allow: POST" };

            // Any non-empty user name and password are accepted and get a ticket here, whereas the
            // real logon manager checks them against its users before it issues one.
            string user = form["ux"];
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(form["px"]))
                return new Reply { Body = Page("Logon", "<p>Logon failed: a user name and a password are required.</p>") };

            string app = form["_sasapp"];
            string location = root.AbsoluteUri + "VisualAnalyticsViewer/?"
                            + (string.IsNullOrEmpty(app) ? string.Empty : "_sasapp=" + HttpUtility.UrlEncode(app) + "&")
                            + "ticket=" + Issue(_tickets, user, "ST-");
            return new Reply { Status = 302, ContentType = "text/plain", Body = "Moved to " + location, Header = "Location: " + location };
        }

        // Dashboard: without "dashboard" a session is opened for jsr168user; with it, the dashboard is rendered
        // for a ticket or session id issued here (ticket=, saspfs_sessionid= or the saspfs_sessionid header).
        private static Reply Dashboard(NameValueCollection headers, NameValueCollection query)
        {
            string dashboard = query["dashboard"];
            string user;

            if (dashboard == null)
            {
                user = query["jsr168user"];
                return string.IsNullOrEmpty(user)
                     ? Text(200, "UNAUTHORIZED_CALL")
                     : Text(200, "sessionid=" + Issue(_sessions, user, "S") + "\r\nticket=" + Issue(_tickets, user, "ST-"));
            }

            if (!Known(_tickets, query["ticket"], out user)
                && !Known(_sessions, query["saspfs_sessionid"], out user)
                && !Known(_sessions, headers["saspfs_sessionid"], out user))
                return Text(200, "UNAUTHORIZED_CALL");

            // SBIP://METASERVER/Folder/Sub/Name(Dashboard) -> Name
            string name = Regex.Replace(dashboard.Substring(dashboard.LastIndexOf('/') + 1), @"\([^()]*\)$", string.Empty);
            // The dashboard's content is not rendered: the reply is a fixed table of the derived
            // name, the full path and the user, whereas the real dashboard web application renders
            // the dashboard itself.
            StringBuilder html = new StringBuilder();
            html.AppendFormat("<div class=\"spm_dashboard\" id=\"dashboard_{0}\">\n", Encode(query["ddid"]))
                .Append("<table class=\"spm_table\" cellspacing=\"0\">\n")
                .Append("<tr class=\"spm_tableHeader\"><th>Dashboard</th><th>Path</th><th>User</th></tr>\n")
                .AppendFormat("<tr><td>{0}</td><td>{1}</td><td>{2}</td></tr>\n", Encode(name), Encode(dashboard), Encode(user))
                .Append("</table>\n</div>\n");
            return new Reply { Body = html.ToString() };
        }

        // Stored process web application: do?_program=<path>
        private static Reply StoredProcess(NameValueCollection query)
        {
            string program = query["_program"];
            // The program is not run: the page only echoes its path, whereas the real stored
            // process web application runs the program and returns its output.
            return string.IsNullOrEmpty(program)
                 ? Text(400, "No _program asked for")
                 : new Reply { Body = Page("Stored process", "<p class=\"program\">" + Encode(program) + "</p>") };
        }

        // Visual Analytics viewer: /?reportPath=&reportName=... (or the logon manager's redirect: ?_sasapp=&ticket=)
        private static Reply Viewer(NameValueCollection query)
        {
            string report = query["reportName"];
            // The report is not rendered: the page only echoes reportPath and reportName joined by
            // a slash, whereas the real viewer shows the report itself.
            string body = string.IsNullOrEmpty(report)
                        ? "<p>No report asked for.</p>"
                        : "<p class=\"report\">" + Encode((query["reportPath"] ?? string.Empty) + "/" + report) + "</p>";
            if (!string.IsNullOrEmpty(query["_sasapp"]))
                body += "\n<p class=\"app\">" + Encode(query["_sasapp"]) + "</p>";
            return new Reply { Body = Page("Visual Analytics viewer", body) };
        }
        #endregion

        #region Helpers
        private static string Issue(ConcurrentDictionary<string, string> issued, string user, string prefix)
        {
            string id = prefix + Guid.NewGuid().ToString("N");
            issued[id] = user;
            return id;
        }

        private static bool Known(ConcurrentDictionary<string, string> issued, string id, out string user)
        {
            user = null;
            return !string.IsNullOrEmpty(id) && issued.TryGetValue(id, out user);
        }

        private static string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text ?? string.Empty);
        }

        private static string Page(string title, string body)
        {
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>" + title + "</title></head>\n<body><h1>"
                 + title + "</h1>\n" + body + "\n</body></html>\n";
        }

        private static Reply Text(int status, string body)
        {
            return new Reply { Status = status, ContentType = "text/plain", Body = body };
        }

        // request line and headers, up to the empty line
        private static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && head.Length < 65536)
            {
                head.Append((char)b);
                if (b == '\n' && head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n")
                    return head.ToString(0, head.Length - 4);
            }
            throw new IOException("Incomplete request");
        }

        private static void Send(Stream stream, Reply reply)
        {
            string reason = reply.Status == 200 ? "OK" : reply.Status == 302 ? "Found" : reply.Status == 400 ? "Bad Request"
                          : reply.Status == 404 ? "Not Found" : reply.Status == 405 ? "Method Not Allowed" : "Internal Server Error";
            byte[] body = Encoding.UTF8.GetBytes(reply.Body);
            StringBuilder head = new StringBuilder();
            head.AppendFormat("HTTP/1.1 {0} {1}\r\n", reply.Status, reason)
                .AppendFormat("Content-Type: {0}; charset=utf-8\r\nContent-Length: {1}\r\n", reply.ContentType, body.Length);
            if (reply.Header != null)
                head.Append(reply.Header).Append("\r\n");
            head.Append("Connection: close\r\n\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, 0, body.Length);
        }
        #endregion
    }
}
