/*
 * Reads connection profiles from a SharePoint list on the site collection's root web and turns
 * each row into an MDProfile for the web parts. ProfileManager opens an SPEntityModelDataContext
 * in its constructor and shares it across its query members, each of which throws
 * InvalidOperationException once Dispose has released it. MDProfile copies a row's columns and
 * passes the stored trust password through DecryptPW, which reverses EncryptPW's DES encryption
 * and its comma-separated decimal text format. Item and ObroVikProfileContentType are the LINQ to
 * SharePoint entity types for that list, and they record original values as their properties
 * change.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Data;
using System.Linq;
using System.IO;
using System.Runtime.Remoting.Messaging;
using Microsoft.SharePoint.Administration;
using System.Security.Cryptography;
using System.ServiceModel.Description;
using System.ServiceModel;
using Microsoft.SharePoint;

namespace GARRETRA.WebParts.Utilities
{
    #region ProfileManager Class

    /// <summary>
    /// Owns a data context, so an instance should be disposed after use; the instance query members
    /// all share that one context.
    /// </summary>
    public class ProfileManager : IDisposable
    {
        #region Constructor and Others

        /// <summary>
        /// Key and IV text for DES. Convert2ByteArray turns each character into one byte, so every
        /// character must have a code of 255 or less.
        /// </summary>
        private const string DESKey = "<DESKEY>";
        private const string DESIV = "<DES_IV>";
        
        /// <summary>
        /// Shared by every query member. It is null after Dispose, and the members treat a null
        /// context as an unusable instance.
        /// </summary>
        SPEntityModelDataContext _context = null;
        /// <summary>
        /// Initializes a new instance of the <see cref="ProfileManager"/> class.
        /// </summary>
        public ProfileManager(HttpContext context)
            :this(Utilities.GetSharePointSiteUrl(context))
        {
        }

        
        /// <summary>
        /// Base for trace event IDs. Each member logs at a fixed offset: +1 Dispose, +2
        /// getProfiles, +3 getProfileByID, +4 ServiceUrl and +6 getProfile.
        /// </summary>
        uint logidbase = 100;

        // sync object for dispose
        System.Object _syncLock = new System.Object();

        /// <summary>
        /// The web argument is only logged. The data context always targets the root web URL of the
        /// current site collection: it uses the current web's own URL when that web is the root,
        /// and Site.RootWeb otherwise. SPContext.Current must therefore be available when this
        /// runs.
        /// </summary>
        public ProfileManager(string web)
        {
            Utilities.LogMsg(logidbase, TraceSeverity.Verbose, "ObroVik: ProfileManager - Creation: web = " + web);
            // SharePoint context Object
            if (SPContext.Current.Web.IsRootWeb)
            {
                _context = new SPEntityModelDataContext(SPContext.Current.Web.Url);
            }
            else
            {
                _context = new SPEntityModelDataContext(SPContext.Current.Site.RootWeb.Url);
            }
        }

        /// <summary>
        /// Disposes the context once, under the lock. Later calls find it null and do nothing, and
        /// after that every query member throws InvalidOperationException.
        /// </summary>
        public void Dispose()
        {
            lock (_syncLock)
            {
                if (_context != null)
                {
                    Utilities.LogMsg(logidbase + 1, TraceSeverity.Verbose, "ObroVik: ProfileManager - Dispose");
                    _context.Dispose();
                    _context = null;
                }
            }
        }

        #endregion Constructor and Others
        #region getProfiles
        /// <summary>
        /// Returns null when the list property yields null, and otherwise a list with one MDProfile
        /// per row, which is empty when the list has no rows.
        /// </summary>
        public List<MDProfile> getProfiles()
        {
            Utilities.LogMsg(logidbase + 2, TraceSeverity.Verbose, "ObroVik: ProfileManager - getProfiles");


            if (_context == null)
            {
                throw new System.InvalidOperationException("Must set valid webContext first");
            }

            List<MDProfile> mdProfiles = null;

            if (_context.ObroVikSASMDProfilelist_b5a50a30D92d4df193ddC5e8c33eafed != null)
            {
                mdProfiles = new List<MDProfile>();
                var profiles = from MD in _context.ObroVikSASMDProfilelist_b5a50a30D92d4df193ddC5e8c33eafed
                               select MD;
                foreach (var MD in profiles)
                {
                    // The MDProfile constructor runs DecryptPW on this row's password. A row whose
                    // password fails to decrypt still becomes a profile, but with DecryptPW's
                    // fallback text as its password.
                    mdProfiles.Add(new MDProfile(MD));
                }
            }
            return mdProfiles;
        }
        #endregion getProfiles
        #region getProfile
 		/// <summary>
        /// Returns the service URL to use - this would previously be in the profile - but they are now in the Master Data List
        /// </summary>
        /// <value>The service URL.</value>
        public string ServiceUrl
        {
            // The URL comes from the reserved row whose ProfileID is "-1", not from a regular
            // profile. The null-context check sits outside the try, so that exception is thrown
            // without being logged here.
            get
            {
                Utilities.LogMsg(logidbase + 4, TraceSeverity.Verbose, "ObroVik: ProfileManager - ServiceUrl");
                string url = string.Empty;

                if (_context == null)
                {
                    throw new System.InvalidOperationException("Must set valid webContext first");
                }
            
                try
                {
                    var profiles = from MD in _context.ObroVikSASMDProfilelist_b5a50a30D92d4df193ddC5e8c33eafed
                                   where MD.ProfileID.Equals("-1")
                                   select MD;
                    // Count() and First() each run the query. When several rows carry "-1", the
                    // first row returned supplies the URL.
                    if (profiles != null && profiles.Count() > 0)
                    {
                        url = profiles.First().WebPartsServiceUrl;
                    }
                    else
                    {
                        // Thrown inside the try on purpose, so the missing-row case is logged by
                        // the catch below before it is rethrown.
                        throw new InvalidProgramException(Utilities.GetLocalizedString("Error_NoServiceUrl"));
                    }
                }
                catch (Exception exc)
                {
                    Utilities.LogMsg(logidbase + 4,TraceSeverity.Verbose, "ObroVik: ProfileManager - ServiceUrl", exc);
                    // A bare throw keeps the original stack trace, so callers see either the
                    // SharePoint query error or the missing-row exception unchanged.
                    throw;
                }
                return url;
            }
        }

        /// <summary>
        /// The context and the id are checked before any query: a null context throws
        /// InvalidOperationException, and a null or empty id throws ArgumentException. An unknown
        /// id is logged at High severity and returns null rather than throwing. Query failures
        /// surface as the InvalidProgramException raised by getProfileByID.
        /// </summary>
        public MDProfile getProfile(string Profileid)
        {
            Utilities.LogMsg(logidbase + 6, TraceSeverity.Verbose, "ObroVik: ProfileManager - getProfile " + Profileid);

            if (_context == null)
            {
                throw new System.InvalidOperationException("Must set valid webContext first");
            }

            if (String.IsNullOrEmpty(Profileid))
                throw new System.ArgumentException("profileID");

            MDProfile mdProfile = null;

            ObroVikProfileContentType MD = getProfileByID(Profileid);
            if (MD != null)
            {
                mdProfile = new MDProfile(MD);
            }
            else
            {
                string msg = string.Format("ObroVik: ProfileManager - getProfile - Profile '{0}' not found", Profileid);
                Utilities.LogMsg(logidbase + 6, TraceSeverity.High, msg);
            }
            return mdProfile;
        }

        /// <summary>
        /// Gets the name GARRETRA profile by ID.
        /// </summary>
        /// <param name="profileID">The profile ID.</param>
        /// <returns></returns>
        private ObroVikProfileContentType getProfileByID(string profileID)
        {
            uint logid = logidbase + 3;
            Utilities.LogMsg(logid, TraceSeverity.Verbose, string.Format("ObroVik: ProfileManager - getProfileByID - Profileid = {0}", profileID));

            ObroVikProfileContentType currentProfile = null;
            try
            {
                // Reading the property calls GetList on the data context, so each call of this
                // method fetches a fresh list handle.
                Microsoft.SharePoint.Linq.EntityList<ObroVikProfileContentType> list = this._context.ObroVikSASMDProfilelist_b5a50a30D92d4df193ddC5e8c33eafed;

                var query = from MD in list
                            where String.Compare(MD.ProfileID, profileID) == 0
                            select MD;

                // DefaultIfEmpty().First() yields null instead of throwing when no row matches.
                // With duplicate ids, the first row returned is used.
                currentProfile = query.DefaultIfEmpty().First();
            }
            catch (Exception exc)
            {
                Utilities.LogException(logid, "ObroVik: ProfileManager - getProfileByID ", exc);
                string msg = string.Format("An unexpected Error occured querying SharePoint for profile id {0} - verify that this profile exists and that SharePoint is working correctly"
                        , profileID);
                // Any failure is logged with the original exception and then rethrown as
                // InvalidProgramException, with the original as InnerException. Callers therefore
                // see a single exception type for all query errors.
                throw new InvalidProgramException(msg, exc);
            }

            return currentProfile;
        }
 		#endregion getProfile 
        #region extra

        /// <summary>
        /// Scans AllUsers of the web opened from the current site, one user at a time, and returns
        /// null when no user has that ID. The using block disposes the SPWeb it opened.
        /// </summary>
        internal static string getLogonID(int userid)
        {
            string loginName = null;
            SPSite site = Microsoft.SharePoint.SPContext.Current.Site;
            
            using (SPWeb spWeb = site.OpenWeb())
            {
                foreach (SPUser user in spWeb.AllUsers)
                {
                    if (user.ID == userid)
                    {
                        loginName = user.LoginName;
                        break;
                    }
                }
            }
            return loginName;
        }
        /// <summary>
        /// Inverse of getLogonID: returns the ID of the first user whose LoginName matches exactly,
        /// using case-sensitive ordinal string Equals, or -1 when none does.
        /// </summary>
        private int GetUserID(string logonID)
        {
            int userID = -1;
            SPSite site = Microsoft.SharePoint.SPContext.Current.Site;
            using (SPWeb spWeb = site.OpenWeb())
            {
                foreach (SPUser user in spWeb.AllUsers)
                {
                    if (user.LoginName.Equals(logonID))
                    {
                        userID = user.ID;
                        break;
                    }
                }
            }
            return userID;
        }

        /// <summary>
        /// Encrypts the UTF-16 bytes of pw with DES, using the default CBC mode and PKCS7 padding
        /// under the fixed key and IV. It returns the cipher bytes as comma-separated decimals, the
        /// format DecryptPW parses. A 3-character password gives 6 input bytes, padded to one
        /// 8-byte block, so the output lists 8 numbers; a 4-character password gives 8 bytes and
        /// gains a full padding block, so it lists 16. On any exception, the exception message is
        /// returned in place of the cipher text.
        /// </summary>
        public static string EncryptPW(string pw)
        {
            string outString = pw;
            try
            {
                byte[] key = Convert2ByteArray(DESKey);
                byte[] iv = Convert2ByteArray(DESIV);

                // GetBytes gives two bytes per character, so "ab" becomes 4 input bytes.
                byte[] byteInput = GetBytes(pw);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                ICryptoTransform ct = cryptoProvider.CreateEncryptor(key, iv);

                MemoryStream ms = new MemoryStream();
                CryptoStream csEncrypted = new CryptoStream(ms, ct, CryptoStreamMode.Write);
                csEncrypted.Write(byteInput, 0, byteInput.Length);
                // FlushFinalBlock writes the padded last block; without it, the final block would
                // never reach ms.
                csEncrypted.FlushFinalBlock();

                byte[] byteOutput = new byte[ms.Length];
                // Writing left the position at the end of the stream, so it is rewound before the
                // byte-by-byte copy, which runs ms.Length times.
                ms.Position = 0;
                int i = 0;
                while (i < ms.Length)
                {
                    byteOutput[i] = (byte)ms.ReadByte();
                    i = i + 1;
                }
                csEncrypted.Close();
                // Formats the cipher bytes as decimal text, which is the only form DecryptPW
                // accepts back.
                outString = GetString(byteOutput);
            }
            catch (Exception exc)
            {
                outString = exc.Message;
            }
            return outString;
        }
        /// <summary>
        /// Reverses EncryptPW: it parses the comma-separated decimals back into bytes, decrypts
        /// them with the same key and IV, and reads the result as UTF-16 characters. On any
        /// failure, the exception is logged and "nothing done" is returned instead of a password.
        /// Failures include null input, an empty string (which splits into one empty piece that
        /// Convert.ToByte rejects) and non-numeric text.
        /// </summary>
        internal static string DecryptPW(string pw)
        {
            string outString = "nothing done";
            MemoryStream ms = null;
            try
            {
                Utilities.LogMsg(999, TraceSeverity.Verbose, "ObroVik: ProfileManager - DecryptPW");
                byte[] key = Convert2ByteArray(DESKey);
                byte[] iv = Convert2ByteArray(DESIV);
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

                ICryptoTransform ct = cryptoProvider.CreateDecryptor(key, iv);

                CryptoStream csDecrypted;

                // Must run before the stream is built, because byteInput.Length also sizes the
                // buffer that CopyStream reads into.
                byte[] byteInput = GetBytesDec(pw);

                ms = new MemoryStream(byteInput);

                ms.Seek(0, SeekOrigin.Begin);


                csDecrypted = new CryptoStream(ms, ct, CryptoStreamMode.Read);

                // The plaintext is never longer than the cipher text, so byteInput.Length is a
                // large enough bound for the read buffer.
                MemoryStream outstream = CopyStream(csDecrypted, byteInput.Length);

                outstream.Flush();

                // ToArray returns the whole stream content regardless of the current position.
                byte[] byteOutput = outstream.ToArray();

                // Two bytes make one character, so 6 decrypted bytes give a 3-character password.
                outString = GetStringDec(byteOutput);
            }
            catch (Exception exc)
            {
                Utilities.LogException(999, "ObroVik: ProfileManager - DecryptPW", exc);
            }
            finally
            {
                // Runs on both the success path and the failure path, so the input stream is
                // always closed.
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return outString;
        }
        /// <summary>
        /// Performs one Read of up to maxbytes from the decrypting stream and copies the bytes it
        /// returns into a new MemoryStream. That stream is rewound to position 0 before it is
        /// handed to the caller.
        /// </summary>
        private static MemoryStream CopyStream(CryptoStream source, int maxbytes)
        {

            MemoryStream destination = new MemoryStream();

            BinaryWriter bw = new BinaryWriter(destination);

            byte[] buffer = new byte[maxbytes];

            int length = source.Read(buffer, 0, maxbytes);
            for (int i = 0; i < length; i++)
            {
                bw.Write(buffer[i]);
            }
            destination.Seek(0, SeekOrigin.Begin);
            return destination;
        }
        /// <summary>
        /// Copies the in-memory UTF-16 form of the string, two bytes per character in the machine's
        /// byte order. On little-endian hardware, "A" becomes 65,0.
        /// </summary>
        private static byte[] GetBytes(string str)
        {
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }
        /// <summary>
        /// Parses "12,0,255" into {12,0,255}. Each piece must be a decimal from 0 to 255, or
        /// Convert.ToByte throws, which DecryptPW then catches.
        /// </summary>
        private static byte[] GetBytesDec(string str)
        {
            string[] stringBytes = str.Split(new char[] { ',' });
            byte[] output = new byte[stringBytes.Length];
            for (int i = 0; i < stringBytes.Length; i++)
            {
                output[i] = Convert.ToByte(stringBytes[i]);
            }
            return output;
        }
        /// <summary>
        /// Inverse of GetBytes: every two bytes form one character, so {65,0} gives "A" on
        /// little-endian hardware.
        /// </summary>
        private static string GetStringDec(byte[] bytes)
        {
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
        /// <summary>
        /// Writes each byte as an unsigned decimal and joins them with commas, so {7,0,200} gives
        /// "7,0,200". An empty array gives an empty string.
        /// </summary>
        private static string GetString(byte[] bytes)
        {
            string strOutput = string.Empty;
            for (int i = 0; i < bytes.Length; i++)
            {
                int intOutput = bytes[i];
                if (i == 0)
                {
                    strOutput = intOutput.ToString();
                }
                else
                {
                    strOutput = strOutput + String.Format(",{0}", intOutput);
                }
            }
            return strOutput;
        }

        /// <summary>
        /// Maps each character to its numeric code as one byte, so "AB" gives {65,66}. A character
        /// above 255 makes Convert.ToByte throw OverflowException.
        /// </summary>
        private static byte[] Convert2ByteArray(string strInput)
        {
            int i;
            char[] input = strInput.ToCharArray();
            byte[] output = new byte[input.Length];
            for (i = 0; i <= output.Length - 1; i++)
            {
                output[i] = Convert.ToByte(input[i]);
            }
            return output;
        }
        /// <summary>
        /// Inverse of Convert2ByteArray: each byte becomes the character with that code, so {65,66}
        /// gives "AB".
        /// </summary>
        private static string Convert2String(byte[] bytes)
        {
            StringBuilder output = new StringBuilder(bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
            {
                output.Append(Convert.ToChar(bytes[i]));
            }
            return output.ToString();
        }

        #endregion extra
    }
    #endregion ProfileManager Class
    #region MDProfile

    /// <summary>
    /// Master Data Profile class based on new content type in SharePoint
    /// </summary>
    [Serializable]
    public class MDProfile
    {

        #region private class members
        private string _profileID;
        private string _profileName;
        private string _serviceUrl;
        private string _serverName;
        private int _serverPort;
        private string _garretraTrustID;
        /// <summary>
        /// Holds the decrypted password when the profile is built from a list row, because that
        /// constructor runs DecryptPW.
        /// </summary>
        private string _garretraTrustPW;
        private string _impersonateID;
        #endregion private class members

        #region Properties

        /// <summary>
        /// Gets the profile ID.
        /// </summary>
        /// <value>The profile ID.</value>
        public string ProfileID
        {
            get { return _profileID; }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string ProfileName
        {
            get { return _profileName; }
            set { _profileName = value; }
        }

        /// <summary>
        /// Gets the service URL.
        /// </summary>
        /// <value>The service URL.</value>
        public string ServiceUrl
        {
            get { return _serviceUrl; }
        }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName
        {
            get { return _serverName; }
            set { _serverName = value; }
        }
        /// <summary>
        /// Gets the server port.
        /// </summary>
        /// <value>The server port.</value>
        public int ServerPort
        {
            get { return _serverPort; }
        }

        /// <summary>
        /// Gets the GARRETRA trust ID.
        /// </summary>
        /// <value>The GARRETRA trust ID.</value>
        public string GARRETRATrustID
        {
            get { return _garretraTrustID; }
        }

       /// <summary>
        /// Gets the GARRETRA trust PW.
        /// </summary>
        /// <value>The GARRETRA trust PW.</value>
        public string GARRETRATrustPW
        {
            get { return _garretraTrustPW; }
        }
        /// <summary>
        /// Gets the impersonation ID.
        /// </summary>
        /// <value>The impersonation ID.</value>
        public string ImpersonationID
        {
            get { return _impersonateID; }
        }
        
        //Current User is kept in memory - it is NOT stored in the Database!!!
        /// <summary>
        /// Gets or sets the current user.
        /// </summary>
        /// <value>The current user.</value>
        public string curUser
        {
            get { return _curUser; }
            set { _curUser = value; }
        }
        //shared only in memory - do not store in database!
        private string _curUser = string.Empty;

        #endregion Properties

        #region Constructors
        /// <summary>
        /// Stores every value exactly as given, including the password; unlike the row constructor,
        /// this one does not decrypt it.
        /// </summary>
        internal MDProfile(string profileID, string profileName,string serviceUrl, string serverName, int serverPort, string garretraTrustID, string garretraTrustPW, string impersonateID )
        {
            _profileID = profileID;
            _profileName = profileName;
            _serviceUrl = serviceUrl;
            _serverName = serverName;
            _serverPort = serverPort;
            _garretraTrustID = garretraTrustID;
            _garretraTrustPW = garretraTrustPW;
            _impersonateID = impersonateID;
        }

        /// <summary>
        /// Copies one list row. The two column conversions below decide what ServerPort and
        /// GARRETRATrustPW hold.
        /// </summary>
        internal MDProfile(ObroVikProfileContentType item)
        {
            _profileID = item.ProfileID;
            _profileName = item.ProfileName;
            _serviceUrl = item.WebPartsServiceUrl;
            _serverName = item.ServerName;
            // Convert.ToInt32 rounds the double column to the nearest integer, with halves going
            // to the even value, so 8080.5 gives 8080. A null column gives 0.
            _serverPort = Convert.ToInt32(item.ServerPort);
            _garretraTrustID = item.GARRETRATrustedUserID;
            // Stores the plain password, or DecryptPW's fallback text "nothing done" if decryption
            // fails.
            _garretraTrustPW = ProfileManager.DecryptPW(item.GARRETRATrustedUserPW);
            _impersonateID = item.ImpersonationID;
        }
        #endregion Constructors



        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // The profile name serves as its display text, and a null ProfileName gives null.
            return ProfileName;
        }

        /// <summary>
        /// Builds the service connection from this profile's server, port and trust credentials.
        /// The connecting user is ImpersonationID when that is non-empty, and the curUser argument
        /// otherwise. For example, an ImpersonationID of "svc" overrides any argument, while an
        /// empty ImpersonationID passes "user1" through unchanged.
        /// </summary>
        public GARRETRA.WebParts.ObroVikService.ConnectionInfo getConnectionInfo(string curUser)
        {

            GARRETRA.WebParts.ObroVikService.ConnectionInfo conn = new GARRETRA.WebParts.ObroVikService.ConnectionInfo()
            {
                Machine = this.ServerName,
                Password = this.GARRETRATrustPW,
                TrustedUser = this.GARRETRATrustID,
                Port = this.ServerPort,
                User = string.IsNullOrEmpty(this.ImpersonationID) ? curUser : this.ImpersonationID
            };
            return conn;

        }

        /// <summary>
        /// Gets the connection info of curUser when it is set, else of the current SharePoint user.
        /// </summary>
        /// <returns></returns>
        public GARRETRA.WebParts.ObroVikService.ConnectionInfo getConnectionInfo()
        {
            // An ImpersonationID set on the profile still takes precedence over the user chosen
            // here, because the overload it calls applies that check.
            string curUser = string.IsNullOrEmpty(this.curUser) ? Utilities.GetCurrentSharePointUserID() : this.curUser;
            return this.getConnectionInfo(curUser);
        }

    }
 
    #endregion

    #region Master Data List Access

    /// <summary>
    /// LINQ to SharePoint context bound to a single web URL; ProfileManager gives it the root web
    /// URL.
    /// </summary>
    public class SPEntityModelDataContext : Microsoft.SharePoint.Linq.DataContext
    {
        public SPEntityModelDataContext(string requestUrl) : 
            base(requestUrl)
        {
        }
        /// <summary>
        /// The ListAttribute name and the title passed to GetList must both match the list's title
        /// in SharePoint exactly.
        /// </summary>
        [Microsoft.SharePoint.Linq.ListAttribute(Name="ObroVik - SASMDProfilelist_b5a50a30-d92d-4df1-93dd-c5e8c33eafed")]
        public Microsoft.SharePoint.Linq.EntityList<ObroVikProfileContentType> ObroVikSASMDProfilelist_b5a50a30D92d4df193ddC5e8c33eafed
        {
            get
            {
                return this.GetList<ObroVikProfileContentType>("ObroVik - SASMDProfilelist_b5a50a30-d92d-4df1-93dd-c5e8c33eafed");
            }
        }
    }
    /// <summary>
    /// Base entity for list rows, implementing the change tracking used by LINQ to SharePoint. Each
    /// setter raises PropertyChanging and PropertyChanged only when the value actually changes, and
    /// the first pre-change value of each property is kept in OriginalValues.
    /// </summary>
    [Microsoft.SharePoint.Linq.DerivedEntityClassAttribute(Type=typeof(ObroVikProfileContentType))]
    [Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="Item", Id="0x01")]
    public class Item : Microsoft.SharePoint.Linq.ITrackEntityState, Microsoft.SharePoint.Linq.ITrackOriginalValues, System.ComponentModel.INotifyPropertyChanged, System.ComponentModel.INotifyPropertyChanging
    {
        /// <summary>
        /// Id, Version and Path map to read-only system columns that SharePoint fills in.
        /// </summary>
        private System.Nullable<int> _id;
        private System.Nullable<int> _version;
        private string _path;
        private Microsoft.SharePoint.Linq.EntityState _entityState;
        private System.Collections.Generic.IDictionary<string, object> _originalValues;
        protected string _title;

        public Item()
        {
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="ID", Storage="_id", ReadOnly=true, FieldType="Counter")]
        public System.Nullable<int> Id
        {
            get
            {
                return this._id;
            }
            set
            {
                System.Nullable<int> id1 = value;
                System.Nullable<int> id2 = this._id;
                // A nullable value counts as changed when either the value or HasValue differs.
                // Setting 0 over null therefore raises the events, even though GetValueOrDefault
                // gives 0 for both.
                if (((id1.GetValueOrDefault() != id2.GetValueOrDefault()) || (id1.HasValue != id2.HasValue)))
                {
                    this.OnPropertyChanging("Id", this._id);
                    this._id = value;
                    this.OnPropertyChanged("Id");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="owshiddenversion", Storage="_version", ReadOnly=true, FieldType="Integer")]
        public System.Nullable<int> Version
        {
            get
            {
                return this._version;
            }
            set
            {
                System.Nullable<int> id1 = value;
                System.Nullable<int> id2 = this._version;
                if (((id1.GetValueOrDefault() != id2.GetValueOrDefault()) || (id1.HasValue != id2.HasValue)))
                {
                    this.OnPropertyChanging("Version", this._version);
                    this._version = value;
                    this.OnPropertyChanged("Version");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="FileDirRef", Storage="_path", ReadOnly=true, FieldType="Lookup", IsLookupValue=true)]
        public string Path
        {
            get
            {
                return this._path;
            }
            set
            {
                if ((value != this._path))
                {
                    this.OnPropertyChanging("Path", this._path);
                    this._path = value;
                    this.OnPropertyChanged("Path");
                }
            }
        }
        /// <summary>
        /// Entity state is not a column, so setting it changes the field directly and raises no
        /// property events.
        /// </summary>
        Microsoft.SharePoint.Linq.EntityState Microsoft.SharePoint.Linq.ITrackEntityState.EntityState
        {
            get
            {
                return this._entityState;
            }
            set
            {
                if ((value != this._entityState))
                {
                    this._entityState = value;
                }
            }
        }
        /// <summary>
        /// Created lazily, so entities that never change allocate no dictionary; OnPropertyChanging
        /// creates it in the same way.
        /// </summary>
        System.Collections.Generic.IDictionary<string, object> Microsoft.SharePoint.Linq.ITrackOriginalValues.OriginalValues
        {
            get
            {
                if ((this._originalValues == null))
                {
                    this._originalValues = new System.Collections.Generic.Dictionary<string, object>();
                }
                return this._originalValues;
            }
        }
        /// <summary>
        /// Required text column inherited by ObroVikProfileContentType; it shares the same change
        /// tracking as every other property.
        /// </summary>
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="Title", Storage="_title", Required=true, FieldType="Text")]
        public virtual string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                if ((value != this._title))
                {
                    this.OnPropertyChanging("Title", this._title);
                    this._title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Only the first original value per property is kept. Changing Title from "a" to "b" and
        /// then to "c" leaves "a" recorded, so the dictionary holds the loaded value rather than an
        /// intermediate one.
        /// </summary>
        protected virtual void OnPropertyChanging(string propertyName, object value)
        {
            if ((this._originalValues == null))
            {
                this._originalValues = new System.Collections.Generic.Dictionary<string, object>();
            }
            if ((this._originalValues.ContainsKey(propertyName) == false))
            {
                this._originalValues.Add(propertyName, value);
            }
            if ((this.PropertyChanging != null))
            {
                this.PropertyChanging(this, new System.ComponentModel.PropertyChangingEventArgs(propertyName));
            }
        }
    }
    /// <summary>
    /// One row of the profile list. Each property maps to the column named in its ColumnAttribute,
    /// which can differ from the property name, as with ServiceUrl, Server, GARRETRATrustUser and
    /// GARRETRATrustPW.
    /// </summary>
    [Microsoft.SharePoint.Linq.ContentTypeAttribute(Name="ObroVik - ProfileContentType", Id="0x010072AD2FDE3A9F4CC7A99EFD2E07DD244B")]
    public class ObroVikProfileContentType : Item
    {
        private string _profileID;
        private string _profileName;
        private string _webPartsServiceUrl;
        private string _serverName;
        /// <summary>
        /// ServerPort is a Number column, hence double; MDProfile converts it to int.
        /// </summary>
        private System.Nullable<double> _serverPort;
        private string _garreTraTrustedUserID;
        /// <summary>
        /// Holds the text that MDProfile passes to DecryptPW, so it must be in EncryptPW's
        /// comma-separated decimal format.
        /// </summary>
        private string _garreTraTrustedUserPW;
        private string _impersonationID;

        public ObroVikProfileContentType()
        {
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="ProfileID", Storage="_profileID", Required=true, FieldType="Text")]
        public string ProfileID
        {
            get
            {
                return this._profileID;
            }
            set
            {
                if ((value != this._profileID))
                {
                    this.OnPropertyChanging("ProfileID", this._profileID);
                    this._profileID = value;
                    this.OnPropertyChanged("ProfileID");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="ProfileName", Storage="_profileName", Required=true, FieldType="Text")]
        public string ProfileName
        {
            get
            {
                return this._profileName;
            }
            set
            {
                if ((value != this._profileName))
                {
                    this.OnPropertyChanging("ProfileName", this._profileName);
                    this._profileName = value;
                    this.OnPropertyChanged("ProfileName");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="ServiceUrl", Storage="_webPartsServiceUrl", Required=true, FieldType="Text")]
        public string WebPartsServiceUrl
        {
            get
            {
                return this._webPartsServiceUrl;
            }
            set
            {
                if ((value != this._webPartsServiceUrl))
                {
                    this.OnPropertyChanging("WebPartsServiceUrl", this._webPartsServiceUrl);
                    this._webPartsServiceUrl = value;
                    this.OnPropertyChanged("WebPartsServiceUrl");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="Server", Storage="_serverName", Required=true, FieldType="Text")]
        public string ServerName
        {
            get
            {
                return this._serverName;
            }
            set
            {
                if ((value != this._serverName))
                {
                    this.OnPropertyChanging("ServerName", this._serverName);
                    this._serverName = value;
                    this.OnPropertyChanged("ServerName");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="ServerPort", Storage="_serverPort", Required=true, FieldType="Number")]
        public System.Nullable<double> ServerPort
        {
            get
            {
                return this._serverPort;
            }
            set
            {
                System.Nullable<double> id1 = value;
                System.Nullable<double> id2 = this._serverPort;
                // The same nullable comparison as Id, so setting 0 over a null port counts as a
                // change.
                if (((id1.GetValueOrDefault() != id2.GetValueOrDefault()) || (id1.HasValue != id2.HasValue)))
                {
                    this.OnPropertyChanging("ServerPort", this._serverPort);
                    this._serverPort = value;
                    this.OnPropertyChanged("ServerPort");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="GARRETRATrustUser", Storage="_garreTraTrustedUserID", Required=true, FieldType="Text")]
        public string GARRETRATrustedUserID
        {
            get
            {
                return this._garreTraTrustedUserID;
            }
            set
            {
                if ((value != this._garreTraTrustedUserID))
                {
                    this.OnPropertyChanging("GARRETRATrustedUserID", this._garreTraTrustedUserID);
                    this._garreTraTrustedUserID = value;
                    this.OnPropertyChanged("GARRETRATrustedUserID");
                }
            }
        }
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="GARRETRATrustPW", Storage="_garreTraTrustedUserPW", Required=true, FieldType="Text")]
        public string GARRETRATrustedUserPW
        {
            get
            {
                return this._garreTraTrustedUserPW;
            }
            set
            {
                if ((value != this._garreTraTrustedUserPW))
                {
                    this.OnPropertyChanging("GARRETRATrustedUserPW", this._garreTraTrustedUserPW);
                    this._garreTraTrustedUserPW = value;
                    this.OnPropertyChanged("GARRETRATrustedUserPW");
                }
            }
        }
        /// <summary>
        /// ImpersonationID is the only column in this type that is not marked Required. An empty
        /// value makes getConnectionInfo fall back to the current user.
        /// </summary>
        [Microsoft.SharePoint.Linq.ColumnAttribute(Name="ImpersonationID", Storage="_impersonationID", FieldType="Text")]
        public string ImpersonationID
        {
            get
            {
                return this._impersonationID;
            }
            set
            {
                if ((value != this._impersonationID))
                {
                    this.OnPropertyChanging("ImpersonationID", this._impersonationID);
                    this._impersonationID = value;
                    this.OnPropertyChanged("ImpersonationID");
                }
            }
        }
    }

    #endregion SharePoint Entity Model Types.
}
