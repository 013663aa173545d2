/*
 * Drives the running game against a local CloudServer: CloudStandIn starts it on a free loopback
 * port in a fresh temp folder and publishes its address through DISCOVERY_CLOUD_SERVER, and
 * GameFixture does this before it creates Game1. Each test works the game's own screens by reading
 * private button fields through reflection and clicking their positions, then steps frames until
 * the asynchronous cloud calls show up in the game state. Tests also query or seed the server
 * directly over HTTP to check what the game stored. Paid wraps most tests so they leave the game a
 * trial on the start screen with empty local slots.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using CloudService;
using Discovery.Screens;
using Microsoft.AspNetCore.Builder;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// The cloud stand-in (stubs/CloudServer) for the game tests, on a free loopback port with a
    /// new folder; Game1 finds it through DISCOVERY_CLOUD_SERVER.
    /// </summary>
    public static class CloudStandIn
    {
        /// <summary>
        /// Kept so that Stop can shut the server down; Start must run first, because sServer and
        /// Folder are null until then.
        /// </summary>
        private static WebApplication sServer;
        public static string Folder { get; private set; }
        public static string Address { get; private set; }

        public static void Start()
        {
            // A new GUID-named folder per run keeps uploads from earlier runs out of the listings;
            // Stop deletes it with everything in it.
            Folder = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
            sServer = CloudServer.Program.Start(0, Folder);
            // With port 0 the first bound URL carries the port actually chosen, and the trailing
            // slash lets queries such as user?device=... be appended directly, as Ask does.
            Address = sServer.Urls.First() + "/";
            // Set here so the variable is in place before GameFixture constructs Game1.
            Environment.SetEnvironmentVariable("DISCOVERY_CLOUD_SERVER", Address);
        }

        public static void Stop()
        {
            // Waits for the server to stop before removing its folder.
            sServer.StopAsync().Wait();
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// Shares the single GameFixture with the other classes of the Game collection, which disables
    /// parallel runs, so these tests change one game in turn.
    /// </summary>
    [Collection("Game")]
    public class CloudTests
    {
        /// <summary>
        /// One client serves every direct request the tests make to the server.
        /// </summary>
        private static readonly HttpClient sHttp = new HttpClient();
        private readonly GameFixture mGame;

        public CloudTests(GameFixture game)
        {
            mGame = game;
        }

        private Game1 Game { get { return mGame.Game; } }
        private ConnectionManager Cloud { get { return Game.mConnectionManager; } }
        private InputSimplifier Input { get { return Game.InputPlayer0; } }
        private WorldBrowser Browser { get { return Game.WorldMenu.WorldBrowserScreen; } }

        private static object Get(object o, string field)
        {
            // Reads public or private instance fields by name; if the runtime type has no such
            // field, GetField returns null and the GetValue call throws.
            return o.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        /// <summary>Clicks the current screen's button of that field, then runs a frame.</summary>
        private void Press(string button)
        {
            // The button's Position is the 0..1 view point that Click sends to the current screen;
            // the one-frame step lets the screen react, for example by pushing the next screen.
            mGame.Click(((Object2D)Get(Input.CurrentScreen, button)).Position);
            mGame.Step(1);
        }

        private static string Ask(string query)
        {
            // Blocks on the task; a non-success status makes GetStringAsync throw, which fails the
            // test.
            return sHttp.GetStringAsync(CloudStandIn.Address + query).Result;
        }

        private static int AccountOf(string device)
        {
            // The server answers in lines: the first holds the account number, and
            // RenameKeepsTheNewNameOnTheServer reads the name from the second.
            return int.Parse(Ask("user?device=" + Uri.EscapeDataString(device)).Split('\n')[0]);
        }

        /// <summary>Another player's upload, made straight to the stand-in: not a valid world.</summary>
        private static int SeedWorld(string device, int slot, string name)
        {
            // Entries named world.dic and world.data each hold three bytes, so the upload gets an
            // id, but ADownloadThatIsNoValidWorldIsRefused expects the game to reject the
            // download.
            MemoryStream zip = new MemoryStream();
            // Disposing the archive at the end of the using block completes the zip before
            // zip.ToArray reads it, and leaveOpen stops the archive from closing the stream.
            using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (string entry in new[] { "world.dic", "world.data" })
                    using (Stream s = archive.CreateEntry(entry).Open()) s.Write(new byte[] { 1, 2, 3 });
            }
            MultipartFormDataContent form = new MultipartFormDataContent();
            form.Add(new StringContent(AccountOf(device).ToString()), "account");
            form.Add(new StringContent(slot.ToString()), "slot");
            form.Add(new StringContent(name), "name");
            form.Add(new StringContent("1"), "version");
            form.Add(new ByteArrayContent(zip.ToArray()), "file", "world.zip");
            // The server answers the upload with the new world's id as text, which is parsed and
            // returned.
            return int.Parse(sHttp.PostAsync(CloudStandIn.Address + "upload", form).Result.Content.ReadAsStringAsync().Result);
        }

        private object[] Worlds()
        {
            // mAvailableWorlds holds the browser's current page of results; it is copied to an
            // array, so each check sees a snapshot.
            return ((IList)Get(Browser, "mAvailableWorlds")).Cast<object>().ToArray();
        }

        private object CurrentWorld()
        {
            // The world the browser has selected on its current page.
            return Worlds()[Browser.AvailableWorldIndex];
        }

        private void EmptyLocalSlots()
        {
            // Deletes both the saved world and its temp copy for World0 to World2, so all three
            // local slots are free; ADownloadThatIsNoValidWorldIsRefused checks a
            // WorldFileCapacity of 3.
            for (int i = 0; i < 3; i++)
            {
                Game.mAppStorage.DeleteWorld("World" + i);
                Game.mAppStorage.DeleteWorldTemp("World" + i);
            }
        }

        /// <summary>
        /// Paid, logged in with this device's account, on the world menu with its slots empty;
        /// then a trial again on the start screen, the slots emptied again.
        /// </summary>
        private void Paid(Action test)
        {
            // Leaving trial mode lets the cloud screens open instead of SuggestBuyScreen; finally
            // restores it even when the test fails.
            Guide.SimulateTrialMode = false;
            try
            {
                EmptyLocalSlots();
                Input.Clear();
                Game.ShowWorldMenu();
                mGame.Step(1);
                // The server's account for this device, so the wait below ends only when the game
                // has logged into that account.
                int account = AccountOf(AppLicense.GetDeviceAnonymousID());
                Cloud.CheckUserID(AppLicense.GetDeviceAnonymousID());
                // Waits frame by frame for the login; StepUntil fails the test after a minute.
                mGame.StepUntil(() => Cloud.LoggedIn && Cloud.AccountID == account);
                test();
            }
            finally
            {
                Guide.SimulateTrialMode = true;
                Input.BlockScreenPop = false;
                // Both input blocks are cleared so that the next test's clicks reach the screens.
                Input.BlockScreenInput = false;
                Input.Clear();
                Game.ShowStartScreen();
                mGame.Step(1);
                EmptyLocalSlots();
            }
        }

        /// <summary>Saves a new world in the first free local slot, as a new world is saved.</summary>
        private int SaveWorld(string name)
        {
            Game.WorldMenu.Reset();
            // Reset makes the menu reread its slots, so the first null file name marks the first
            // free slot.
            int slot = Array.IndexOf(Game.WorldMenu.mWorldFileNames, null);
            // SetWorld with a slot name opens that world and with null closes it; SaveSnapshot
            // writes it in between, under the new name.
            Game.Terrain.SetWorld("World" + slot, false, 0);
            Game.Terrain.mWorldName = name;
            Game.Terrain.SaveSnapshot();
            Game.Terrain.SetWorld(null, false, 0);
            // A second Reset makes the menu list the world that was just saved.
            Game.WorldMenu.Reset();
            return slot;
        }

        /// <summary>From the world menu to the world's details: its Upload into the server slot.</summary>
        private void Upload(string name, int serverSlot)
        {
            int slot = SaveWorld(name);
            // Button fields are numbered from 1 while slots count from 0, hence slot + 1; slot 0
            // is mWorldButton1.
            Press("mWorldButton" + (slot + 1));
            Press("mPlayEdit");
            Press("mUpload");
            Press("mSlotButton" + (serverSlot + 1));
            Press("mOk");
            // The upload runs over several frames; the wait ends once the details screen is on top
            // and its mUploading flag is false.
            mGame.StepUntil(() => Input.CurrentScreen is WorldDetails && !(bool)Get(Input.CurrentScreen, "mUploading"));
        }

        /// <summary>From the world details: the browser with the player's own worlds, at the named one.</summary>
        private void BrowseOwnWorldsTo(string name)
        {
            // Leaves the details screen so that the world menu's browser button can be pressed.
            Input.PopCurrent();
            Press("mOnlineBrowser");
            // From SearchAll the mode button switches to the player's own worlds and fetches them;
            // in own mode the list is fetched again so the new upload appears.
            if (Browser.CurrSearchMode == WorldBrowser.WorldBrowserSearchMode.SearchAll)
                Press("mChangeSearchMode");
            else
                Browser.RetrieveWorldList();
            mGame.StepUntil(() => Worlds().Any(w => (string)Get(w, "mWorldDescription") == name));
            // Rewinds to the first world, then steps forward at most 50 times, so a missing name
            // fails the assertion instead of looping forever.
            while (Browser.AvailableWorldIndex > 0)
                Press("mPrevButton");
            for (int i = 0; i < 50 && (string)Get(CurrentWorld(), "mWorldDescription") != name; i++)
                Press("mNextButton");
            Assert.Equal(name, Get(CurrentWorld(), "mWorldDescription"));
        }

        [Fact]
        public void StatusAndMessageOfTheDayArrive()
        {
            // status.txt holds three lines: a status code, the status message and the message of
            // the day; code 0 here reads as online.
            File.WriteAllText(Path.Combine(CloudStandIn.Folder, "status.txt"), "0\nOnline\nHello from the stand-in");
            try
            {
                Game.CheckServerStatusSimple();
                mGame.StepUntil(() => Cloud.ServerMOTD == "Hello from the stand-in");
                Assert.True(Cloud.Connected);
                Assert.True(Cloud.SystemOnline);
                Assert.Equal("Online", Cloud.ServerStatusMessage);
            }
            finally
            {
                // Deleted so that later tests get the server's answer without this file.
                File.Delete(Path.Combine(CloudStandIn.Folder, "status.txt"));
            }
        }

        [Fact]
        public void AnOfflineCloudShowsTheServersMessageAndLogsOut()
        {
            Paid(() =>
            {
                File.WriteAllText(Path.Combine(CloudStandIn.Folder, "status.txt"), "2\nDown for maintenance\nSorry");
                try
                {
                    // Code 2 in the file logs the game out; the test waits for the code to arrive
                    // rather than a fixed number of frames.
                    Cloud.CheckServerStatus("test", "test", 0, 0);
                    mGame.StepUntil(() => Cloud.ServerStatus == 2);
                    Assert.False(Cloud.LoggedIn);
                    Press("mOnlineBrowser");
                    // With the cloud down, the browser button shows a message box with the
                    // server's status message instead of the browser.
                    Assert.IsType<MessageBoxScreen>(Input.CurrentScreen);
                    Assert.Equal("Down for maintenance", Game.MessageBox.Text);
                }
                finally
                {
                    File.Delete(Path.Combine(CloudStandIn.Folder, "status.txt"));
                    // The status is checked again after the file is gone, so the game is back
                    // online before Paid's cleanup runs.
                    Cloud.CheckServerStatus("test", "test", 0, 0);
                    mGame.StepUntil(() => Cloud.SystemOnline);
                }
            });
        }

        [Fact]
        public void ANewDeviceGetsAnAccountAndLogsIn()
        {
            Paid(() =>
            {
                int before = Cloud.AccountID;
                // A GUID makes the device id one the server has not seen, so CheckUserID must end
                // with a different account.
                string device = "new-device-" + Guid.NewGuid();
                Cloud.CheckUserID(device);
                mGame.StepUntil(() => Cloud.AccountID != before);
                Assert.True(Cloud.LoggedIn);
                // A new account's default name is Player followed by its number, for example
                // Player7 for account 7.
                Assert.Equal("Player" + Cloud.AccountID, Cloud.UserName);
                Assert.Equal(Cloud.AccountID, AccountOf(device));
            });
        }

        [Fact]
        public void RenameKeepsTheNewNameOnTheServer()
        {
            Paid(() =>
            {
                // -2 means no answer yet; the callback stores the result, and 0 means success.
                int result = -2;
                Cloud.UpdateAccount("Renamed Player", "", r => result = r);
                mGame.StepUntil(() => result != -2);
                Assert.Equal(0, result);
                Assert.Equal("Renamed Player", Cloud.UserName);
                // The second line of the server's user answer holds the stored name.
                Assert.Equal("Renamed Player", Ask("user?device=" + AppLicense.GetDeviceAnonymousID()).Split('\n')[1]);
            });
        }

        [Fact]
        public void UploadASavedWorldToASlotAndSeeTheSlotsName()
        {
            Paid(() =>
            {
                // The tick count makes the name differ between runs, so the label that appears
                // belongs to this upload.
                string name = "Up " + Environment.TickCount % 10000;
                Upload(name, 1);
                Press("mUpload");
                Assert.IsType<SlotSelectorMenu>(Input.CurrentScreen);
                // mSlotButton2 shows server slot 1, where Upload put the world; its text becomes
                // the world's name once the slots are fetched.
                mGame.StepUntil(() => ((TextButton2D)Get(Input.CurrentScreen, "mSlotButton2")).Text == name);
                Press("mCancel");
            });
        }

        [Fact]
        public void ListOwnAndPublicWorldsWithPagingAndById()
        {
            Paid(() =>
            {
                Upload("Own world", 0);
                string seed = "seed-" + Guid.NewGuid();
                // Fifty-one worlds from 17 made-up devices (i / 3 picks the device, i % 3 its
                // slot; i = 50 gives device 16, slot 2), so the public list needs a second page of
                // 50.
                for (int i = 0; i < 51; i++)
                    SeedWorld(seed + i / 3, i % 3, "Seed " + i);

                BrowseOwnWorldsTo("Own world");
                // In own-worlds mode every listed world carries this player's name as author.
                Assert.All(Worlds(), w => Assert.Equal(Cloud.UserName, Get(w, "mAuthor")));

                Press("mChangeSearchMode");
                // The server's own answer for the second page: one tab-separated line per world,
                // with the id first, to compare with the game's page once it arrives.
                string[] second = Ask("worlds?account=-1&id=-1&start=50&end=100").Split('\n');
                // The first public page holds 50 worlds, all with visibility 0.
                mGame.StepUntil(() => Worlds().Length == 50 && Worlds().All(w => (int)Get(w, "mVisibility") == 0));
                // Fifty presses of next move past the page's last world and bring in the next
                // page.
                for (int i = 0; i < 50; i++)
                    Press("mNextButton");
                mGame.StepUntil(() => Worlds().Length == second.Length && (int)Get(Worlds()[0], "mFileID") == int.Parse(second[0].Split('\t')[0]));

                int id = int.Parse(second[0].Split('\t')[0]);
                // Going to an id replaces the list with that single world.
                Press("mGOTOID");
                Game.Keyboard.Input = id.ToString();
                Press("mEnterButton");
                mGame.StepUntil(() => Worlds().Length == 1 && (int)Get(Worlds()[0], "mFileID") == id);

                // From the single-world result, previous brings back a full page of 50.
                Press("mPrevButton");
                mGame.StepUntil(() => Worlds().Length == 50);
            });
        }

        [Fact]
        public void ToggleVisibility()
        {
            Paid(() =>
            {
                Upload("Shown world", 2);
                BrowseOwnWorldsTo("Shown world");
                int id = (int)Get(CurrentWorld(), "mFileID");
                // Visibility 0 lists the world publicly; after the toggle to 1, the server's
                // public query for its id answers empty.
                Assert.Equal(0, Get(CurrentWorld(), "mVisibility"));

                Press("mVisibilityMode");
                mGame.StepUntil(() => (int)Get(CurrentWorld(), "mVisibility") == 1);
                Assert.Equal("", Ask("worlds?account=-1&id=" + id + "&start=0&end=50"));

                Press("mVisibilityMode");
                mGame.StepUntil(() => (int)Get(CurrentWorld(), "mVisibility") == 0);
                Assert.NotEqual("", Ask("worlds?account=-1&id=" + id + "&start=0&end=50"));

                // An id that no world has leaves the list empty: the button then does nothing.
                Press("mGOTOID");
                // The keyboard text is set before Enter, which reads it as the id.
                Game.Keyboard.Input = "999999";
                Press("mEnterButton");
                // Waits until the query has ended with nothing found, so the last press acts on an
                // empty list.
                mGame.StepUntil(() => Worlds().Length == 0 && !(bool)Get(Browser, "mQuerying"));
                Press("mVisibilityMode");
            });
        }

        [Fact]
        public void DownloadAWorldIntoAFreeLocalSlotAndPlayIt()
        {
            Paid(() =>
            {
                Upload("Travelling world", 0);
                Game.WorldMenu.Reset();
                // One local slot is taken by the saved world, which leaves two free.
                Assert.Equal(2, Game.WorldMenu.WorldFileCapacity);

                BrowseOwnWorldsTo("Travelling world");
                Press("mDownload");
                mGame.StepUntil(() => Input.CurrentScreen is MessageBoxScreen);
                Assert.Equal("Download finished", Game.MessageBox.Caption);
                // The download takes a second local slot, so one stays free.
                Assert.Equal(1, Game.WorldMenu.WorldFileCapacity);
                // Two local slots now hold this name, and the last one is taken as the downloaded
                // copy.
                int slot = Array.FindLastIndex(Game.WorldMenu.mCachedWorlds, w => w != null && w.mWorldName == "Travelling world");

                Input.Clear();
                Game.ShowWorldMenu();
                mGame.Step(1);
                Press("mWorldButton" + (slot + 1));
                Press("mPlayEdit");
                Press("mPlay");
                mGame.StepUntil(() => Input.CurrentScreen is HUD);
                // The world played comes from that slot's file, World plus the slot number.
                Assert.Equal("World" + slot, Game.WorldMenu.mWorldFileNames[slot]);
                Assert.Equal("Travelling world", Game.Terrain.mWorldName);
                // Closes the world before Paid returns to the start screen and empties the slots.
                Game.Terrain.SetWorld(null, false, 0);
            });
        }

        [Fact]
        public void ADownloadThatIsNoValidWorldIsRefused()
        {
            Paid(() =>
            {
                // A world seeded by another device is not among this player's own worlds, so it is
                // reached by its id.
                int id = SeedWorld("broken-" + Guid.NewGuid(), 0, "Broken");
                Press("mOnlineBrowser");
                Press("mGOTOID");
                Game.Keyboard.Input = id.ToString();
                Press("mEnterButton");
                mGame.StepUntil(() => Worlds().Length == 1 && (int)Get(Worlds()[0], "mFileID") == id);
                // One more frame before Download is pressed, with the single world already in the
                // list.
                mGame.Step(1);

                Press("mDownload");
                mGame.StepUntil(() => Input.CurrentScreen is MessageBoxScreen);
                Assert.Equal("Download failed", Game.MessageBox.Caption);
                // A refused download leaves all three local slots free.
                Assert.Equal(3, Game.WorldMenu.WorldFileCapacity);
            });
        }

        [Fact]
        public void APreviewIsCachedAndDecoded()
        {
            Paid(() =>
            {
                // Clears the preview cache, so the jpg awaited below has to come from this upload.
                Game.mAppStorage.DeleteCacheFilesSmart("Cache", 0);
                Upload("Pictured world", 1);
                BrowseOwnWorldsTo("Pictured world");
                int id = (int)Get(CurrentWorld(), "mFileID");
                // The preview is first stored in the cache as its id plus .jpg, then decoded into
                // a texture.
                mGame.StepUntil(() => Game.mAppStorage.FileExists("Cache\\" + id + ".jpg"));
                mGame.StepUntil(() => Get(Browser, "mWorldPreviewTexture") != null);
                Texture2D preview = (Texture2D)Get(Browser, "mWorldPreviewTexture");
                // The decoded preview has the size of the game's SaveTarget.
                Assert.Equal(Game.SaveTarget.Width, preview.Width);
                Assert.Equal(Game.SaveTarget.Height, preview.Height);
            });
        }

        [Fact]
        public void InTrialTheBrowserShowsTheBuyScreenInstead()
        {
            // Without Paid the game is still in trial mode.
            try
            {
                Input.Clear();
                Game.ShowWorldMenu();
                mGame.Step(1);
                Press("mOnlineBrowser");
                Assert.IsType<SuggestBuyScreen>(Input.CurrentScreen);
                // In trial the online browser button opens the buy screen in its AccessCloud mode.
                Assert.Equal(SuggestBuyScreen.SuggestBuyScreenMode.AccessCloud, ((SuggestBuyScreen)Input.CurrentScreen).CurrSuggestMode);
            }
            finally
            {
                Input.Clear();
                Game.ShowStartScreen();
                mGame.Step(1);
            }
        }
    }
}
