// Stand-in for the data types of the GARRETRA Visual Analytics transport client
// (GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport): the logon information, the responses
// and the report and folder metadata, with the members the web parts service reads.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport
{
	public class SPVATLogonInfo
	{
		public SPVATLogonInfo(string user, string password)
		{
			User = user;
			Password = password;
		}

		public string User { get; private set; }
		public string Password { get; private set; }
	}

	/// <summary>
	/// The answer to a request that changes or shares something. status is "Success", or
	/// "NoChange" when the favourites already were as asked; message says what happened.
	/// </summary>
	[DataContract]
	public class TransportResponse
	{
		[DataMember] public string sharedUrl;
		[DataMember] public string status;
		[DataMember] public string message;
	}

	public class FolderContentResponse
	{
		public List<ReportMetadata> Reports { get; set; }
		public List<FolderMetadata> FavoriteGroups { get; set; }
	}

	public class ReportListResponse
	{
		public List<ReportMetadata> History { get; set; }
	}

	public class ReportMetadata
	{
		public string Author { get; set; }
		public string Description { get; set; }
		public string DisplayName { get; set; }
		public DateTime LastModifiedDate { get; set; }
		public string LastModifiedBy { get; set; }
		public DateTime CreatedDate { get; set; }
		public string CreatedBy { get; set; }
		public List<string> Keywords { get; set; }
		public string ReportGuid { get; set; }
		public string ShareUrl { get; set; }
		public string ShortName { get; set; }
		/// <summary>The report's SBIP.</summary>
		public string StoregeLocation { get; set; }
		/// <summary>The SBIP to pass to GetThumbnail when the user has a thumbnail of it, else empty.</summary>
		public string Thumbnail { get; set; }
		public string Type { get; set; }
	}

	public class FolderMetadata
	{
		public string Created { get; set; }
		public string Description { get; set; }
		public string DisplayName { get; set; }
		public string FolderType { get; set; }
		public string Modified { get; set; }
		public string ShortName { get; set; }
		/// <summary>The favourite group's SBIP, which GetFavorites and AddToFavorites take.</summary>
		public string StoregeLocation { get; set; }
	}
}
