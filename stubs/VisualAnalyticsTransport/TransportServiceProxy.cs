// Stand-in for the GARRETRA Visual Analytics transport client (TransportServiceProxy) together with
// the transport service behind it, run in-process: a session is opened with a one-time password the
// metadata server stand-in issued (accepted once), at a transport and logon manager URL the repository
// registers. The session user's favourites, favourite groups, history and thumbnails come from the
// repository; AddToFavorites and RemoveFromFavorites change them in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using GARRETRA.EC.Directory;
using GARRETRA.EC.Directory.Model;

namespace GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport
{
	public class TransportServiceProxy
	{
		RepositoryUser _user;

		TransportServiceProxy(RepositoryUser user)
		{
			_user = user;
		}

		public static TransportServiceProxy CreateSession(string uri, SPVATLogonInfo logonInfo, string logonManagerUri)
		{
			MetadataServer.EnsureLoaded();
			if (!Registered("VisualAnalyticsTransportService", uri) || !Registered("LogonManager", logonManagerUri))
				throw new WebException(string.Format("Unable to connect to the remote server ({0}, {1}).", uri, logonManagerUri), WebExceptionStatus.ConnectFailure);
			if (!MetadataServer.TakeOtp(logonInfo.User, logonInfo.Password))
				throw new AuthenticationException(string.Format("Logon failed for user '{0}': the one-time password is not valid.", logonInfo.User));
			return new TransportServiceProxy(MetadataServer.Users[logonInfo.User]);
		}

		static bool Registered(string directive, string url)
		{
			return MetadataServer.Components.Any(c => string.Equals(c["Directive"], directive, StringComparison.OrdinalIgnoreCase)
				&& string.Equals(c["URL"].TrimEnd('/'), (url ?? string.Empty).TrimEnd('/'), StringComparison.OrdinalIgnoreCase));
		}

		RepositoryUser User
		{
			get
			{
				if (_user == null)
					throw new InvalidOperationException("The transport session has been logged out.");
				return _user;
			}
		}

		public TransportResponse GetSharedURL(string sbip)
		{
			return new TransportResponse { sharedUrl = SharedUrl(Report(sbip)), status = "Success" };
		}

		public List<KeyValuePair<string, bool>> IsFavorite(List<string> sbips)
		{
			lock (MetadataServer.Sync)
			{
				var all = Groups(User.Favorites).SelectMany(g => g.Reports).ToList();
				return sbips.Select(s => new KeyValuePair<string, bool>(s, all.Contains(MetadataServer.Resolve(s) as BIReport))).ToList();
			}
		}

		/// <summary>The user's top favourites when folderSBIP is empty, else the favourite group's content.</summary>
		public FolderContentResponse GetFavorites(string folderSBIP)
		{
			lock (MetadataServer.Sync)
			{
				FavoriteGroup g = Group(folderSBIP);
				return new FolderContentResponse {
					Reports = g.Reports.Select(Metadata).ToList(),
					FavoriteGroups = g.Groups.Select(f => new FolderMetadata {
						Created = f.Created, Description = f.Description, DisplayName = f.Name, FolderType = "FavoritesFolder",
						Modified = f.Modified, ShortName = f.Name, StoregeLocation = GroupSbip(f) }).ToList() };
			}
		}

		public TransportResponse AddToFavorites(string sbip, string folderSBIP)
		{
			BIReport r = Report(sbip);
			lock (MetadataServer.Sync)
			{
				FavoriteGroup g = Group(folderSBIP);
				if (g.Reports.Contains(r))
					return new TransportResponse { status = "NoChange", message = string.Format("'{0}' already is a favorite.", r.DisplayName) };
				g.Reports.Add(r);
				return new TransportResponse { status = "Success", message = string.Format("'{0}' was added to the favorites.", r.DisplayName) };
			}
		}

