// Stand-in for the GARRETRA directory client's metadata layer (GARRETRA.EC.Directory.Metadata): the
// error type and codes it throws, and the broker of a logged-in connection with its providers. Only
// the members the web parts service calls; every answer comes from the metadata server stand-in.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using GARRETRA.EC.Directory.Model;

namespace GARRETRA.EC.Directory.Metadata
{
	public enum eErrorCode { E_Default, E_Security, E_Script, E_Connection }

	/// <summary>
	/// The inner exception carries the server's own text: a &lt;GARRETRAMessage severity=...&gt;
	/// document, or plain text when the server could not be reached.
	/// </summary>
	public class MetadataException : Exception
	{
		public MetadataException(eErrorCode errorCode, string message, Exception innerException)
			: base(message, innerException)
		{
			ErrorCode = errorCode;
		}

		public eErrorCode ErrorCode { get; private set; }

		internal static MetadataException FromServer(eErrorCode errorCode, string text)
		{
			string xml = string.Format("<GARRETRAMessage severity=\"Error\">{0}</GARRETRAMessage>", SecurityElement.Escape(text));
			return new MetadataException(errorCode, text, new Exception(xml));
		}
	}

	/// <summary>The broker of one logged-in connection.</summary>
	public class MetadataBroker
	{
		internal MetadataBroker(RepositoryUser user)
		{
			OMSProvider = new OMSProvider();
			AuthenticationManager = new AuthenticationManager(user);
		}

		public OMFolder Root { get { return MetadataServer.Root; } }
		public OMSProvider OMSProvider { get; private set; }
		public AuthenticationManager AuthenticationManager { get; private set; }

		/// <summary>
		/// "/a/b/Name(Type)" or its SBIP form; null when no such object exists. The directory names a
		/// report "(Report.bi)"; "(Report)" is its SBIP form only.
		/// </summary>
		public Base GetObject(string path)
		{
			if (!path.StartsWith(MetadataServer.SbipPrefix, StringComparison.OrdinalIgnoreCase) && path.EndsWith("(Report)", StringComparison.OrdinalIgnoreCase))
				return null;
			return MetadataServer.Resolve(path);
		}
	}

	public class OMSProvider
	{
		/// <summary>The software components registered under directive, each as Name, SoftwareVersion and URL.</summary>
		public ReadOnlyCollection<Dictionary<string, string>> WebApplicationInformation(string directive)
		{
			return MetadataServer.Components
				.Where(c => string.Equals(c["Directive"], directive, StringComparison.OrdinalIgnoreCase))
				.Select(c => new Dictionary<string, string> { { "Name", c["Name"] }, { "SoftwareVersion", c["SoftwareVersion"] }, { "URL", c["URL"] } })
				.ToList().AsReadOnly();
		}

		public Uri GetSoftwareComponentURI(string name)
		{
			var c = MetadataServer.Components.FirstOrDefault(x => string.Equals(x["Name"], name, StringComparison.OrdinalIgnoreCase));
			return c == null ? null : new Uri(c["URL"]);
		}

		/// <summary>null when the property is not set.</summary>
		public string GetVAConfigurationProperty(string name)
		{
			string value;
			return MetadataServer.VAProperties.TryGetValue(name, out value) ? value : null;
		}
	}

	public class AuthenticationManager
	{
		readonly RepositoryUser _user;

		internal AuthenticationManager(RepositoryUser user)
		{
			_user = user;
		}

		/// <summary>A one-time password for user (the logged-in user when empty), good for one VA transport logon.</summary>
		public AuthToken GetOTP(string user)
		{
			RepositoryUser u = _user;
			if (!string.IsNullOrEmpty(user) && !MetadataServer.Users.TryGetValue(user, out u))
				throw MetadataException.FromServer(eErrorCode.E_Security, string.Format("User '{0}' is not known to the metadata server.", user));
			return new AuthToken(u.Name, MetadataServer.IssueOtp(u.Name));
		}
	}
}
