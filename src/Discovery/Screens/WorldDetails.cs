/*
 * Shows a world's name, seed, terrain type and played time, and lets the player start it, create a
 * new one, rename it, or upload it to a cloud slot. The World setter fills the value fields,
 * CurrMode enables the controls each mode allows, and mSelectIndex picks the entry in the parent
 * menu's file list that play, apply and packing work on. Starting a world begins a fade, and a
 * handler acts once the screen is black, then unsubscribes itself. Uploading checks permission,
 * saves the details, lets the player pick a slot and sends a zip from PackSelectedWorld while
 * input stays blocked.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ScreenSystem;


using System.Text;
using System.IO;
using System.IO.Compression;
using Ionic.Zlib;
using SollaRio;


namespace Discovery.Screens
{
    public class WorldDetails : BaseScreen
    {
        public enum WorldDetailsMode
        {
            EditPlay,
            NewWorld
        }

        private float mButtonSize = 0.04f;

        /// <summary>
        /// -1 means no world is selected, and mApply_Clicked returns early on it; play in EditPlay
        /// mode, upload and packing index mWorldFileNames with it, so it must be set before those
        /// run.
        /// </summary>
        private int mSelectIndex = -1;

        private WorldMenu mParentMenu;
        private Object2D mBackground;
        private ScreenSystem.MenuButton2D mCloseButton;
        private float mRatio;
        private Object2D mWorldPreviewBackground;
        private Object2D mWorldPreview;

        /// <summary>
        /// Each label has a value field with the same name minus Label; labels hold fixed text,
        /// while the value fields show the world and take clicks.
        /// </summary>
        private TextButton2D mWorldNameLabel;
        private TextButton2D mWorldSeedLabel;
        private TextButton2D mTerrainTypeLabel;
        private TextButton2D mWorldTimeLabel;

        private TextButton2D mWorldName;
        private TextButton2D mWorldSeed;
        private TextButton2D mTerrainType;
        private TextButton2D mWorldTime;
        private TextButton2D mPlay;
        private TextButton2D mApply;
        private TextButton2D mUpload;
        private TextButton2D mDebugUpload;

        private Terrain mWorld;

        private SamplerState mSamplerState;

        private WorldDetailsMode mCurrMode;

        private float mTextSize = 1.25f;

        /// <summary>
        /// Base name of the world file chosen by mPlay_Clicked and read by the transition handler
        /// once the screen is black.
        /// </summary>
        private String file = "";

        /// <summary>
        /// True from the start of an upload until its completion callback; Update dims Upload and
        /// hides Debug Upload while it is set.
        /// </summary>
        private bool mUploading = false;
        public Terrain World
        {
            get { return mWorld; }
            set
            {
                mWorld = value;

                // A null world leaves the fields showing their previous values.
                if (mWorld != null)
                {
                    mWorldName.Text = mWorld.mWorldName;
                    mWorldSeed.Text = mWorld.PerlinSeed.ToString();
                    mTerrainType.Text = mWorld.ChunkGenerationType.ToString();

                    // The value is truncated to whole seconds and split into days and a 24-hour
                    // clock: 90061 gives 1 day and 01:01:01, shown with the localized word for
                    // days.
                    long totalSec = (long)mWorld.MSec;
                    long sec = totalSec % 60;
                    long min = (totalSec / 60) % 60;
                    long hour = (totalSec / 3600) % 24;
                    long days = totalSec / 86400;

                    String str = days+" "+LocalizedResources.Instance.GetString("Days") + " " + hour.ToString("D2") + ":" + min.ToString("D2") + ":" + sec.ToString("D2");
                    mWorldTime.Text = str;
                }

            }
        }

        public int SelectIndex { set { mSelectIndex = value; } }

        public WorldDetailsMode CurrMode
        {
            get { return mCurrMode; }
            set
            {
                // Everything is first disabled and half transparent, so each mode only turns on
                // what it allows and anything it leaves out stays disabled.
                float alpha = 0.5f;
                mPlay.Alpha = alpha;
                mApply.Alpha = alpha;
                mUpload.Alpha = alpha;
                mWorldName.Enabled = false;
                mTerrainType.Enabled = false;
                mWorldSeed.Enabled = false;
                mPlay.Enabled = false;
                mApply.Enabled = false;
                mUpload.Enabled = false;

                mCurrMode = value;
                switch (mCurrMode)
                {
                    // An existing world can be renamed, applied and uploaded, while its seed and
                    // terrain type stay disabled; Update overrides Upload's visibility and alpha
                    // each frame.
                    case WorldDetailsMode.EditPlay:
                        mPlay.Text = LocalizedResources.Instance.GetString("PlayWorld");
                        mPlay.Alpha = 1.0f;
                        mApply.Alpha = 1.0f;
                        mWorldName.Enabled = true;

                        mPlay.Enabled = true;
                        mApply.Enabled = true;
                        mUpload.Enabled = true;
                        break;
                    case WorldDetailsMode.NewWorld:
                        mPlay.Text = LocalizedResources.Instance.GetString("CreateWorld");
                        mPlay.Alpha = 1.0f;

                        // Apply and Upload go fully transparent and stay disabled, while name,
                        // terrain type and seed become editable.
                        mApply.Alpha = 0.0f;
                        mUpload.Alpha = 0.0f;

                        mWorldName.Enabled = true;
                        mTerrainType.Enabled = true;
                        mWorldSeed.Enabled = true;

                        mPlay.Enabled = true;

                        break;
                    default:
                        break;
                }
            }
        }

        public WorldDetails(WorldMenu parentMenu, Texture2D tex)
        {
            mParentMenu = parentMenu;
            // Comes first because it sets mSafeRatioY, which the text size on the next line is
            // scaled by.
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);

            mTextSize = 1.25f * mSafeRatioY;

            // Linear filtering, swapped in only for the duration of Draw.
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

            mScreenObjects = new List<ScreenSystem.ScreenObject2D>();
            mBackground = new Object2D(0.5f, 0.5f, 0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0f);
            mBackground.DiffuseColor = Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;
            mBackground.InitBillBoard();

            mWorldPreviewBackground = new Object2D(0.22f, 0.21f, 0, Game1.Instance.GUITexture);
            mWorldPreviewBackground.Position = new Vector3(0.275f, 0.27f, 0);
            mWorldPreviewBackground.DiffuseColor = Color.BurlyWood;
            mWorldPreviewBackground.TilesX = 2;
            mWorldPreviewBackground.TilesY = 2;
            mWorldPreviewBackground.ActiveTileX = 1;
            mWorldPreviewBackground.ActiveTileY = 0;
            mWorldPreviewBackground.InitBillBoard();

            mWorldPreview = new Object2D(0.20f, 0.19f, 0, Game1.Instance.MaterialTexture);
            mWorldPreview.Position = new Vector3(0.275f, 0.27f, 0);
            mWorldPreview.Width = 0.2f;
            mWorldPreview.Height = 0.19f;
            mWorldPreview.DiffuseColor = Color.BurlyWood;
            mWorldPreview.TilesX = 16;
            mWorldPreview.TilesY = 16;
            mWorldPreview.ActiveTileX = 0;
            mWorldPreview.ActiveTileY = 4;
            mWorldPreview.InitBillBoard();

            float size = 0.4f;

            mScreenObjects.Clear();

            // Rows run top-down from y 0.75 in steps of 0.1, labels right-aligned at x 0.475 and
            // values at x 0.725; after a 0.175 gap, Upload and Apply sit at y 0.275, and Debug
            // Upload and Play at 0.175.
            Vector3 loc = new Vector3(0.5f, 0.75f, 0.0f);

            loc.X = 0.475f;
            // Every button is 0.4 of the background's width and 0.05 high.
            mWorldNameLabel = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mWorldNameLabel.Size = mTextSize;
            mWorldNameLabel.Text = LocalizedResources.Instance.GetString("WorldName");
            mWorldNameLabel.Allign = MenuItemTextAlign.Right;
            mWorldNameLabel.ActiveTileX = 0;
            mWorldNameLabel.ActiveTileY = 4;
            mWorldNameLabel.Position = loc;
            mWorldNameLabel.FeedBack = false;
            mWorldNameLabel.InitBillBoard();
            mWorldNameLabel.ShowBackground = false;
            mScreenObjects.Add(mWorldNameLabel);

            loc.X = 0.725f;
            mWorldName = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mWorldName.Size = mTextSize;
            mWorldName.ActiveTileX = 0;
            mWorldName.ActiveTileY = 4;
            mWorldName.Position = loc;
            mWorldName.InitBillBoard();
            mScreenObjects.Add(mWorldName);

            loc.Y -= 0.1f;

            loc.X = 0.475f;
            mWorldSeedLabel = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mWorldSeedLabel.Size = mTextSize;
            mWorldSeedLabel.Text = LocalizedResources.Instance.GetString("Seed");
            mWorldSeedLabel.Allign = MenuItemTextAlign.Right;
            mWorldSeedLabel.ActiveTileX = 0;
            mWorldSeedLabel.ActiveTileY = 4;
            mWorldSeedLabel.Position = loc;
            mWorldSeedLabel.FeedBack = false;
            mWorldSeedLabel.InitBillBoard();
            mWorldSeedLabel.ShowBackground = false;
            mScreenObjects.Add(mWorldSeedLabel);

            loc.X = 0.725f;
            mWorldSeed = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mWorldSeed.Size = mTextSize;
            mWorldSeed.ActiveTileX = 0;
            mWorldSeed.ActiveTileY = 4;
            mWorldSeed.Position = loc;
            mWorldSeed.InitBillBoard();
            mScreenObjects.Add(mWorldSeed);
            loc.Y -= 0.1f;

            loc.X = 0.475f;
            mTerrainTypeLabel = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mTerrainTypeLabel.Size = mTextSize;
            mTerrainTypeLabel.Text = LocalizedResources.Instance.GetString("TerrainType");
            mTerrainTypeLabel.Allign = MenuItemTextAlign.Right;
            mTerrainTypeLabel.ActiveTileX = 0;
            mTerrainTypeLabel.ActiveTileY = 4;
            mTerrainTypeLabel.Position = loc;
            mTerrainTypeLabel.FeedBack = false;
            mTerrainTypeLabel.InitBillBoard();
            mTerrainTypeLabel.ShowBackground = false;
            mScreenObjects.Add(mTerrainTypeLabel);

            loc.X = 0.725f;
            mTerrainType = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mTerrainType.Size = mTextSize;
            mTerrainType.ActiveTileX = 0;
            mTerrainType.ActiveTileY = 4;
            mTerrainType.Position = loc;
            mTerrainType.InitBillBoard();
            mScreenObjects.Add(mTerrainType);

            loc.Y -= 0.1f;

            loc.X = 0.475f;
            mWorldTimeLabel = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mWorldTimeLabel.Size = mTextSize;
            mWorldTimeLabel.Text = LocalizedResources.Instance.GetString("PlayedTime");
            mWorldTimeLabel.Allign = MenuItemTextAlign.Right;
            mWorldTimeLabel.ActiveTileX = 0;
            mWorldTimeLabel.ActiveTileY = 4;
            mWorldTimeLabel.Position = loc;
            mWorldTimeLabel.FeedBack = false;
            mWorldTimeLabel.InitBillBoard();
            mWorldTimeLabel.ShowBackground = false;
            mScreenObjects.Add(mWorldTimeLabel);

            loc.X = 0.725f;
            mWorldTime = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mWorldTime.Size = mTextSize;
            mWorldTime.ActiveTileX = 0;
            mWorldTime.ActiveTileY = 4;
            mWorldTime.Position = loc;
            mWorldTime.InitBillBoard();
            mScreenObjects.Add(mWorldTime);

            loc.Y -= 0.175f;

            loc.X = 0.725f;

            loc.X = 0.275f;
            mUpload = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mUpload.Text = "Upload";
            mUpload.Size = mTextSize;
            mUpload.ActiveTileX = 0;
            mUpload.ActiveTileY = 4;
            mUpload.Position = loc;
            mUpload.InitBillBoard();
            mScreenObjects.Add(mUpload);

            loc.X = 0.725f;
            mApply = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mApply.Text  = LocalizedResources.Instance.GetString("Apply");
            mApply.Size = mTextSize;
            mApply.ActiveTileX = 0;
            mApply.ActiveTileY = 4;
            mApply.Position = loc;
            mApply.InitBillBoard();
            mScreenObjects.Add(mApply);

            loc.Y -= 0.1f;

            loc.X = 0.275f;
            mDebugUpload = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mDebugUpload.Text = "Debug Upload";
            mDebugUpload.Size = mTextSize;
            mDebugUpload.ActiveTileX = 0;
            mDebugUpload.ActiveTileY = 4;
            mDebugUpload.Position = loc;
            mDebugUpload.Clicked += new EventHandler(mDebugUpload_Clicked);
            mDebugUpload.InitBillBoard();
            mScreenObjects.Add(mDebugUpload);

            loc.X = 0.725f;
            mPlay = new TextButton2D(size * mBackground.Width, 0.05f, 0);
            mPlay.Text = LocalizedResources.Instance.GetString("PlayWorld");
            mPlay.Size = mTextSize;
            mPlay.ActiveTileX = 0;
            mPlay.ActiveTileY = 4;
            mPlay.Position = loc;
            mPlay.InitBillBoard();
            mScreenObjects.Add(mPlay);

            // The three value fields share one handler, which tells them apart by sender.
            mWorldName.Clicked += new EventHandler(mWorldDetail_Clicked);
            mTerrainType.Clicked += new EventHandler(mWorldDetail_Clicked);
            mWorldSeed.Clicked += new EventHandler(mWorldDetail_Clicked);

            mPlay.Clicked += new EventHandler(mPlay_Clicked);
            mApply.Clicked += new EventHandler(mApply_Clicked);
            mUpload.Clicked += new EventHandler(mUpload_Clicked);

            // Runs after every button is created, because it links them for navigation.
            ConnectButtons();

            RepositionScreenObjectsSafe(true);

            // Set last, because the setter touches Play, Apply, Upload and the value fields
            // created above; a new screen starts in EditPlay mode.
            CurrMode = WorldDetailsMode.EditPlay;
        }

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            // The background and preview objects are not in mScreenObjects, so the base call does
            // not move them and they are repositioned here.
            RepositionScreenObjectSafe(mBackground, true);
            RepositionScreenObjectSafe(mWorldPreview, true);
            RepositionScreenObjectSafe(mWorldPreviewBackground, true);
        }

        private void ConnectButtons()
        {
            // Top and Bottom links form a loop: name, terrain type, Apply, Play, then back to
            // name; seed, Upload and Debug Upload are not in it.
            mWorldName.Bottom = mTerrainType;
            mTerrainType.Top = mWorldName;

            mTerrainType.Bottom = mApply;
            mApply.Top = mTerrainType;

            mApply.Bottom = mPlay;
            mPlay.Top = mApply;

            mPlay.Bottom = mWorldName;
            mWorldName.Top = mPlay;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mPlay;
            }
        }

        internal void EnterScreen()
        {
            // Selects Play each time the screen is entered, whether or not a gamepad is supported.
            mSelectedObject = mPlay;
        }

        private void mPlay_Clicked(object sender, EventArgs e)
        {
            switch (mCurrMode)
            {
                case WorldDetailsMode.EditPlay:
                    file = mParentMenu.mWorldFileNames[mSelectIndex];
                    // Removing before adding keeps a single subscription when Play is clicked
                    // again before the fade ends.
                    Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToGameHandler_ExistingWorld;
                    Game1.Instance.InputPlayer0.TransitionStateChanged += TransitionToGameHandler_ExistingWorld;
                    Game1.Instance.InputPlayer0.MakeTransition(1.0f);
                    break;
                case WorldDetailsMode.NewWorld:
                    int i = 0;
                    // Probes WorldData for World0.dic, World1.dic and so on and takes the first
                    // free number: with World0 and World1 present, file becomes World2.
                    while (Game1.Instance.mAppStorage.FileExists("WorldData\\World" + i + ".dic"))
                    {
                        i++;
                    }
                    file = "World" + i;
                    Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToGameHandler_NewWorld;
                    Game1.Instance.InputPlayer0.TransitionStateChanged += TransitionToGameHandler_NewWorld;
                    Game1.Instance.InputPlayer0.MakeTransition(1.0f);               
                    break;
                default:
                    break;
            }
        }

        private void TransitionToGameHandler_ExistingWorld(object sender, TransitionStateChangedEventArgs e)
        {
            // The handler hears every state change of the fade but acts only once the screen is
            // black, then detaches itself so later fades do not load the world again.
            if (e.NewState == TransitionState.Black)
            {
                Game1.Instance.Terrain.SetWorld(file, false, 0);
                Game1.Instance.MusicManager.MusicPlayer.StopSong(1.0f);
                Game1.Instance.MusicManager.Reset();
                Game1.Instance.ShowGame();
                Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToGameHandler_ExistingWorld;
            }
        }

        private void TransitionToGameHandler_NewWorld(object sender, TransitionStateChangedEventArgs e)
        {
            if (e.NewState == TransitionState.Black)
            {
                // The generation type picked on this screen is read from mWorld before InitWorld
                // and written to the game's terrain after it, together with the typed name.
                Terrain.TerrainGenerationType TGType = mWorld.ChunkGenerationType;
                // The seed typed in, or -1 (a random one) where the text is no number.
                int seed;
                if (!int.TryParse(mWorldSeed.Text, out seed)) seed = -1;
                Game1.Instance.Terrain.InitWorld(file, seed);

                Game1.Instance.Terrain.mWorldName = mWorldName.Text;
                Game1.Instance.Terrain.ChunkGenerationType = TGType;

                // The new world starts at the origin, and the snapshot is saved only after
                // position and rotation are reset.
                Game1.Instance.Player.mPosition = Vector3.Zero;
                Game1.Instance.Player.mRotation = Vector3.Zero;
                Game1.Instance.Terrain.SaveSnapshot();

                Game1.Instance.ShowGame(true);
                Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToGameHandler_NewWorld;
            }
        }

        private void UploadFinishedHandler(int result, int fileid)
        {
            // finish upload
            mUploading = false;
            // Both arguments are ignored; the blocking flags set by UploadSelectedWorldToSlot are
            // cleared before PopCurrent is called.
            InputSimplifier.Instance.OverlayText.Text = null;
            InputSimplifier.Instance.BlockScreenPop = false;
            InputSimplifier.Instance.BlockScreenInput = false;
            InputSimplifier.Instance.PopCurrent();
        }

        private void mUpload_Clicked(object sender, EventArgs e)
        {
            // Permission and cloud checks come first, then ApplyWorldDetails stores the current
            // name, and only then does the slot selector open.
            if (!CheckPermission())
                return;
            if (!Game1.Instance.CheckCloudService())
                return;
            ApplyWorldDetails();
            mParentMenu.Reset();
            Game1.Instance.InputPlayer0.PushScreen(mParentMenu.SlotSelector);
            // The confirm delegate is set after pushing the selector and before slots are
            // requested; it uploads only on confirmation, but always calls PopCurrent and clears
            // itself so a later use of the shared selector does not upload again.
            mParentMenu.SlotSelector.mConfirmDelegate = delegate(bool result, int index)
            {
                if (result)
                {
                    UploadSelectedWorldToSlot(index);
                }
                InputSimplifier.Instance.PopCurrent();
                mParentMenu.SlotSelector.mConfirmDelegate = null;
            };
            mParentMenu.SlotSelector.GetServerSlots(Game1.Instance.mConnectionManager.AccountID);
        }

        /// <summary>
        /// Uploads the stored world to the account's server slot. Input and the slot selector
        /// stay blocked until UploadFinishedHandler.
        /// </summary>
        private void UploadSelectedWorldToSlot(int slot)
        {
            Dictionary<string, string> nvc = new Dictionary<string, string>();
            // Form fields sent with the file: account ID, chosen slot and world name.
            nvc["account"] = Game1.Instance.mConnectionManager.AccountID.ToString();
            nvc["slot"] = slot.ToString();
            nvc["name"] = mWorld.mWorldName;
            // The browser's version 1: worlds that store their generation type, as this one does.
            nvc["version"] = "1";
            // The zip is built before the uploading flag, overlay and input blocks are set.
            Stream world = PackSelectedWorld();
            mUploading = true;
            InputSimplifier.Instance.OverlayText.Text = "...Uploading...";
            InputSimplifier.Instance.BlockScreenPop = true;
            InputSimplifier.Instance.BlockScreenInput = true;
            Game1.Instance.mConnectionManager.HttpUploadFile(world, "world.zip", "application/x-zip-compressed", nvc, UploadFinishedHandler);
        }

        /// <summary>
        /// Sends the stored world to the server's debug upload, for the developer.
        /// </summary>
        private void UploadSelectedWorldDebug()
        {
            // Unlike the slot upload, this shows the overlay without blocking input or screen
            // popping, and its callback only clears the flag and the overlay.
            if (!Game1.Instance.CheckCloudService())
                return;
            Dictionary<string, string> nvc = new Dictionary<string, string>();
            nvc["account"] = Game1.Instance.mConnectionManager.AccountID.ToString();
            Stream world = PackSelectedWorld();
            mUploading = true;
            InputSimplifier.Instance.OverlayText.Text = "...Uploading...";
            // Sent to the debugupload path of the server address, with only the account ID as a
            // field.
            Game1.Instance.mConnectionManager.HttpUploadFile(Game1.Instance.mConnectionManager.ServerAdress + "debugupload",
                world, "world.zip", "application/x-zip-compressed", nvc,
                delegate(int result, int fileid)
                {
                    mUploading = false;
                    InputSimplifier.Instance.OverlayText.Text = null;
                });
        }

        /// <summary>
        /// A zip of the selected world's stored files, world.dic and world.data, and its
        /// preview.jpg, made from the screenshot the dictionary holds after mFileHeaderSize2.
        /// </summary>
        private Stream PackSelectedWorld()
        {
            // The stored name loses its extension, and the .dic and .data files are loaded from
            // WorldData and rewound before use.
            String filename = System.IO.Path.GetFileNameWithoutExtension(mParentMenu.mWorldFileNames[mSelectIndex]);
            MemoryStream dic = Game1.Instance.mAppStorage.LoadFileToMemory("WorldData", filename + ".dic");
            MemoryStream data = Game1.Instance.mAppStorage.LoadFileToMemory("WorldData", filename + ".data");
            dic.Position = 0;
            data.Position = 0;

            // The buffer takes its length from the game's PixelData and the JPEG its size from
            // SaveTarget, so the stored screenshot must match both; the JPEG quality is 75.
            byte[] pixels = new byte[Game1.Instance.PixelData.Length];
            Stream plain = ApplicationStorage.DecompressZippedStream(dic);
            plain.Position = Terrain.mFileHeaderSize2;
            plain.ReadAtLeast(pixels, pixels.Length, false);
            MemoryStream jpg = new MemoryStream();
            Game1.EncodeJpegFromByteBuffer(Game1.Instance.SaveTarget.Width, Game1.Instance.SaveTarget.Height, pixels, jpg, 75);

            MemoryStream zipStream = new MemoryStream();
            // The last argument leaves zipStream open when the archive is disposed; disposing
            // finishes writing the archive, so the rewind and return come after the using block.
            using (ZipArchive zip = new ZipArchive(zipStream, ZipArchiveMode.Create, true))
            {
                // Rewound so the copy starts at the first encoded byte.
                jpg.Position = 0;
                // The dictionary goes in as loaded from storage, not the decompressed copy used
                // for the preview.
                using (Stream entry = zip.CreateEntry("world.dic").Open()) dic.CopyTo(entry);
                using (Stream entry = zip.CreateEntry("world.data").Open()) data.CopyTo(entry);
                using (Stream entry = zip.CreateEntry("preview.jpg").Open()) jpg.CopyTo(entry);
            }
            zipStream.Position = 0;
            return zipStream;
        }

        private void mApply_Clicked(object sender, EventArgs e)
        {
            if (mSelectIndex == -1)
            {
                return;
            }
            // Saves the edited name, refreshes the world menu and closes this screen.
            ApplyWorldDetails();
            Game1.Instance.WorldMenu.Reset();
            Game1.Instance.InputPlayer0.PopCurrent();
        }

        private void mb_Closed(object sender, global::SollaRio.EventArgs<bool> e)
        {
            MessageBoxScreen mb = Game1.Instance.MessageBox;
            // Only detaches itself, so the shared message box does not call it again on a later
            // close.
            mb.Closed -= mb_Closed;
        }

        private bool ApplyWorldDetails()
        {
            // The selected index must point at a valid entry; see mSelectIndex.
            String filename = System.IO.Path.GetFileNameWithoutExtension(mParentMenu.mWorldFileNames[mSelectIndex]);
            Stream stream;
            bool result = Game1.Instance.mAppStorage.GetWorldDataFileStream(filename + ".dic", out stream);
            if (result)
            {
                mWorld.WorldDictionaryFileStream = stream;
                Vector3 savedPosition, savedRotation;
                // The infos are loaded only to get the saved position and rotation, which are
                // written back unchanged with the new name.
                mWorld.LoadWorldInfos(out savedPosition, out savedRotation);
                // Rewound so SaveWorldInfos writes over the infos from the start of the stream.
                mWorld.WorldDictionaryFileStream.Position = 0;
                mWorld.mWorldName = mWorldName.Text;
                
                mWorld.SaveWorldInfos(mWorld.WorldDictionaryFileStream, savedPosition, savedRotation);

                // The rewritten dictionary is compressed and saved under the same name; its result
                // replaces the open result, so a failure at either step leads to the message
                // below.
                result = Game1.Instance.mAppStorage.CompressAndSaveWorldFile(filename + ".dic", stream);
                stream.Close();
                // Cleared so the world no longer refers to the closed stream.
                mWorld.WorldDictionaryFileStream = null;
            }

            if (!result)
            {
                MessageBoxScreen mb = Game1.Instance.MessageBox;
                // mb_DebugUpload detaches itself and sends the debug upload if the player agrees.
                mb.Closed += new EventHandler<global::SollaRio.EventArgs<bool>>(mb_DebugUpload);
                mb.Caption = "Failure!";
                mb.Text = "Couldn't save world!\nWould you like to send\n" +
                        "this world to developer\nfor debugging?\n";
                mb.Show(true);
                return false;
            }

            return result;
        }
        private void mb_DebugUpload(object sender, global::SollaRio.EventArgs<bool> e)
        {
            MessageBoxScreen mb = Game1.Instance.MessageBox;
            mb.Closed -= mb_DebugUpload;
            if (e.Value)
            {
                UploadSelectedWorldDebug();
            }
        }
        private void mDebugUpload_Clicked(object sender, EventArgs e)
        {
            UploadSelectedWorldDebug();
        }

        private bool CheckPermission()
        {
            // A world whose creator ID is -1 goes through ApplyWorldDetails first when the account
            // ID is set, before the creator is compared.
            if (mWorld.CreatorAccountID == -1 && Game1.Instance.mConnectionManager.AccountID != -1)
            {
                ApplyWorldDetails();
            }
            // Any one of UploadIgnore, UploadOverWriteCreator or Admin counts as admin; the masked
            // flags are cast to byte before the test.
            bool Admin = ((byte)(Game1.Instance.mConnectionManager.UserPerm & (CloudService.ConnectionManager.UserPermissions.UploadIgnore | CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator | CloudService.ConnectionManager.UserPermissions.Admin)) > 0);
            // Without those flags the account must be the creator: creator 42 with account 42
            // passes, while account 7 gets a message naming both IDs and the method returns false.
            if (mWorld.CreatorAccountID != Game1.Instance.mConnectionManager.AccountID && !Admin)
            {
                MessageBoxScreen mb = Game1.Instance.MessageBox;
                mb.Closed += new EventHandler<global::SollaRio.EventArgs<bool>>(mb_Closed);
                mb.Caption = "Sorry!";
                mb.Text = "You( " + Game1.Instance.mConnectionManager.AccountID + " ) are not the creator( " + mWorld.CreatorAccountID + " )\nof this world.\n" +
                    "So you cannot\nupload this world.\n";
                mb.Show();
                return false;
            }
            return true;
        }

        private void mWorldDetail_Clicked(object sender, EventArgs e)
        {
            TextButton2D clicked = (TextButton2D)sender;
            if (clicked == mWorldName)
            {
                VirtualKeyboard keyboard = Game1.Instance.Keyboard;
                // The name is edited as text up to 16 characters, the seed below as numbers up to
                // 10 digits.
                keyboard.IsNumeric = false;
                keyboard.Input = mWorldName.Text;
                keyboard.MaxLength = 16;
                keyboard.Closed += new EventHandler(vk_ClosedWorldName);
                Game1.Instance.InputPlayer0.PushScreen(keyboard);
            }
            if (clicked == mTerrainType)
            {
                // Each click steps to the next generation type and wraps from TG_Number back to
                // TG_Basic, so TG_Number is never shown.
                mWorld.ChunkGenerationType++;
                if (mWorld.ChunkGenerationType == Terrain.TerrainGenerationType.TG_Number)
                {
                    mWorld.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Basic;
                }
                mTerrainType.Text = mWorld.ChunkGenerationType.ToString();
            }
            if (clicked == mWorldSeed)
            {
                VirtualKeyboard keyboard = Game1.Instance.Keyboard;
                keyboard.IsNumeric = true;
                keyboard.Input = mWorldSeed.Text;
                keyboard.MaxLength = 10;
                keyboard.Closed += new EventHandler(vk_ClosedWorldSeed);
                Game1.Instance.InputPlayer0.PushScreen(keyboard);
            }
        }

        private void vk_ClosedWorldSeed(object sender, EventArgs e)
        {
            VirtualKeyboard keyboard = Game1.Instance.Keyboard;
            // The keyboard is shared, so each close handler detaches itself before taking the
            // input; otherwise a later edit of the other field would also write here.
            keyboard.Closed -= vk_ClosedWorldSeed;
            mWorldSeed.Text = keyboard.Input;
        }

        private void vk_ClosedWorldName(object sender, EventArgs e)
        {
            VirtualKeyboard keyboard = Game1.Instance.Keyboard;
            keyboard.Closed -= vk_ClosedWorldName;
            mWorldName.Text = keyboard.Input;
            // An emptied name falls back to Unnamed.
            if (mWorldName.Text == "")
            {
                mWorldName.Text = "Unnamed";
            }
        }

        public override void Update(float msec)
        {
            float alpha = 0.5f;

            // Both buttons are hidden every frame and shown again only in EditPlay, so NewWorld
            // never shows them whatever CurrMode set.
            mDebugUpload.Visible = false;
            mUpload.Visible = false;
            if(mCurrMode == WorldDetailsMode.EditPlay)
            {
                mUpload.Visible = true;
                // Half transparent while an upload runs, fully opaque otherwise.
                mUpload.Alpha = alpha;
                if (!mUploading)
                {
                    mUpload.Alpha = 1.0f;
                }
                // Debug Upload needs the DebugUpload or Admin flag and no running upload.
                if(((byte)(Game1.Instance.mConnectionManager.UserPerm & (CloudService.ConnectionManager.UserPermissions.DebugUpload | CloudService.ConnectionManager.UserPermissions.Admin))>0) && !mUploading)
                {
                    mDebugUpload.Visible = true;
                }
            }

        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // Sampler 0 is swapped for linear filtering and the old state is restored at the end,
            // so later drawing keeps its own sampler.
            SamplerState oldState = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            // draw mBackground
            mBackground.Draw(g, ate);

            Game1.DrawStringInternal(LocalizedResources.Instance.GetString("WORLDINFO"), new Vector3(0.0f, 0.75f * mSafeRatioY, 0.0f), 1, mTextSize * 2.0f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);

            // For any permission other than Default, a line shows the numeric value and the names
            // of the set flags, such as DebugUpload ;Admin ; when both are set.
            if (Game1.Instance.mConnectionManager.UserPerm != CloudService.ConnectionManager.UserPermissions.Default)
            {
                byte Advance = (byte)Game1.Instance.mConnectionManager.UserPerm;
                String AdvanceStr = "";
                if ((Advance & (byte)CloudService.ConnectionManager.UserPermissions.DebugUpload) == (byte)CloudService.ConnectionManager.UserPermissions.DebugUpload)
                    AdvanceStr += "DebugUpload ;";
                if ((Advance & (byte)CloudService.ConnectionManager.UserPermissions.UploadIgnore) == (byte)CloudService.ConnectionManager.UserPermissions.UploadIgnore)
                    AdvanceStr += "UploadIgnore ;";
                if ((Advance & (byte)CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator) == (byte)CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator)
                    AdvanceStr += "UploadOverWriteCreator ;";
                if ((Advance & (byte)CloudService.ConnectionManager.UserPermissions.Admin) == (byte)CloudService.ConnectionManager.UserPermissions.Admin)
                    AdvanceStr += "Admin ;";

                Game1.DrawStringInternal("Advanced Mode ( " + (int)Game1.Instance.mConnectionManager.UserPerm + " ) = " + AdvanceStr,
                    new Vector3(0.0f, 0.65f * mSafeRatioY, 0.0f), 1, mTextSize * 0.5f, Game1.Instance.MainFont, Color.GreenYellow);
            }

            foreach (ScreenSystem.MenuButton2D obj in mScreenObjects)
            {
                obj.Draw(g, ate);
            }
            // The selection highlight is drawn after the buttons.
            ShowSelected(g, ate);

            g.SamplerStates[0] = oldState;
        }
    }
}
