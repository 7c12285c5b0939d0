using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GARRETRA.WebParts.GARRETRACentralWebPart;
using Microsoft.SharePoint.WebPartPages;
using GARRETRA.WebParts.GARRETRAContentWebPart;
using GARRETRA.WebParts.Utilities;
using GARRETRA.WebParts.WebPartsCommon;
using Xunit;

namespace GARRETRA.Tests
{
	/// <summary>
	/// Every test in this collection shares one WebFixture site, and xUnit never runs them in
	/// parallel, so tests that rewrite App_Data files cannot interfere with each other.
	/// </summary>
	[Collection("Web")]
	public class WebPartTests
	{
		readonly WebFixture F;

		public WebPartTests(WebFixture f)
		{
			F = f;
		}

		[Fact]
		public void ExamplePageShowsStoredProcessAndReport()
		{
			string html = F.Get("/Default.aspx");
			Assert.Contains("<iframe title=\"Shipping Status\" id=\"_SASstpIframe_StoredProcessPart\"", html);
			Assert.Contains("src=\"http://127.0.0.1:8732/StoredProcess/do?_program=%2fShared+Data%2fOperations%2fShipping+Status\"", html);
			Assert.Contains("function _GARRETRA_Refresh__SASstpIframe_StoredProcessPart()", html);
			Assert.Contains("src=\"http://127.0.0.1:8732/VisualAnalyticsViewer/?reportPath=%2fShared+Data%2fSales&reportName=Revenue+by+Region&reportViewOnly=true&appSwitcherDisabled=true\"", html);
			Assert.Contains("<tr><td>Description:</td><td>Revenue per region and month</td></tr>", html);
			Assert.Contains("<tr><td>Created:</td><td>Alice Archer, ", html);
			Assert.Contains("<tr><td>Last modified:</td><td>Bob Baker, ", html);
			Assert.Contains("title=\"Revenue by Region\">/Shared Data/Sales/Revenue by Region</a>", html);
			// This guards the next assertion: once the clock passes this point, the test fails
			// here rather than quietly on the expiry text.
			Assert.True(DateTime.Now < new DateTime(2032, 11, 1));
			Assert.DoesNotContain("GARRETRA Web Parts expire", html);
		}

		/// <summary>
		/// The ID "Part" must match the part id that the dashboard tests pass to RenderDashboard.
		/// </summary>
		static GARRETRAContentWebPart Part(string type, string path, string profile = "1")
		{
			return new GARRETRAContentWebPart { ID = "Part", Title = "T", ProfileID = profile, ContentType = type, ContentFullPath = path };
		}

		[Fact]
		public void ProfileChoice()
		{
			F.Run(ProfileChoiceInSite);
		}

		static void ProfileChoiceInSite()
		{
			WebFixture.Request();
			// Profile 42 is not in the list, yet the part still counts as defined because the
			// default profile "-1" exists.
			Assert.False(Part("StoredProcesses", "/x", "42").IsProfileNotDefined);
			using (var pm = new ProfileManager(HttpContext.Current))
			{
				// Profiles are expected in list order, with the default "-1" first.
				Assert.Equal(new[] { "-1", "1", "2", "3" }, pm.getProfiles().ConvertAll(p => p.ProfileID));
				MDProfile bob = pm.getProfile("2");
				Assert.Equal("trustpw", bob.GARRETRATrustPW);
				Assert.Equal("bob", bob.getConnectionInfo().User);
				Assert.Equal("alice", pm.getProfile("1").getConnectionInfo().User);
				Assert.Null(pm.getProfile("42"));
			}
		}

		[Fact]
		public void ProfileNotFoundPreviewAndEditorProfiles()
		{
			F.Run(ProfileNotFoundPreviewAndEditorInSite);
		}

		sealed class CentralEditor : GARRETRACentralEditorPart
		{
			public DropDownList Profiles
			{
				get { EnsureChildControls(); return ConnNameDropdown; }
			}
		}

