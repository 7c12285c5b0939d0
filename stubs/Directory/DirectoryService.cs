// Stand-in for the GARRETRA directory client (GARRETRA.EC.Directory): a connection to the metadata
// server that logs in with a user and password, or on behalf of a user through a trusted user. The
// machine, port and credentials are checked against the repository the metadata server stand-in
// loads; failures throw a MetadataException whose inner exception carries the server's text.
using System;
using GARRETRA.EC.Directory.Metadata;

namespace GARRETRA.EC.Directory
{
	public class AuthToken
	{
		internal AuthToken(string user, string password)
		{
			User = user;
			Password = password;
		}

		public string User { get; private set; }
		public string Password { get; private set; }
	}

	public class DirectoryService : IDisposable
	{
		MetadataBroker _broker;

		public MetadataBroker Broker
		{
			get
			{
				if (_broker == null)
					throw new MetadataException(eErrorCode.E_Security, "Not logged in to the metadata server.", null);
				return _broker;
			}
		}

		/// <summary>auth, userID and authPackages name the login method; the stand-in checks the password.</summary>
		public void Login(string machine, string port, string user, string password, string auth, string userID, string authPackages)
		{
			_broker = new MetadataBroker(Authenticate(machine, port, user, password));
		}

		/// <summary>Logs in as trustedUser, who must be trusted, then acts as user.</summary>
		public void LoginAs(string user, string machine, string port, string trustedUser, string password)
		{
			RepositoryUser trusted = Authenticate(machine, port, trustedUser, password);
			if (!trusted.Trusted)
				throw MetadataException.FromServer(eErrorCode.E_Security, string.Format("User '{0}' is not a trusted user.", trustedUser));
			RepositoryUser target;
			if (!MetadataServer.Users.TryGetValue(user, out target))
				throw MetadataException.FromServer(eErrorCode.E_Security, string.Format("User '{0}' is not known to the metadata server.", user));
			_broker = new MetadataBroker(target);
		}

		static RepositoryUser Authenticate(string machine, string port, string user, string password)
		{
			MetadataServer.EnsureLoaded();
			if (!string.Equals(machine, MetadataServer.Machine, StringComparison.OrdinalIgnoreCase) || port != MetadataServer.Port)
				throw new MetadataException(eErrorCode.E_Connection, "Unable to connect to the metadata server.",
					new Exception(string.Format("Unable to connect to the metadata server on {0}:{1}: no server answers there.", machine, port)));
			RepositoryUser u;
			if (user == null || !MetadataServer.Users.TryGetValue(user, out u) || u.Password == null || u.Password != password)
				throw MetadataException.FromServer(eErrorCode.E_Security, "The user ID or password is not valid.");
			return u;
		}

		/// <summary>Drops the objects read so far; the stand-in reads them from the loaded repository each time.</summary>
		public void Clear()
		{
		}

		public void Dispose()
		{
			_broker = null;
		}
	}
}
