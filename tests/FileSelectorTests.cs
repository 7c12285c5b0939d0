/*
 * Tests the file selector dialog at three levels: the folder tree provider that turns service
 * folder listings into tree nodes, the rendered page with and without a file chosen beforehand,
 * and the page's node-populate handler when the service reports a missing folder. The provider and
 * handler checks run inside the site's domain after WebFixture.Request has set a request context.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using GARRETRA.WebParts.DataProvider;
using GARRETRA.WebParts.Layouts.ObroVik;
using GARRETRA.WebParts.ObroVikService;
using GARRETRA.WebParts.Utilities;
using Xunit;

namespace GARRETRA.Tests
{
	/// <summary>The file selector dialog: its tree nodes from the service, the current file, a service error.</summary>
	[Collection("Web")]
	public class FileSelectorTests
	{
		/// <summary>
		/// Dialog for profile 1 with locale 1033. Tests append a file parameter to open the tree at
		/// that file.
		/// </summary>
		const string Page = "/_Layouts/ObroVik/GARRETRAFileSelector.aspx?profileId=1&lcid=1033";
		readonly WebFixture F;

		public FileSelectorTests(WebFixture f)
		{
			F = f;
		}

		/// <summary>
		/// The provider's nodes carry their NodeInfo on ExtendedTreeNode. The cast throws for any
		/// plain TreeNode.
		/// </summary>
		static NodeInfo Info(TreeNode node)
		{
			return (NodeInfo)((ExtendedTreeNode)node).NodeInfo;
		}

		[Fact]
		public void ProviderGivesTheRootsFoldersThenAFoldersSubfoldersAndItems()
		{
			F.Run(ProviderInSite);
		}

		static void ProviderInSite()
		{
			WebFixture.Request();
			var provider = new FolderTreeProvider(new ProfileManager(HttpContext.Current).getProfile("1"));

			var root = provider.GetNodes("/");
			Assert.Equal(new[] { "Shared Data", "Products" }, root.Select(n => n.Text));
			// Folders are filled on demand and only expand when clicked. They cannot be chosen.
			Assert.All(root, n => Assert.True(Info(n).IsFolder && n.PopulateOnDemand && n.SelectAction == TreeNodeSelectAction.Expand));
			Assert.Equal("/Products", Info(root[1]).Path);

			// No indicator: only stored processes, reports and dashboards can be chosen.
			var sales = provider.GetNodes("/Shared Data/Sales");
			// Subfolders are listed before files.
			Assert.Equal(new[] { "Archive", "Sales Overview", "Revenue by Region", "Quarterly Summary" }, sales.Select(n => n.Text));
			NodeInfo revenue = Info(sales[2]);
			Assert.Equal(new object[] { "/Shared Data/Sales/Revenue by Region", false, FolderInfo.FileTypes.BirdReports, "Bob Baker" },
				new object[] { revenue.Path, revenue.IsFolder, revenue.FileType, revenue.Author });
			// Files are selectable nodes, unlike the folders above.
			Assert.Equal(TreeNodeSelectAction.Select, sales[2].SelectAction);
			Assert.Equal(FolderInfo.FileTypes.Dashboards, Info(sales[1]).FileType);
		}

		[Fact]
		public void PageOpensTheCurrentFilesFoldersAndHandsItBack()
		{
			// The chosen file's path, type label, a date, author and type name reach the page
			// script as one array. The date sits between the two checked fragments and is not
			// asserted.
			string html = F.Get(Page + "&file=" + Uri.EscapeDataString("/Shared Data/Sales/Revenue by Region"));
			Assert.Contains("var GARRETRA_selectResults = ['/Shared Data/Sales/Revenue by Region','Report','", html);
			Assert.Contains("','Bob Baker','BirdReports'];", html);
			Assert.Contains(">Quarterly Summary<", html);
			Assert.Contains(">Products<", html);

			// With no file parameter nothing is chosen, and folders below the root stay closed, so
			// their children are not rendered.
			html = F.Get(Page);
			Assert.Contains("var GARRETRA_selectResults = null;", html);
			Assert.DoesNotContain(">Sales<", html);
		}

		[Fact]
		public void PageShowsTheServiceErrorOfAMissingFolder()
		{
			F.Run(MissingFolderInSite);
		}

		static void MissingFolderInSite()
		{
			WebFixture.Request("profileId=1");
			var page = new GARRETRAFileSelector();
			var error = new Label { Visible = false };
			// The page is built without its markup, so the private ErrorLabel field is set by
			// reflection for the handler to write into.
			typeof(GARRETRAFileSelector).GetField("ErrorLabel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, error);
			var gone = new ExtendedTreeNode("Gone") { NodeInfo = new NodeInfo("/Shared Data/Gone", true, FolderInfo.FileTypes.None, DateTime.MinValue, "") };
			// Calls the private populate handler as the tree would for an on-demand folder, with
			// null as the sender.
			typeof(GARRETRAFileSelector).GetMethod("FileTree_TreeNodePopulate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, new TreeNodeEventArgs(gone) });

			Assert.True(error.Visible);
			// The label text is HTML-encoded, so the apostrophe of the service's not-found message
			// appears as &#39;.
			Assert.Contains("Gone&#39; was not found", error.Text);
			// After the error, no child nodes are added.
			Assert.Equal(0, gone.ChildNodes.Count);
		}
	}
}