		public TransportResponse RemoveFromFavorites(string sbip, string folderSBIP)
		{
			BIReport r = Report(sbip);
			lock (MetadataServer.Sync)
			{
				if (!Group(folderSBIP).Reports.Remove(r))
					return new TransportResponse { status = "NoChange", message = string.Format("'{0}' is not a favorite.", r.DisplayName) };
				return new TransportResponse { status = "Success", message = string.Format("'{0}' was removed from the favorites.", r.DisplayName) };
			}
		}

		public ReportListResponse GetHistory()
		{
			lock (MetadataServer.Sync)
				return new ReportListResponse { History = User.History.Select(Metadata).ToList() };
		}

		/// <summary>The user's thumbnail of the report (the one ReportMetadata.Thumbnail names).</summary>
		public Stream GetThumbnail(string sbip)
		{
			string file;
			if (!User.Thumbnails.TryGetValue(Report(sbip), out file))
				throw new FileNotFoundException(string.Format("User '{0}' has no thumbnail of '{1}'.", User.Name, sbip));
			return new MemoryStream(File.ReadAllBytes(file));
		}

		public void Logout()
		{
			_user = null;
		}

		static BIReport Report(string sbip)
		{
			BIReport r = MetadataServer.Resolve(sbip) as BIReport;
			if (r == null)
				throw new ArgumentException(string.Format("Report '{0}' was not found.", sbip));
			return r;
		}

		static IEnumerable<FavoriteGroup> Groups(FavoriteGroup g)
		{
			return new[] { g }.Concat(g.Groups.SelectMany(Groups));
		}

		FavoriteGroup Group(string sbip)
		{
			if (string.IsNullOrEmpty(sbip))
				return User.Favorites;
			FavoriteGroup g = Groups(User.Favorites).FirstOrDefault(x => x.Name != null && string.Equals(GroupSbip(x), sbip, StringComparison.OrdinalIgnoreCase));
			if (g == null)
				throw new ArgumentException(string.Format("Favorite group '{0}' was not found.", sbip));
			return g;
		}

		// SBIP://METASERVER/Users/alice/Favorites/Group/Subgroup(FavoritesFolder)
		string GroupSbip(FavoriteGroup g)
		{
			string path = g.Name;
			for (FavoriteGroup p = g.Parent; p != null && p.Name != null; p = p.Parent)
				path = p.Name + "/" + path;
			return string.Format("{0}/Users/{1}/Favorites/{2}(FavoritesFolder)", MetadataServer.SbipPrefix, User.Name, path);
		}

		ReportMetadata Metadata(BIReport r)
		{
			Func<string, string> party = role => r.ResponsibleParties.Where(p => string.Equals(p.Role, role, StringComparison.OrdinalIgnoreCase))
				.Select(p => p.DisplayName).LastOrDefault();
			string sbip = MetadataServer.SbipOf(r);
			return new ReportMetadata {
				Author = party("Owner"), Description = r.Description, DisplayName = r.DisplayName,
				LastModifiedDate = r.LastModified, LastModifiedBy = party("Modified by"),
				CreatedDate = r.Created, CreatedBy = party("Created by"), Keywords = r.Keywords,
				ReportGuid = new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(sbip))).ToString(),
				ShareUrl = SharedUrl(r), ShortName = r.ObjName, StoregeLocation = sbip,
				Thumbnail = User.Thumbnails.ContainsKey(r) ? sbip : string.Empty, Type = "Report" };
		}

		/// <summary>The newest VisualAnalyticsViewer's URL with the report's folder path and name.</summary>
		static string SharedUrl(BIReport r)
		{
			var viewer = MetadataServer.Components.Where(c => string.Equals(c["Directive"], "VisualAnalyticsViewer", StringComparison.OrdinalIgnoreCase))
				.OrderBy(c => c["SoftwareVersion"], StringComparer.Ordinal).LastOrDefault();
			if (viewer == null)
				throw new InvalidOperationException("No VisualAnalyticsViewer is registered.");
			return string.Format("{0}/?reportPath={1}&reportName={2}", viewer["URL"].TrimEnd('/'),
				Uri.EscapeDataString(r.FolderPath), Uri.EscapeDataString(r.ObjName));
		}
	}
}
