/*
 * Lets the player save up to three portals into the terrain's portal list and jump to one of them.
 * The three slot buttons map by list position to Terrain.Portals indices 0 to 2. Clicking a slot
 * goes through SelectPortal, which dims the other slots and enables Jump only when the slot holds
 * a named portal. Set Portal is enabled by Update while a slot is selected; it writes a new portal
 * into the slot, and Reset then refreshes the labels. Jump plays a sound and starts a transition;
 * at black the portal is activated and the game is shown.
 */
namespace Discovery.Screens
{
    #region Using Statements

    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Media;
    using SollaRio;
    using ScreenSystem;
    using Discovery;

    #endregion

    /// <summary>
    /// Lets the player store portals and jump to them.
    /// </summary>
    public class PortalMenu : BaseScreen
    {
        #region Properties

        // screen aspect ratio
        float mRatio;

        /// <summary>
        /// This background and the two preview objects are drawn directly in Draw and are not in
        /// mScreenObjects, so the override of RepositionScreenObjectsSafe moves these three itself.
        /// </summary>
        Object2D mBackground;

        float mButtonSize = 0.04f;
        float mTextSize = 1.25f;
        float mInactiveAlpha = 0.5f;

        /// <summary>
        /// Null unless the selected slot holds a named portal; Draw shows the preview only when
        /// this is set.
        /// </summary>
        Texture2D mPortalPreviewTexture;
        Object2D mPortalPreviewBackground;
        Object2D mPortalPreview;

        TextButton2D mPortalButton1;
        TextButton2D mPortalButton2;
        TextButton2D mPortalButton3;
        /// <summary>
        /// Null when no slot is chosen; SelectPortal and Update decide whether Jump and Set Portal
        /// are enabled from it.
        /// </summary>
        TextButton2D mPortalButtonSelected;

        TextButton2D mJump;
        TextButton2D mSetPortal;

        /// <summary>
        /// List order is the slot index: the button at position i shows and writes
        /// Terrain.Portals[i].
        /// </summary>
        List<TextButton2D> mPortalButtonList;

        /// <summary>
        /// Set by mJump_Clicked and read later by TransitionToGameHandler once the transition
        /// reaches black.
        /// </summary>
        Portal portalSelected;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor initializes the menu contents.
        /// </summary>
        public PortalMenu()
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            // Text size scales with the title-safe vertical ratio, so the labels shrink along with
            // the safe area.
            mTextSize = 1.25f * mSafeRatioY;

            mPortalButtonList = new List<TextButton2D>();

            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

            mScreenObjects = new List<ScreenObject2D>();

            // BackGround
            mBackground = new Object2D(0.5f, 0.5f, 0, Game1.Instance.GUITexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0);
            mBackground.DiffuseColor = Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.InitBillBoard();


            mPortalPreviewBackground = new Object2D(0.22f, 0.21f, 0, Game1.Instance.GUITexture);
            mPortalPreviewBackground.Position = new Vector3(0.275f, 0.27f, 0);
            mPortalPreviewBackground.DiffuseColor = Color.BurlyWood;
            mPortalPreviewBackground.TilesX = 2;
            mPortalPreviewBackground.TilesY = 2;
            mPortalPreviewBackground.ActiveTileX = 1;
            mPortalPreviewBackground.ActiveTileY = 0;
            mPortalPreviewBackground.InitBillBoard();
            
            mPortalPreview = new Object2D(0.2f, 0.19f, 0, Game1.Instance.MaterialTexture);
            mPortalPreview.Position = new Vector3(0.275f, 0.27f, 0);
            mPortalPreview.Width = 0.2f;
            mPortalPreview.Height = 0.19f;
            mPortalPreview.DiffuseColor = Color.BurlyWood;
            // The material texture is cut into a 16×16 tile grid here, using tile (0, 4);
            // SelectPortal restores exactly these settings whenever the selection has no named
            // portal.
            mPortalPreview.TilesX = 16;
            mPortalPreview.TilesY = 16;
            mPortalPreview.ActiveTileX = 0;
            mPortalPreview.ActiveTileY = 4;
            mPortalPreview.InitBillBoard() ;
             

