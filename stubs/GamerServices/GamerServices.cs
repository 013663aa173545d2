// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA's sign-in and billing services,
// which MonoGame has not). It is not rebuilt: the desktop's user is the one signed-in gamer,
// with an anonymous id derived from the user name, and the game is unpaid (trial) unless a
// test's own call sets Guide.SimulateTrialMode to false. The marketplace only records each
// request, the store's pages (an app's detail or review page) too; it never turns one into a
// licence. No message box is shown: each is recorded and ends at once with no button chosen.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static readonly List<PlayerIndex> sMarketplaceRequests = new List<PlayerIndex>();

        /// <summary>True (unpaid) unless a test sets it.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>The store requests made so far, for the player who made each.</summary>
        public static IList<PlayerIndex> MarketplaceRequests { get { return sMarketplaceRequests.AsReadOnly(); } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            sMarketplaceRequests.Add(player);
        }

        private static readonly List<string> sStoreRequests = new List<string>();

        /// <summary>The store pages asked for so far: "detail:" or "review:", then the app id.</summary>
        public static IList<string> StoreRequests { get { return sStoreRequests.AsReadOnly(); } }

        public static void ShowMarketplaceDetail(string appId)
        {
            sStoreRequests.Add("detail:" + appId);
        }

        public static void ShowMarketplaceReview(string appId)
        {
            sStoreRequests.Add("review:" + appId);
        }

        private static readonly List<string> sMessageBoxRequests = new List<string>();

        /// <summary>The titles of the message boxes asked for so far.</summary>
        public static IList<string> MessageBoxRequests { get { return sMessageBoxRequests.AsReadOnly(); } }

        /// <summary>Records the box and calls back at once: no box is shown, no button chosen.</summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, AsyncCallback callback, object state)
        {
            sMessageBoxRequests.Add(title);
            IAsyncResult result = Task.CompletedTask;
            if (callback != null) callback(result);
            return result;
        }

        /// <summary>No box is ever shown here, so none has a button chosen.</summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return null;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class SignedInGamer
    {
        public SignedInGamer(string gamertag) { Gamertag = gamertag; }
        public string Gamertag { get; private set; }
        public bool IsSignedInToLive { get { return true; } }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();

        /// <summary>An id derived from the gamertag: "ID", then 32 hex digits.</summary>
        public string AnonymousId
        {
            get { return "ID" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Gamertag))); }
        }
    }

    public class SignedInGamerCollection
    {
        private readonly SignedInGamer mGamer = new SignedInGamer(Environment.UserName);

        /// <summary>The desktop's one player holds every controller.</summary>
        public SignedInGamer this[PlayerIndex index] { get { return mGamer; } }
    }

    public static class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