		static void ProfileNotFoundPreviewAndEditorInSite()
		{
			WebFixture.Request();
			string list = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data/ProfileList.xml");
			string saved = File.ReadAllText(list);
			try
			{
				// Neither the part's profile nor the default one.
				File.WriteAllText(list, saved.Replace("ProfileID=\"-1\"", "ProfileID=\"-2\""));
				var part = Part("StoredProcesses", "/x", "42");
				Assert.True(part.IsProfileNotDefined);
				Assert.Contains("The connection profile was not found.", ((LiteralControl)part.Controls[0]).Text);
			}
			finally
			{
				// The list is restored even when an assertion fails, so later tests in the shared
				// site still see profile "-1".
				File.WriteAllText(list, saved);
			}

			var central = new GARRETRACentralWebPart();
			new WebPartPreview().Controls.Add(central);
			// The lookup result is unused; the call only makes the part build its children before
			// Controls[0] is read.
			central.FindControl("none");
			Assert.Equal("GARRETRA Central shows your favorite and recent reports.", ((Literal)central.Controls[0]).Text);

			ListItemCollection profiles = new CentralEditor().Profiles.Items;
			Assert.Equal(new[] { "-1", "1", "2", "3" }, profiles.Cast<ListItem>().Select(i => i.Value));
			// Index 1 is profile "1", after the default at index 0.
			Assert.Equal("Sales server", profiles[1].Text);
		}

		[Fact]
		public void ContentPathChecks()
		{
			// 2048 characters is the largest accepted length; 2049 is refused.
			Assert.True(Utilities.CheckMaxLen(new string('a', 2048)));
			Assert.False(Utilities.CheckMaxLen(new string('a', 2049)));
			Assert.True(Utilities.CheckStartsWith("/Shared Data/x"));
			Assert.True(Utilities.CheckStartsWith("SBIP://METASERVER/Shared Data/x"));
			Assert.False(Utilities.CheckStartsWith("Shared Data/x"));
			Assert.True(Utilities.CheckValidChars("/Shared Data/Revenue (2018), v1"));
			Assert.False(Utilities.CheckValidChars("/a<b"));
			Assert.True(Utilities.IsBirdReport("birdreports"));
			Assert.False(Utilities.IsStoredProcess("BirdReports"));
		}

		[Fact]
		public void ReportOnAServerBeforeVA62LogsOnThroughTheLogonManager()
		{
			// Profile 3: viewer and logon manager 6.1, no VA transport, so no shared link either.
			string html = F.Get("/OlderReport.aspx");
			const string viewer = "http://127.0.0.1:8732/VisualAnalyticsViewer/?reportPath=%2fShared+Data%2fSales&reportName=Revenue+by+Region";
			// The ticket comes from the logon manager on each request, so only its hex shape is
			// checked.
			Assert.Matches("src=\"http://127.0.0.1:8732/VisualAnalyticsViewer/\\?_sasapp=VisualAnalyticsViewer6.1&ticket=ST-[0-9a-f]+&reportPath=%2fShared\\+Data%2fSales&reportName=Revenue\\+by\\+Region\"", html);
			Assert.Contains("<td><a href=\"" + viewer + "\" target=\"_blank\">", html);
			Assert.Contains("<tr><td>Location:</td><td><a href=\"" + viewer + "\" target=\"_blank\" title=\"Revenue by Region\">/Shared Data/Sales/Revenue by Region</a>", html);
			Assert.Contains("<tr><td>Created:</td><td>Alice Archer, ", html);
		}

		[Fact]
		public void ReportLogonRefusedWithoutPassword()
		{
			F.Run(ReportLogonRefusedInSite);
		}

		static void ReportLogonRefusedInSite()
		{
			WebFixture.Request();
			var refused = new BirdReportService(Part("BirdReports", "/Shared Data/Sales/Revenue by Region").metaDataProfile, "alice");
			// The refusal comes when RedirectedURI is read, not when the service is constructed.
			Assert.Throws<SecurityException>(() => refused.RedirectedURI);
		}

