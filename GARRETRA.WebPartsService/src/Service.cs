using GARRETRA.EC.Directory;
using GARRETRA.EC.Directory.Metadata;
using GARRETRA.EC.Directory.Model;
using GARRETRA.EC.GARRETRAWebExtensions.VisualAnalyticsTransport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Text;


namespace GARRETRA.WebPartsService
{
	/// <summary>
	/// Implements IService. Every call opens its own directory connection or transport session and
	/// closes it before returning; errors go back through the errorMessage out parameter instead of
	/// being thrown, except in TestConnection.
	/// </summary>
	public class Service : IService
	{
		public const string Delim = "/";

		/// <summary>
		/// Picks the "modified by" name to show. A "modified by" role wins over "created by", and
		/// the owner is used only while neither has set a value.
		/// </summary>
		private void AddObjectToFileInfoList(OMBase item, List<FileInfo> list, FolderInfo.FileTypes ft)
		{
			string name = item.DisplayName;
			string mby = string.Empty;
			DateTime lm = item.LastModified;

			if (item.ResponsibleParties != null && item.ResponsibleParties.Count > 0)
			{
				string owner = null;
				foreach (var rp in item.ResponsibleParties)
				{
					switch (rp.Role.ToLower(CultureInfo.InvariantCulture))
					{
						case "modified by":
						{
							mby = rp.DisplayName;
							break;
						}
						case "created by":
						{
							if (string.IsNullOrEmpty(mby))
							{
                                mby = rp.DisplayName;
							}

							break;
						}

						case "owner":
						{
							owner = rp.DisplayName;
							break;
						}
					}
				}
				// When no "modified by" or "created by" role gave a name, mby takes the owner's
				// name, or null if no party was the owner.
				if (string.IsNullOrEmpty(mby))
				{
					mby = owner;
				}

			}
			list.Add(new FileInfo(name, mby, lm, ft));
		}

		/// <summary>
		/// Logs in with the caller's identity when User is empty, otherwise impersonates User
		/// through the trusted account. The returned service is owned by the caller and must be
		/// disposed.
		/// </summary>
		private DirectoryService Connect(ConnectionInfo info)
		{
			DirectoryService dirService = new DirectoryService();
			try
			{
				// always set the GARRETRA_IOM_PROXYLIST environment variable: the configured list,
				// or reset when none is configured, so a concurrent login never sees it cleared
				string proxyList = ConfigurationManager.AppSettings.Get("GARRETRA_IOM_PROXYLIST");
				if (!string.IsNullOrEmpty(proxyList))
				{
					System.Environment.SetEnvironmentVariable("GARRETRA_IOM_PROXYLIST", proxyList);
				}
				else
				{
					System.Environment.SetEnvironmentVariable("GARRETRA_IOM_PROXYLIST", "");
				}

				if (string.IsNullOrEmpty(info.User))
				{
					dirService.Login(
						info.Machine,
						info.Port.ToString(),
						info.TrustedUser,
						info.Password,
						"Negotiate", //auth
						"", //userID
						"Kerberos,NTLM"); //authPackages
				}
				else
				{
					dirService.LoginAs(
						info.User,
						info.Machine,
						info.Port.ToString(),
						info.TrustedUser,
						info.Password);
				}
			}
			catch (MetadataException ex)
			{
				// A MetadataException with an inner exception is rethrown as that inner
				// exception, one without it as itself; the unconnected service is disposed.
				dirService.Dispose();
				if (ex.InnerException != null)
				{
					throw ex.InnerException;
				}
				throw;
			}
			catch
			{
				dirService.Dispose();
				throw;
			}

			dirService.Clear();
			return dirService;
		}

