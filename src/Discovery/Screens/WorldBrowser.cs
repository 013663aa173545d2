/*
 * Presents a paged browser of worlds stored on a server. The list arrives in pages of 50 entries,
 * and the selected entry's details and cached preview image are drawn. The user can page, switch
 * between own and all public worlds, jump to an id, toggle a world's visibility, or download a
 * world into a free local slot. Server answers arrive through asynchronous callbacks that only
 * store results or set fields such as mRefresh, mDownloadedWorld and mFilesToSave. Update does the
 * follow-up work: it queues missing previews, saves them one download at a time, and saves a
 * downloaded world. Draw decides each frame which buttons react by removing and re-adding their
 * click handlers.
 */
using System;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Ionic.Zlib;
using SollaRio;
using CloudService;
using ParallelTasks;
using ScreenSystem;

namespace Discovery.Screens
{
    /// <summary>
    /// Keeps the parent WorldMenu so a download can be checked against its free capacity and
    /// written into one of its slots.
    /// </summary>
    public class WorldBrowser : BaseScreen
    {
        Object2D mBackground = null;
        MenuButton2D mCloseButton = null;
        /// <summary>
        /// Screen width over height, used to derive heights from widths so icons keep their
        /// proportions; set in the constructor.
        /// </summary>
        float mRatio = 0;

        float mButtonSize = 0.04f;

        TextButton2D mDownload = null;
        TextButton2D mChangeSearchMode = null;
        TextButton2D mGOTOID = null;
        TextButton2D mVisibilityMode = null;
        MenuButton2D mOpenGalleryButton = null;
        TextButton2D mDebugTest = null;

        TextButton2D mPrevButton = null;
        TextButton2D mNextButton = null;

        /// <summary>
        /// Queue of previews still to fetch; while mQuerying is true its head is the one in flight,
        /// and QueryingPreviewFinishedHandler removes it when the answer arrives.
        /// </summary>
        List<FilePair> mFilesToLoad = new List<FilePair>();
        /// <summary>
        /// Downloaded previews waiting for Update to write them into the Cache folder; filled by
        /// QueryingPreviewFinishedHandler.
        /// </summary>
        List<FileNameStreamPair> mFilesToSave = new List<FileNameStreamPair>();

        WorldMenu mParentMenu = null;

        /// <summary>
        /// Texture decoded for the selected entry, or null when no cached preview could be read.
        /// </summary>
        Texture2D mWorldPreviewTexture = null;
        Object2D mWorldPreviewBorder = null;
        Object2D mWorldPreview = null;

        Object2D mLockedIcon = null;
        Object2D mPublicIcon = null;

        /// <summary>
        /// Set by GetWorldListCallBack when a list answer has been handled, and cleared by Update
        /// once it has refreshed the preview and queued missing previews.
        /// </summary>
        bool mRefresh = false;
        /// <summary>
        /// True from the moment Update starts a preview download until
        /// QueryingPreviewFinishedHandler runs, so only one preview is fetched at a time; Draw also
        /// shows a connecting message while it is set and the list is empty.
        /// </summary>
        bool mQuerying = false;

        /// <summary>
        /// One parsed entry of the server's list, built by ParseWorldInfo; afterwards only
        /// mVisibility changes, through GetWorldVisibilityCallBack.
        /// </summary>
        class WorldInfo
        {
            public int mFileID;
            public int mFileSize;
            public string mWorldDescription;
            /// <summary>
            /// 0 is shown as Public and toggled to 1; any other value is shown as Private and
            /// toggled to 0.
            /// </summary>
            public int mVisibility;
            /// <summary>
            /// Draw names versions 0 and 1, and mDownload_Clicked refuses any version above 1.
            /// </summary>
            public int mVersion;
            public string mAuthor;
            public WorldInfo(int fileID, int fileSize, string desc, int vis, int version, string author)
            {
                mFileID = fileID;
                mFileSize = fileSize;
                mWorldDescription = desc;
                mVisibility = vis;
                mVersion = version;
                mAuthor = author;
            }
        }

        /// <summary>
        /// Id and size of a preview waiting in mFilesToLoad; the id names both the server path and
        /// the cache file.
        /// </summary>
        class FilePair
        {
            private int mFileID;
            public int FileID { get { return mFileID; } }
            private int mFileSize;
            public int FileSize { get { return mFileSize; } }

            public FilePair(int fileID, int fileSize)
            {
                mFileID = fileID;
                mFileSize = fileSize;
            }
        }

        /// <summary>
        /// A downloaded preview and the cache name it is saved under; FileID lets Update tell
        /// whether it belongs to the selected entry.
        /// </summary>
        class FileNameStreamPair
        {
            private int mFileID;
            public int FileID { get { return mFileID; } }
            private string mFileName;
            public string FileName { get { return mFileName; } }
            private Stream mFileStream;
            public Stream FileStream { get { return mFileStream; } }

            public FileNameStreamPair(int fileID, string fileName, Stream fileStream)
            {
                mFileID = fileID;
                mFileName = fileName;
                mFileStream = fileStream;
            }
        }