		[Fact]
		public void ExampleDashboardPageRunsThePartsPageTask()
		{
			string response = F.GetWithHeaders("/Dashboard.aspx");
			Assert.Matches("Set-Cookie: GARRETRAContentWebPartsSettings=SessionID=[A-Za-z0-9_-]+&", response);
			// The cookie must not hold a server session id in its bare S-plus-hex form.
			Assert.DoesNotMatch("SessionID=S[0-9a-f]+&", response);
			Assert.Contains("<tr><td>Sales Overview</td><td>SBIP://METASERVER/Shared Data/Sales/Sales Overview</td><td>alice</td></tr>", response);
		}

		[Fact]
		public void DashboardSessionAndRendering()
		{
			F.Run(DashboardInSite);
		}

		static void DashboardInSite()
		{
			WebFixture.Request();
			var part = Part("Dashboards", "/Shared Data/Sales/Sales Overview");
			var service = new DashboardService(part, Utilities.IsDashboard44orLater(part.metaDataProfile)) { Username = "alice" };
			string html = service.RenderDashboard(part.ContentFullPath, "Part", "alice", "en-US");
			Assert.False(string.IsNullOrEmpty(service.SessionID));
			Assert.Contains("<table style=\"height:100%\" ", html);
			Assert.Contains("<td>Sales Overview</td>", html);

			// A claims user id reaches the dashboard server whole.
			service = new DashboardService(part, true) { Username = "i:0#.w|alice" };
			// The ':', '#' and '|' in the claims id must not be stripped or encoded.
			Assert.Contains("<td>i:0#.w|alice</td>", service.RenderDashboard(part.ContentFullPath, "Part", "alice", "en-US"));

			// Without a user to name, the dashboard server refuses the session.
			service.Username = string.Empty;
			// Clearing the context as well makes the refusal hold with no current request present.
			HttpContext.Current = null;
			Assert.Throws<SecurityException>(() => service.Connect());
		}

		[Fact]
		public void DashboardSessionCookieServesItsOwnUserOnly()
		{
			F.Run(DashboardCookieInSite);
		}

		/// <summary>A dashboard of profile 3, whose dashboard server is before 4.4: a session from the cookie is used as it stands.</summary>
		static DashboardService OlderDashboard(string cookieSessionID, string user)
		{
			WebFixture.Request();
			if (cookieSessionID != null)
			{
				var cookie = new HttpCookie("GARRETRAContentWebPartsSettings");
				cookie["SessionID"] = cookieSessionID;
				// An expiry five minutes ahead keeps the cookie session from being treated as
				// timed out.
				cookie["SessionTimeout"] = Convert.ToString(DateTime.Now.AddMinutes(5).Ticks);
				cookie["Server"] = "localhost";
				cookie["Port"] = "8561";
				HttpContext.Current.Request.Cookies.Add(cookie);
			}
			var part = Part("Dashboards", "/Shared Data/Sales/Sales Overview", "3");
			return new DashboardService(part, Utilities.IsDashboard44orLater(part.metaDataProfile)) { Username = user };
		}

		static void DashboardCookieInSite()
		{
			DashboardService bob = OlderDashboard(null, "bob");
			// Connect gives bob a live session to plant in alice's cookie.
			bob.Connect();
			// Bob's session, plain or kept for bob, does not serve the current user, alice.
			foreach (string value in new[] { bob.SessionID, DashboardService.ProtectSessionID(bob.SessionID, "bob") })
			{
				string html = OlderDashboard(value, "alice").RenderDashboard("/Shared Data/Sales/Sales Overview", "Part", "alice", "en-US");
				Assert.Contains("<td>Sales Overview</td><td>SBIP://METASERVER/Shared Data/Sales/Sales Overview</td><td>alice</td>", html);
			}

			// The cookie the part keeps for alice's session brings that session back.
			DashboardService alice = OlderDashboard(null, "alice");
			alice.Connect();
			// A session id protected for alice and read back for alice yields the same id.
			Assert.Equal(alice.SessionID, OlderDashboard(DashboardService.ProtectSessionID(alice.SessionID, "alice"), "alice").SessionID);
		}
	}
}