		/// <summary>
		/// Turns a server message in GARRETRAMessage XML into "[severity] text" lines, one per
		/// message. Input that is not well-formed XML is returned unchanged.
		/// </summary>
		static string ExtractGARRETRAMessage(string msgXML)
		{
			// Create a UTF-8 encoding.
			UTF8Encoding utf8 = new UTF8Encoding();
			// encode the message XML with UTF8
			var byteMsgXML = utf8.GetBytes(msgXML);

			MemoryStream msgInStream = new MemoryStream(byteMsgXML);
			XPathDocument doc;      // to hold the message XML

			// create the XPath Document for the XSL transform
			try
			{
				XmlReaderSettings readerSettings = new XmlReaderSettings();
				// DTDs and external resolution are disabled because the message text comes from
				// outside this process.
				readerSettings.DtdProcessing = DtdProcessing.Prohibit;
				readerSettings.XmlResolver = null;
				doc = new XPathDocument(XmlReader.Create(msgInStream, readerSettings));
			}
			catch (XmlException)
			{   // return the non-XML message since it will not parse.  
				// Example: when GARRETRA OBJECT SERVER is not running
				return msgXML;
			}
			//Create the XSLT transform for the message
			string xsltNode = "<?xml version='1.0'?>" +
			"<xsl:stylesheet xmlns:xsl= \"http://www.w3.org/1999/XSL/Transform\" " +
			"version=\"1.0\">" +
			"<xsl:output method=\"text\"/>" +
			"<xsl:template match=\"GARRETRAMessage\">[<xsl:value-of select=\"@severity\"/>] " +
			"<xsl:value-of select=\".\"/><xsl:text>" + System.Environment.NewLine + "</xsl:text>" +
			"</xsl:template>" +
			"</xsl:stylesheet>";
			// encode the message with UTF8
			var byteXsltNode = utf8.GetBytes(xsltNode);

			string msg = string.Empty;
			// create an input stream for the transform
			MemoryStream xsltNodeInStream = new MemoryStream(byteXsltNode);
			// use a try/finally block to make sure resources are disposed of,
			// even in case of failures
			try
			{
				// create a string writer to receive the transform result string
				using (var sw = new StringWriter())
				{
					// create the input stream reader on the transform stream
					XmlReader xsltDocReader = new XmlTextReader(xsltNodeInStream);
					// create the new-style transform
					XslCompiledTransform xslTransform = new XslCompiledTransform();
					// create a resolver for the transform
					XmlResolver xmlSecResolver = new XmlUrlResolver();
					// load the transform
					// Note the following warning comes from the documentation for the overloaded method called below.
					// The Load method overloads that do not specify an XsltSettings parameter enable the
					// document() function by default. This can open up your stylesheet to attacks. 
					// If you are executing untrusted stylesheets, explicitly use a 
					// Load method overload and set the enableDocumentFunction
					// setting to false in the XsltSettings.
					xslTransform.Load(xsltDocReader, XsltSettings.Default, xmlSecResolver);
					// Transform the XPath document created from the message to the message string
					xslTransform.Transform(doc, null, sw);
					// Convert the string writer to a string for the return value
					msg = sw.ToString();
				}
			}
			finally
			{
				if (xsltNodeInStream != null)
				{
					// close the xslt test stream.
					xsltNodeInStream.Dispose();
				}
			}
			// remove trailing newlines from message to allow easy NET exception handling
			return msg.TrimEnd(System.Environment.NewLine.ToCharArray());
		}

		private string FolderNotFoundMessage(string path)
		{
			return string.Format("Folder '{0}' was not found.", path);
		}

		/// <summary>
		/// For the default, security and script error codes, a code key such as
		/// "GARRETRA.EC.Directory.Metadata.eErrorCode.E_Security" is returned for the client to
		/// format. Any other code passes the server message through.
		/// </summary>
		private string FormatErrorMessage(MetadataException ex)
		{
			return IsReformattedOnClient(ex.ErrorCode) ? string.Format("{0}.{1}", "GARRETRA.EC.Directory.Metadata.eErrorCode", ex.ErrorCode) : ex.Message;
		}

		private string contentFullPathToSBIP(string contentFullPath)
		{
			// see if sbip already exists
			string sbip = "SBIP://METASERVER";
			// The prefix check ignores case, and a path that already carries it keeps its own
			// casing and is not given a leading "/".
			if (contentFullPath.ToUpperInvariant().StartsWith(sbip))
			{
				sbip = string.Empty;
			}
			else
			{
				if (!contentFullPath.StartsWith(Service.Delim))
				{
					// if the path does not start with the '/' char, add one.
					contentFullPath = Service.Delim + contentFullPath;
				}
			}

			string suffix = string.Empty;
			if (contentFullPath.EndsWith("(Report.Bi)", StringComparison.InvariantCultureIgnoreCase))
			{
				// The "(Report.Bi)" suffix is dropped here so that the "(Report)" suffix below is
				// added in its place.
				contentFullPath = contentFullPath.Substring(0, contentFullPath.LastIndexOf("(Report.Bi)", StringComparison.InvariantCultureIgnoreCase));
			}

			if (contentFullPath.EndsWith("(StoredProcess)", StringComparison.InvariantCultureIgnoreCase))
			{
				suffix = string.Empty;
			}
			else if (!contentFullPath.EndsWith("(Report)", StringComparison.InvariantCultureIgnoreCase))
			{
				suffix = "(Report)";
			}

			return string.Format("{0}{1}{2}", sbip, contentFullPath, suffix);
		}