        /// <summary>
        /// Page size: lists are requested 50 entries at a time, always starting at a multiple of
        /// this value.
        /// </summary>
        private int mPreloadWidth = 50;
        /// <summary>
        /// Position across all pages: the page is mGlobalWorldIndex / mPreloadWidth and the slot in
        /// mAvailableWorlds is the remainder.
        /// </summary>
        private int mGlobalWorldIndex = 0;
        /// <summary>
        /// Returns the slot on the current page. When the slot lies past the end of a shorter list,
        /// the getter clamps it to the last entry and rewrites mGlobalWorldIndex to match, so
        /// reading this property can change mGlobalWorldIndex. Example: index 57 with 3 entries
        /// gives slot 7, which is clamped to 2, and mGlobalWorldIndex becomes 52. An empty list
        /// gives -1, and on the first page mGlobalWorldIndex is reset to 0.
        /// </summary>
        public int AvailableWorldIndex 
        { 
            get 
            {
                int pageSlot = mGlobalWorldIndex % mPreloadWidth;
                if (pageSlot > mAvailableWorlds.Count - 1)
                {
                    pageSlot = mAvailableWorlds.Count - 1;
                    mGlobalWorldIndex = (mGlobalWorldIndex / mPreloadWidth) * mPreloadWidth + pageSlot;
                    if (mGlobalWorldIndex < 0)
                        mGlobalWorldIndex = 0;
                }
                return pageSlot;                
            } 
        }
        /// <summary>
        /// Entries of the current page, replaced as a whole by GetWorldListCallBack.
        /// </summary>
        List<WorldInfo> mAvailableWorlds = new List<WorldInfo>();

        Vector3 mAnchor = Vector3.Zero;
        float mTextSize = 1.25f;

        /// <summary>
        /// Latest request sent; GetWorldList aborts it before sending a new list request, and each
        /// callback clears it.
        /// </summary>
        System.Net.HttpWebRequest mActiveRequest = null;

        /// <summary>
        /// A world's download, set by its callback and saved by Update; empty when it failed.
        /// </summary>
        Stream mDownloadedWorld = null;

        Color reqColor = new Color(0, 1, 0);
        Color ansColor = new Color(0.3f, 0.3f, 1);
        /// <summary>
        /// Colour for aborts and errors written to the debug log.
        /// </summary>
        Color abortColor = new Color(1, 0, 0);
        /// <summary>
        /// Linear sampler that Draw puts on sampler slot 0 and takes off again afterwards.
        /// </summary>
        SamplerState mSamplerState = null;

        /// <summary>
        /// SearchNone is the starting mode and asks for the account's own worlds just like
        /// SearchOwn; SearchAll asks with account -1 for all public worlds.
        /// </summary>
        internal enum WorldBrowserSearchMode
        {
            SearchNone = -1,
            SearchOwn = 0,
            SearchAll = 1
        };

        WorldBrowserSearchMode mCurrSearchMode = WorldBrowserSearchMode.SearchNone;
        internal WorldBrowserSearchMode CurrSearchMode { get { return mCurrSearchMode; } }

