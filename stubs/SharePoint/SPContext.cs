// Stand-in for SharePoint's server object model (Microsoft.SharePoint): the site, web and user of the
// current request, with only the members the web parts call. The site is the ASP.NET application the
// request runs in; the user is the request's authenticated user or the appSettings value
// "SharePoint.CurrentUser"; the web's language is the appSettings value "SharePoint.Language" (LCID).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        private SPContext(HttpContext context)
        {
            Site = new SPSite(context);
            Web = Site.RootWeb;
        }

        public static SPContext Current
        {
            get { return HttpContext.Current == null ? null : GetContext(HttpContext.Current); }
        }

        public static SPContext GetContext(HttpContext context)
        {
            SPContext spContext = context.Items[typeof(SPContext)] as SPContext;
            if (spContext == null)
            {
                spContext = new SPContext(context);
                context.Items[typeof(SPContext)] = spContext;
            }
            return spContext;
        }

        public SPSite Site { get; private set; }

        public SPWeb Web { get; private set; }
    }

    public class SPSite : IDisposable
    {
        private readonly HttpContext _context;

        internal SPSite(HttpContext context)
        {
            _context = context;
            RootWeb = new SPWeb(context);
        }

        public SPWeb RootWeb { get; private set; }

        public SPWeb OpenWeb()
        {
            return new SPWeb(_context);
        }

        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(HttpContext context)
        {
            HttpRequest request = context.Request;
            Url = request.Url.GetLeftPart(UriPartial.Authority) + request.ApplicationPath.TrimEnd('/');

            string language = ConfigurationManager.AppSettings["SharePoint.Language"];
            Language = string.IsNullOrEmpty(language) ? 1033u : Convert.ToUInt32(language);

            string login = (context.User != null && context.User.Identity.IsAuthenticated)
                ? context.User.Identity.Name
                : ConfigurationManager.AppSettings["SharePoint.CurrentUser"];
            CurrentUser = new SPUser(1, login);
            // Holds only the current user, under the fixed ID 1, whereas SharePoint's AllUsers
            // lists every user of the web with their own IDs.
            AllUsers = new List<SPUser> { CurrentUser };
        }

        public string Url { get; private set; }

        /// <summary>
        /// Always true in this stub, whereas SharePoint gives true only for the top-level web of a
        /// site collection.
        /// </summary>
        public bool IsRootWeb
        {
            get { return true; }
        }

        public uint Language { get; private set; }

        public SPUser CurrentUser { get; private set; }

        public IEnumerable<SPUser> AllUsers { get; private set; }

        public void Dispose()
        {
        }
    }

    public class SPUser
    {
        internal SPUser(int id, string loginName)
        {
            ID = id;
            LoginName = loginName;
        }

        public int ID { get; private set; }

        public string LoginName { get; private set; }
    }
}