		/// <summary>
		/// Converts a SBIP Uri to a ECD full path.  SBIP == GARRETRA BI Web Protocol
		/// </summary>
		/// <param name="contentFullPath">The full path of the content in SBIP or ECD format.</param>
		/// <param name="ft">The contents's type.</param>
		/// <returns>The ECD format full path of the Content</returns>
		private string getEcdFullPath(string contentFullPath, FolderInfo.FileTypes ft)
		{
			if (contentFullPath.ToUpperInvariant().StartsWith("SBIP://METASERVER"))
			{
				contentFullPath = contentFullPath.Substring("SBIP://METASERVER".Length);
			}
			int pos;

			switch (ft)
			{
				case FolderInfo.FileTypes.StoredProcesses:
					{
						if (!contentFullPath.EndsWith("(StoredProcess)", StringComparison.InvariantCultureIgnoreCase))
						{
							contentFullPath += "(StoredProcess)";
						}
						break;
					}
				case FolderInfo.FileTypes.BirdReports:
					{
						//check for presents of (Report) suffix and remove it 
						if (contentFullPath.EndsWith("(Report)", StringComparison.InvariantCultureIgnoreCase))
						{
							pos = contentFullPath.LastIndexOf("(Report)", StringComparison.InvariantCultureIgnoreCase);
							contentFullPath = contentFullPath.Substring(0, pos);
						}

						if (!contentFullPath.EndsWith("(Report.bi)", StringComparison.InvariantCultureIgnoreCase))
						{
							contentFullPath += "(Report.bi)";
						}

						break;
					}
				default:
					{
						throw new ArgumentException("Invalid File Type");
					}

			}
			return contentFullPath;
		}

		/// <summary>
		/// Gets the root folders in ECD.
		/// </summary>
		/// <param name="directoryService">The directory service.</param>
		/// <returns>The list of root folders.</returns>
		private List<OMFolder> GetRootFolders(DirectoryService directoryService)
		{
			List<OMFolder> list = new List<OMFolder>();
			GARRETRA.EC.Directory.Model.Collection results;

			results = directoryService.Broker.Root.OMFolders;

			foreach (GARRETRA.EC.Directory.Model.OMBase item in results)
			{
				if (item is OMFolder)
				{
					list.Add((OMFolder)item);
				}

			}
			return list;
		}

		/// <summary>
		/// Determines whether [is reformatted on client] [the specified error code].
		/// </summary>
		/// <param name="errorCode">The error code.</param>
		/// <returns></returns>
		private bool IsReformattedOnClient(GARRETRA.EC.Directory.Metadata.eErrorCode errorCode)
		{
			return errorCode == eErrorCode.E_Default
				|| errorCode == eErrorCode.E_Security
				|| errorCode == eErrorCode.E_Script;
		}

		private string StoredProcessNotFoundMessage(string path)
		{
			return string.Format("Stored Process '{0}' was not found.", path);
		}

