/*
 * Exercises the Central web part control inside the example site's application domain: the
 * favorites and recent lists it builds, moving into a favorites group and back through its
 * breadcrumb trail, and the image page that serves the thumbnails the control cached. The
 * in-domain checks are static methods run through WebFixture.Run, and each first sets
 * HttpContext.Current with WebFixture.Request. The image requests depend on FavoritesInSite having
 * run first in the same test, so that the cache key they name is filled.
 */
using System;
using System.Linq;
using System.Web;
using GARRETRA.WebParts.GARRETRACentralWebPart;
using Xunit;

namespace GARRETRA.Tests
{
	/// <summary>The Central web part's items and its image page, in the example site.</summary>
	[Collection("Web")]
	public class CentralTests
	{
		/// <summary>
		/// Relative URL of the image page. An item with a cached thumbnail gets this URL plus a
		/// cachedKey and an imgIndex query as its ThumbnailPath.
		/// </summary>
		const string Images = "/_Layouts/ObroVik/GARRETRACentralImageGeneration.aspx";
		readonly WebFixture F;

		public CentralTests(WebFixture f)
		{
			F = f;
		}

		/// <summary>
		/// Builds a list-view part for profile 1. The favorites flag chooses between the favorites
		/// list and the recent list. The part's ID appears in the cache keys asserted below.
		/// </summary>
		static GARRETRACentralWebPart Part(bool favorites)
		{
			return new GARRETRACentralWebPart { ID = "Central", ProfileID = "1", IsFavorites = favorites, IsListView = true };
		}

		[Fact]
		public void FavoritesTopAndGroupAndTheirImages()
		{
			// Runs before the image requests so that the control has filled the cache the image
			// page reads.
			F.Run(FavoritesInSite);

			// The image page serves the items the control cached.
			byte[] png = F.GetBytes(Images + "?cachedKey=GARRETRAFavoriteData_alice_Central_&imgIndex=1");
			// A PNG starts with 0x89 'P' 'N' 'G' and ends with the IEND chunk type followed by its
			// 4-byte CRC, so the type starts at Length - 8.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
			Assert.Equal("IEND", System.Text.Encoding.ASCII.GetString(png, png.Length - 8, 4));
			// An index past the cached items, or a key nothing cached, gives an empty body instead
			// of an error page.
			Assert.Empty(F.GetBytes(Images + "?cachedKey=GARRETRAFavoriteData_alice_Central_&imgIndex=9"));
			Assert.Empty(F.GetBytes(Images + "?cachedKey=unknown&imgIndex=0"));
		}

		/// <summary>
		/// Static because it crosses into the site's domain as a CrossAppDomainDelegate.
		/// </summary>
		static void FavoritesInSite()
		{
			WebFixture.Request();
			var part = Part(true);
			var top = new GARRETRACentralWebPartControl(part).Items;
			// Groups first; other tests may add a favourite after these.
			Assert.Equal(new[] { "Archive Picks", "Revenue by Region", "Inventory Levels" }, top.Take(3).Select(i => i.ContentTitle));
			// The group comes first, shown with the folder thumbnail and a count of its contents
			// instead of an image from the cache.
			GARRETRAContentItemInfo group = top[0];
			Assert.True(group.IsContentFolder);
			Assert.Equal("1 item, 0 folders", group.FolderContentsCountString);
			Assert.Equal("http://127.0.0.1/_Layouts/Images/ObroVik/FavoritesFolderThumbnail.png", group.ThumbnailPath);
			Assert.True(top[1].IsFavorite);
			// Here imgIndex is 1, the item's position in the top list.
			Assert.Equal(Images + "?cachedKey=GARRETRAFavoriteData_alice_Central_&imgIndex=1", top[1].ThumbnailPath);
			Assert.Equal("http://127.0.0.1:8732/VisualAnalyticsViewer/?reportPath=%2fShared+Data%2fSales&reportName=Revenue+by+Region", top[1].ViewerUrl);

			// Opening the group puts its SBIP on the part's trail, so a new control built on the
			// same part lists only that group's contents.
			GARRETRACentralWebPartControl.OpenFolder(part, group.SBIP);
			Assert.Equal(new[] { group.SBIP }, part.favoritesBreadCrumbTrail);
			Assert.Equal("Archive Picks", GARRETRACentralWebPartControl.FolderTitle(group.SBIP));
			GARRETRAContentItemInfo archived = new GARRETRACentralWebPartControl(part).Items.Single();
			Assert.Equal("Revenue 2018", archived.ContentTitle);
			// Inside a group the cache key gains the group's SBIP, URL-encoded, and imgIndex
			// starts again at 0.
			Assert.Equal(Images + "?cachedKey=" + HttpUtility.UrlEncode("GARRETRAFavoriteData_alice_Central_" + group.SBIP) + "&imgIndex=0", archived.ThumbnailPath);
			// Opening breadcrumb 0 returns to the top level and empties the trail.
			GARRETRACentralWebPartControl.OpenBreadCrumb(part, 0);
			Assert.Empty(part.favoritesBreadCrumbTrail);

		}

		[Fact]
		public void RecentReports()
		{
			F.Run(RecentInSite);
		}

		static void RecentInSite()
		{
			WebFixture.Request();
			var items = new GARRETRACentralWebPartControl(Part(false)).Items;
			Assert.Equal(new[] { "Quarterly Summary", "Revenue by Region" }, items.Select(i => i.ContentTitle));
			// No thumbnail of the first: its type image.
			Assert.Equal("http://127.0.0.1/_Layouts/Images/ObroVik/GARRETRAReport2g.png", items[0].ThumbnailPath);
			Assert.True(items[1].IsFavorite);
			// Recent items are cached under their own key prefix. An item that is also a favorite
			// is still flagged as one.
			Assert.Equal(Images + "?cachedKey=GARRETRARecentData_alice_Central_&imgIndex=1", items[1].ThumbnailPath);
		}

		[Fact]
		public void ExamplePageShowsTheFavoritesTiles()
		{
			// Goes through the full page pipeline. The page's part has the ID CentralPart, so its
			// cache key differs from the one the in-domain tests use, and the '&' of the image URL
			// shows up HTML-encoded.
			string html = F.Get("/Default.aspx");
			Assert.Contains("<div class=\"garretraCentralTile\">", html);
			Assert.Contains("src=\"http://127.0.0.1/_Layouts/Images/ObroVik/FavoritesFolderThumbnail.png\" alt=\"\" />Archive Picks</a>", html);
			Assert.Contains("src=\"" + Images + "?cachedKey=GARRETRAFavoriteData_alice_CentralPart_&amp;imgIndex=1\" alt=\"\" />Revenue by Region</a>", html);
			Assert.Contains("title=\"Remove from favorites\" src=\"http://127.0.0.1/_Layouts/Images/ObroVik/Favorite.png\"", html);
		}
	}
}