        /// <summary>
        /// Builds every element once, in normalised screen coordinates; RecalcTileSafeFactors runs
        /// first, before the sizes below read mSafeRatioY.
        /// </summary>
        public WorldBrowser(WorldMenu parentMenu, Texture2D tex)
        {
            this.RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            mTextSize = 1.25f * mSafeRatioY;
            mParentMenu = parentMenu;
            // This state must be used to display with filtering! - this is essential to the nice rendering function to work!
            // It is possible other functionality will suffer.
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            // 2d background 
            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;
            // background is a 2x2 tiled. We use the right plane currently, which has no text on it
            mScreenObjects = new List<ScreenObject2D>();

            // The background uses tile (1,0) of the 2x2 texture and is kept out of mScreenObjects,
            // so RepositionScreenObjectsSafe handles it separately.
            mBackground = new Object2D(0.5f, 0.5f, 0.0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mBackground.DiffuseColor = Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.InitBillBoard();

            float x = 0.325f, y = 0.28f;
            // The border takes a cell of an 8x8 grid on the background's texture; only the final
            // Width and Height assignments, 0.325 by 0.28, take effect.
            mWorldPreviewBorder = new Object2D(0.2f, 0.19f, 0.0f, tex);
            mWorldPreviewBorder.Position = new Vector3(0.5f, 0.6f, 0.0f);
            mWorldPreviewBorder.Width = 0.5f;
            mWorldPreviewBorder.Height = mWorldPreviewBorder.Width * mRatio / 2;
            mWorldPreviewBorder.Width = x;
            mWorldPreviewBorder.Height = y;
            mWorldPreviewBorder.DiffuseColor = Color.BurlyWood;
            mWorldPreviewBorder.BillboardTexture = mBackground.BillboardTexture;	// share the texture, to get the images we need scaled and offseted
            mWorldPreviewBorder.TilesX = 8;
            mWorldPreviewBorder.TilesY = 8;
            mWorldPreviewBorder.ActiveTileX = 3;
            mWorldPreviewBorder.ActiveTileY = 3;
            mWorldPreviewBorder.InitBillBoard();

            x = 0.275f; y = 0.23f;
            mWorldPreview = new Object2D(0.2f, 0.19f, 0.0f, tex);
            mWorldPreview.Position = mWorldPreviewBorder.Position;
            mWorldPreview.Width = x;
            mWorldPreview.Height = y;
            // Height follows from width and aspect ratio and replaces y: on a 16:9 screen, 0.275 *
            // 1.78 / 2 gives about 0.244.
            mWorldPreview.Height = mWorldPreview.Width * mRatio / 2;
            mWorldPreview.DiffuseColor = Color.BurlyWood;
            mWorldPreview.TilesX = 2;
            mWorldPreview.TilesY = 2;
            mWorldPreview.ActiveTileX = 1;
            mWorldPreview.ActiveTileY = 0;
            mWorldPreview.InitBillBoard();

            mLockedIcon = new Object2D(0.1f, 0.1f, 0.0f, Game1.Instance.GUITexture);
            // Both icons share this position beside the preview; Draw shows exactly one of them,
            // chosen by the selected world's visibility.
            mLockedIcon.Position = mWorldPreview.Position + new Vector3(0.225f, 0.15f, 0.1f);
            mLockedIcon.Width = 0.04f;
            // Height is scaled by the aspect ratio, so 0.04 wide becomes about 0.071 high on a
            // 16:9 screen.
            mLockedIcon.Height = mLockedIcon.Width * mRatio;
            mLockedIcon.DiffuseColor = Color.White;
            mLockedIcon.TilesX = 8;
            mLockedIcon.TilesY = 8;
            mLockedIcon.ActiveTileX = 2;
            mLockedIcon.ActiveTileY = 3;
            mLockedIcon.Alpha = 0.75f;
            mLockedIcon.InitBillBoard();

            mPublicIcon = new Object2D(0.1f, 0.1f, 0.0f, Game1.Instance.GUITexture);
            mPublicIcon.Position = mLockedIcon.Position;
            mPublicIcon.Width = 0.04f;
            mPublicIcon.Height = mPublicIcon.Width * mRatio;
            mPublicIcon.DiffuseColor = Color.White;
            mPublicIcon.TilesX = 8;
            mPublicIcon.TilesY = 8;
            mPublicIcon.ActiveTileX = 0;
            mPublicIcon.ActiveTileY = 3;
            mPublicIcon.Alpha = 0.75f;
            mPublicIcon.InitBillBoard();

            // the search mode button
            float buttonWidthFactor = 0.4f;
            mChangeSearchMode = new TextButton2D(buttonWidthFactor * mBackground.Width * 0.5f, 0.05f, 0);
            mChangeSearchMode.Text = "";
            mChangeSearchMode.Size = mTextSize;
            mChangeSearchMode.ActiveTileX = 0;
            mChangeSearchMode.ActiveTileY = 4;
            mChangeSearchMode.Position = new Vector3(0.35f, 0.23f, 0.0f);
            mChangeSearchMode.InitBillBoard();
            // This subscription lasts only until the first Draw, which removes and re-adds the
            // handler every frame depending on the list state.
            mChangeSearchMode.Clicked += new EventHandler(mChangeSearchMode_Clicked);

            mScreenObjects.Add(mChangeSearchMode);

            mDebugTest = new TextButton2D(buttonWidthFactor * mBackground.Width * 0.5f, 0.05f, 0);
            mDebugTest.Text = "Debug";
            mDebugTest.Size = mTextSize;
            mDebugTest.ActiveTileX = 0;
            mDebugTest.ActiveTileY = 4;
            mDebugTest.Position = new Vector3(0.05f, 0.05f, 0.0f);
            mDebugTest.InitBillBoard();
            mDebugTest.Clicked += new EventHandler(mDebugTest_Clicked);

            // the goto id button
            mGOTOID = new TextButton2D(buttonWidthFactor * mBackground.Width * 0.5f, 0.05f, 0);
            mGOTOID.Text = "Goto ID";
            mGOTOID.Size = mTextSize;
            mGOTOID.ActiveTileX = 0;
            mGOTOID.ActiveTileY = 4;
            mGOTOID.Position = new Vector3(0.35f, 0.12f, 0.0f);
            mGOTOID.InitBillBoard();
            mGOTOID.Clicked += new EventHandler(mGOTOID_Clicked);
            mScreenObjects.Add(mGOTOID);

            // the download button
            mDownload = new TextButton2D(buttonWidthFactor * mBackground.Width * 0.5f, 0.05f, 0);
            mDownload.Text = "Download";
            mDownload.Size = mTextSize;
            mDownload.ActiveTileX = 0;
            mDownload.ActiveTileY = 4;
            mDownload.Position = new Vector3(0.65f, 0.23f, 0.0f);
            mDownload.InitBillBoard();
            // Like the search mode button, this handler is managed per frame by Draw and reacts
            // only while the list has entries.
            mDownload.Clicked += new EventHandler(mDownload_Clicked);

            mScreenObjects.Add(mDownload);

            mVisibilityMode = new TextButton2D(buttonWidthFactor * mBackground.Width * 0.5f, 0.05f, 0);
            mVisibilityMode.Text = "Visibility";
            mVisibilityMode.Size = mTextSize;
            mVisibilityMode.ActiveTileX = 0;
            mVisibilityMode.ActiveTileY = 4;
            mVisibilityMode.Position = new Vector3(0.65f, 0.12f, 0.0f);
            mVisibilityMode.InitBillBoard();
            mVisibilityMode.Clicked += new EventHandler(mVisibilityMode_Clicked);

            mScreenObjects.Add(mVisibilityMode);

            // the close button
            mCloseButton = new MenuButton2D(0.05f, 0.05f, 0.0f, tex);
            mCloseButton.Position = new Vector3(0.9f, 0.15f, 0.0f);
            mCloseButton.DiffuseColor = Color.Red;
            mCloseButton.Height = mCloseButton.Width * mRatio;
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.InitBillBoard();
            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);

            float gbSize = 0.075f;
            mOpenGalleryButton = new MenuButton2D(gbSize * 0.75f, gbSize * 0.75f, 0.0f, tex);
            // The gallery button is placed at the preview's height, at the left edge.
            mOpenGalleryButton.Position = new Vector3(0.125f, mWorldPreview.Position.Y, 0.0f);
            mOpenGalleryButton.DiffuseColor = Color.White;
            mOpenGalleryButton.Height = mOpenGalleryButton.Width * mRatio;
            mOpenGalleryButton.TilesX = 8;
            mOpenGalleryButton.TilesY = 8;
            mOpenGalleryButton.ActiveTileX = 1;
            mOpenGalleryButton.ActiveTileY = 3;
            mOpenGalleryButton.InitBillBoard();
            mOpenGalleryButton.Clicked += new EventHandler(mOpenGalleryButton_Clicked);
            mScreenObjects.Add(mOpenGalleryButton);

            // The prev and next buttons share mScrollButton_Clicked, which tells them apart by
            // sender; their glyph size works out to 1.5 * mSafeRatioY.
            mPrevButton = new TextButton2D(gbSize, gbSize, 0.0f);
            mPrevButton.Position = new Vector3(0.125f, 0.175f, 0.0f);
            mPrevButton.Text = "<";
            mPrevButton.Size = gbSize * 20 * mSafeRatioY;
            mPrevButton.DiffuseColor = Color.BurlyWood;
            mPrevButton.Height = mPrevButton.Width * mRatio;
            mPrevButton.TilesX = 2;
            mPrevButton.TilesY = 2;
            mPrevButton.ActiveTileX = 1;
            mPrevButton.ActiveTileY = 0;
            mPrevButton.Alpha = 0.5f;
            mPrevButton.InitBillBoard();
            mPrevButton.Clicked += new EventHandler(mScrollButton_Clicked);
            mScreenObjects.Add(mPrevButton);

            mNextButton = new TextButton2D(gbSize, gbSize, 0.0f);
            mNextButton.Position = new Vector3(0.875f, 0.175f, 0.0f);
            mNextButton.Text = ">";
            mNextButton.Size = gbSize * 20.0f * mSafeRatioY;
            mNextButton.DiffuseColor = Color.BurlyWood;
            mNextButton.Height = mNextButton.Width * mRatio;
            mNextButton.TilesX = 2;
            mNextButton.TilesY = 2;
            mNextButton.ActiveTileX = 1;
            mNextButton.ActiveTileY = 0;
            mNextButton.InitBillBoard();
            mNextButton.Clicked += new EventHandler(mScrollButton_Clicked);
            mScreenObjects.Add(mNextButton);

            mAnchor = mBackground.Position + new Vector3(0.0f, -0.05f, 0.0f);

            // Applies safe-area placement to everything built above, including the background.
            RepositionScreenObjectsSafe(true);
        }

