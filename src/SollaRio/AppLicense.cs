/*
 * Holds static app-wide state and helpers for licensing, store access and reporting. It records
 * trial mode and assembly and OS details, and reports a device hash, product id and version to a
 * statistics server over HTTP. It also opens store pages, purchase prompts, e-mail drafts and web
 * links. DetermineIsTrial and DetermineAssemblyInfo should run before SendInfo and SendBugReport,
 * which read what they set. Network and browser failures go to Log, which forwards them in red to
 * sLogDelegate when one is set, and are not rethrown.
 */
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;


namespace SollaRio
{
    public class AppLicense
    {
        /// <summary>
        /// Set from Guide.IsTrialMode by DetermineIsTrial, and false until then.
        /// </summary>
        public static bool IsTrial
        {
            get;
            private set;
        }

        public static bool IsLite
        {
            get;
            private set;
        }

        public static bool Is512MB
        {
            get;
            private set;
        }

        /// <summary>
        /// Set by DetermineAssemblyInfo and null before it runs; SendBugReport then concatenates it
        /// as empty text.
        /// </summary>
        public static string AssemblyInfo
        {
            get;
            private set;
        }

        public static Version AssemblyVersion
        {
            get;
            private set;
        }

        public static string OSVersion
        {
            get;
            private set;
        }

        public static string Platform
        {
            get;
            private set;
        }

        public static void DetermineIsTrial()
        {
            IsTrial = Guide.IsTrialMode;
        }

        /// <summary>
        /// Product ids that SendInfo reports, before its trial and lite offsets.
        /// </summary>
        public static class RegInfoMode
        {
            public const int Activate = 100;
        }

        /// <summary>
        /// GetWindowsLiveAnonymousID keeps 32 characters of AnonymousId, starting at index 2.
        /// </summary>
        private static readonly int ANIDLength = 32;
        private static readonly int ANIDOffset = 2;

        public delegate void LogDelegate(String result, Color col);
        /// <summary>
        /// Receives each Log message; when this is null, Log drops messages.
        /// </summary>
        public static LogDelegate sLogDelegate = null;
        /// <summary>
        /// The colour used for every Log message.
        /// </summary>
        private static Color ansColor = new Color(1f, 0f, 0f);

        public static bool mOneTimeInit = true;
        public static bool mWindowsSimulateBuy = false;
        // DISCOVERY_STATS_SERVER points the stats request at a stand-in on this machine.
        public static String mServer = Environment.GetEnvironmentVariable("DISCOVERY_STATS_SERVER") ?? "http://www.rentaza.example";

        /// <summary>
        /// GotoFullVersion and OpenMarketplaceReview both open store pages for this id.
        /// </summary>
        private static string mDiscoveryAppID = "00000000-0000-0000-0000-000000000000";

        public static void Log(string s)
        {
            if (sLogDelegate != null) sLogDelegate(s, ansColor);
        }

        public static bool DoExit()
        {
            // Always answers false.
            return false;
        }

        /// <summary>
        /// The signed-in player's anonymous id, cut out of the sign-in service's id string; empty
        /// when no one is signed in.
        /// </summary>
        public static string GetWindowsLiveAnonymousID()
        {
            String result = String.Empty;
            SignedInGamer gamer = Gamer.SignedInGamers[PlayerIndex.One];
            // The id must be at least 34 characters long. A 40-character id yields characters 2
            // through 33, while a shorter id or no gamer at PlayerIndex.One gives the empty
            // string.
            if (gamer != null && gamer.AnonymousId.Length >= ANIDOffset + ANIDLength)
            {
                result = gamer.AnonymousId.Substring(ANIDOffset, ANIDLength);
            }
            return result;
        }