		/// <summary>
		/// Opens a transport session: it looks up the transport and logon manager URIs (minimum
		/// version "6.4"), gets a one-time password, and logs in with it. It returns null with
		/// errorMessage set when any step fails. The caller must call Logout on the proxy.
		/// </summary>
		private TransportServiceProxy getTransportProxy(out string errorMessage, ConnectionInfo connectionInfo)
		{
			TransportServiceProxy proxy = null;
			errorMessage = string.Empty;

			string componentVersion = "6.4";
			string transportservice = GetSoftwareComponentURIMinVer(out errorMessage, connectionInfo, "VisualAnalyticsTransportService", componentVersion);
			if (string.IsNullOrEmpty(errorMessage))
			{
				if (string.IsNullOrEmpty(transportservice))
				{
					errorMessage = "VA Transport URI not found";
				}
				else
				{

					// This reuses errorMessage; the "not found" text is used only when the lookup
					// itself reported no error.
					string logonmanager = GetSoftwareComponentURIMinVer(out errorMessage, connectionInfo, "LogonManager", componentVersion);
					if (string.IsNullOrEmpty(logonmanager))
					{
						if (string.IsNullOrEmpty(errorMessage))
						{
							errorMessage = "Logon manager URI not found";
						}
					}
					else
					{
						// The one-time password is requested on a copy, because GetOneTimePassword
						// changes User and Password through its ref parameter. The copy then
						// carries the credentials for the session.
						ConnectionInfo ci = new ConnectionInfo();
						ci.Machine = connectionInfo.Machine;
						ci.Port = connectionInfo.Port;
						ci.TrustedUser = connectionInfo.TrustedUser;
						ci.Password = connectionInfo.Password;
						ci.User = connectionInfo.User;

						string pwd = GetOneTimePassword(out errorMessage, ref ci);
						if (string.IsNullOrEmpty(errorMessage))
						{
							SPVATLogonInfo logonInfo = new SPVATLogonInfo(ci.User, ci.Password);
							proxy = TransportServiceProxy.CreateSession(transportservice, logonInfo, logonmanager);
						}
					}
				}
			}

			return proxy;
		}

		#region IService Members

		/// <summary>
		/// Returns false with an empty errorMessage when the object is simply absent. The path must
		/// start with "/", and the type filter adds a type suffix before the lookup.
		/// </summary>
		public bool ConfirmObjectExists(out string errorMessage, ConnectionInfo connectionInfo, string fullPath, FolderInfo.FileTypes type)
		{
			errorMessage = string.Empty;
			bool exists = false;
			Base item;
			DirectoryService service;
			try
			{
				fullPath = fullPath.Trim();
				if (string.IsNullOrEmpty(fullPath) || !fullPath.StartsWith(Delim))
				{
					throw new FormatException(FolderNotFoundMessage(fullPath));
				}

				//Add the appropriate ECD suffix based upon desired type
				switch (type)
				{
					// if the path includes a response type, then it will
					// return only that response type.
					case FolderInfo.FileTypes.Dashboards:
						{
							fullPath += "(Dashboard)";
							break;
						}
					case FolderInfo.FileTypes.Indicators:
						{
							fullPath += "(Indicator)";
							break;
						}
					case FolderInfo.FileTypes.StoredProcesses:
						{
							fullPath += "(StoredProcess)";
							break;
						}
					case FolderInfo.FileTypes.BirdReports:
						{
							fullPath += "(Report.bi)";
							break;
						}
					default:
						{
							// if the Url does not include a response type, 
							// the return results with all response types.
							// add nothing to the path
							break;
						}
				}

				using (service = Connect(connectionInfo))
				{
					item = null;
					item = service.Broker.GetObject(fullPath);

					if (item != null)
					{
						exists = true;
					}
				}
			}
			catch (MetadataException ex)
			{
				errorMessage = FormatErrorMessage(ex);
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}
			return exists;
		}

