// Stand-in for the GARRETRA directory client's object model (GARRETRA.EC.Directory.Model): the
// metadata objects the broker returns, with only the members the web parts service reads. The
// objects are built by the metadata server stand-in (MetadataServer.cs) from the repository.
using System;
using System.Collections.Generic;

namespace GARRETRA.EC.Directory.Model
{
	public abstract class Base
	{
	}

	/// <summary>A list of metadata objects, as the broker hands them out.</summary>
	public class Collection : List<OMBase>
	{
	}

	public abstract class OMBase : Base
	{
		public class ResponsibleParty
		{
			public string Role { get; internal set; }
			public string DisplayName { get; internal set; }
		}

		public string DisplayName { get; internal set; }
		public string Description { get; internal set; }
		public DateTime LastModified { get; internal set; }
		public DateTime Created { get; internal set; }
		public List<ResponsibleParty> ResponsibleParties { get; } = new List<ResponsibleParty>();

		internal string ObjName;
		internal OMFolder Parent;
		internal List<string> Keywords;

		/// <summary>The path of the folder holding this object, e.g. "/a/b"; empty at the top.</summary>
		internal string FolderPath
		{
			get { return Parent == null || Parent.Parent == null ? string.Empty : Parent.FolderPath + "/" + Parent.ObjName; }
		}
	}

	public class OMFolder : OMBase
	{
		public enum eType { Folder, Hidden }

		public string Name { get { return ObjName; } }
		public eType Type { get; internal set; }
		public Collection OMFolders { get; } = new Collection();
		public Collection Dashboards { get; } = new Collection();
		public Collection Indicators { get; } = new Collection();
		public Collection StoredProcesses { get; } = new Collection();
		public Collection BIReports { get; } = new Collection();
	}

	public class Dashboard : OMBase
	{
	}

	public class Indicator : OMBase
	{
	}

	public class StoredProcess : OMBase
	{
	}

	public class BIReport : OMBase
	{
	}
}
