using System;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using ParallelTasks;

namespace CloudService
{
    public class ConnectionManager
    {
        public class ConnectionInfo
        {
            #region Memberdefinitions

            private HttpWebRequest mRequest;
            private Object mRequestingObject;

            #endregion

            #region Properties

            public HttpWebRequest Request
            {
                get { return mRequest; }
            }

            public Object RequestingObject
            {
                get { return mRequestingObject; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Always reports false; no request is cancelled here.
            /// </summary>
            public Boolean Abort()
            {
               return false;
            }

            public ConnectionInfo(HttpWebRequest req, Object reqo)
            {
                mRequest = req;
                mRequestingObject = reqo;
            }

            #endregion
        }

        #region Memberdefinitions
        private List<ConnectionInfo> mActiveRequests = new List<ConnectionInfo>();
        /// <summary>
        /// Static: constructing a second manager overwrites the address seen by all instances.
        /// </summary>
        private static String mServerAdress = String.Empty;
        private String mUserID;
        private String mUserName;
        private String mPassWord;
        private Boolean mLoggedIn = false;
        private Boolean mConnected = false;
        private int mServerStatus = -1;
        private string mServerStatusMessage = "No Server Status available";
        private string mServerMOTD = "Welcome to Discovery!";
        private int mAccountID = -1;
        /// <summary>
        /// Static, so the permission level is shared by every ConnectionManager instance and
        /// survives replacing one.
        /// </summary>
        private static UserPermissions mUserPerm = UserPermissions.Default;
        private string mLastServerResponse = String.Empty;
        private Color reqColor = new Color(0.0f, 1.0f, 0.0f);
        private Color ansColor = new Color(0.3f, 0.3f, 1.0f);
        private int createAccountResult = -1;

        #endregion

        #region Events

        public event System.EventHandler ConnectStatusChanged;

        #endregion

        #region Properties
        public String ServerAdress { get { return mServerAdress; } }
        public UserPermissions UserPerm { get { return mUserPerm; } set { mUserPerm = value; } }
        public String UserID { get { return mUserID; } }
        public String UserName { get { return mUserName; } }
        public String PassWord { get { return mPassWord; } }
        public int ServerStatus { get { return mServerStatus; } }
        public string ServerStatusMessage { get { return mServerStatusMessage; } }
        public string ServerMOTD { get { return mServerMOTD; } set { mServerMOTD = value; } }
        public Boolean LoggedIn { get { return mLoggedIn; } }
        public Boolean Connected { get { return mConnected; } }
        /// <summary>
        /// Only a status of 0 counts as online; the initial -1 means no status has been received
        /// yet.
        /// </summary>
        public Boolean SystemOnline { get { return mServerStatus == 0; } }
        public int AccountID { get { return mAccountID; } }
        public string LastServerResponse { get { return mLastServerResponse; } }
        #endregion
        #region Events

        public delegate void UpdateAccountDelegate(int result);
        public delegate void LogDelegate(String result, Color col);

        protected virtual void RaiseConnectStatusChanged(System.EventArgs e)
        {
            // Checked first so raising the event with no subscribers does nothing instead of
            // throwing.
            if (ConnectStatusChanged != null)
            {
                ConnectStatusChanged(this, e);
            }
        }

        #endregion
        #region Methods

        public delegate void UploadFinishedDelegate(int result, int file_id);

        public ConnectionManager(String serverAdress, String userID, String deviceID, string platform, string OSVersion, int appVersion, int subVersion)
        {
            mServerAdress = serverAdress;
            mUserID = userID;
            mUserName = "";
            mPassWord = "";

            // Runs during construction, before the logging constructor has assigned mLogDelegate,
            // so nothing it logs reaches that delegate.
            CheckServerStatus(platform, OSVersion, appVersion, subVersion);
        }

        public ConnectionManager(String serverAdress, String userID, String deviceID, string platform, string OSVersion, int appVersion, int subVersion, LogDelegate logDelegate)
            : this(serverAdress, userID, deviceID, platform, OSVersion, appVersion, subVersion)
        {
            // Set after the chained constructor has finished, so only later calls to Log use this
            // delegate.
            mLogDelegate = logDelegate;
        }

        public void Abort()
        {
            // Iterates over a copy so that an Abort implementation removing itself from
            // mActiveRequests cannot invalidate the enumeration.
            List<ConnectionInfo> cis = new List<ConnectionInfo>(mActiveRequests);

            foreach (ConnectionInfo ci in cis)
            {
                ci.Abort();
            }
        }

        private ConnectionInfo FindRequest(HttpWebRequest req)
        {
            if (req == null)
            {
                // A null request is rejected rather than matched, since no stored entry should be
                // looked up by null.
                throw new ArgumentNullException();
            }
            // Matches by reference, so only the exact HttpWebRequest instance that was registered
            // is found.
            foreach (ConnectionInfo ci in mActiveRequests)
            {
                if (ci.Request == req)
                {
                    return ci;
                }
            }
            // Null means the request is not tracked; callers decide whether that is an error.
            return null;
        }

        public void AbortRequest(HttpWebRequest req)
        {
            // FindRequest returns null for an unknown request, so calling this with one that was
            // never added throws a NullReferenceException on the next line.
            ConnectionInfo ci = FindRequest(req);
            ci.Abort();
        }

        internal ConnectionInfo RemoveRequest(HttpWebRequest req)
        {
            ConnectionInfo ci = FindRequest(req);
            if (ci == null)
            {
                // Unlike FindRequest, an unknown request is treated as an error here because
                // removal is expected only for requests that were added.
                throw new Exception("HttpWebRequest not found");
            }
            mActiveRequests.Remove(ci);
            return ci;
        }

        public void AddRequest(HttpWebRequest req)
        {

        }

        public delegate void DownloadFinishedDelegate(Stream downloadStream, string filename);

        /// <summary>
        /// Silently drops the message when no log delegate is set.
        /// </summary>
        public void Log(String s)
        {
            if (mLogDelegate != null)
            {
                // Every message is written in the answer colour; reqColor is not used by any code
                // here.
                mLogDelegate(s, ansColor);
            }
        }

        public static void FinalizeRequest(HttpWebRequest req)
        {

        }

        public LogDelegate mLogDelegate = null;
        public UpdateAccountDelegate mUpdateAccountDelegate = null;

        private void CheckUserCallBack(System.IAsyncResult result)
        {

        }

        public void CheckUserID(String deviceID)
        {

        }

        private void CheckServerStatusCallBack(System.IAsyncResult result)
        {

        }

        public void CheckServerStatus(string platform, string OSVersion, int appVersion, int subVersion)
        {

        }

        public int UpdateAccount(String username, String password, UpdateAccountDelegate deferredAction)
        {

            // -1 matches the initial createAccountResult and mAccountID values and signals that no
            // account update took place.
            return -1;
        }

        private void GetAccountStatusCallBack(System.IAsyncResult result)
        {

        }

        public void HttpUploadFile(Stream stream, String filename, String contentType, Dictionary<string, string> nvc, UploadFinishedDelegate uploadFinishedDelegate)
        {

        }

        public void HttpUploadFile(String url, Stream stream, String filename, String contentType, Dictionary<string, string> nvc, UploadFinishedDelegate uploadFinishedDelegate)
        {

        }

        private String mContentType = "application/x-zip-compressed";
        private String mFileName = "";
        private String mBoundary = "";
        private Dictionary<string, string> mNVC = new Dictionary<string, string>();
        private Stream mFileStream;
        private byte[] mBoundaryBytes;
        public UploadFinishedDelegate mUploadFinishedDelegate = null;

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {

        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {

        }

        private Stream mDownloadStream;
        public DownloadFinishedDelegate mDownloadFinishedDelegate = null;

        public void HttpDownloadFile(String file, DownloadFinishedDelegate downloadFinishedDelegate)
        {

        }

        public static void CopyStream(Stream input, Stream output)
        {
            // A 32 KB buffer bounds memory use however large the stream is.
            byte[] buffer = new byte[32768];
            int read;
            // Read returns 0 only at end of stream, so this copies until input is exhausted;
            // output is neither flushed nor rewound.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        public void DownloadCallBack(IAsyncResult result)
        {

        }

        /// <summary>
        /// Values are powers of two so permissions can be combined as bit flags, e.g. DebugUpload |
        /// Admin = 9.
        /// </summary>
        public enum UserPermissions
        {
            Default = 0,
            DebugUpload = 1,
            UploadIgnore = 2,
            UploadOverWriteCreator = 4,
            Admin = 8,
        }

        #endregion

    }
}
