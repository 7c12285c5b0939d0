// Does IIS's part for the web parts service: hosts GARRETRA.WebPartsService.Service with
// BasicHttpBinding at appSettings "ServiceUrl"; the directory stand-in reads the repository named
// by appSettings "GARRETRARepository".
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using GARRETRA.WebPartsService;

namespace GARRETRA.Examples
{
	public static class Program
	{
		public static void Main()
		{
			string url = ConfigurationManager.AppSettings["ServiceUrl"];
			using (System.ServiceModel.ServiceHost host = Open(url))
			{
				var stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				Console.WriteLine("GARRETRA web parts service listening on {0}; Ctrl+C stops it.", url);
				stop.WaitOne();
			}
		}

		/// <summary>A binding whose messages are large enough to carry thumbnails.</summary>
		public static BasicHttpBinding Binding()
		{
			return new BasicHttpBinding { MaxReceivedMessageSize = 16 * 1024 * 1024 };
		}

		/// <summary>Opens the service at url (e.g. http://127.0.0.1:8731/GARRETRAWebPartsService); Close the host to stop.</summary>
		public static System.ServiceModel.ServiceHost Open(string url)
		{
			var host = new System.ServiceModel.ServiceHost(typeof(Service), new Uri(url));
			host.AddServiceEndpoint(typeof(IService), Binding(), string.Empty);
			host.Open();
			return host;
		}
	}
}