        /// <summary>
        /// The MD5 digest of the UTF-8 bytes of input, as 32 hex digits.
        /// </summary>
        public static String CalculateMD5Hash(String input)
        {
            // Convert.ToHexString writes uppercase digits, so comparing against lowercase MD5 hex
            // needs a case-insensitive comparison.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        }

        /// <summary>
        /// This machine's name, hashed, so the same device always gives the same id.
        /// </summary>
        public static String GetDeviceAnonymousID()
        {
            // The id changes if the machine is renamed, and two machines with the same name share
            // it.
            String result = CalculateMD5Hash(Environment.MachineName);
            return result;
        }

        private static void MessageBoxEndNoAction(IAsyncResult result)
        {
            // Completes a message box without looking at which button was chosen.
            Guide.EndShowMessageBox(result);
        }

        public static void SendInfo(int productIDInt)
        {
            try
            {
                String WindowsLiveAccount = String.Empty;
                String machineName = String.Empty;

                String deviceIDString = GetDeviceAnonymousID();

                // This starting value is replaced by the assignment below before anything is sent.
                String cmd = "/rentazastats/devices_chk.php?di=0123456&dn=TESTPC&manu=INTELAMD";

                String productID = productIDInt.ToString();
                // Lite is checked after trial and wins. With 100 passed in, trial gives 101, lite
                // gives 102, and both together also give 102, not 103.
                if (IsTrial == true)
                {
                    productID = (productIDInt + 1).ToString();
                }
                if (IsLite == true)
                {
                    productID = (productIDInt + 2).ToString();
                }

                Assembly assem = Assembly.GetExecutingAssembly();
                AssemblyName assemName = new AssemblyName(assem.FullName);
                // Stores the version as a side effect, so AssemblyVersion stays null until
                // SendInfo runs.
                AssemblyVersion = assemName.Version;

                // Values are appended without URL escaping. dn and manu go out empty because their
                // variables stay empty in this method. The timestamp, to the second, makes
                // requests sent in different seconds use different URLs.
                cmd = "/rentazastats/devices_chk.php?di=" + deviceIDString + "&dn=" + WindowsLiveAccount + "&manu=" + machineName
                                    + "&extra1=" + productID + "&extra2=" + AssemblyVersion.ToString() + "&junk=" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss")
                                    ;
                SendHTTP(cmd);
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Sends a GET for msg, a path and query, to mServer; the answer arrives in
        /// GetStatusesCallBack. Failures are logged through Log and not rethrown.
        /// </summary>
        public static void SendHTTP(String msg)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mServer + msg);
                // Returns before any response arrives. The request object travels as the async
                // state so the callback can end it.
                request.BeginGetResponse(new AsyncCallback(GetStatusesCallBack), request);
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        public static void GetStatusesCallBack(IAsyncResult result)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)result.AsyncState;
                // The response body is not read; closing the response releases its connection.
                // Errors such as non-success statuses reach the catch below.
                request.EndGetResponse(result).Close();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Opens the store's page of the app with that id.
        /// </summary>
        public static void GotoApp(String appid)
        {
            Guide.ShowMarketplaceDetail(appid);
        }

        public static void GotoFullVersion()
        {
            GotoApp(mDiscoveryAppID);
        }
        public static bool CanBuyGame(PlayerIndex player)
        {
            // A player who is not signed in, is signed in only locally, or lacks the purchase
            // privilege cannot buy.
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            if (gamer == null)
            {
                return false;
            }
            if (!gamer.IsSignedInToLive)
            {
                return false;
            }
            return gamer.Privileges.AllowPurchaseContent;
        }


        public static void Buy()
        {
            // The same controller index is used for the check and for the store, so nothing opens
            // when that player cannot buy.
            if (CanBuyGame(InputSimplifier.Instance.ActiveControllerIndex))
            {
                Guide.ShowMarketplace(InputSimplifier.Instance.ActiveControllerIndex);
            }
        }

        public static void OpenMarketplaceReview()
        {
            Guide.ShowMarketplaceReview(mDiscoveryAppID);
        }

        /// <summary>
        /// Hands url, a web address or a mailto: link, to the desktop's handler. Failures are
        /// logged through Log and not rethrown.
        /// </summary>
        public static void OpenWebBrowser(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        private Color reqColor = new Color(0f, 1f, 0f);

        private static void MessageBoxEnd(IAsyncResult result)
        {
            // returnedValue is null when the box is dismissed without a button. Only index 0,
            // "Buy", leads on, and null never equals 0.
            int? returnedValue = Guide.EndShowMessageBox(result);

            if (returnedValue == 0)
            {
                GotoFullVersion();
            }
        }

        /// <summary>
        /// Asks whether to buy; the first button goes on to the full version (MessageBoxEnd).
        /// </summary>
        public static void SuggestBuy()
        {
            // Returns at once; the answer arrives later in MessageBoxEnd, with button 0 as the
            // default.
            Guide.BeginShowMessageBox("Buy the full version?", "The full version has no time limit for your worlds and shares them in the cloud.",
                new string[] { "Buy", "Later" }, 0, MessageBoxEnd, null);
        }

        /// <summary>
        /// An e-mail inviting a friend to the game, for the player to address.
        /// </summary>
        public static void SendEmail(string productname)
        {
            // Uri.EscapeDataString turns spaces into %20 and escapes & and =, so the product name
            // cannot break the mailto query.
            OpenWebBrowser("mailto:?subject=" + Uri.EscapeDataString("Try " + productname)
                + "&body=" + Uri.EscapeDataString("I build worlds in " + productname + ". Have a look!"));
        }

        /// <summary>
        /// An e-mail for a bug report, with the game's version and the platform filled in.
        /// </summary>
        public static void SendBugReport(string productname)
        {
            // Reads AssemblyInfo, Platform and OSVersion, so DetermineAssemblyInfo should have run
            // first; otherwise those parts come out empty.
            OpenWebBrowser("mailto:?subject=" + Uri.EscapeDataString(productname + " bug report")
                + "&body=" + Uri.EscapeDataString(AssemblyInfo + ", " + Platform + " " + OSVersion + "\n\nWhat happened:\n"));
        }

        public static void DetermineAssemblyInfo()
        {
            String name = "undefined";
            Assembly assemblyObject = Assembly.GetExecutingAssembly();
            Object[] attribs = assemblyObject.GetCustomAttributes(false);
            // The product name found in this loop is later replaced by the assembly's simple name.
            foreach (Object attrib in attribs)
            {
                if (attrib is System.Reflection.AssemblyProductAttribute)
                {
                    name = ((System.Reflection.AssemblyProductAttribute)attrib).Product;
                }
                if (attrib is System.Reflection.AssemblyFileVersionAttribute)
                {
                    String version = ((System.Reflection.AssemblyFileVersionAttribute)attrib).Version;
                }
            }

            // Is512MB is set to true unconditionally.
            Is512MB = true;
            // Platform is the PlatformID enum name, such as Win32NT, and OSVersion is a dotted
            // version string.
            Platform = Environment.OSVersion.Platform.ToString();
            OSVersion = Environment.OSVersion.Version.ToString();
            AssemblyName name1 = assemblyObject.GetName();
            Version assemblyVersion = assemblyObject.GetName().Version;
            name = name1.Name;

            AssemblyInfo = name + " ( " + assemblyVersion.ToString() + " )";
        }
    }
}
