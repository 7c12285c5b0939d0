// Stand-in for the GARRETRA metadata server behind the directory client: it loads the repository XML
// named by appSettings "GARRETRARepository" of the host process (a relative path is taken from the
// AppDomain's base directory) once, and keeps the users, software components, VA configuration
// properties, folder tree and per-user VA favourites, history and thumbnails in memory. One-time
// passwords it issues are kept here too, for the VA transport stand-in to accept once.
//
// Repository format (see examples/ServiceHost/SampleRepository/Repository.xml):
//   <Repository Machine= Port=>
//     <User Name= [Password=] [Trusted="true"] [DisplayName=]>
//       <Favorites> <Favorite Report="/path/Name(Report)"/> <Group Name= [Description= Created= Modified=]> ... </Group> </Favorites>
//       <History> <Favorite Report=.../> </History>   <Thumbnail Report=... File="relative/file.png"/>
//     <Component Name= Directive= SoftwareVersion= URL=/>     <VAProperty Name= Value=/>
//     <Folder Name= [Hidden="true"]> Folder | Report | Dashboard | Indicator | StoredProcess ... </Folder>
//   Objects: Name= [DisplayName= Description= Created= LastModified= Keywords="a,b"], with
//   <Party Role= Name=/> children as responsible parties.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GARRETRA.EC.Directory.Model;

namespace GARRETRA.EC.Directory
{
	internal class RepositoryUser
	{
		public string Name, Password, DisplayName;
		public bool Trusted;
		public FavoriteGroup Favorites = new FavoriteGroup();
		public List<BIReport> History = new List<BIReport>();
		public Dictionary<BIReport, string> Thumbnails = new Dictionary<BIReport, string>();
	}

	/// <summary>A user's favourite group; the user's top level is the group without a name.</summary>
	internal class FavoriteGroup
	{
		public string Name, Description, Created, Modified;
		public FavoriteGroup Parent;
		public List<BIReport> Reports = new List<BIReport>();
		public List<FavoriteGroup> Groups = new List<FavoriteGroup>();
	}

	internal static class MetadataServer
	{
		public const string SbipPrefix = "SBIP://METASERVER";
		public static readonly object Sync = new object();

		public static string Machine, Port;
		public static OMFolder Root;
		public static Dictionary<string, RepositoryUser> Users = new Dictionary<string, RepositoryUser>(StringComparer.OrdinalIgnoreCase);
		public static List<Dictionary<string, string>> Components = new List<Dictionary<string, string>>();
		public static Dictionary<string, string> VAProperties = new Dictionary<string, string>();
		static readonly Dictionary<string, string> _otps = new Dictionary<string, string>();
		static bool _loaded;

		public static void EnsureLoaded()
		{
			lock (Sync)
			{
				if (_loaded)
					return;
				string file = ConfigurationManager.AppSettings["GARRETRARepository"];
				if (string.IsNullOrEmpty(file))
					throw new ConfigurationErrorsException("appSettings \"GARRETRARepository\" is missing");
				file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
				XElement repo = XDocument.Load(file).Root;
				string dir = Path.GetDirectoryName(Path.GetFullPath(file));

				Components.Clear(); VAProperties.Clear(); Users.Clear();
				Machine = (string)repo.Attribute("Machine");
				Port = (string)repo.Attribute("Port");
				Root = new OMFolder { ObjName = string.Empty };
				LoadFolder(Root, repo);
				foreach (XElement c in repo.Elements("Component"))
					Components.Add(new Dictionary<string, string> {
						{ "Name", (string)c.Attribute("Name") }, { "Directive", (string)c.Attribute("Directive") },
						{ "SoftwareVersion", (string)c.Attribute("SoftwareVersion") ?? string.Empty }, { "URL", (string)c.Attribute("URL") } });
				foreach (XElement p in repo.Elements("VAProperty"))
					VAProperties[(string)p.Attribute("Name")] = (string)p.Attribute("Value");
				foreach (XElement u in repo.Elements("User"))
				{
					var user = new RepositoryUser {
						Name = (string)u.Attribute("Name"), Password = (string)u.Attribute("Password"),
						DisplayName = (string)u.Attribute("DisplayName") ?? (string)u.Attribute("Name"),
						Trusted = (bool?)u.Attribute("Trusted") ?? false };
					LoadGroup(user.Favorites, u.Element("Favorites"));
					foreach (XElement h in u.Elements("History").Elements("Favorite"))
						user.History.Add(ReportAt((string)h.Attribute("Report")));
					foreach (XElement t in u.Elements("Thumbnail"))
						user.Thumbnails[ReportAt((string)t.Attribute("Report"))] = Path.Combine(dir, (string)t.Attribute("File"));
					Users[user.Name] = user;
				}
				_loaded = true;
			}
		}

