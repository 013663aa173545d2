/*
 * Builds and runs the world selection menu: three slot buttons, each showing a saved world, and
 * four action buttons that open the world details, delete confirmation and online browser screens.
 * Reset scans storage and fills mWorldFileNames and mCachedWorlds by slot index, so both stay
 * parallel to mWorldButtonList, and labels the buttons. A click on a filled slot goes through
 * SelectWorld, which highlights that slot and loads its preview image. Update then enables
 * Play/Edit and Delete only while a slot is selected, and New World only while a slot is free.
 * Reset has to run before the first Update, because mWorldFileNames is assigned only there.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ScreenSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SollaRio; 

namespace Discovery.Screens
{
    public class WorldMenu : BaseScreen
    {
        Object2D mBackground;
        MenuButton2D mCloseButton;

        float mRatio;

        private Texture2D mWorldPreviewTexture;
        private Object2D mWorldPreviewBackground;
        private Object2D mWorldPreview;

        private TextButton2D mWorldButton1;
        private TextButton2D mWorldButton2;
        private TextButton2D mWorldButton3;
        /// <summary>
        /// The slot button the player last picked, or null when none is picked; Update uses this to
        /// decide whether Play/Edit and Delete respond.
        /// </summary>
        private TextButton2D mWorldButtonSelected;

        private TextButton2D mPlayEdit;
        private TextButton2D mNewWorld;
        private TextButton2D mDelete;
        private TextButton2D mOnlineBrowser;

        private List<TextButton2D> mWorldButtonList;

        /// <summary>
        /// Slot-indexed file names, parallel to mWorldButtonList, where a null entry marks a free
        /// slot. Reset makes this the same array it fills while scanning, so an entry first holds
        /// the full scanned name and is overwritten with the extension-less path once that world's
        /// stream opens.
        /// </summary>
        internal string[] mWorldFileNames;

        /// <summary>
        /// Loaded world headers by slot. An entry stays null for an empty slot or for one whose
        /// header failed to load, and mDelete_Clicked falls back to the file name in that case.
        /// </summary>
        internal Terrain[] mCachedWorlds;

        /// <summary>
        /// When set, the online browser opens even if the cloud service check fails.
        /// </summary>
        internal bool mForceBrowser = false;

        float mButtonSize = 0.04f;
        float mTextSize = 1.25f;

        string file = "";

        private ConfirmDeletionMenu mConfirmScreen;
        public ConfirmDeletionMenu ConfirmScreen { get { return mConfirmScreen; } }

        private WorldDetails mWorldDetails;
        public WorldDetails WorldDetails { get { return mWorldDetails; } }

        private WorldBrowser mWorldBrowser;
        public WorldBrowser WorldBrowserScreen { get { return mWorldBrowser; } }

        private SlotSelectorMenu mSlotSelector;
        public SlotSelectorMenu SlotSelector { get { return mSlotSelector; } } 

        SamplerState mSamplerState;


        public WorldMenu(Texture2D tex)
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            // Text scale follows the vertical safe-area ratio computed by the call just above, so
            // these two lines must stay in this order.
            mTextSize = 1.25f * mSafeRatioY; 
        
            mWorldDetails = new WorldDetails(this, tex);
            mWorldBrowser = new WorldBrowser(this, tex); 
            mSlotSelector = new SlotSelectorMenu();  
            
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mConfirmScreen = new ConfirmDeletionMenu(tex); 
          
            mWorldButtonList = new List<TextButton2D>();

            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

            float backgroundWidth = 0.5f;
            float backgroundHeight = 0.5f;

            mScreenObjects = new List<ScreenObject2D>();

            // The panel is half the screen in each direction, centred, and uses one tile of a 2x2
            // sheet.
            mBackground = new Object2D(backgroundWidth, backgroundHeight, 0, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0f);
            mBackground.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;
            mBackground.InitBillBoard();

            mWorldPreviewBackground = new Object2D(0.22f, 0.21f, 0, Game1.Instance.GUITexture);
            mWorldPreviewBackground.Position = new Vector3(0.275f , 0.27f, 0);
            mWorldPreviewBackground.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
            mWorldPreviewBackground.TilesX = 2;
            mWorldPreviewBackground.TilesY = 2;
            mWorldPreviewBackground.ActiveTileX = 1;
            mWorldPreviewBackground.ActiveTileY = 0;
            mWorldPreviewBackground.InitBillBoard();

            // The preview starts as a placeholder tile from a 16x16 material sheet; SelectWorld
            // swaps in the rendered world image when one exists.
            mWorldPreview = new Object2D(0.2f, 0.19f, 0, Game1.Instance.MaterialTexture);
            mWorldPreview.Position = new Vector3(0.275f, 0.27f, 0);
            mWorldPreview.Width = 0.2f;
            mWorldPreview.Height = 0.19f;
            mWorldPreview.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
            mWorldPreview.TilesX = 16;
            mWorldPreview.TilesY = 16;
            mWorldPreview.ActiveTileX = 0;
            mWorldPreview.ActiveTileY = 4;
            mWorldPreview.InitBillBoard();

            mScreenObjects.Clear();

            mWorldButtonList.Clear();

            // Slot buttons stack downward from 0.75 in steps of 0.1 (0.75, 0.65, 0.55), each 0.85
            // of the 0.5 panel width, i.e. 0.425 wide.
            Vector3 vec = new Vector3(0.5f, 0.75f, 0);
            mWorldButton1 = new TextButton2D(0.85f * mBackground.Width, 0.05f, 0);
            mWorldButton1.Size = 1.0f;
            mWorldButton1.ActiveTileX = 0;
            mWorldButton1.ActiveTileY = 4;
            mWorldButton1.Position = vec;
            mWorldButton1.InitBillBoard();
            mScreenObjects.Add(mWorldButton1);
            mWorldButtonList.Add(mWorldButton1);
            // Every slot shares one handler, and Reset later detaches it from slots that hold no
            // world.
            mWorldButton1.Clicked += mWorldButton_Clicked;

            vec.Y -= 0.1f;
            mWorldButton2 = new TextButton2D(0.85f * mBackground.Width, 0.05f, 0);
            mWorldButton2.Size = 1.0f;
            mWorldButton2.ActiveTileX = 0;
            mWorldButton2.ActiveTileY = 4;
            mWorldButton2.Position = vec;
            mWorldButton2.InitBillBoard();
            mScreenObjects.Add(mWorldButton2);
            mWorldButtonList.Add(mWorldButton2);
            mWorldButton2.Clicked += mWorldButton_Clicked;

            vec.Y -= 0.1f;
            mWorldButton3 = new TextButton2D(0.85f * mBackground.Width, 0.05f, 0);
            mWorldButton3.Size = 1.0f;
            mWorldButton3.ActiveTileX = 0;
            mWorldButton3.ActiveTileY = 4;
            mWorldButton3.Position = vec;
            mWorldButton3.InitBillBoard();
            mScreenObjects.Add(mWorldButton3);
            mWorldButtonList.Add(mWorldButton3);
            mWorldButton3.Clicked += mWorldButton_Clicked;

            // Action buttons form a second column at X 0.725, starting 0.175 below the last slot,
            // at Y 0.375, 0.275, 0.175 and 0.075. Each is 0.2 wide (0.4 of the 0.5 panel).
            vec.Y -= 0.175f;
            vec.X = 0.725f;
            float btnwidth = 0.4f;

            mPlayEdit = new TextButton2D(btnwidth * mBackground.Width, 0.05f, 0);
            mPlayEdit.Text = LocalizedResources.Instance.GetString("PlayEditWorld");
            mPlayEdit.Size = mTextSize;
            mPlayEdit.ActiveTileX = 0;
            mPlayEdit.ActiveTileY = 4;
            mPlayEdit.Position = vec;
            mPlayEdit.InitBillBoard();
            // Play/Edit, New World and Delete get their click handlers in Update, not here, so
            // they respond only when the current state allows.
            mScreenObjects.Add(mPlayEdit);

            vec.Y -= 0.1f;
            mNewWorld = new TextButton2D(btnwidth * mBackground.Width, 0.05f, 0);
            mNewWorld.Text = LocalizedResources.Instance.GetString("NewWorld");
            mNewWorld.Size = mTextSize;
            mNewWorld.ActiveTileX = 0;
            mNewWorld.ActiveTileY = 4;
            mNewWorld.Position = vec;
            mNewWorld.InitBillBoard();
            mScreenObjects.Add(mNewWorld);

            vec.Y -= 0.1f;
            mDelete = new TextButton2D(btnwidth * mBackground.Width, 0.05f, 0);
            mDelete.Text = LocalizedResources.Instance.GetString("DeleteWorld");
            mDelete.Size = mTextSize;
            mDelete.ActiveTileX = 0;
            mDelete.ActiveTileY = 4;
            mDelete.Position = vec;
            mDelete.InitBillBoard();
            mScreenObjects.Add(mDelete);

            vec.Y -= 0.1f;
            mOnlineBrowser = new TextButton2D(btnwidth * mBackground.Width, 0.05f, 0);
            mOnlineBrowser.Text = LocalizedResources.Instance.GetString("OnlineBrowser");
            mOnlineBrowser.Size = mTextSize;
            mOnlineBrowser.ActiveTileX = 0;
            mOnlineBrowser.ActiveTileY = 4;
            mOnlineBrowser.Position = vec;
            mOnlineBrowser.InitBillBoard();
            mScreenObjects.Add(mOnlineBrowser);
            // This button is not in the gamepad navigation chain.
            mOnlineBrowser.Clicked += mOpenWorldBrowser_Clicked;
            vec.Y -= 0.1f;

            // With a null argument no button matches, so mWorldFileNames is never indexed even
            // though Reset has not filled it yet. The call just dims the slots and shows the
            // placeholder.
            SelectWorld(null);
            
            ConnectButtons();

            RepositionScreenObjectsSafe(true);
        }

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            // The panel and both preview objects were never added to mScreenObjects, so each is
            // passed in here individually.
            base.RepositionScreenObjectsSafe(resize); 
            RepositionScreenObjectSafe(mBackground, true);
            RepositionScreenObjectSafe(mWorldPreview, true);
            RepositionScreenObjectSafe(mWorldPreviewBackground, true); 
        }

        /// <summary>
        /// Links Top/Bottom neighbours for gamepad navigation into a closed ring: slot 1, slot 2,
        /// slot 3, Play/Edit, New World, Delete, and back to slot 1.
        /// </summary>
        private void ConnectButtons()
        {
            mWorldButton1.Bottom = mWorldButton2;

            mWorldButton2.Top = mWorldButton1;
            mWorldButton2.Bottom = mWorldButton3;

            mWorldButton3.Top = mWorldButton2;
            mWorldButton3.Bottom = mPlayEdit;

            mPlayEdit.Top = mWorldButton3;
            mPlayEdit.Bottom = mNewWorld;

            mNewWorld.Top = mPlayEdit;
            mNewWorld.Bottom = mDelete;

            mDelete.Top = mNewWorld;
            mDelete.Bottom = mWorldButton1;

            mWorldButton1.Top = mDelete;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                // With a gamepad, focus starts on the first slot.
                mSelectedObject = mWorldButton1;
            }
        }

        /// <summary>
        /// Finds the selected slot's index by walking the button list in order; that order matches
        /// the slot index used by mWorldFileNames and mCachedWorlds. It then opens WorldDetails in
        /// edit/play mode for that world.
        /// </summary>
        private void mPlayEdit_Clicked(object sender, EventArgs e)
        {
            int index = 0;

            foreach (TextButton2D button in mWorldButtonList)
            {
                if (button == mWorldButtonSelected)
                {
                    mConfirmScreen.WorldToDelete = mWorldFileNames[index];

                    mWorldDetails.World = mCachedWorlds[index];

                    mWorldDetails.SelectIndex = index; 

                    mWorldDetails.CurrMode = WorldDetails.WorldDetailsMode.EditPlay;
                    Game1.Instance.InputPlayer0.PushScreen(mWorldDetails);
                    mWorldDetails.EnterScreen(); 
                    return;
                }
                index++;
            }
        }

        /// <summary>
        /// Opens the details screen in new-world mode on a fresh Terrain; Update attaches this
        /// handler only while WorldFileCapacity is above zero.
        /// </summary>
        private void mNewWorld_Clicked(object sender, EventArgs e)
        {
            Terrain t = new Terrain();
             
            mWorldDetails.CurrMode = WorldDetails.WorldDetailsMode.NewWorld; 

            mWorldDetails.World = t;

            Game1.Instance.InputPlayer0.PushScreen(mWorldDetails);
            mWorldDetails.EnterScreen(); 
        }

        /// <summary>
        /// Passes the selected slot's file name to the confirmation screen. The label is the
        /// world's own name when its header loaded, or the file name when the cached world is null.
        /// </summary>
        private void mDelete_Clicked(object sender, EventArgs e)
        {
            int index = 0;

            foreach (TextButton2D button in mWorldButtonList)
            {
                if (button == mWorldButtonSelected)
                {
                    mConfirmScreen.WorldToDelete = mWorldFileNames[index];
                    var curworld = mCachedWorlds[index];
                    if (curworld != null)
                        mConfirmScreen.WorldName = curworld.mWorldName;
                    else
                        mConfirmScreen.WorldName = mWorldFileNames[index];
                    Game1.Instance.InputPlayer0.PushScreen(mConfirmScreen);
                    return;
                }
                index++;
            }
        }

        private void mOpenWorldBrowser_Clicked(object sender, EventArgs e)
        {
            // Returns quietly unless the cloud check passes or mForceBrowser is set.
            if (!Game1.Instance.CheckCloudService() && !mForceBrowser)
                return;

            // A fresh list is requested only while no search mode is active, so reopening the
            // browser keeps the results of a search already made.
            if (WorldBrowserScreen.CurrSearchMode == WorldBrowser.WorldBrowserSearchMode.SearchNone)
            {
                WorldBrowserScreen.RetrieveWorldList(); 
            }

            Game1.Instance.InputPlayer0.PushScreen(WorldBrowserScreen);
        }

        private void mWorldButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D button = (TextButton2D)sender;
            // Slots with empty text hold no world, so clicking them changes nothing.
            if (button.Text != "")
                SelectWorld(button);
        }

        /// <summary>
        /// Makes worldButtonToSelect (or null for none) the selection, sets its alpha to 1 and
        /// every other slot's to 0.5, and loads its preview. The preview is first reset to the
        /// placeholder tile and mWorldPreviewTexture to null, so for a world without a stored image
        /// Draw skips the preview.
        /// </summary>
        private void SelectWorld(TextButton2D worldButtonToSelect)
        {
            mWorldButtonSelected = worldButtonToSelect;

            int index = 0;

            mWorldPreviewTexture = null;
            mWorldPreview.BillboardTexture = Game1.Instance.MaterialTexture;			
            mWorldPreview.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
            mWorldPreview.TilesX = 16;
            mWorldPreview.TilesY = 16;
            mWorldPreview.ActiveTileX = 0;
            mWorldPreview.ActiveTileY = 4;

        
            foreach (TextButton2D button in mWorldButtonList)
            {
                button.Alpha = 0.5f;
                if (button == mWorldButtonSelected)
                {
                    button.Alpha = 1;

                    string file = mWorldFileNames[index];

                    System.IO.Stream s;
                    System.IO.Stream ss = new System.IO.MemoryStream(); 
                    // A failed lookup is replaced by an empty stream; its length of 0 fails the
                    // header test below, so the placeholder stays.
                    bool b = Game1.Instance.mAppStorage.GetWorldDataFileStream(file + ".dic", out s, ref ss); 
                    
                    if (!b)
                    {
                        s = new System.IO.MemoryStream();
                    }

                    // Only data past the fixed header is image data, so a stream no longer than
                    // the header has no preview.
                    if (s.Length > Terrain.mFileHeaderSize2)
                    {
                        s.Position = Terrain.mFileHeaderSize2;
                        Game1.Instance.LoadScreenFromStream(s);
                        // The image is taken from the shared SaveTarget right after the load, so
                        // the preview shows what that target holds at this point.
                        mWorldPreviewTexture = Game1.Instance.SaveTarget;
                        mWorldPreview.BillboardTexture = mWorldPreviewTexture;
                        mWorldPreview.DiffuseColor = Microsoft.Xna.Framework.Color.White;
                        // The whole texture becomes a single untinted tile.
                        mWorldPreview.TilesX = 1;
                        mWorldPreview.TilesY = 1;
                        mWorldPreview.ActiveTileX = 0;
                        mWorldPreview.ActiveTileY = 0;                        
                    }
                }
                index++;
            }
            // Called once after the loop, covering both the placeholder settings and the image
            // settings set above.
            mWorldPreview.InitBillBoard();

        }

        /// <summary>
        /// Rescans saved worlds into the slots, rebuilds button labels, cached headers and click
        /// handlers, and then clears the selection.
        /// </summary>
        public void Reset()
        {
            // A licensed copy with no account yet (AccountID of -1) asks the connection manager
            // for one using the device's anonymous ID.
            if (!AppLicense.IsTrial && Game1.Instance.mConnectionManager.AccountID == -1)
            {
                Game1.Instance.mConnectionManager.CheckUserID(AppLicense.GetDeviceAnonymousID()); 
            }

            string[] worldsDir = Game1.Instance.mAppStorage.GetWorldFiles();
            int maxNumWorlds = mWorldButtonList.Count;
            // SavedFiles and mWorldFileNames are the same array, with one entry per slot button.
            string[] SavedFiles = new string[maxNumWorlds];
            mWorldFileNames = SavedFiles;
            // Sized at 3 directly, which matches the three slot buttons built in the constructor.
            mCachedWorlds = new Terrain[3];
            foreach (var w in worldsDir)
            {
                // Drops the first five and last four characters to leave the slot number: a name
                // shaped like abcde2.xyz yields "2" and lands in slot 2. Names whose middle part
                // is not an integer are ignored.
                var f = w.Substring(5, w.Length-9);
                int res = -1;
                if (int.TryParse(f, out res))
                {
                    SavedFiles[res] = w;
                }
            }

            int i = 0;
            foreach (TextButton2D button in mWorldButtonList)
            {
                button.Text = "";
                // Detached first so that empty slots don't respond and filled ones end up with
                // exactly one subscription after the += below.
                button.Clicked -= mWorldButton_Clicked;
                if (SavedFiles[i] != null)
                {
                    string path = System.IO.Path.GetFileNameWithoutExtension(SavedFiles[i]);

                    System.IO.Stream ss = new System.IO.MemoryStream(); 
                    System.IO.Stream s;
                    bool b = Game1.Instance.mAppStorage.GetWorldDataFileStream(path  + ".dic", out s, ref ss); 

                    // If the stream cannot be opened, the slot keeps its full file name in
                    // SavedFiles but gets no label and no handler.
                    if (b)
                    {
                        Terrain newTerrain = new Terrain();
                        newTerrain.WorldDictionaryFileStream = s; 
                        Vector3 worldSize;
                        Vector3 pointSize;
                        string name = "";
                        try
                        {
                            // Any exception while reading the header marks the slot corrupt. It
                            // still gets a label and a handler, so it can be selected and deleted,
                            // but its cached world is null.
                            newTerrain.LoadWorldInfos(out worldSize, out pointSize);
                            name = newTerrain.mWorldName + Game1.Instance.mAppStorage.GetWorldInfo(path);
                            mCachedWorlds[i] = newTerrain;
                        }
                        catch(Exception ex)
                        {
                            Game1.Instance.DebugLog.Log(ex.Message);
                            name = path + " is corrupt. Please delete it."; ;
                            mCachedWorlds[i] = null; 
                        }

                        // The stream reference is dropped from the terrain whether loading
                        // succeeded or not.
                        newTerrain.WorldDictionaryFileStream = null; 

                        button.Text = name;

                        button.Clicked += mWorldButton_Clicked;

                        // Overwrites the scanned name with the extension-less path, which is the
                        // form SelectWorld and the delete screen use.
                        mWorldFileNames[i] = path;
                    }
                }
                i++;
            }

            // Clears the selection and preview after the rescan.
            SelectWorld(null);
        }

        /// <summary>
        /// Number of free slots: the button count minus the non-null names, e.g. 3 slots with 2
        /// saved worlds gives 1. Slots whose file was found but could not be opened still count as
        /// used.
        /// </summary>
        public int WorldFileCapacity
        {
            get
            {
                int numSavedWorlds = 0; 
                foreach (string s in mWorldFileNames)
                {
                    if (s != null)
                        numSavedWorlds++;
                }
                return mWorldButtonList.Count - numSavedWorlds; 
            }
        }

        /// <summary>
        /// Runs each frame: the action buttons start dimmed with their handlers removed and are
        /// then re-enabled by state. Removing a handler that isn't attached does nothing, so this
        /// -= then += pattern keeps at most one subscription per button.
        /// </summary>
        public override void Update(float msec)
        {
            float alpha = 0.5f; 
            mPlayEdit.Alpha = alpha;
            mNewWorld.Alpha = alpha;
            mDelete.Alpha = alpha;

            mPlayEdit.Clicked -= mPlayEdit_Clicked;
            mNewWorld.Clicked -= mNewWorld_Clicked;
            mDelete.Clicked -= mDelete_Clicked;
            if (mWorldButtonSelected != null)
            {
                mPlayEdit.Alpha = 1;
                mDelete.Alpha = 1;
                mPlayEdit.Clicked += mPlayEdit_Clicked;
                mDelete.Clicked += mDelete_Clicked;
            }
                 

            if (WorldFileCapacity > 0)
            {
                mNewWorld.Alpha = 1;
                mNewWorld.Clicked += mNewWorld_Clicked;
            }
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // The device's sampler state is saved and restored at the end, so linear filtering
            // applies only while this menu draws.
            SamplerState backup = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;
            mBackground.Draw(g, ate);

            mWorldPreviewBackground.Draw(g, ate);
            
            // The image is drawn only when SelectWorld loaded one; otherwise only the preview's
            // frame shows.
            if (mWorldPreviewTexture != null)
            { 
                mWorldPreview.Draw(g, ate);
            }
            
            // The title is twice the button text size, converted to the large font's scale.
            Game1.DrawStringInternal(LocalizedResources.Instance.GetString("WORLDMENU"),
                                     new Vector3(0, 0.75f * mSafeRatioY, 0), 1,
                                     mTextSize * 2.0f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);

            foreach (MenuButton2D menu in mScreenObjects)
            {
                menu.Draw(g, ate);
            }

            ShowSelected(g, ate);

            g.SamplerStates[0] = backup;
        }
    }

}
