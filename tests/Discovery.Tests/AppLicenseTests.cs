/*
 * Checks AppLicense's static helpers without running the game: the hash format, that the anonymous
 * ids repeat, that SendInfo's stats request carries the expected query, and that the store and buy
 * calls land in Guide's recorded request lists while the license stays a trial. The stats test
 * points AppLicense.mServer at a raw loopback TCP listener and puts the old value back in finally,
 * so other tests keep the configured server.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Microsoft.Xna.Framework.GamerServices;
using SollaRio;
using Xunit;

namespace Discovery.Tests
{
    public class AppLicenseTests
    {
        [Fact]
        public void CalculateMD5HashGivesTheHexDigest()
        {
            // The expected digest is 32 uppercase hex characters, and the comparison is
            // case-sensitive, so each byte must come out as two uppercase hex digits.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", AppLicense.CalculateMD5Hash("abc"));
        }

        [Fact]
        public void TheDeviceAndPlayerIdsAreStableAndNotEmpty()
        {
            string device = AppLicense.GetDeviceAnonymousID();
            // Each id is 32 characters long and two calls must give the same value.
            Assert.Equal(32, device.Length);
            Assert.Equal(device, AppLicense.GetDeviceAnonymousID());

            string player = AppLicense.GetWindowsLiveAnonymousID();
            Assert.Equal(32, player.Length);
            Assert.Equal(player, AppLicense.GetWindowsLiveAnonymousID());
        }

        [Fact]
        public void TheStatsRequestReachesTheServerWithTheQuerySendInfoBuilds()
        {
            // Port 0 lets the system pick a free port, and a plain TCP listener lets the test read
            // the raw request line that SendInfo sends.
            TcpListener server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            string old = AppLicense.mServer;
            try
            {
                AppLicense.mServer = "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
                AppLicense.DetermineIsTrial();
                AppLicense.SendInfo(AppLicense.RegInfoMode.Activate);

                // Poll takes microseconds, so this waits up to ten seconds for a connection; a
                // request that never comes fails the assertion instead of blocking AcceptTcpClient
                // forever.
                Assert.True(server.Server.Poll(10000000, SelectMode.SelectRead));
                using (TcpClient client = server.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    string requestLine = new StreamReader(stream, Encoding.ASCII).ReadLine();
                    // A minimal HTTP 200 reply with a two-byte body is written back so the
                    // client's request can finish.
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                    stream.Write(answer, 0, answer.Length);

                    // Only the start is compared because the junk parameter's value is not fixed
                    // here; dn and manu are empty and extra1 is 101.
                    Assert.StartsWith("GET /rentazastats/devices_chk.php?di=" + AppLicense.GetDeviceAnonymousID()
                        + "&dn=&manu=&extra1=101&extra2=" + AppLicense.AssemblyVersion + "&junk=", requestLine);
                }
            }
            finally
            {
                AppLicense.mServer = old;
                server.Stop();
            }
        }

        [Fact]
        public void TheStoreActionsReachTheStandInAndTheGameStaysATrial()
        {
            AppLicense.GotoApp("OTHER_APP");
            // Each store call appends to Guide.StoreRequests, so the newest request is the last
            // entry.
            Assert.Equal("detail:OTHER_APP", Guide.StoreRequests[Guide.StoreRequests.Count - 1]);
            AppLicense.GotoFullVersion();
            Assert.StartsWith("detail:", Guide.StoreRequests[Guide.StoreRequests.Count - 1]);
            AppLicense.OpenMarketplaceReview();
            Assert.StartsWith("review:", Guide.StoreRequests[Guide.StoreRequests.Count - 1]);
            int boxes = Guide.MessageBoxRequests.Count;
            AppLicense.SuggestBuy();
            // SuggestBuy adds exactly one message box request.
            Assert.Equal(boxes + 1, Guide.MessageBoxRequests.Count);

            AppLicense.DetermineIsTrial();
            // None of these calls buys the game, so the license still reads as a trial.
            Assert.True(AppLicense.IsTrial);
        }
    }
}