		public FolderInfo GetFolderInfo(out string errorMessage, ConnectionInfo connectionInfo, string path, FolderInfo.FileTypes filter)
		{
			errorMessage = string.Empty;
			var subfolders = new List<string>();
			var files = new List<FileInfo>();
			try
			{
				path = path.Trim();
				if (string.IsNullOrEmpty(path) || !path.StartsWith(Delim))
				{
					throw new FormatException(FolderNotFoundMessage(path));
				}

				using (DirectoryService svc = Connect(connectionInfo))
				{
					// The root "/" lists only non-hidden top-level folders, and no files.
					if (path.Equals(Delim))
					{
						foreach (OMFolder f in GetRootFolders(svc))
						{
							if (f.Type != OMFolder.eType.Hidden)
							{
								subfolders.Add(f.Name);
							}
						}
					}
					else
					{
						OMFolder omFolder = null;
						try
						{
							omFolder = svc.Broker.GetObject(path + "(Folder)") as OMFolder;
						}
						catch {}

						if (omFolder == null)
						{
							throw new FormatException(FolderNotFoundMessage(path));
						}

						foreach (OMFolder omSubFolder in omFolder.OMFolders)
						{
							subfolders.Add(omSubFolder.DisplayName);
						}

						// filter is a set of flags, so several file types can be listed in one
						// call.
						if ((filter & FolderInfo.FileTypes.Dashboards) != 0)
						{
							foreach (Dashboard item in omFolder.Dashboards)
							{
								AddObjectToFileInfoList(item, files, FolderInfo.FileTypes.Dashboards);
							}
						}

						if ((filter & FolderInfo.FileTypes.Indicators) != 0)
						{
							foreach (Indicator item in omFolder.Indicators)
							{
								AddObjectToFileInfoList(item, files, FolderInfo.FileTypes.Indicators);
							}
						}

						if ((filter & FolderInfo.FileTypes.StoredProcesses) != 0)
						{
							foreach (StoredProcess item in omFolder.StoredProcesses)
							{
								AddObjectToFileInfoList(item, files, FolderInfo.FileTypes.StoredProcesses);
							}
						}

						if ((filter & FolderInfo.FileTypes.BirdReports) != 0)
						{
							foreach (BIReport item in omFolder.BIReports)
							{
								AddObjectToFileInfoList(item, files, FolderInfo.FileTypes.BirdReports);
							}
						}
					}
				}
			}
			catch (MetadataException ex)
			{
				errorMessage = FormatErrorMessage(ex);
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			// A FolderInfo is always returned, even on error, holding whatever was collected
			// before the failure.
			return new FolderInfo(subfolders, files);
		}

		public ContentInfo GetContentInfo(out string errorMessage, ConnectionInfo connectionInfo, string contentFullPath, FolderInfo.FileTypes fileType)
		{
			ContentInfo info = null;
			errorMessage = string.Empty;

			try
			{
				using (DirectoryService svc = Connect(connectionInfo))
				{
					string ecdPath = getEcdFullPath(contentFullPath, fileType);
					OMBase result = svc.Broker.GetObject(ecdPath) as OMBase;
					if (result != null)
					{
						info = new ContentInfo(result);
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}
			return info;
		}

		/// <summary>
		/// Clears User so that Connect logs in as the trusted identity, then asks for a one-time
		/// password for the original user. On success the ref argument holds the token's user and
		/// password. On failure the caller's User stays cleared.
		/// </summary>
		public string GetOneTimePassword(out string errorMessage, ref ConnectionInfo connectionInfo)
		{
			errorMessage = string.Empty;
			try
			{
				string u = connectionInfo.User;
				connectionInfo.User = string.Empty;
				using (DirectoryService svc = Connect(connectionInfo))
				{
					AuthToken token = svc.Broker.AuthenticationManager.GetOTP(u);

					connectionInfo.User = token.User;
					connectionInfo.Password = token.Password;

					return token.Password;
				}
			}
			catch (Exception ex)
			{
				string msg = ex.Message;
				// The innermost exception message is used, because it carries the server's
				// GARRETRAMessage XML.
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
					msg = ex.Message;
				}
				errorMessage = ExtractGARRETRAMessage(msg);
				return string.Empty;
			}
		}

		public bool ShowThumbnails(out string errorMessage, ConnectionInfo connectionInfo)
		{
			errorMessage = string.Empty;
			bool show = false;
			try
			{
				using (DirectoryService svc = Connect(connectionInfo))
				{
					string supportThumbnails = svc.Broker.OMSProvider.GetVAConfigurationProperty("va.supportSharedThumbnails");
					// Convert.ToBoolean throws on text other than "true" or "false"; that failure
					// is reported through errorMessage and show stays false.
					show = Convert.ToBoolean(supportThumbnails);
				}
			}
			catch (Exception ex)
			{
				var msg = ex.Message;
				while (ex.InnerException != null)
				{
					ex = ex.InnerException;
					msg = ex.Message;
				}
				errorMessage = ExtractGARRETRAMessage(msg);
			}

			return show;

		}

		public string GetSoftwareComponentURI(out string errorMessage, ConnectionInfo connectionInfo, string component)
		{
			string url = string.Empty;
			errorMessage = string.Empty;
			try
			{
				using (DirectoryService svc = Connect(connectionInfo))
				{
					Uri u = svc.Broker.OMSProvider.GetSoftwareComponentURI(component);
					if (u != null)
					{
						url = u.AbsoluteUri;
					}
					else
					{
						errorMessage = "Unable to find " + component;
					}
				}
			}
			catch (MetadataException ex)
			{
				if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
				{
					if (ex.InnerException.Message.Contains("Class not registered"))
					{
                        errorMessage = "Confirm that GARRETRA Integration Technologies Client is correctly installed on the ObroVikService machine.";
					}
					else
					{
						errorMessage = ex.InnerException.Message;
					}
				}
				else
				{
					errorMessage = FormatErrorMessage(ex);
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return url;
		}

		/// <summary>
		/// Picks a component URL. The last entry whose version is at or above minVer wins. When no
		/// versioned entry qualifies, an unversioned entry is used: the first one, or a later one
		/// whose Name sorts higher. Versions are compared by CompareVersions, so "10.0" is above "6.4".
		/// </summary>
		private string GetSoftwareComponentUriWithLatestVersion(ReadOnlyCollection<Dictionary<string, string>> comps, string minVer)
		{
            string url = null;
            string latestVer = minVer;
			string latestName = null;

			foreach (var item in comps)
			{
				if (string.IsNullOrEmpty(item["SoftwareVersion"]) && url == null)
				{
					url = item["URL"];
				}
				else if (string.IsNullOrEmpty(item["SoftwareVersion"]))
				{
					var name = item["Name"];
					if (name.CompareTo(latestName) > 0)
					{
						latestName = name;
						url = item["URL"];
					}
				}
				else
				{
					var ver = item["SoftwareVersion"];
					if (CompareVersions(ver, latestVer) >= 0)
					{
						url = item["URL"];
						latestVer = ver;
					}
				}
			}

			return url;
		}

		/// <summary>
		/// Compares two versions number by number ("10.0" is above "6.4"); a value that is not a
		/// version, such as an empty minimum, is compared as a string.
		/// </summary>
		private static int CompareVersions(string ver, string other)
		{
			Version v, o;
			return Version.TryParse(ver, out v) && Version.TryParse(other, out o) ? v.CompareTo(o) : ver.CompareTo(other);
		}

		/// <summary>
		/// Uses the same selection as GetSoftwareComponentUriWithLatestVersion but returns Name
		/// instead of URL. componentName starts as an empty string, not null, so the first
		/// unversioned entry takes the name-comparison branch.
		/// </summary>
		public string GetSoftwareComponentName(out string errorMessage, ConnectionInfo connectionInfo, string directive, string minver)
		{
			errorMessage = string.Empty;
			string componentName = string.Empty;
			string minVersion = minver;
			string latestName = null;
			try
			{
				using (DirectoryService svc = Connect(connectionInfo))
				{
					ReadOnlyCollection<Dictionary<string, string>> comps = svc.Broker.OMSProvider.WebApplicationInformation(directive);
					if (comps != null && comps.Count > 0)
					{
						foreach (var item in comps)
						{
							if (string.IsNullOrEmpty(item["SoftwareVersion"]) && componentName == null)
							{
								componentName = item["Name"];
							}
							else if (string.IsNullOrEmpty(item["SoftwareVersion"]))
							{
								var name = item["Name"];
								if (name.CompareTo(latestName) > 0)
								{
									latestName = name;
									componentName = item["Name"];
								}
							}
							else
							{
								var ver = item["SoftwareVersion"];
								if (CompareVersions(ver, minVersion) >= 0)
								{
									componentName = item["Name"];
									minVersion = ver;
								}
							}
						}
					}
					else
					{
						// This is a resource key, not readable text.
						errorMessage = "GARRETRA_WebPartsService_Service_SoftwareComponentNotFound";
					}
				}
			}

			catch (MetadataException ex)
			{
				if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
				{
					if (ex.InnerException.Message.Contains("Class not registered"))
					{
						errorMessage = "Confirm that GARRETRA Integration Technologies Client is correctly installed on the ObroVikService machine.";
					}
					else
					{
						errorMessage = ex.InnerException.Message;
					}
				}
				else
				{
					errorMessage = FormatErrorMessage(ex);
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return componentName;
		}

		public string GetSoftwareComponentURIMinVer(out string errorMessage, ConnectionInfo connectionInfo, string directive, string minVer)
		{
			errorMessage = string.Empty;
			string uri = string.Empty;
			try
			{
				using (DirectoryService svc = Connect(connectionInfo))
				{
					ReadOnlyCollection<Dictionary<string, string>> info = svc.Broker.OMSProvider.WebApplicationInformation(directive);
					if (info != null && info.Count > 0)
					{
						uri = GetSoftwareComponentUriWithLatestVersion(info, minVer);
					}
				}
			}
			catch (MetadataException ex)
			{
				if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
				{
					if (ex.InnerException.Message.Contains("Class not registered"))
					{
						errorMessage = "Confirm that GARRETRA Integration Technologies Client is correctly installed on the ObroVikService machine.";
					}
					else
					{
						errorMessage = ex.InnerException.Message;
					}
				}
				else
				{
					errorMessage = FormatErrorMessage(ex);
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return uri;
		}

		/// <summary>
		/// Splits a path into its segments. Empty, null or "/" gives an empty array, and one
		/// leading and one trailing "/" are dropped. For example, "/a/b/" gives ["a","b"], and
		/// "a//b" gives ["a","","b"].
		/// </summary>
		public string[] ParsePath(out string errorMessage, string path)
		{
			string[] parsed = null;
			errorMessage = string.Empty;

			try
			{
				path = path ?? string.Empty;
				path = path.Trim();
				if (string.IsNullOrEmpty(path) || path.Equals(Delim))
				{
					parsed = new string[] { };
				}
				else
				{
					if (path.EndsWith(Delim))
					{
						path = path.Substring(0, path.Length - 1);
					}

					if (path.StartsWith(Delim))
					{
						path = path.Substring(1);
					}

					parsed = path.Split(Delim.ToCharArray());
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return parsed;
		}

		/// <summary>
		/// Connection failures are thrown to the caller instead of being reported; true means the
		/// login succeeded.
		/// </summary>
		public bool TestConnection(ConnectionInfo info)
		{
			using (Connect(info))
			{
			}

			return true;
		}

		public string GetSharedUrl(out string errorMessage, ConnectionInfo connectionInfo, string contentFullPath)
		{
			string sharedUrl = null;
			errorMessage = string.Empty;

			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{

						string sbip = contentFullPathToSBIP(contentFullPath);
						TransportResponse response = proxy.GetSharedURL(sbip);

						sharedUrl = response.sharedUrl;

					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return sharedUrl;
		}

		public IList<KeyValuePair<string, bool>> IsFavorite(out string errorMessage, ConnectionInfo connectionInfo, IList<string> ReportList)
		{
			List<KeyValuePair<string, bool>> kvp = new List<KeyValuePair<string, bool>>(ReportList.Count);
			errorMessage = string.Empty;

			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{
						// The list is copied so the transport call receives a concrete
						// List<string>.
						List<string> contentSbipList = new List<string>(ReportList);

						kvp = proxy.IsFavorite(contentSbipList);
					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return kvp;
		}

		public VAFavoriteInfo GetFavorites(out string errorMessage, ConnectionInfo connectionInfo, string folderSBIP)
		{
			FolderContentResponse response = null;
			errorMessage = string.Empty;

			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{
						response = proxy.GetFavorites(folderSBIP);

					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return new VAFavoriteInfo(response);
		}

		public TransportResponse AddToFavorites(out string errorMessage, ConnectionInfo connectionInfo, string favoriteSBIP, string favFolderSBIP = null)
		{
			TransportResponse response = null;
			errorMessage = string.Empty;
			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{
						response = proxy.AddToFavorites(favoriteSBIP, favFolderSBIP);
					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return response;
		}

		public TransportResponse RemoveFromFavorites(out string errorMessage, ConnectionInfo connectionInfo, string favoriteSBIP, string favFolderSBIP = null)
		{
			TransportResponse response = null;
			errorMessage = string.Empty;
			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{
						response = proxy.RemoveFromFavorites(favoriteSBIP, favFolderSBIP);
					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return response;
		}

		public IList<VAReportInfo> GetHistory(out string errorMessage, ConnectionInfo connectionInfo)
		{
			ReportListResponse response = null;
			errorMessage = string.Empty;
			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{
						response = proxy.GetHistory();
					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			List<VAReportInfo> hist = new List<VAReportInfo>();
			if (response != null && response.History != null)
			{
				foreach (var item in response.History)
				{
					hist.Add(new VAReportInfo(item));
				}
			}

			return hist;
		}

		/// <summary>
		/// This method has no errorMessage parameter, so on any failure it returns null and the
		/// error text is discarded.
		/// </summary>
		public Stream GetThumbnail(ConnectionInfo connectionInfo, string sbip)
		{
			Stream stream = null;

			string errorMessage = string.Empty;
			try
			{
				TransportServiceProxy proxy = getTransportProxy(out errorMessage, connectionInfo);
				if (proxy != null)
				{
					try
					{
						stream = proxy.GetThumbnail(sbip);
					}
					finally
					{
						proxy.Logout();
					}
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
			}

			return stream;
		}

		#endregion

	}
}
