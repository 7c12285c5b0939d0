/*
 * Exercises the web parts WCF service end to end over a loopback HTTP endpoint backed by the
 * sample repository. It covers path parsing, folder listings with type filters, object and content
 * lookups, software component lookups by version, logins and one-time passwords, the thumbnails
 * setting, share URLs, favorites, history and thumbnail bytes. ServiceFixture opens one host for
 * the test class and hands out two channels to the same address: one typed by the service's own
 * contract, one by a local contract whose reply exposes favorite folders. Within a test, every
 * call overwrites the shared err field through its out parameter, so each assertion on err reads
 * the call just before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using GARRETRA.WebPartsService;
using Xunit;

namespace GARRETRA.Tests
{
	/// <summary>The service hosted as examples/ServiceHost hosts it, on a free loopback port, and a WCF client of it.</summary>
	public sealed class ServiceFixture : IDisposable
	{
		/// <summary>
		/// Host opened by the example program at the chosen URL. Closed in Dispose.
		/// </summary>
		readonly System.ServiceModel.ServiceHost _host;
		readonly ChannelFactory<IService> _factory;
		public readonly IService Client;
		/// <summary>
		/// Second channel on the same URL, typed by IServiceFavorites so that favorite folders can
		/// be read.
		/// </summary>
		public readonly IServiceFavorites Favorites;

		public ServiceFixture()
		{
			// Port 0 lets the OS pick a free loopback port. The listener is stopped right away so
			// that the WCF host can bind that port instead.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/GARRETRAWebPartsService";
			l.Stop();
			// Opens the host, and below builds the binding, the same way the example service host
			// program does.
			_host = GARRETRA.Examples.Program.Open(url);
			_factory = new ChannelFactory<IService>(GARRETRA.Examples.Program.Binding(), url);
			Client = _factory.CreateChannel();
			Favorites = new ChannelFactory<IServiceFavorites>(GARRETRA.Examples.Program.Binding(), url).CreateChannel();
		}

		public void Dispose()
		{
			// Aborting the factory also aborts Client. The Favorites factory is not kept, so its
			// channel is aborted directly.
			_factory.Abort();
			((IClientChannel)Favorites).Abort();
			_host.Close();
		}
	}

	/// <summary>
	/// GetFavorites as a generated client sees it: the service's VAFavoriteInfo keeps its folders
	/// private.
	/// </summary>
	[ServiceContract(Name = "IService")]
	public interface IServiceFavorites
	{
		/// <summary>
		/// Same contract and operation name as the service's, so the SOAP messages match. Only the
		/// reply type differs.
		/// </summary>
		[OperationContract]
		ServiceFavoriteInfo GetFavorites(out string errorMessage, ConnectionInfo connectionInfo, string folderGroupSBIP);
	}

	/// <summary>
	/// Matches the service's VAFavoriteInfo by data contract name and namespace, so the reply
	/// deserializes into this public class with its folders list.
	/// </summary>
	[DataContract(Name = "VAFavoriteInfo", Namespace = "http://schemas.datacontract.org/2004/07/GARRETRA.WebPartsService")]
	public class ServiceFavoriteInfo
	{
		[DataMember] public List<VAReportInfo> reports;
		[DataMember] public List<VAFolderInfo> folders;
	}

	public class ServiceTests : IClassFixture<ServiceFixture>
	{
		const string Sales = "/Shared Data/Sales";
		/// <summary>
		/// SBIP locations name the metadata server, the folder path and, in parentheses, the
		/// object's type.
		/// </summary>
		const string Revenue = "SBIP://METASERVER/Shared Data/Sales/Revenue by Region(Report)";
		const string Quarterly = "SBIP://METASERVER/Shared Data/Sales/Quarterly Summary(Report)";
		const string Viewer = "http://127.0.0.1:8732/VisualAnalyticsViewer/";
		const string LogonManager = "http://127.0.0.1:8732/LogonManager";
		readonly IService S;
		readonly IServiceFavorites F;
		/// <summary>
		/// Out error message shared by all calls within a test. xUnit builds a new instance per
		/// test, so it never carries over between tests.
		/// </summary>
		string err;

		public ServiceTests(ServiceFixture f)
		{
			S = f.Client;
			F = f.Favorites;
		}

		/// <summary>
		/// Connection for the default user through the trusted user. The parameters let a test
		/// change the password, host or user for the failure cases.
		/// </summary>
		static ConnectionInfo Ci(string password = "trustpw", string machine = "localhost", string user = "alice")
		{
			return new ConnectionInfo { Machine = machine, Port = 8561, TrustedUser = "garretratrust", Password = password, User = user };
		}

		/// <summary>
		/// One string per file, with display name, owner and file type joined by '|', so a whole
		/// listing compares in one assertion.
		/// </summary>
		static string[] Names(FolderInfo fi)
		{
			return fi.FileInfoList.Select(f => f.DisplayName + "|" + f.Owner + "|" + f.FileType).ToArray();
		}

		[Fact]
		public void ParsePath_DropsOuterSlashesOnly()
		{
			// Surrounding spaces and one slash at each end are dropped, but empty inner segments
			// stay, so "a//b" gives three segments.
			Assert.Equal(new[] { "a", "b" }, S.ParsePath(out err, " /a/b/ "));
			Assert.Equal(new[] { "a", "", "b" }, S.ParsePath(out err, "a//b"));
			Assert.Empty(S.ParsePath(out err, "/"));
		}

		[Fact]
		public void GetFolderInfo_RootListsVisibleFoldersOnly_FolderListsAll()
		{
			// The root lists only its visible folders and no files.
			FolderInfo root = S.GetFolderInfo(out err, Ci(), "/", FolderInfo.FileTypes.All);
			Assert.Equal(new[] { "Shared Data", "Products" }, root.Folders);
			Assert.Empty(root.FileInfoList);

			FolderInfo sales = S.GetFolderInfo(out err, Ci(), Sales, FolderInfo.FileTypes.All);
			// Success leaves err as an empty string, not null.
			Assert.Equal("", err);
			Assert.Equal(new[] { "Archive" }, sales.Folders);
			Assert.Equal(new[] { "Sales Overview|Bob Baker|Dashboards", "Monthly Revenue|Alice Archer|Indicators",
				"Revenue by Region|Bob Baker|BirdReports", "Quarterly Summary|Bob Baker|BirdReports" }, Names(sales));
			// Compared in UTC so the check does not depend on the test machine's time zone.
			Assert.Equal(new DateTime(2019, 4, 20, 16, 45, 0), sales.FileInfoList[2].LastModified.ToUniversalTime());
		}

		[Fact]
		public void GetFolderInfo_FilterFlagsCombine()
		{
			// Type flags combine with '|'. Dashboards plus reports leaves out the indicator in the
			// same folder.
			FolderInfo fi = S.GetFolderInfo(out err, Ci(), Sales, FolderInfo.FileTypes.Dashboards | FolderInfo.FileTypes.BirdReports);
			Assert.Equal(new[] { "Sales Overview", "Revenue by Region", "Quarterly Summary" }, fi.FileInfoList.Select(f => f.DisplayName));
			fi = S.GetFolderInfo(out err, Ci(), "/Shared Data/Sales/Archive", FolderInfo.FileTypes.StoredProcesses);
			Assert.Equal(new[] { "Export Orders|Bob Baker|StoredProcesses" }, Names(fi));
			// None drops every file, but folders are still listed.
			fi = S.GetFolderInfo(out err, Ci(), Sales, FolderInfo.FileTypes.None);
			Assert.Empty(fi.FileInfoList);
			Assert.Equal(new[] { "Archive" }, fi.Folders);
		}

		[Fact]
		public void GetFolderInfo_BadPathMissingFolderAndWrongPassword()
		{
			// A path without a leading slash is not resolved from the root and comes back as not
			// found.
			S.GetFolderInfo(out err, Ci(), "Shared Data", FolderInfo.FileTypes.All);
			Assert.Equal("Folder 'Shared Data' was not found.", err);
			FolderInfo fi = S.GetFolderInfo(out err, Ci(), "/Shared Data/Nowhere", FolderInfo.FileTypes.All);
			Assert.Equal("Folder '/Shared Data/Nowhere' was not found.", err);
			// A missing folder still returns a FolderInfo, with an empty folder list.
			Assert.Empty(fi.Folders);
			S.GetFolderInfo(out err, Ci("wrong"), Sales, FolderInfo.FileTypes.All);
			// A failed login returns the server's message wrapped in a GARRETRAMessage element
			// that carries its severity.
			Assert.Equal("<GARRETRAMessage severity=\"Error\">The user ID or password is not valid.</GARRETRAMessage>", err);
		}

		[Fact]
		public void ConfirmObjectExists_AddsTheTypeSuffix()
		{
			Assert.True(S.ConfirmObjectExists(out err, Ci(), Sales + "/Revenue by Region", FolderInfo.FileTypes.BirdReports));
			Assert.True(S.ConfirmObjectExists(out err, Ci(), Sales + "/Sales Overview", FolderInfo.FileTypes.Dashboards));
			// The requested type decides which suffix is looked up, so a report asked for as an
			// indicator is false with no error.
			Assert.False(S.ConfirmObjectExists(out err, Ci(), Sales + "/Revenue by Region", FolderInfo.FileTypes.Indicators));
			Assert.Equal("", err);
			// no suffix for All: any type of that name, or the one the path names
			Assert.True(S.ConfirmObjectExists(out err, Ci(), Sales + "/Monthly Revenue", FolderInfo.FileTypes.All));
			// With All, a path that already ends in a type suffix is looked up as written.
			Assert.True(S.ConfirmObjectExists(out err, Ci(), Sales + "/Archive(Folder)", FolderInfo.FileTypes.All));
			Assert.False(S.ConfirmObjectExists(out err, Ci(), "Shared Data/Sales/Archive", FolderInfo.FileTypes.All));
			// The missing leading slash makes the folder lookup fail, and err holds the not-found
			// message for that path.
			Assert.Equal("Folder 'Shared Data/Sales/Archive' was not found.", err);
		}

		[Fact]
		public void GetContentInfo_ReadsResponsiblePartiesAndDates()
		{
			// Revenue is an SBIP location, while the other calls in this class pass plain paths.
			ContentInfo ci = S.GetContentInfo(out err, Ci(), Revenue, FolderInfo.FileTypes.BirdReports);
			Assert.Equal("", err);
			Assert.Equal(new[] { "Revenue by Region", "Bob Baker", "Alice Archer", "Revenue per region and month" },
				new[] { ci.DisplayName, ci.LastModifiedBy, ci.CreatedBy, ci.Description });
			Assert.Equal(FolderInfo.FileTypes.BirdReports, ci.fileType);
			Assert.Equal(new DateTime(2018, 3, 1, 8, 0, 0), ci.CreatedOn.ToUniversalTime());
		}

		[Fact]
		public void GetContentInfo_SuffixRules()
		{
			// "(Report.bi)" is kept; an owner fills in the modifier; a stored process gets "(StoredProcess)"
			Assert.Equal("Bob Baker", S.GetContentInfo(out err, Ci(), Sales + "/Quarterly Summary(Report.bi)", FolderInfo.FileTypes.BirdReports).LastModifiedBy);
			ContentInfo sp = S.GetContentInfo(out err, Ci(), "/Shared Data/Operations/Shipping Status", FolderInfo.FileTypes.StoredProcesses);
			Assert.Equal(FolderInfo.FileTypes.StoredProcesses, sp.fileType);
			Assert.Null(S.GetContentInfo(out err, Ci(), Sales + "/Sales Overview", FolderInfo.FileTypes.BirdReports));
			Assert.Equal("", err);
			// A dashboard asked for as a report is just not found, with no error. Asked for as a
			// dashboard, this call rejects the type itself.
			Assert.Null(S.GetContentInfo(out err, Ci(), Sales + "/Sales Overview", FolderInfo.FileTypes.Dashboards));
			Assert.Equal("Invalid File Type", err);
		}

		[Fact]
		public void SoftwareComponents_ByNameAndByDirective()
		{
			// By name, the component name includes its version.
			Assert.Equal(LogonManager, S.GetSoftwareComponentURI(out err, Ci(), "LogonManager6.4"));
			S.GetSoftwareComponentURI(out err, Ci(), "Nothing1.0");
			Assert.Equal("Unable to find Nothing1.0", err);
			// Given a base name and a minimum version, it returns the name with the version it
			// found.
			Assert.Equal("LogonManager6.4", S.GetSoftwareComponentName(out err, Ci(), "LogonManager", "6.0"));
			S.GetSoftwareComponentName(out err, Ci(), "Nothing", "1.0");
			// When nothing is found, err holds this identifier rather than a sentence.
			Assert.Equal("GARRETRA_WebPartsService_Service_SoftwareComponentNotFound", err);
			Assert.Equal(LogonManager, S.GetSoftwareComponentURIMinVer(out err, Ci(), "LogonManager", "6.4"));
		}

		[Fact]
		public void GetSoftwareComponentURIMinVer_TakesTheHighestVersion()
		{
			// 6.4 is listed before 6.1: the highest wins, not the last qualifying
			Assert.Equal(LogonManager, S.GetSoftwareComponentURIMinVer(out err, Ci(), "LogonManager", "6.0"));
			// A minimum above every listed version gives null.
			Assert.Null(S.GetSoftwareComponentURIMinVer(out err, Ci(), "LogonManager", "6.5"));
			// Compared as numbers, 10.0 is above 6.4, so this also gives null.
			Assert.Null(S.GetSoftwareComponentURIMinVer(out err, Ci(), "LogonManager", "10.0"));
			// versions are numbers: 10.1 is above 9.4, by URL and by name
			Assert.Equal("http://127.0.0.1:8732/StoredProcess", S.GetSoftwareComponentURIMinVer(out err, Ci(), "StoredProcessWebApp", "9.4"));
			Assert.Equal("StoredProcessWebApp10.1", S.GetSoftwareComponentName(out err, Ci(), "StoredProcessWebApp", "9.4"));
			Assert.Equal("", err);
		}

		[Fact]
		public void TestConnection_AndOneTimePassword()
		{
			Assert.True(S.TestConnection(Ci()));
			ConnectionInfo ci = Ci();
			// ci is passed by ref. The service swaps its password for the one-time password and
			// keeps the user.
			string otp = S.GetOneTimePassword(out err, ref ci);
			Assert.Equal("", err);
			Assert.Equal(new[] { "alice", otp }, new[] { ci.User, ci.Password });
			Assert.StartsWith("OTP-", otp);
		}

		[Fact]
		public void TestConnection_FaultsOnBadLogin()
		{
			// TestConnection reports a bad password or an unknown user as a SOAP fault instead of
			// returning false.
			Assert.ThrowsAny<FaultException>(() => S.TestConnection(Ci("wrong")));
			Assert.ThrowsAny<FaultException>(() => S.TestConnection(Ci(user: "carol")));
		}

		[Fact]
		public void GetOneTimePassword_ExtractsServerMessages()
		{
			ConnectionInfo ci = Ci("wrong");
			// On a failed login the returned password is empty, err holds the server message as
			// "[severity] text", and the user in ci is cleared.
			Assert.Equal("", S.GetOneTimePassword(out err, ref ci));
			Assert.Equal("[Error] The user ID or password is not valid.", err);
			Assert.Equal("", ci.User);
			ci = Ci(user: "carol");
			S.GetOneTimePassword(out err, ref ci);
			Assert.Equal("[Error] User 'carol' is not known to the metadata server.", err);
			// An unreachable host gives a connection message naming the host and port instead of a
			// server message.
			ci = Ci(machine: "otherhost");
			S.GetOneTimePassword(out err, ref ci);
			Assert.Equal("Unable to connect to the metadata server on otherhost:8561: no server answers there.", err);
		}

		[Fact]
		public void ShowThumbnails_ReadsTheVAProperty()
		{
			Assert.True(S.ShowThumbnails(out err, Ci()));
			// When the server cannot be reached the answer is false, and the connection error is
			// in err.
			Assert.False(S.ShowThumbnails(out err, Ci(machine: "otherhost")));
			Assert.StartsWith("Unable to connect", err);
		}

		[Fact]
		public void GetSharedUrl_PointsTheViewerAtTheReport()
		{
			// The viewer URL splits the location into reportPath (the folder) and reportName,
			// percent-encoded with %20 for spaces.
			Assert.Equal(Viewer + "?reportPath=%2FShared%20Data%2FSales&reportName=Revenue%20by%20Region", S.GetSharedUrl(out err, Ci(), Sales + "/Revenue by Region"));
			Assert.Null(S.GetSharedUrl(out err, Ci(), Sales + "/Nothing"));
			Assert.Contains("was not found", err);
		}

		[Fact]
		public void Favorites_ListAddRemove()
		{
			// A null group SBIP lists the top level. Passing a group's StoregeLocation lists the
			// favorites inside that group.
			ServiceFavoriteInfo fav = F.GetFavorites(out err, Ci(), null);
			Assert.Equal(new[] { "Revenue by Region", "Inventory Levels" }, fav.reports.Select(r => r.ShortName));
			VAFolderInfo group = fav.folders.Single();
			Assert.Equal("Archive Picks", group.DisplayName);
			Assert.Equal(new[] { "Revenue 2018" }, F.GetFavorites(out err, Ci(), group.StoregeLocation).reports.Select(r => r.ShortName));

			// One pair per location, in the order asked.
			Assert.Equal(new[] { true, false }, S.IsFavorite(out err, Ci(), new[] { Revenue, Quarterly }).Select(p => p.Value));
			Assert.Equal("Success", S.AddToFavorites(out err, Ci(), Quarterly, null).status);
			// Adding an existing favorite, or removing one that is absent, reports NoChange
			// instead of failing.
			Assert.Equal("NoChange", S.AddToFavorites(out err, Ci(), Quarterly, null).status);
			Assert.True(S.IsFavorite(out err, Ci(), new[] { Quarterly }).Single().Value);
			Assert.Equal("Success", S.RemoveFromFavorites(out err, Ci(), Quarterly, null).status);
			Assert.False(S.IsFavorite(out err, Ci(), new[] { Quarterly }).Single().Value);
			Assert.Equal("NoChange", S.RemoveFromFavorites(out err, Ci(), Quarterly, null).status);
			Assert.Equal("", err);
			// Favorites are kept per user, so another user sees none of these.
			Assert.Empty(F.GetFavorites(out err, Ci(user: "bob"), null).reports);
		}

		[Fact]
		public void GetHistory_ListsTheUsersReports()
		{
			IList<VAReportInfo> h = S.GetHistory(out err, Ci());
			Assert.Equal(new[] { "Quarterly Summary", "Revenue by Region" }, h.Select(r => r.DisplayName));
			VAReportInfo r1 = h[1];
			// Both StoregeLocation and Thumbnail hold the report's SBIP.
			Assert.Equal(new[] { "Alice Archer", "Bob Baker", "Alice Archer", Revenue, Revenue }, new[] { r1.Author, r1.LastModifiedBy, r1.CreatedBy, r1.StoregeLocation, r1.Thumbnail });
			Assert.Equal(new[] { "revenue", "region" }, r1.Keywords);
			Assert.StartsWith(Viewer, r1.ShareUrl);
			// A bad login gives an empty list, not null, with the message in err.
			Assert.Empty(S.GetHistory(out err, Ci(password: "wrong")));
			Assert.Contains("The user ID or password is not valid.", err);
		}

		[Fact]
		public void GetThumbnail_ReturnsThePng()
		{
			var ms = new MemoryStream();
			// The thumbnail arrives as a stream. It is copied out so its bytes can be compared
			// with the repository's blank.png.
			S.GetThumbnail(Ci(), Revenue).CopyTo(ms);
			byte[] png = ms.ToArray();
			Assert.Equal(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleRepository/Thumbnails/blank.png")), png);
		}
	}
}
