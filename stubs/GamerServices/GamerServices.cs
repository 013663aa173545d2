// Stand-in for Microsoft.Xna.Framework.GamerServices (XNA's sign-in and billing services,
// which MonoGame has not). It is not rebuilt: the desktop's user is the one signed-in gamer,
// with an anonymous id derived from the user name, and the game is unpaid (trial) unless a
// test's own call sets Guide.SimulateTrialMode to false. The marketplace only records each
// request; it never turns one into a licence.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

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