		static void LoadFolder(OMFolder folder, XElement e)
		{
			foreach (XElement c in e.Elements())
			{
				OMBase o;
				Collection list;
				switch (c.Name.LocalName)
				{
					case "Folder":
						OMFolder f = new OMFolder { Type = (bool?)c.Attribute("Hidden") == true ? OMFolder.eType.Hidden : OMFolder.eType.Folder };
						LoadFolder(f, c);
						o = f; list = folder.OMFolders; break;
					case "Report": o = new BIReport(); list = folder.BIReports; break;
					case "Dashboard": o = new Dashboard(); list = folder.Dashboards; break;
					case "Indicator": o = new Indicator(); list = folder.Indicators; break;
					case "StoredProcess": o = new StoredProcess(); list = folder.StoredProcesses; break;
					default: continue;
				}
				o.ObjName = (string)c.Attribute("Name");
				o.Parent = folder;
				o.DisplayName = (string)c.Attribute("DisplayName") ?? o.ObjName;
				o.Description = (string)c.Attribute("Description");
				o.Created = Date(c.Attribute("Created"));
				o.LastModified = Date(c.Attribute("LastModified"));
				o.Keywords = ((string)c.Attribute("Keywords") ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
				foreach (XElement p in c.Elements("Party"))
					o.ResponsibleParties.Add(new OMBase.ResponsibleParty { Role = (string)p.Attribute("Role"), DisplayName = (string)p.Attribute("Name") });
				list.Add(o);
			}
		}

		static DateTime Date(XAttribute a)
		{
			return a == null ? DateTime.MinValue : DateTime.Parse(a.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		static void LoadGroup(FavoriteGroup group, XElement e)
		{
			if (e == null)
				return;
			foreach (XElement f in e.Elements("Favorite"))
				group.Reports.Add(ReportAt((string)f.Attribute("Report")));
			foreach (XElement g in e.Elements("Group"))
			{
				var sub = new FavoriteGroup { Parent = group, Name = (string)g.Attribute("Name"), Description = (string)g.Attribute("Description"),
					Created = (string)g.Attribute("Created"), Modified = (string)g.Attribute("Modified") };
				LoadGroup(sub, g);
				group.Groups.Add(sub);
			}
		}

		static BIReport ReportAt(string path)
		{
			BIReport r = Resolve(path) as BIReport;
			if (r == null)
				throw new InvalidDataException("The repository names a report that it does not hold: " + path);
			return r;
		}

		static readonly string[] Types = { "folder", "dashboard", "indicator", "storedprocess", "report", "report.bi" };

		/// <summary>
		/// Resolves "/a/b/Name(Type)" or "SBIP://METASERVER/a/b/Name(Type)"; without "(Type)" any
		/// kind of object of that name. Types: Folder, Dashboard, Indicator, StoredProcess, Report and
		/// Report.bi (both a BIReport). Returns null when nothing matches.
		/// </summary>
		public static Base Resolve(string path)
		{
			if (path == null)
				return null;
			if (path.StartsWith(SbipPrefix, StringComparison.OrdinalIgnoreCase))
				path = path.Substring(SbipPrefix.Length);
			if (!path.StartsWith("/"))
				return null;

			// a "(...)" ending that names no type belongs to the name, as in "Revenue (EU)"
			string type = string.Empty;
			int open = path.LastIndexOf('(');
			if (path.EndsWith(")") && open > path.LastIndexOf('/'))
			{
				type = path.Substring(open + 1, path.Length - open - 2).ToLowerInvariant();
				if (Types.Contains(type))
					path = path.Substring(0, open);
				else
					type = string.Empty;
			}

			string[] names = path.Substring(1).Split('/');
			OMFolder folder = Root;
			for (int i = 0; i < names.Length - 1 && folder != null; i++)
				folder = folder.OMFolders.Cast<OMFolder>().FirstOrDefault(f => f.Name == names[i]);
			if (folder == null)
				return null;

			IEnumerable<OMBase> candidates;
			switch (type)
			{
				case "": candidates = folder.OMFolders.Concat(folder.Dashboards).Concat(folder.Indicators).Concat(folder.StoredProcesses).Concat(folder.BIReports); break;
				case "folder": candidates = folder.OMFolders; break;
				case "dashboard": candidates = folder.Dashboards; break;
				case "indicator": candidates = folder.Indicators; break;
				case "storedprocess": candidates = folder.StoredProcesses; break;
				default: candidates = folder.BIReports; break;	// report, report.bi
			}
			string name = names[names.Length - 1];
			return candidates.FirstOrDefault(o => o.ObjName == name);
		}

		public static string SbipOf(BIReport report)
		{
			return SbipPrefix + report.FolderPath + "/" + report.ObjName + "(Report)";
		}

		public static string IssueOtp(string user)
		{
			lock (Sync)
			{
				string otp = "OTP-" + Guid.NewGuid().ToString("N");
				_otps[otp] = user;
				return otp;
			}
		}

		/// <summary>True when otp was issued to user and not taken before; it is gone afterwards.</summary>
		public static bool TakeOtp(string user, string otp)
		{
			lock (Sync)
			{
				string owner;
				if (otp == null || !_otps.TryGetValue(otp, out owner) || !string.Equals(owner, user, StringComparison.OrdinalIgnoreCase))
					return false;
				_otps.Remove(otp);
				return true;
			}
		}
	}
}