            //Different options
            mScreenObjects.Clear();

            // Slots are stacked 0.1 apart from y 0.75, giving 0.75, 0.65 and 0.55, all at x 0.5.
            Vector3 pos = new Vector3(0.5f, 0.75f, 0);
            mPortalButton1 = new TextButton2D(0.85f * mBackground.Width, 0.05f, 0);
            mPortalButton1.Size = mTextSize;
            mPortalButton1.ActiveTileX = 0;
            mPortalButton1.ActiveTileY = 4;
            mPortalButton1.Position = pos;
            mPortalButton1.InitBillBoard();
            mScreenObjects.Add(mPortalButton1);
            mPortalButtonList.Add(mPortalButton1);
            mPortalButton1.Clicked += new EventHandler(mPortalButton_Clicked);

            pos.Y -= 0.1f;
            mPortalButton2 = new TextButton2D(0.85f * mBackground.Width, 0.05f, 0);
            mPortalButton2.Size = mTextSize;
            mPortalButton2.ActiveTileX = 0;
            mPortalButton2.ActiveTileY = 4;
            mPortalButton2.Position = pos;
            mPortalButton2.InitBillBoard();
            mScreenObjects.Add(mPortalButton2);
            mPortalButtonList.Add(mPortalButton2);
            mPortalButton2.Clicked += new EventHandler(mPortalButton_Clicked);

            pos.Y -= 0.1f;
            mPortalButton3 = new TextButton2D(0.85f * mBackground.Width, 0.05f, 0);
            mPortalButton3.Size = mTextSize;
            mPortalButton3.ActiveTileX = 0;
            mPortalButton3.ActiveTileY = 4;
            mPortalButton3.Position = pos;
            mPortalButton3.InitBillBoard();
            mScreenObjects.Add(mPortalButton3);
            mPortalButtonList.Add(mPortalButton3);
            mPortalButton3.Clicked += new EventHandler(mPortalButton_Clicked);

            // Jump and Set Portal move right to x 0.725, at y 0.375 (0.55 − 0.175) and 0.275.
            pos.Y -= 0.175f;
            pos.X= 0.725f;

            float wid = 0.4f;

            // No Clicked handler is attached here; SelectPortal attaches mJump_Clicked only when a
            // named portal is selected.
            mJump = new TextButton2D(wid * mBackground.Width, 0.05f, 0);
            mJump.Text = LocalizedResources.Instance.GetString("JumpToPortal");
            mJump.Size = mTextSize;
            mJump.ActiveTileX = 0;
            mJump.ActiveTileY = 4;
            mJump.Position = pos;
            mJump.InitBillBoard();
            mScreenObjects.Add(mJump);

            pos.Y -= 0.1f;
            mSetPortal = new TextButton2D(wid * mBackground.Width, 0.05f, 0);
            mSetPortal.Text = LocalizedResources.Instance.GetString("SetPortal");
            mSetPortal.Size = mTextSize;
            mSetPortal.ActiveTileX = 0;
            mSetPortal.ActiveTileY = 4;
            mSetPortal.Position = pos;
            mSetPortal.InitBillBoard();
            // Update removes this handler and re-adds it only while a slot is selected, so this
            // subscription lasts only until the first Update.
            mSetPortal.Clicked += new EventHandler(mSetPortal_Clicked);
            mScreenObjects.Add(mSetPortal);

            pos.Y -= 0.1f;

            // Starts with no slot selected, so Jump is dimmed and has no handler; the slot labels
            // stay empty until Reset is called.
            SelectPortal(null);

            ConnectButtons();