        /// <summary>
        /// Opens the server's gallery page in a web browser, using the connection manager's server
        /// address as its base.
        /// </summary>
        void mOpenGalleryButton_Clicked(object sender, EventArgs e)
        {
            AppLicense.OpenWebBrowser(Game1.Instance.mConnectionManager.ServerAdress + "gallery.html");
        }

        /// <summary>
        /// Runs the storage's cache size query and its cache trimming, with an argument of 2, on
        /// the Cache folder that holds downloaded previews.
        /// </summary>
        void mDebugTest_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.mAppStorage.GetUsedCacheSize("Cache");
            Game1.Instance.mAppStorage.DeleteCacheFilesSmart("Cache", 2);
        }

        /// <summary>
        /// mBackground is not in mScreenObjects, so after the base call it is repositioned on its
        /// own.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);
        }

        /// <summary>
        /// Puts the preview back to the untextured tile layout; with a null texture, Draw skips the
        /// preview.
        /// </summary>
        void ClearPreviewImage()
        {
            mWorldPreview.BillboardTexture = null;
            mWorldPreview.TilesX = 2;
            mWorldPreview.TilesY = 2;
            mWorldPreview.ActiveTileX = 1;
            mWorldPreview.ActiveTileY = 0;
            mWorldPreview.InitBillBoard();
        }

        /// <summary>
        /// Looks up the selected entry's preview as Cache\&lt;id&gt;.jpg and installs it on
        /// mWorldPreview as a single untiled image. A missing file, a decode failure or an empty
        /// list (index -1) all leave the texture null, which makes Draw skip the preview. Reading
        /// AvailableWorldIndex here may clamp mGlobalWorldIndex.
        /// </summary>
        void SetWorldPreview()
        {
            try
            {
                Texture2D tex = null;
                if (AvailableWorldIndex > -1)
                {
                    WorldInfo info = mAvailableWorlds[AvailableWorldIndex];

                    Stream stream = Game1.Instance.mAppStorage.LoadFile("Cache", info.mFileID + ".jpg");
                    if (stream != null)
                    {
                        try
                        {
                            tex = Game1.DecodeJpeg(stream);
                        }
                        catch (Exception ex)
                        {
                            DebugLogScreen.Instance.LogError("Couldn't decode texture ( " + info.mFileID + ".jpg )" + "\n" + ex.Message, ex);
                        }
                        // The stream is closed whether or not decoding succeeded, since the catch
                        // above does not rethrow.
                        stream.Close();
                    }
                }
                mWorldPreviewTexture = tex;
                mWorldPreview.BillboardTexture = mWorldPreviewTexture;
                mWorldPreview.DiffuseColor = Color.White;
                mWorldPreview.TilesX = 1;
                mWorldPreview.TilesY = 1;
                mWorldPreview.ActiveTileX = 0;
                mWorldPreview.ActiveTileY = 0;
                mWorldPreview.InitBillBoard();
            }
            catch (Exception e)
            {
                DebugLogScreen.Instance.LogError(e.Message, e);
            }
        }

        /// <summary>
        /// Leaves this screen by popping the current screen from player 0's input.
        /// </summary>
        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.InputPlayer0.PopCurrent();
        }

        /// <summary>
        /// A line of the server's world lists: id, size, visibility, version, author, name.
        /// </summary>
        static WorldInfo ParseWorldInfo(string line)
        {
            // Fields are tab-separated and reordered for the constructor: for 7, 2048, 1, 0, x, y
            // separated by tabs, the id is 7, the size 2048, the visibility 1, the version 0, the
            // author x and the name y. A missing field or a non-number throws.
            string[] f = line.Split('\t');
            return new WorldInfo(int.Parse(f[0]), int.Parse(f[1]), f[5], int.Parse(f[2]), int.Parse(f[3]), f[4]);
        }

        /// <summary>
        /// Parses the answer line by line into a fresh list and only then replaces
        /// mAvailableWorlds, so one bad line leaves the previous list in place. Empty lines, such
        /// as one after a trailing newline, are skipped. On any outcome it clears the overlay,
        /// forgets the request and sets mRefresh, so Update refreshes the preview and queues
        /// previews.
        /// </summary>
        private void GetWorldListCallBack(IAsyncResult result)
        {
            try
            {
                List<WorldInfo> worlds = new List<WorldInfo>();
                foreach (string line in Game1.Instance.mConnectionManager.ReadTextAnswer(result).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    worlds.Add(ParseWorldInfo(line));
                }
                mAvailableWorlds = worlds;
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message, abortColor);
            }
            InputSimplifier.Instance.OverlayText.Text = null;
            mActiveRequest = null;
            mRefresh = true;
        }

        /// <summary>
        /// Asks for entries startIndex to endIndex (not included) of the account's worlds, or of
        /// all public worlds for account -1; a fileid other than -1 asks for that world only. A
        /// list still on its way is dropped.
        /// </summary>
        void GetWorldList(int account, int fileid, int startIndex, int endIndex)
        {
            // A pending request is aborted here and its address logged before the new list request
            // replaces it.
            if (mActiveRequest != null)
            {
                Game1.Instance.DebugLog.Log("Abort " + mActiveRequest.RequestUri, abortColor);
                mActiveRequest.Abort();
            }
            InputSimplifier.Instance.OverlayText.Text = "...Connecting Server...";
            // The range is half-open: the second page asks for start 50 and end 100.
            mActiveRequest = Game1.Instance.mConnectionManager.SendRequest("worlds?account=" + account + "&id=" + fileid
                + "&start=" + startIndex + "&end=" + endIndex, GetWorldListCallBack);
        }

        /// <summary>
        /// The answer is the world's line with its new visibility, which replaces its entry.
        /// </summary>
        private void GetWorldVisibilityCallBack(IAsyncResult result)
        {
            // Only the visibility of the entry with the same id changes; other fields of the
            // answer are ignored, and an id not in the list changes nothing.
            try
            {
                WorldInfo changed = ParseWorldInfo(Game1.Instance.mConnectionManager.ReadTextAnswer(result));
                foreach (WorldInfo info in mAvailableWorlds)
                {
                    if (info.mFileID == changed.mFileID)
                        info.mVisibility = changed.mVisibility;
                }
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message, abortColor);
            }
            InputSimplifier.Instance.OverlayText.Text = null;
            mActiveRequest = null;
        }

        /// <summary>
        /// Sends one world's new visibility; the answer comes back through
        /// GetWorldVisibilityCallBack.
        /// </summary>
        void RequestWorldVisibility(int worldid, int visibility)
        {
            InputSimplifier.Instance.OverlayText.Text = "...Connecting Server...";
            mActiveRequest = Game1.Instance.mConnectionManager.SendRequest("visibility?id=" + worldid + "&visibility=" + visibility, GetWorldVisibilityCallBack);
        }

        /// <summary>
        /// Requests the page that contains mGlobalWorldIndex for the current search mode: index 123
        /// gives the range 100 to 150. The cache trimming call, with 10000, and SetWorldPreview run
        /// before the request, against the list still held.
        /// </summary>
        public void RetrieveWorldList()
        {
            Game1.Instance.mAppStorage.DeleteCacheFilesSmart("Cache", 10000);

            int currIndex = (mGlobalWorldIndex / mPreloadWidth) * mPreloadWidth;
            int nextIndex = currIndex + mPreloadWidth;

            SetWorldPreview();

            switch (mCurrSearchMode)
            {
                case WorldBrowserSearchMode.SearchOwn:
                case WorldBrowserSearchMode.SearchNone:
                    GetWorldList(Game1.Instance.mConnectionManager.AccountID, -1, currIndex, nextIndex);
                    break;
                case WorldBrowserSearchMode.SearchAll:
                    GetWorldList(-1, -1, currIndex, nextIndex);
                    break;
                default:
                    GetWorldList(Game1.Instance.mConnectionManager.AccountID, -1, currIndex, nextIndex);
                    break;
            }
        }

        /// <summary>
        /// Stores the download for Update to save. A failure stores an empty MemoryStream instead,
        /// so Update still calls SaveDownloadedWorld, and opening that stream as a zip fails into
        /// the download failed message.
        /// </summary>
        void DownloadWorldFilesCallBack(IAsyncResult result)
        {
            try
            {
                mDownloadedWorld = Game1.Instance.mConnectionManager.ReadAnswer(result);
            }
            catch (Exception)
            {
                mDownloadedWorld = new MemoryStream();
            }
            mActiveRequest = null;
        }

        /// <summary>
        /// Downloads the world for the first free local slot; Update saves it there.
        /// </summary>
        public void DownloadWorldFiles(int fileid)
        {
            // A capacity of 0 stops here with a message; otherwise the zip is requested, and the
            // overlay stays until SaveDownloadedWorld clears it.
            if (mParentMenu.WorldFileCapacity == 0)
            {
                Game1.Instance.MessageBox.Caption = "No free slot";
                Game1.Instance.MessageBox.Text = "Please delete a world\nto make room for\nthe download.";
                Game1.Instance.MessageBox.Show();
                return;
            }
            InputSimplifier.Instance.OverlayText.Text = "...Downloading World...";
            mActiveRequest = Game1.Instance.mConnectionManager.SendRequest("worlds/" + fileid + ".zip", DownloadWorldFilesCallBack);
        }

        /// <summary>
        /// The download is a zip of the stored world.dic and world.data and the preview.jpg:
        /// the world is checked, saved as World&lt;slot&gt; in the first free slot, and the world
        /// menu refreshed.
        /// </summary>
        void SaveDownloadedWorld(Stream download)
        {
            // Entries are copied into memory streams before the archive is disposed. A missing
            // entry makes GetEntry return null and Open throw, so every failure, including failed
            // validation, ends in the failure message.
            MessageBoxScreen mb = Game1.Instance.MessageBox;
            try
            {
                MemoryStream dic = new MemoryStream();
                MemoryStream data = new MemoryStream();
                using (ZipArchive zip = new ZipArchive(download))
                {
                    zip.GetEntry("world.dic").Open().CopyTo(dic);
                    zip.GetEntry("world.data").Open().CopyTo(data);
                }
                dic.Position = 0;
                data.Position = 0;
                // Both are rewound by DecompressZippedStream.
                if (!Terrain.ValidateWorld(ApplicationStorage.DecompressZippedStream(dic), ApplicationStorage.DecompressZippedStream(data)))
                {
                    throw new InvalidDataException("The world is not valid.");
                }
                // The first null entry of the parent menu's name table is taken as the free slot.
                // The streams saved are still in their zipped form; only their decompressed copies
                // were validated.
                int slot = Array.IndexOf(mParentMenu.mWorldFileNames, null);
                Game1.Instance.mAppStorage.SaveStreamToFile("WorldData", "World" + slot + ".dic", dic);
                Game1.Instance.mAppStorage.SaveStreamToFile("WorldData", "World" + slot + ".data", data);
                mParentMenu.Reset();
                mb.Caption = "Download finished";
                // Slots are shown counted from 1, so slot index 0 reads slot 1.
                mb.Text = "The world is now\nin slot " + (slot + 1) + ".";
            }
            catch (Exception e)
            {
                DebugLogScreen.Instance.LogError(e.Message, e);
                mb.Caption = "Download failed";
                mb.Text = "The world could not\nbe downloaded.";
            }
            // On both outcomes the overlay is cleared and a message is shown.
            InputSimplifier.Instance.OverlayText.Text = null;
            mb.Show();
        }

        /// <summary>
        /// Draw subscribes this handler only in frames where the list has entries, so the lookup
        /// below gets a slot of at least 0.
        /// </summary>
        void mDownload_Clicked(object sender, EventArgs e)
        {
            // Only download files we can actually read
            WorldInfo info = mAvailableWorlds[AvailableWorldIndex];
            // Versions 0 and 1 are downloaded; anything higher only shows the update message.
            if (info.mVersion > 1)
            {
                Game1.Instance.MessageBox.Caption = "World not compatible";
                Game1.Instance.MessageBox.Text = "You cannot download\nthis world because\nyour application\nis too old.\nPlease update!";
                Game1.Instance.MessageBox.Show();
            }
            else
            {
                DownloadWorldFiles(info.mFileID);
            }
        }

        /// <summary>
        /// Runs when the keyboard closes. Numeric input asks for that single world among all public
        /// worlds (account -1), in the range 0 to 50. Input that int.TryParse rejects, such as
        /// empty text or more digits than an int holds, requests nothing. The handler unsubscribes
        /// itself, so later uses of the shared keyboard do not trigger it.
        /// </summary>
        void vk_Closed(object sender, EventArgs e)
        {
            VirtualKeyboard vk = Game1.Instance.Keyboard;
            int worldID;
            if (int.TryParse(vk.Input, out worldID))
            {
                GetWorldList(-1, worldID, 0, mPreloadWidth);
            }
            vk.Closed -= vk_Closed;
        }

        /// <summary>
        /// Prepares the shared virtual keyboard for numeric input of up to 16 characters, hooks
        /// vk_Closed and pushes the keyboard as the current screen.
        /// </summary>
        void mGOTOID_Clicked(object sender, EventArgs e)
        {
            VirtualKeyboard vk = Game1.Instance.Keyboard;
            vk.IsNumeric = true;
            vk.Input = "";
            vk.MaxLength = 16;
            vk.Closed += vk_Closed;

            Game1.Instance.InputPlayer0.PushScreen(vk);
        }

        /// <summary>
        /// Toggles the selected world between visibility 0 and 1; any non-zero value is sent back
        /// as 0. Nothing is sent when the list is empty.
        /// </summary>
        void mVisibilityMode_Clicked(object sender, EventArgs e)
        {
            int index = AvailableWorldIndex;
            if (index < 0)
                return;
            WorldInfo info = mAvailableWorlds[index];
            if (info.mVisibility == 0)
                RequestWorldVisibility(info.mFileID, 1);
            else
                RequestWorldVisibility(info.mFileID, 0);
        }

        /// <summary>
        /// Flips between SearchAll and SearchOwn, with the starting SearchNone going to SearchAll,
        /// and reloads. mGlobalWorldIndex is kept, so the request is for the current position's
        /// page.
        /// </summary>
        void mChangeSearchMode_Clicked(object sender, EventArgs e)
        {
            if (mCurrSearchMode == WorldBrowserSearchMode.SearchAll)
                mCurrSearchMode = WorldBrowserSearchMode.SearchOwn;
            else
                mCurrSearchMode = WorldBrowserSearchMode.SearchAll;
            RetrieveWorldList();
        }

        /// <summary>
        /// Prev lowers mGlobalWorldIndex unless it is 0. Next raises it while the slot is before
        /// the last entry, or while the page is full, since a full page of 50 may have a next page.
        /// Example: at index 49 on a full page, Next gives 50, which is page 1 instead of 0, so the
        /// list is reloaded; within a page only the preview changes.
        /// </summary>
        void mScrollButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D button = (TextButton2D)sender;
            // A reload is triggered only when a scroll crosses a page boundary.
            int oldPage = mGlobalWorldIndex / mPreloadWidth;
            if (button == mPrevButton && mGlobalWorldIndex > 0)
            {
                mGlobalWorldIndex--;
            }
            if (button == mNextButton)
            {
                /// if the user tries to scroll the boundary of the preloaded list,
                /// ask for the next list
                if (AvailableWorldIndex < mAvailableWorlds.Count - 1 || mAvailableWorlds.Count == mPreloadWidth)
                    mGlobalWorldIndex++;
            }


            int newPage = mGlobalWorldIndex / mPreloadWidth;
            if (newPage != oldPage)
            {
                RetrieveWorldList();
            }
            else
            {
                SetWorldPreview();
            }
        }

        /// <summary>
        /// Handles the end of the preview download started by Update. The answer is matched to
        /// mFilesToLoad[0], which holds because only one download runs at a time. A null file, or
        /// an answer arriving after this screen stopped being current, drops the head entry without
        /// saving it. mQuerying is cleared on every path, so Update can start the next download.
        /// </summary>
        void QueryingPreviewFinishedHandler(Stream file, string fname)
        {
            try
            {
                InputSimplifier.Instance.OverlayText.Text = null;

                // if we left the menu or recieved the file from a now not active query, do nothing
                if (file != null && InputSimplifier.Instance.CurrentScreen == this && mFilesToLoad.Count > 0)
                {
                    int fileID = mFilesToLoad[0].FileID;
                    mFilesToSave.Add(new FileNameStreamPair(fileID, fileID + ".jpg", file));

                    mFilesToLoad.RemoveAt(0);
                }
                else
                {
                    mFilesToLoad.RemoveAt(0);
                }
            }
            catch (Exception e)
            {
                DebugLogScreen.Instance.LogError(e.Message, e);
            }

            mQuerying = false;
        }

        /// <summary>
        /// Picks up a new list (its preview, and the previews missing from the cache), saves
        /// downloaded previews to Cache\&lt;id&gt;.jpg and downloads the next one, one at a time,
        /// and saves a downloaded world.
        /// </summary>
        public override void Update(float msec)
        {
            // The list refresh comes first, so a new list's previews are queued in the same frame;
            // the Exists check keeps an id from being queued twice.
            if (mRefresh)
            {
                mRefresh = false;
                SetWorldPreview();
                foreach (WorldInfo info in mAvailableWorlds)
                {
                    if (!Game1.Instance.mAppStorage.FileExists("Cache\\" + info.mFileID + ".jpg") && !mFilesToLoad.Exists(f => f.FileID == info.mFileID))
                        mFilesToLoad.Add(new FilePair(info.mFileID, info.mFileSize));
                }
            }
            // A saved preview that matches the selected entry is shown at once; previews of other
            // entries are only written to the cache.
            while (mFilesToSave.Count > 0)
            {
                FileNameStreamPair saved = mFilesToSave[0];
                mFilesToSave.RemoveAt(0);
                Game1.Instance.mAppStorage.SaveStreamToFile("Cache", saved.FileName, saved.FileStream);
                if (AvailableWorldIndex > -1 && mAvailableWorlds[AvailableWorldIndex].mFileID == saved.FileID)
                    SetWorldPreview();
            }
            // The head of the queue is requested and stays there until its handler removes it.
            if (!mQuerying && mFilesToLoad.Count > 0)
            {
                mQuerying = true;
                InputSimplifier.Instance.OverlayText.Text = "...Loading Preview...";
                Game1.Instance.mConnectionManager.HttpDownloadFile("previews/" + mFilesToLoad[0].FileID + ".jpg", QueryingPreviewFinishedHandler);
            }
            // The world is saved once and then cleared, so the next frame does not save it again.
            if (mDownloadedWorld != null)
            {
                SaveDownloadedWorld(mDownloadedWorld);
                mDownloadedWorld = null;
            }
        }

		/// <summary>
		/// Draw also decides which buttons react. The Download and search mode handlers are removed
		/// at the start of each frame and added back only where allowed: Download only when the
		/// list has entries, search mode also when the list is empty and no preview download runs.
		/// Removing a handler that is not subscribed does nothing, and removing before adding keeps
		/// at most one subscription.
		/// </summary>
		public override void Draw(GraphicsDevice g, BasicEffect ate)
		{

            // Sampler slot 0 is saved here and restored at the end, so the linear filter applies
            // only to this screen's drawing.
            SamplerState tmp = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;
            mDownload.Clicked -= mDownload_Clicked;
            mChangeSearchMode.Clicked -= mChangeSearchMode_Clicked;
            // Visibility can be changed only in the own-worlds modes, so the button is hidden and
            // disabled while browsing all worlds.
            if (mCurrSearchMode == WorldBrowserSearchMode.SearchAll)
            {
                mVisibilityMode.Enabled = false;
                mVisibilityMode.Visible = false;
            }
            else
            {
                mVisibilityMode.Enabled = true;
                mVisibilityMode.Visible = true;
            }
			// inefficient but nice to control the mouse cursor
			mBackground.Draw(g, ate);
            mWorldPreviewBorder.Draw(g, ate);
        
			if(mAvailableWorlds.Count > 0)
            {
                // Placeholder shown if the lookup below throws.
                WorldInfo info = new WorldInfo(0, 0, "ERROR", 1, 1, "NONE");
                try
                {
                    info = mAvailableWorlds[AvailableWorldIndex];
                }
                catch
                {
                    // something bad occured, possibly the result was an error
                }

                mDownload.Clicked += mDownload_Clicked;
                mChangeSearchMode.Clicked += mChangeSearchMode_Clicked;

                if (mWorldPreview.BillboardTexture != null)
                {
                    mWorldPreview.Draw(g, ate);
                }
                // Visibility 0 reads Public with the public icon; any other value reads Private
                // with the lock icon.
                if (info.mVisibility == 0)
                {
                    mVisibilityMode.Text = "Public";
                    mPublicIcon.Draw(g, ate);
                }
                else
                {
                    mVisibilityMode.Text = "Private";
                    mLockedIcon.Draw(g, ate);
                }

                // The foreach casts each entry to MenuButton2D, so every object in mScreenObjects
                // must be one.
                foreach (MenuButton2D bt in mScreenObjects)
                {
                    bt.Draw(g, ate);
                }

                // draw strings
				Game1.DrawStringInternal("Browse Worlds", new Vector3(0.0f, 0.8f * mSafeRatioY, 0.0f), 1, 2.0f * mSafeRatioY * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);
                {
                    string version = "1.4.0.0";
                    switch (info.mVersion)
                    {
                        case 0:
                            break;
                        case 1:
                            version = "1.5.0.0";
                            break;
                        default:
                            version = "unknown :" + info.mVersion;
                            break;
                    }

                    Game1.DrawStringInternal("ID (" + info.mFileID + ") by (" + info.mAuthor + ") - Version (" + version + ")", new Vector3(0.0f, -0.36f * mSafeRatioY, 0.0f), 1, 0.75f * mSafeRatioY, Game1.Instance.MainFont);
                    Game1.DrawStringInternal(info.mWorldDescription,
                        new Vector3(0.0f, -0.19f * mSafeRatioY, 0.0f), 1,
                        1.4f * mSafeRatioY * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, Color.Wheat);
                }
            }
            else
            {
                // With no entries, a running preview download shows a connecting message;
                // otherwise only search mode, Goto ID and, past index 0, the prev button are
                // drawn.
                if (mQuerying)
                {
                    Game1.DrawStringInternal("...Connecting Server...", new Vector3(0.0f, 0.8f * mSafeRatioY, 0.0f), 1, 2.0f * mSafeRatioY * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);
                }
                else
                {
                    mChangeSearchMode.Clicked += mChangeSearchMode_Clicked;
                    Game1.DrawStringInternal("No World Available", new Vector3(0.0f, 0.8f * mSafeRatioY, 0.0f), 1, 2.0f * mSafeRatioY * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);
                    {
                        mChangeSearchMode.Draw(g, ate);
                        mGOTOID.Draw(g, ate);
                        if (mGlobalWorldIndex > 0)
                        {
                            mPrevButton.Draw(g, ate);
                        }
                    }
                }
            }
            g.SamplerStates[0] = tmp;
        }

        /// <summary>
        /// Selecting does nothing on this screen.
        /// </summary>
        internal override void Select()
        {
        }

        internal override void Back()
        {
            base.Back();
        }
    }
}
