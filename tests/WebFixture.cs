using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using GARRETRA.WebParts.Utilities;
using Xunit;

// The fixtures open WCF hosts and HTTP listeners in this process, which Mono does not allow at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARRETRA.Tests
{
	/// <summary>
	/// The example site as the start script lays it out (bin, web.config, the page, /_Layouts, /_ControlTemplates),
	/// hosted in an ASP.NET application domain of this process, with the service hosted as examples/ServiceHost
	/// hosts it and the BI web applications stand-in at the sample repository's address. The profile list carries
	/// this run's service URL, and a profile "3" of a server before Visual Analytics 6.2 (OlderServer/), whose
	/// service host runs in a process of its own with that server's repository.
	/// </summary>
	public sealed class WebFixture : IDisposable
	{
		public readonly string ServiceUrl;
		readonly System.ServiceModel.ServiceHost _host;
		readonly TcpListener _biWebApps;
		readonly WebHost _web;
		readonly string _site;
		readonly Process _olderServer;

		static string FreeServiceUrl()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port + "/GARRETRAWebPartsService";
			l.Stop();
			return url;
		}

		public WebFixture()
		{
			ServiceUrl = FreeServiceUrl();
			_host = GARRETRA.Examples.Program.Open(ServiceUrl);
			// Once the BI web applications stand-in uses Mono's System.Web in this domain, System.Web's configuration
			// system takes the domain's place, without its appSettings: the service loads its repository before that.
			new GARRETRA.WebPartsService.Service().TestConnection(new GARRETRA.WebPartsService.ConnectionInfo { Machine = "localhost", Port = 8561, User = "alice", TrustedUser = "garretratrust", Password = "trustpw" });
			_biWebApps = GARRETRA.Stubs.BIWebApps.Program.Start("http://127.0.0.1:8732/");

			string root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "GARRETRA.sln")))
			{
				root = Path.GetDirectoryName(root.TrimEnd('/'));
			}
			string example = Path.Combine(root, "examples/SharePointSite");
			_site = Path.Combine(Path.GetTempPath(), "garretra-tests-" + Guid.NewGuid().ToString("N"));
			string bin = AppDomain.CurrentDomain.BaseDirectory, older = Path.Combine(_site, "OlderServer"), olderUrl = FreeServiceUrl();
			Copy(Path.Combine(bin, "OlderServer"), older);
			foreach (string file in new[] { "ServiceHost.exe", "GARRETRA.WebPartsService.dll", "GARRETRA.Stubs.dll" })
			{
				File.Copy(Path.Combine(bin, file), Path.Combine(older, file));
			}
			File.WriteAllText(Path.Combine(older, "ServiceHost.exe.config"), File.ReadAllText(Path.Combine(bin, "ServiceHost.exe.config"))
				.Replace("http://127.0.0.1:8731/GARRETRAWebPartsService", olderUrl).Replace("SampleRepository/", string.Empty));
			_olderServer = Process.Start(new ProcessStartInfo("mono", "ServiceHost.exe") { WorkingDirectory = older, UseShellExecute = false, RedirectStandardOutput = true });
			_olderServer.StandardOutput.ReadLine();		// "... listening on ..."
			Copy(example, _site);
			Copy(Path.Combine(root, "GARRETRA.WebParts/src/Layouts"), Path.Combine(_site, "_Layouts"));
			Copy(Path.Combine(root, "GARRETRA.WebParts/src/ControlTemplates"), Path.Combine(_site, "_ControlTemplates"));
			File.Copy(Path.Combine(older, "OlderReport.aspx"), Path.Combine(_site, "OlderReport.aspx"));
			Directory.CreateDirectory(Path.Combine(_site, "bin"));
			foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
			{
				File.Copy(dll, Path.Combine(_site, "bin", Path.GetFileName(dll)));
			}
			string profiles = Path.Combine(_site, "App_Data/ProfileList.xml");
			string item = "<Item ProfileID=\"{0}\" ProfileName=\"{1}\" ServiceUrl=\"{2}\" Server=\"localhost\" ServerPort=\"8561\" GARRETRATrustUser=\"garretratrust\" GARRETRATrustPW=\""
				+ ProfileManager.EncryptPW("trustpw") + "\" ImpersonationID=\"{3}\" />";
			File.WriteAllText(profiles, File.ReadAllText(profiles).Replace("http://127.0.0.1:8731/GARRETRAWebPartsService", ServiceUrl)
				.Replace("</List>", string.Format(item, 2, "As Bob", ServiceUrl, "bob") + string.Format(item, 3, "Older server", olderUrl, string.Empty) + "</List>"));

			_web = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", _site);
		}

		static void Copy(string from, string to)
		{
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".cs")))
			{
				string target = Path.Combine(to, file.Substring(from.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}

		/// <summary>Requests a page of the site, as a browser of the current user ("alice" in web.config) would.</summary>
		public string Get(string pathAndQuery)
		{
			return Encoding.UTF8.GetString(GetBytes(pathAndQuery));
		}

		public byte[] GetBytes(string pathAndQuery)
		{
			return _web.Get(pathAndQuery, false);
		}

		/// <summary>Requests a page as Get does; the response's headers ("Name: value" lines) come before it.</summary>
		public string GetWithHeaders(string pathAndQuery)
		{
			return Encoding.UTF8.GetString(_web.Get(pathAndQuery, true));
		}

		/// <summary>Runs a static test method inside the site's application domain.</summary>
		public void Run(CrossAppDomainDelegate test)
		{
			_web.Run(test);
		}

		/// <summary>Inside the site's domain: sets HttpContext.Current to a request of the site.</summary>
		public static void Request(string query = "")
		{
			HttpContext.Current = new HttpContext(new SimpleWorkerRequest("Default.aspx", query, new StringWriter()));
		}

		public void Dispose()
		{
			_biWebApps.Stop();
			_host.Close();
			_olderServer.Kill();
			try
			{
				Directory.Delete(_site, true);
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>Lives in the site's application domain and runs requests there.</summary>
	public sealed class WebHost : MarshalByRefObject
	{
		/// <summary>A GET of a page anywhere in the site (SimpleWorkerRequest alone takes what follows the page's first '/' as path info).</summary>
		sealed class Request : SimpleWorkerRequest
		{
			readonly string _path;
			readonly ManualResetEvent _done = new ManualResetEvent(false);
			readonly MemoryStream _body = new MemoryStream();
			readonly StringBuilder _head = new StringBuilder();

			public Request(string path, string query) : base("Default.aspx", query, TextWriter.Null)
			{
				_path = path;
			}

			public override string GetUriPath() { return _path; }
			public override string GetFilePath() { return _path; }
			public override string GetPathInfo() { return string.Empty; }
			public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, _path.Substring(1)); }

			public override void SendKnownResponseHeader(int index, string value)
			{
				SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
			}

			public override void SendUnknownResponseHeader(string name, string value)
			{
				_head.Append(name).Append(": ").Append(value).Append("\r\n");
			}

			public override void SendResponseFromMemory(byte[] data, int length)
			{
				_body.Write(data, 0, length);
			}

			public override void EndOfRequest()
			{
				_done.Set();
			}

			public byte[] Wait(bool withHeaders)
			{
				_done.WaitOne(TimeSpan.FromMinutes(2));
				return withHeaders ? Encoding.UTF8.GetBytes(_head + "\r\n").Concat(_body.ToArray()).ToArray() : _body.ToArray();
			}
		}

		public byte[] Get(string pathAndQuery, bool withHeaders)
		{
			string[] parts = pathAndQuery.Split(new[] { '?' }, 2);
			var request = new Request(parts[0], parts.Length > 1 ? parts[1] : string.Empty);
			HttpRuntime.ProcessRequest(request);
			return request.Wait(withHeaders);
		}

		public void Run(CrossAppDomainDelegate test)
		{
			test();
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	[CollectionDefinition("Web")]
	public class WebCollection : ICollectionFixture<WebFixture>
	{
	}
}