            // This virtual call reaches the override below, so the background and preview objects
            // are repositioned too.
            RepositionScreenObjectsSafe(true);
        }

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);

            RepositionScreenObjectSafe(mBackground, true);
            RepositionScreenObjectSafe(mPortalPreview, true);
            RepositionScreenObjectSafe(mPortalPreviewBackground, true);
        }

        /// <summary>
        /// Moving down cycles slot 1 → slot 2 → slot 3 → Jump → Set Portal → slot 1, and moving up
        /// follows the reverse loop.
        /// </summary>
        void ConnectButtons()
        {
            mPortalButton1.Bottom = mPortalButton2;
            mPortalButton2.Top = mPortalButton1;
            mPortalButton2.Bottom = mPortalButton3;
            mPortalButton3.Top = mPortalButton2;
            mPortalButton3.Bottom = mJump;
            mJump.Top = mPortalButton3;
            mJump.Bottom = mSetPortal;
            mSetPortal.Top = mJump;
            mSetPortal.Bottom = mPortalButton1;

            mPortalButton1.Top = mSetPortal;

            if (InputSimplifier.Instance.IsGamePadSupported == true)
            {
                mSelectedObject = mPortalButton1;
            }
        }

        #endregion

        #region Reset

        void mJump_Clicked(object sender, EventArgs e)
        {
            // Walks the list to recover the selected button's index; Portals[i] exists because
            // this handler is attached only when i is below Portals.Count and the name is
            // non-empty.
            int i= 0;
            Portal p;

            foreach (TextButton2D t in mPortalButtonList)
            {
                if (t == mPortalButtonSelected)
                {
                    p = Game1.Instance.Terrain.Portals[i];
                    portalSelected = p;
                    Game1.Instance.Portal.Play(1f, 0f, 0f);
                    // Removing before adding leaves exactly one subscription, even if Jump is
                    // clicked again during a transition, because removing a handler that is not
                    // attached does nothing.
                    Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToGameHandler;
                    Game1.Instance.InputPlayer0.TransitionStateChanged += TransitionToGameHandler;
                    
                    Game1.Instance.InputPlayer0.MakeTransition(1);
                }
                i++;
            }
        }

        void TransitionToGameHandler(object sender, TransitionStateChangedEventArgs e)
        {
            // Only the Black state acts: the portal is activated and the game shown while the
            // screen is dark, and the handler then unsubscribes so later transitions do not
            // trigger it again.
            if (e.NewState == TransitionState.Black)
            {
                portalSelected.Activate();
                Game1.Instance.ShowGame();

                Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToGameHandler;
            }
        }

        /// <summary>
        /// Slot i is saved as "Portal" + i; it replaces an existing entry, or is appended when i is
        /// past the end of the list, after nameless portals that keep the skipped slots empty.
        /// </summary>
        void mSetPortal_Clicked(object sender, EventArgs e)
        {
            // Saved before the loop because Reset below calls SelectPortal(null), which clears
            // mPortalButtonSelected.
            TextButton2D but = mPortalButtonSelected;
            Portal p = new Portal();
            int i = 0;
            foreach (TextButton2D t in mPortalButtonList)
            {
                if (t == mPortalButtonSelected)
                {
                    p.Set("Portal" + i);

                    if(i<Game1.Instance.Terrain.Portals.Count)
                        Game1.Instance.Terrain.Portals[i]=p;
                    else
                    {
                        // For example, with Portals.Count 1 and slot 2 selected, one nameless
                        // portal fills index 1 and p lands at index 2.
                        while (Game1.Instance.Terrain.Portals.Count < i)
                            Game1.Instance.Terrain.Portals.Add(new Portal { mName = "" });
                        Game1.Instance.Terrain.Portals.Add(p);
                    }
                }
                i++;
            }
            // Reset rewrites the labels from Portals, and SelectPortal(but) reselects the same
            // slot so its new screenshot appears and Jump is enabled.
            Reset();
            SelectPortal(but);
        }


        void mPortalButton_Clicked(object sender, EventArgs e)
        {
                    // All three slot buttons share this handler, so the sender tells which slot
                    // was clicked.
                    TextButton2D t = (TextButton2D)sender;
                    SelectPortal(t);
        }

        void SelectPortal(TextButton2D portalButtonToSelect)
        {
            // Set default texture
            mPortalButtonSelected=portalButtonToSelect;

            int i=0;
            // Defaults are restored first and overwritten only when the selected slot has a
            // portal; passing null therefore dims every slot and disables Jump.
            mPortalPreviewTexture = null;
            mPortalPreview.BillboardTexture = Game1.Instance.MaterialTexture;
            mPortalPreview.DiffuseColor = Color.BurlyWood;
            mPortalPreview.TilesX = 16;
            mPortalPreview.TilesY = 16;
            mPortalPreview.ActiveTileX = 0;
            mPortalPreview.ActiveTileY = 4;

            // Delegate removal matches on target and method, so this new instance removes an
            // earlier subscription and does nothing otherwise, which keeps at most one handler
            // attached.
            mJump.Clicked -= new EventHandler(mJump_Clicked);
            mJump.Alpha = mInactiveAlpha;

            foreach (TextButton2D t in mPortalButtonList)
            {
                t.Alpha = mInactiveAlpha;
                if (t == mPortalButtonSelected)
                {
                    t.Alpha = 1;
                    // An empty name marks a vacant slot, such as the fillers added by
                    // mSetPortal_Clicked, and is handled like a slot past the end of the list.
                    if (i < Game1.Instance.Terrain.Portals.Count && Game1.Instance.Terrain.Portals[i].mName != "")
                    {
                        Portal p = Game1.Instance.Terrain.Portals[i];
                        mPortalPreviewTexture = p.mScreenShot;
                        mPortalPreview.BillboardTexture = mPortalPreviewTexture;
                        mPortalPreview.DiffuseColor = Color.White;
                        // The screenshot is one whole image, so tiling drops to 1×1 and the tint
                        // becomes white.
                        mPortalPreview.TilesX = 1;
                        mPortalPreview.TilesY = 1;
                        mPortalPreview.ActiveTileX = 0;
                        mPortalPreview.ActiveTileY = 0;

                        mJump.Clicked += new EventHandler(mJump_Clicked);
                        mJump.Alpha = 1;
                    }
                }
                i++;
            }
            // Rebuilds the billboard so that the texture and tile settings chosen above take
            // effect.
            mPortalPreview.InitBillBoard();

        }


        public void Reset()
        {
           

            int i = 0;
            foreach (TextButton2D t in mPortalButtonList)
            {
                // Slots at or beyond Portals.Count keep the empty label; with two portals stored,
                // for example, the third button shows nothing.
                t.Text = "";
                if (i < Game1.Instance.Terrain.Portals.Count)
                {
                     Portal p = Game1.Instance.Terrain.Portals[i];
                     string name = Game1.Instance.Terrain.Portals[i].mName;
                     t.Text = name;
                }
                    
                i++;
            }

            // Clears the selection, so after Reset Set Portal stays disabled until a slot is
            // clicked.
            SelectPortal(null);

        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Enables the set portal button only while a portal slot is selected.
        /// </summary>
        public override void Update(float msec)
        {
            mSetPortal.Alpha = mInactiveAlpha;
            // Removing first keeps exactly one subscription while a slot is selected and none
            // otherwise, however many frames run.
            mSetPortal.Clicked -= new EventHandler(mSetPortal_Clicked);
            if (mPortalButtonSelected != null) 
            {
                mSetPortal.Alpha = 1;
                mSetPortal.Clicked += new EventHandler(mSetPortal_Clicked);
            }
        }

        /// <summary>
        /// Draws the menu.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            mBackground.Alpha = 1;
            mBackground.Draw(g, ate);

            mPortalPreviewBackground.Draw(g, ate);
            
            if (mPortalPreviewTexture != null)
                mPortalPreview.Draw(g, ate);

            // PORTALMENU
            Game1.DrawStringInternal(LocalizedResources.Instance.GetString("PORTALMENU"), new Vector3(0, 0.75f * mSafeRatioY, 0), 1,
                mTextSize * 2 * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);

            // The foreach casts each entry to MenuButton2D, so mScreenObjects may hold only
            // MenuButton2D instances.
            foreach (MenuButton2D b in mScreenObjects)
            {
                b.Draw(g, ate);
            }

            ShowSelected(g, ate);
        }

        internal override void OnKeyChanged(Keys key, bool pressed)
        {
            // Only the press of P closes the menu; its release is ignored.
            if (key == Keys.P)
                if (pressed == true)
                    Back();
        }
         

        internal override void Back()
        {
            // Unpauses before the base Back runs, then switches input back to game mode.
            Game1.Instance.Paused = false;
            base.Back();
            SollaRio.InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Game;

        }


        #endregion
    }

}
