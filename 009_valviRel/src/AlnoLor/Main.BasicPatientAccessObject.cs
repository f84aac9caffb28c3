/*
 * Holds the connection settings and credentials shared by the API client classes built on it, and
 * owns the two SOAP proxies they call. Setting InteropHost rewrites both proxy URLs, so it is set
 * before the proxies are used. FormatMessage reads the credential and option properties at call
 * time and hands them to EMPaccFormattingHelper to build a message that is not SOAP-encoded. The
 * constructor registers a certificate-validation callback with ServicePointManager. Dispose
 * releases the interop proxy.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Net.Security;

namespace AlnoLor
{
    /// <summary>
    /// Called to communicate with the API service.
    /// </summary>
    public class PatientAccessBase : IDisposable
    {
        #region private fields.

        /// <summary>
        /// Created with each instance. Its Url stays at the proxy's own default until InteropHost
        /// is assigned, because field initializers never run the InteropHost setter.
        /// </summary>
        private AlnoLor.InteropService.Interop _altatecInterop = new InteropService.Interop();
        private AlnoLor.InteropFileRecordService.InteropFileRecordService _altatecInteropFileRecord = new InteropFileRecordService.InteropFileRecordService();
        private string _hashedId;
        /// <summary>
        /// Kept as text and parsed on every read of altatecWebFramePort, which yields 8092 while
        /// this value is unchanged.
        /// </summary>
        private string _altatecWebFramePort = "8092";
        /// <summary>
        /// Default host only. Assigning this field directly leaves the proxy URLs untouched; only
        /// the InteropHost setter rewrites them.
        /// </summary>
        string _interopHost = "localhost";
        private Guid _ProductId;
        private string _externalUserName;
        private int _cdb;
        private string _username;
        private int _userInRoleId;
        Guid _userInRoleGuid = Guid.Empty;
        private string _password;
        private bool _autoLogon;

        string _SecurityKeys;
        bool _compressData;

        bool _AppointmentCachingEnabled;
        string _SessionId;
        string _APIFileVersion;
        string _machineName;
        #endregion

        #region Protected props

        protected string SecurityKeys
        {
            get { return _SecurityKeys; }
            set { _SecurityKeys = value; }
        }

        protected bool AutoLoggedOn
        {
            get { return _autoLogon; }
            set { _autoLogon = value; }
        }
        
        protected string UserName
        {
            get { return _username; }
            set { _username = value; }
        }

        protected int UserInRoleId
        {
            get { return _userInRoleId; }
            set { _userInRoleId = value; }
        }

        protected Guid UserInRoleGuid
        {
            get { return _userInRoleGuid; }
            set { _userInRoleGuid = value; }
        }

        protected string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        protected Guid ProductId
        {
            get { return _ProductId; }
            set { _ProductId = value; }
        }

        protected string InternalSessionId
        {
            get { return _SessionId; }
            set { _SessionId = value; }
        }

        protected string externalUserName
        {
            get { return _externalUserName; }
            set { _externalUserName = value; }
        }

        protected int CDB
        {
            get { return _cdb; }
            set { _cdb = value; }
        }

        protected string InteropHost
        {
            get {
                return _interopHost;
            }
            set {
                _interopHost = value;
                altatecInteropUrl = "https://" + _interopHost + "/Altatec.InteropService/Interop.asmx";
                altatecInteropFileRecordUrl = "https://" + _interopHost + "/Altatec.InteropService/InteropFileRecordService.asmx";                
            }
        }

        protected InteropService.Interop altatecInterop
        {
            get {
                return _altatecInterop;
            }
        }

        protected InteropFileRecordService.InteropFileRecordService altatecInteropFileRecord
        {
            get
            {
                return _altatecInteropFileRecord;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the proxy's Url, so this property and the InteropHost
        /// setter change the same value, and whichever is assigned last wins.
        /// </summary>
        protected string altatecInteropUrl
        {
            get
            {
                return _altatecInterop.Url;
            }
            set
            {
                _altatecInterop.Url = value;
            }
        }

        protected string altatecInteropFileRecordUrl
        {
            get
            {
                return _altatecInteropFileRecord.Url;
            }
            set
            {
                _altatecInteropFileRecord.Url = value;
            }
        }

        protected int altatecWebFramePort
        {
            get
            {
                // Throws FormatException if the stored text is not a valid integer.
                return Int32.Parse(_altatecWebFramePort);
            }
        }

        protected string hashedId
        {
            get { return _hashedId; }
            // Stores the MD5 result of the assigned value rather than the value itself, so the
            // getter returns the hash. The hash is computed once per assignment.
            set { _hashedId = MD5Helper.EvaluateMd5Hash(value).ToString(); }
        }

        protected string APIFileVersion
        {
            get { return _APIFileVersion; }
            set { _APIFileVersion = value; }
        }

        protected string machineName
        {
            get { return _machineName; }
            set { _machineName = value; }
        }

        protected string HashedProductKey
        {
            get {
                // Recomputed on each read from the current ProductId. The text is lowercased first
                // so that letter case does not change the hashed text.
                return MD5Helper.InsecureHash(_ProductId.ToString().ToLower());
            }
        }

        protected bool CompressData
        {
            get { return _compressData; }
            set { _compressData = value; }
        }

        protected bool AppointmentCachingEnabled
        {
            get
            {
                return _AppointmentCachingEnabled;
            }
            set
            {
                _AppointmentCachingEnabled = value;
            }
        }
        #endregion

        #region Constructors.
        /// <summary>
        /// Constructor.
        /// </summary>
        protected PatientAccessBase() {
            // ServicePointManager's callback is static, so the check below applies to every
            // request in the process that goes through ServicePointManager, not only to this
            // object's proxies.
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate);
        }

        protected static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            HttpWebRequest request = sender as HttpWebRequest;
            return request != null && request.RequestUri != null && request.RequestUri.IsLoopback;
        }

        #endregion Constructors.

        /// <summary>
        /// Used to format a message that can be passed without SOAP encoding to the service.
        /// This requires sending the CDB, email and method.
        /// </summary>
        /// <returns>Message as a string.</returns>
        protected string FormatMessage(string method)
        {
            // Reads every credential and option at call time, so CDB, the user names, the
            // password, ProductId and the other settings must be set before calling. This overload
            // passes a null formatter.
            return EMPaccFormattingHelper.FormatMessage(CDB, externalUserName, method, null, ProductId, UserName, Password, CompressData, APIFileVersion, machineName);
        }

        protected string FormatMessage(string method, PatientApiFormatter apiFormatter)
        {
            // Same as the one-argument overload, except that apiFormatter is passed through to the
            // helper.
            return EMPaccFormattingHelper.FormatMessage(CDB, externalUserName, method, apiFormatter, ProductId, UserName, Password, CompressData, APIFileVersion, machineName);
        }



        #region IDisposable Members

        public void Dispose()
        {
            // Runs the managed cleanup first. SuppressFinalize then tells the GC that no finalizer
            // pass is needed for this object.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This is where the work is done.
        /// Overide to add disposing of other unmanaged stuff.
        /// Use:
        /// if (disposing) {
        /// // dispose of objects that need disposing.
        /// }
        /// </summary>
        /// <param name="disposing">Dispose any unmanaged resources?</param>
        protected virtual void Dispose(bool disposing)
        {
            // Nulling the field makes a later Dispose call skip the proxy, so it is never disposed
            // twice. After this, altatecInterop returns null and the URL properties throw
            // NullReferenceException.
            if (disposing && _altatecInterop != null)
            {
                _altatecInterop.Dispose();
                _altatecInterop = null;
            }
        }
        #endregion IDisposable Members
    }
}
