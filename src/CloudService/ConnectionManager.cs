/*
 * Talks to a game server over HTTP with asynchronous HttpWebRequests. It queries server status,
 * logs in by device, renames the account, uploads a file as a multipart form and downloads files.
 * Each request is registered in a static list of active requests, so Abort can cancel every
 * request of every instance. FinalizeRequest drops a request once ReadAnswer ends it or an upload
 * fails. Callbacks split line-based text answers into fields and then raise ConnectStatusChanged
 * or call a delegate stored in a field. Upload and download settings and their delegates sit in
 * single fields read back by their callbacks.
 */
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
        /// <summary>
        /// Pairs a request with the object that asked for it; AddRequest always registers null as
        /// that object.
        /// </summary>
        public class ConnectionInfo
        {
            #region Memberdefinitions

            private System.Net.HttpWebRequest mRequest;
            private Object mRequestingObject;

            #endregion

            #region Properties

            public System.Net.HttpWebRequest Request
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
            /// Cancels the request; its callback then ends with an error.
            /// </summary>
            public Boolean Abort()
            {
               mRequest.Abort();
               return true;
            }

            public ConnectionInfo(System.Net.HttpWebRequest req, Object requestingObject)
            {
                mRequest = req;
                mRequestingObject = requestingObject;
            }

            #endregion
        }

        #region Memberdefinitions
        /// <summary>
        /// Static, like the address, so that the static FinalizeRequest can drop requests.
        /// </summary>
        private static List<ConnectionInfo> mActiveRequests = new List<ConnectionInfo>();
        /// <summary>
        /// Static, so constructing any instance changes the address used by all of them. Queries
        /// are appended without a separator, so the address must end with a slash for "status?…" or
        /// "upload" to become a path.
        /// </summary>
        private static String mServerAdress = String.Empty;
        private String mUserID;
        private String mUserName;
        private String mPassWord;
        /// <summary>
        /// Set by CheckUserCallBack and cleared by CheckServerStatusCallBack whenever the system is
        /// not online.
        /// </summary>
        private Boolean mLoggedIn = false;
        private Boolean mConnected = false;
        /// <summary>
        /// -1 means no status answer yet, or the last status request failed; 0 means online.
        /// </summary>
        private int mServerStatus = -1;
        private string mServerStatusMessage = "No Server Status available";
        private string mServerMOTD = "Welcome to Discovery!";
        private int mAccountID = -1;
        /// <summary>
        /// Static like the address, so a login by one instance sets the permissions every instance
        /// reports.
        /// </summary>
        private static UserPermissions mUserPerm = UserPermissions.Default;
        /// <summary>
        /// Overwritten by every ReadTextAnswer, including those made for account and upload
        /// answers.
        /// </summary>
        private string mLastServerResponse = String.Empty;
        private Color reqColor = new Color(0.0f, 1.0f, 0.0f);
        /// <summary>
        /// The colour Log passes along with every message.
        /// </summary>
        private Color ansColor = new Color(0.3f, 0.3f, 1.0f);
        /// <summary>
        /// -1 until GetAccountStatusCallBack has read an answer; set back to -1 by each
        /// UpdateAccount call.
        /// </summary>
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
        /// Only status 0 counts as online; -1 (no answer) and every other code count as offline.
        /// </summary>
        public Boolean SystemOnline { get { return mServerStatus == 0; } }
        public int AccountID { get { return mAccountID; } }
        public string LastServerResponse { get { return mLastServerResponse; } }
        #endregion
        #region Events

        public delegate void UpdateAccountDelegate(int result);
        public delegate void LogDelegate(String result, Color col);

        /// <summary>
        /// Both the status and user callbacks call this after updating their fields, whether the
        /// answer parsed or not.
        /// </summary>
        protected virtual void RaiseConnectStatusChanged(System.EventArgs e)
        {
            if (ConnectStatusChanged != null)
            {
                ConnectStatusChanged(this, e);
            }
        }

        #endregion
        #region Methods

        public delegate void UploadFinishedDelegate(int result, int file_id);

        /// <summary>
        /// Construction has a network side effect: it sets the shared address and sends a status
        /// query at once.
        /// </summary>
        public ConnectionManager(String serverAdress, String userID, String deviceID, string platform, string OSVersion, int appVersion, int subVersion)
        {
            mServerAdress = serverAdress;
            mUserID = userID;
            mUserName = "";
            mPassWord = "";

            // Runs during construction, before the logging constructor has assigned mLogDelegate,
            // so the request it logs does not reach that delegate (the answer, logged later, does).
            CheckServerStatus(platform, OSVersion, appVersion, subVersion);
        }

        public ConnectionManager(String serverAdress, String userID, String deviceID, string platform, string OSVersion, int appVersion, int subVersion, LogDelegate logDelegate)
            : this(serverAdress, userID, deviceID, platform, OSVersion, appVersion, subVersion)
        {
            mLogDelegate = logDelegate;
        }

        public void Abort()
        {
            // Aborting makes the pending callbacks call FinalizeRequest, which removes entries
            // from mActiveRequests; looping over a copy keeps that removal from changing the list
            // being enumerated.
            List<ConnectionInfo> cis = new List<ConnectionInfo>(mActiveRequests);

            foreach (ConnectionInfo ci in cis)
            {
                ci.Abort();
            }
        }

        /// <summary>
        /// Compares requests by reference and returns the first match, or null when none is
        /// registered; a null request throws instead.
        /// </summary>
        private ConnectionInfo FindRequest(System.Net.HttpWebRequest req)
        {
            if (req == null)
            {
                throw new ArgumentNullException();
            }
            foreach (ConnectionInfo ci in mActiveRequests)
            {
                if (ci.Request == req)
                {
                    return ci;
                }
            }
            return null;
        }

        public void AbortRequest(System.Net.HttpWebRequest req)
        {
            // FindRequest returns null for an unknown request, so one that was never added is
            // ignored.
            ConnectionInfo ci = FindRequest(req);
            if (ci != null)
            {
                ci.Abort();
            }
        }

        /// <summary>
        /// Unlike FinalizeRequest, which ignores an unknown request, this throws when the request
        /// is not registered.
        /// </summary>
        internal ConnectionInfo RemoveRequest(System.Net.HttpWebRequest req)
        {
            ConnectionInfo ci = FindRequest(req);
            if (ci == null)
            {
                throw new Exception("HttpWebRequest not found");
            }
            mActiveRequests.Remove(ci);
            return ci;
        }

        public void AddRequest(System.Net.HttpWebRequest req)
        {
            // The same lock FinalizeRequest takes, so adds and removals from different callbacks
            // do not interleave.
            lock (mActiveRequests)
            {
                mActiveRequests.Add(new ConnectionInfo(req, null));
            }
        }

        /// <summary>
        /// Starts a GET of ServerAdress + query, kept among the active requests until its answer
        /// is read with ReadAnswer; the request is callback's AsyncState.
        /// </summary>
        public System.Net.HttpWebRequest SendRequest(String query, AsyncCallback callback)
        {
            // WebRequest.Create throws for an invalid URI before anything is registered, and the
            // request uses GET by default.
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)WebRequest.Create(mServerAdress + query);
            // Registered before the response is requested, so even a callback that completes at
            // once finds the entry for FinalizeRequest to remove.
            AddRequest(req);
            Log(req.Method + " " + req.RequestUri);
            // The request itself is the state object, which is how ReadAnswer and the callbacks
            // get it back.
            req.BeginGetResponse(callback, req);
            return req;
        }

        /// <summary>
        /// Ends a request begun with the request as AsyncState and returns its answer, rewound;
        /// throws (after logging) when the request failed or was aborted.
        /// </summary>
        public MemoryStream ReadAnswer(IAsyncResult result)
        {
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)result.AsyncState;
            try
            {
                MemoryStream answer = new MemoryStream();
                // EndGetResponse throws for aborted requests and error statuses, which sends
                // control to the catch block.
                using (WebResponse response = req.EndGetResponse(result))
                {
                    // The whole body is buffered in memory before the response is disposed.
                    CopyStream(response.GetResponseStream(), answer);
                }
                // Rewound so callers read from the start; without this they would see an empty
                // stream.
                answer.Position = 0;
                Log(req.RequestUri + " answered " + answer.Length + " bytes");
                return answer;
            }
            catch (Exception e)
            {
                Log(req.RequestUri + " failed: " + e.Message);
                // Rethrown so each callback's own catch decides the outcome; the finally block
                // still removes the request on both paths.
                throw;
            }
            finally
            {
                FinalizeRequest(req);
            }
        }

        /// <summary>
        /// The answer as text, kept as LastServerResponse.
        /// </summary>
        public String ReadTextAnswer(IAsyncResult result)
        {
            // The whole answer, including any trailing newline, is stored; callers split it into
            // lines themselves.
            mLastServerResponse = new StreamReader(ReadAnswer(result)).ReadToEnd();
            Log(mLastServerResponse);
            return mLastServerResponse;
        }

        public delegate void DownloadFinishedDelegate(Stream downloadStream, string filename);

        /// <summary>
        /// Every message gets ansColor; with no delegate set, messages are dropped.
        /// </summary>
        public void Log(String s)
        {
            if (mLogDelegate != null)
            {
                mLogDelegate(s, ansColor);
            }
        }

        /// <summary>
        /// Drops a finished, failed or aborted request from the active requests.
        /// </summary>
        public static void FinalizeRequest(System.Net.HttpWebRequest req)
        {
            lock (mActiveRequests)
            {
                // Matches by reference; removing a request that is already gone does nothing, so a
                // second call is harmless.
                mActiveRequests.RemoveAll(ci => ci.Request == req);
            }
        }

        public LogDelegate mLogDelegate = null;
        public UpdateAccountDelegate mUpdateAccountDelegate = null;

        /// <summary>
        /// The answer is three lines: account id, user name, permissions.
        /// </summary>
        private void CheckUserCallBack(System.IAsyncResult result)
        {
            try
            {
                // For example the answer "42\nplayer\n8" gives account 42, name "player" and
                // UserPermissions.Admin. An answer with fewer than three lines throws and logs
                // out, but fields assigned before the failing line keep their new values.
                String[] lines = ReadTextAnswer(result).Split('\n');
                mAccountID = int.Parse(lines[0]);
                mUserName = lines[1];
                // The cast accepts any integer; since the values are powers of two, 3 yields
                // DebugUpload | UploadIgnore.
                mUserPerm = (UserPermissions)int.Parse(lines[2]);
                mLoggedIn = true;
            }
            catch (Exception)
            {
                mLoggedIn = false;
            }
            // Raised on both success and failure, so listeners re-read LoggedIn.
            RaiseConnectStatusChanged(System.EventArgs.Empty);
        }

        /// <summary>
        /// Logs in with the account of this device; the server makes one on the first visit.
        /// </summary>
        public void CheckUserID(String deviceID)
        {
            // Escaping keeps characters such as '&' in the device id from ending the parameter
            // early; the answer goes to CheckUserCallBack.
            SendRequest("user?device=" + Uri.EscapeDataString(deviceID), CheckUserCallBack);
        }

        /// <summary>
        /// The answer is three lines: status (0 online), status message, message of the day.
        /// Without an answer, or with the system not online, the player is no longer logged in.
        /// </summary>
        private void CheckServerStatusCallBack(System.IAsyncResult result)
        {
            try
            {
                String[] lines = ReadTextAnswer(result).Split('\n');
                mServerStatus = int.Parse(lines[0]);
                mServerStatusMessage = lines[1];
                mServerMOTD = lines[2];
                // Connected means a readable status answer arrived, even if the system is not
                // online.
                mConnected = true;
            }
            catch (Exception)
            {
                // A failed or malformed answer resets the status to -1, so SystemOnline turns
                // false below.
                mServerStatus = -1;
                mConnected = false;
            }
            // For example status "1" parses and sets Connected, yet it is not 0, so the player is
            // logged out.
            if (!SystemOnline)
            {
                mLoggedIn = false;
            }
            RaiseConnectStatusChanged(System.EventArgs.Empty);
        }

        public void CheckServerStatus(string platform, string OSVersion, int appVersion, int subVersion)
        {
            SendRequest("status?platform=" + Uri.EscapeDataString(platform) + "&os=" + Uri.EscapeDataString(OSVersion)
                + "&version=" + appVersion + "&sub=" + subVersion, CheckServerStatusCallBack);
        }

        /// <summary>
        /// Renames the account; deferredAction gets 0 once the server has taken the name (then
        /// UserName), -1 if not.
        /// </summary>
        public int UpdateAccount(String username, String password, UpdateAccountDelegate deferredAction)
        {
            // One field holds the delegate, so an answer arriving after a newer call is reported
            // to the newer call's delegate.
            mUpdateAccountDelegate = deferredAction;
            createAccountResult = -1;
            // Sends mAccountID as CheckUserCallBack left it, which is -1 before any login.
            SendRequest("account?account=" + mAccountID + "&name=" + Uri.EscapeDataString(username), GetAccountStatusCallBack);

            // The result comes later, to deferredAction. -1 matches the initial createAccountResult
            // and mAccountID values and signals that no account update has taken place yet.
            return -1;
        }

        private void GetAccountStatusCallBack(System.IAsyncResult result)
        {
            try
            {
                // Any answer that reads without an exception counts as success, and its whole
                // text, even an empty one, becomes the user name.
                mUserName = ReadTextAnswer(result);
                createAccountResult = 0;
            }
            catch (Exception)
            {
                createAccountResult = -1;
            }
            // Called on both paths, with 0 on success or -1 on failure.
            mUpdateAccountDelegate(createAccountResult);
        }

        /// <summary>
        /// Uploads to the server's upload address.
        /// </summary>
        public void HttpUploadFile(Stream stream, String filename, String contentType, Dictionary<string, string> nvc, UploadFinishedDelegate uploadFinishedDelegate)
        {
            // Builds the URL from the shared address plus "upload".
            HttpUploadFile(mServerAdress + "upload", stream, filename, contentType, nvc, uploadFinishedDelegate);
        }

        /// <summary>
        /// Posts the name/value pairs and the stream as one file part of a multipart form;
        /// uploadFinishedDelegate gets 0 and the id the server answers, or -1, -1. One upload at
        /// a time.
        /// </summary>
        public void HttpUploadFile(String url, Stream stream, String filename, String contentType, Dictionary<string, string> nvc, UploadFinishedDelegate uploadFinishedDelegate)
        {
            // Kept in fields because GetRequestStreamCallback reads them later; starting another
            // upload before then replaces them.
            mFileStream = stream;
            mFileName = filename;
            mContentType = contentType;
            mNVC = nvc;
            mUploadFinishedDelegate = uploadFinishedDelegate;
            // The boundary is a run of dashes plus the current tick count in hex, which makes it
            // unlikely to occur in the body.
            mBoundary = "---------------------------" + DateTime.Now.Ticks.ToString("x");
            // The leading CRLF ends the previous part's value; before the first part it forms a
            // preamble, which the multipart format allows.
            mBoundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + mBoundary + "\r\n");

            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            // The header names the boundary without the "--" that every delimiter line in the body
            // carries.
            req.ContentType = "multipart/form-data; boundary=" + mBoundary;
            // Registered so Abort reaches it; removal happens through ReadAnswer on the response
            // path or FinalizeRequest on failure.
            AddRequest(req);
            Log(req.Method + " " + req.RequestUri + " " + filename);
            req.BeginGetRequestStream(GetRequestStreamCallback, req);
        }

        private String mContentType = "application/x-zip-compressed";
        private String mFileName = "";
        private String mBoundary = "";
        private Dictionary<string, string> mNVC = new Dictionary<string, string>();
        private Stream mFileStream;
        private byte[] mBoundaryBytes;
        public UploadFinishedDelegate mUploadFinishedDelegate = null;

        private void WriteText(Stream stream, String text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private void GetRequestStreamCallback(IAsyncResult asynchronousResult)
        {
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                // Disposing the request stream completes the body before the response is
                // requested.
                using (Stream body = req.EndGetRequestStream(asynchronousResult))
                {
                    // For example the pair ("world", "7") writes "\r\n--B\r\nContent-Disposition:
                    // form-data; name=\"world\"\r\n\r\n7", where B is the boundary.
                    foreach (KeyValuePair<string, string> pair in mNVC)
                    {
                        body.Write(mBoundaryBytes, 0, mBoundaryBytes.Length);
                        WriteText(body, "Content-Disposition: form-data; name=\"" + pair.Key + "\"\r\n\r\n" + pair.Value);
                    }
                    body.Write(mBoundaryBytes, 0, mBoundaryBytes.Length);
                    WriteText(body, "Content-Disposition: form-data; name=\"file\"; filename=\"" + mFileName + "\"\r\nContent-Type: " + mContentType + "\r\n\r\n");
                    // Copies from the stream's current position to its end; the stream is neither
                    // rewound nor closed here.
                    CopyStream(mFileStream, body);
                    // The closing delimiter ends with "--" to mark the last part.
                    WriteText(body, "\r\n--" + mBoundary + "--\r\n");
                }
                // The response goes to GetResponseCallback, whose ReadTextAnswer call ends up in
                // ReadAnswer, which removes the request.
                req.BeginGetResponse(GetResponseCallback, req);
            }
            catch (Exception e)
            {
                // ReadAnswer never runs on this path, so the request is removed here and failure
                // is reported as -1, -1.
                Log(req.RequestUri + " failed: " + e.Message);
                FinalizeRequest(req);
                mUploadFinishedDelegate(-1, -1);
            }
        }

        private void GetResponseCallback(IAsyncResult asynchronousResult)
        {
            int fileID = -1;
            try
            {
                // The whole answer must parse as an integer; for example "17" reports (0, 17),
                // while "abc" or an aborted request reports (-1, -1).
                fileID = int.Parse(ReadTextAnswer(asynchronousResult));
            }
            catch (Exception)
            {
            }
            // A server answer of -1 is indistinguishable from a failure and is reported as one.
            mUploadFinishedDelegate(fileID == -1 ? -1 : 0, fileID);
        }

        private Stream mDownloadStream;
        public DownloadFinishedDelegate mDownloadFinishedDelegate = null;

        /// <summary>
        /// Downloads ServerAdress + file; downloadFinishedDelegate gets the content (null if the
        /// download failed) and the file's name. One download at a time.
        /// </summary>
        public void HttpDownloadFile(String file, DownloadFinishedDelegate downloadFinishedDelegate)
        {
            mDownloadFinishedDelegate = downloadFinishedDelegate;
            // The file path is appended unescaped to the address; the answer goes to
            // DownloadCallBack.
            SendRequest(file, DownloadCallBack);
        }

        public static void CopyStream(Stream input, Stream output)
        {
            // Reads 32 KB at a time until Read returns 0; neither stream is rewound or closed.
            byte[] buffer = new byte[32768];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        public void DownloadCallBack(IAsyncResult result)
        {
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)result.AsyncState;
            try
            {
                // ReadAnswer returns the content already rewound to position 0.
                mDownloadStream = ReadAnswer(result);
            }
            catch (Exception)
            {
                mDownloadStream = null;
            }
            // The name is the last segment of the request path, without the query; for example
            // "worlds/a.zip" gives "a.zip". The delegate is called with null content on failure.
            mDownloadFinishedDelegate(mDownloadStream, Path.GetFileName(req.RequestUri.AbsolutePath));
        }

        /// <summary>
        /// The values are powers of two, so they can be combined bitwise into one permission value.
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
