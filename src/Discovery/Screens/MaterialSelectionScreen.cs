/*
 * A screen where the player assigns block materials to the HUD's material slots.
 * CreateMaterialButtons builds two linked grids of MaterialButton2D. The first is the slots
 * (mDropPositions), copied from Game1.Instance.MainHUD and written back to it. The second is an 8
 * by 3 page of source materials read from mDefinedIDs starting at mMaterialIDStart, which the
 * scroll or shoulder buttons move by 24. With a mouse, dragging a source onto a slot copies its
 * material. With a gamepad, A on a slot enters choose mode, moves follow the Top/Bottom/Left/Right
 * links, and a second A copies the highlighted source. Back writes the slots to the HUD, unpauses
 * and restores the game input style.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discovery;
using SollaRio;
using Discovery.Objects;
using ScreenSystem;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Network;

namespace Discovery.Screens
{
    public class MaterialSelectionScreen : BaseScreen
    {
        Object2D mBackground;
        MenuButton2D mCloseButton;        
        /// <summary>
        /// Screen width over screen height. A width multiplied by it gives the height that looks
        /// square in the 0..1 coordinates, e.g. 0.05 wide at 16:9 becomes about 0.089 tall.
        /// </summary>
        float mRatio;
        float mButtonSize = 0.04f;        

        /// <summary>
        /// Slot that currently shows a border; with a gamepad outside choose mode it follows the
        /// cursor.
        /// </summary>
        MaterialButton2D mMaterialSelected = null;
        /// <summary>
        /// Current page of source materials, rebuilt on every scroll.
        /// </summary>
        List<MaterialButton2D> mButtons;
        /// <summary>
        /// Slots that mirror the HUD's MaterialButtons by index, so the HUD must have at least as
        /// many buttons as this list.
        /// </summary>
        List<MaterialButton2D> mDropPositions;

        List<int> mMaterialsAvailInLite = null;
        List<Object2D> mGamePadObjects;
        List<TextButton2D> mLiteRestrictObjects;

        Vector3 mAnchor = Vector3.Zero;
        float mTextSize = 1.25f;

        /// <summary>
        /// Slot that receives the material when a gamepad user confirms a source in choose mode.
        /// </summary>
        MaterialButton2D mTargetSelected = null;
        TextButton2D mPrevButton;
        TextButton2D mNextButton;        

        /// <summary>
        /// True between the first and second gamepad A press. During it, moves highlight source
        /// buttons instead of slots, and Back is ignored.
        /// </summary>
        bool mInChooseMaterialMode = false;

        /// <summary>
        /// Index into mDefinedIDs of the first source button on the page; it moves in steps of 24
        /// and is clamped to 0 or above.
        /// </summary>
        int mMaterialIDStart = 0;

        //Help buttons for gamepad supported devices
        Object2D mMaterialApply_GamePadHelp;
        float GamePadHelpSize = 0.04f;

        /// <summary>
        /// Build order matters. The slots must exist before InitGamePadHelper places its icon at
        /// the first slot. InitGamePadHelper must run before RepositionScreenObjectsSafe, which
        /// walks mGamePadObjects.
        /// </summary>
        public MaterialSelectionScreen(Texture2D tex)
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            mTextSize *= mSafeRatioY;

            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

            mButtons = new List<MaterialButton2D>();
            mDropPositions = new List<MaterialButton2D>();
            mScreenObjects = new List<ScreenObject2D>();
            mLiteRestrictObjects = new List<TextButton2D>();

            mBackground = new Object2D(0.5f, 0.5f, 0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.65f, 0f);
            mBackground.Height = 0.35f;
            mBackground.DiffuseColor = Color.BurlyWood;
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;


			mBackground.InitBillBoard();

            mCloseButton = new MenuButton2D(.05f, 0.05f, 0, tex);
            mCloseButton.Position = new Vector3(0.9f, 0.15f, 0f);
            mCloseButton.DiffuseColor = Color.Red;
            mCloseButton.Height = mCloseButton.Width * mRatio;
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;

			mCloseButton.InitBillBoard();

            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);

            float width = 0.075f;

            mPrevButton = new TextButton2D(width, width, 0);
            mPrevButton.Position = new Vector3(0.125f, 0.175f, 0f);
            mPrevButton.Text = "<";
            mPrevButton.Size = 20.0f * width * mSafeRatioY;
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

            mNextButton = new TextButton2D(width, width, 0);
            mNextButton.Position = new Vector3(0.875f, 0.175f, 0f);
            mNextButton.Text = ">";
            mNextButton.Size = 20.0f * width * mSafeRatioY;
            mNextButton.DiffuseColor = Color.BurlyWood;
            mNextButton.Height = mNextButton.Width * mRatio;
            mNextButton.TilesX = 2;
            mNextButton.TilesY = 2;
            mNextButton.ActiveTileX = 1;
            mNextButton.ActiveTileY = 0;

			mNextButton.InitBillBoard();

            mNextButton.Clicked += new EventHandler(mScrollButton_Clicked);
            mScreenObjects.Add(mNextButton);

            // The source grid is centred a little below the background's centre.
            mAnchor = mBackground.Position + new Vector3(0f, -0.05f, 0f);

            mMaterialsAvailInLite = new List<int>();
            mMaterialsAvailInLite.Add(1); mMaterialsAvailInLite.Add(2); mMaterialsAvailInLite.Add(3);
            mMaterialsAvailInLite.Add(4); mMaterialsAvailInLite.Add(5); mMaterialsAvailInLite.Add(7);
            mMaterialsAvailInLite.Add(20); mMaterialsAvailInLite.Add(46); mMaterialsAvailInLite.Add(47);
            mMaterialsAvailInLite.Add(48); mMaterialsAvailInLite.Add(50); mMaterialsAvailInLite.Add(89);
            mMaterialsAvailInLite.Add(556); mMaterialsAvailInLite.Add(275);

            // Builds a 6 by 2 grid of slots centred at y = 0.04 * 3.5 = 0.14. The materials it
            // gives them are replaced by SyncMaterialsFromHUD below.
            CreateMaterialButtons(6, 2, mButtonSize, mDropPositions, new Vector3(0.5f, 0f + mButtonSize * 3.5f, 0f));

            foreach (MaterialButton2D but in mDropPositions)
            {
                but.Clicked += new EventHandler(mMaterialButton_Clicked);
            }

            //Remove the last button from the target drop buttons
            {
                // Splices the last slot out of the wrap-around links before dropping it. In a full
                // 6 by 2 grid its neighbours are the fifth and first cells of row two and the last
                // cell of row one; that last cell ends up linked to itself vertically, and none of
                // them keeps a link to the removed slot.
                MaterialButton2D badBut = mDropPositions[mDropPositions.Count - 1];
                badBut.Left.Right = badBut.Right;
                badBut.Right.Left = badBut.Left;
                badBut.Top.Bottom = badBut.Bottom;
                badBut.Bottom.Top = badBut.Top;
                mDropPositions.Remove(badBut);
                mScreenObjects.Remove(badBut);
            }

            // Needs the final slot list: it copies the HUD materials in and, for a gamepad,
            // selects the HUD's bordered slot.
            SyncMaterialsFromHUD();

            // Subscribes to the shared input source; the handler drops events while another screen
            // is current.
            Game1.Instance.InputPlayer0.MouseButtonClicked += new EventHandler<MouseClickedEventArgs>(InputPlayer0_MouseButtonClicked);  

            //Set the bordered material button selected if in gamepad mode
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                // Gamepad navigation starts from the slot synced from the HUD, so GoUp/GoDown/GoLeft/GoRight
                // always have a non-null starting point.
                mSelectedObject = mMaterialSelected;
            }
                                    
            InitGamePadHelper();


            // The first source page has 24 buttons, the same count as the scroll step in
            // mScrollButton_Clicked.
            CreateMaterialButtons(8, 3, mButtonSize * 1.2f, mButtons, mAnchor);

            //Reposition everything if in fixed title safe for non 16:9.
            RepositionScreenObjectsSafe(true);
        }

        /// <summary>
        /// Adds to the base layout. The gamepad icons are not in mScreenObjects, so they are moved
        /// here by the same title-safe ratio and offset. Each call multiplies the current values,
        /// so calling it twice applies the scale twice.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mBackground, true);

            //GamePad Help selectors
            foreach (Object2D go in mGamePadObjects)
            {
                Vector3 v = go.Position;
                go.Position = new Vector3(v.X * mSafeRatioX + mSafeOffsetX, v.Y * mSafeRatioY + mSafeOffsetY, v.Z);
                go.Width *= mSafeRatioX;
                go.Height *= mSafeRatioY;
                // Called after resizing, as everywhere else in this screen after Width or Height
                // change.
                go.InitBillBoard();
            }
        }

        /// <summary>
        /// Builds three icons from a 4 by 4 tile sheet. One sits beside the first slot, and Draw
        /// later moves it to follow the selection. The other two sit above the left edge of each
        /// scroll button.
        /// </summary>
        private void InitGamePadHelper()
        {
            mGamePadObjects = new List<Object2D>();

            Texture2D tex = Game1.Instance.ResourceManager.GetTexture("gamepadbuttons.png");

            mMaterialApply_GamePadHelp = new Object2D(GamePadHelpSize, GamePadHelpSize, 0, tex);
            mMaterialApply_GamePadHelp.Height = GamePadHelpSize * mRatio;
            mMaterialApply_GamePadHelp.Position = mDropPositions[0].Position + new Vector3(GamePadHelpSize * 1 / mRatio, -GamePadHelpSize * 1f, 0f);
            mMaterialApply_GamePadHelp.TilesX = 4;
            mMaterialApply_GamePadHelp.TilesY = 4;
            mMaterialApply_GamePadHelp.ActiveTileX = 1;
            mMaterialApply_GamePadHelp.ActiveTileY = 1;
            mMaterialApply_GamePadHelp.Alpha = 1.0f;
			mMaterialApply_GamePadHelp.InitBillBoard();

            mGamePadObjects.Add(mMaterialApply_GamePadHelp);

            Object2D material_prev = new Object2D(GamePadHelpSize, GamePadHelpSize, 0, tex);
            material_prev.Height = GamePadHelpSize * mRatio;
            material_prev.Position = mPrevButton.Position + new Vector3(-mPrevButton.Width * 0.5f, mPrevButton.Height * 0.5f + GamePadHelpSize * 0.5f, 0);
            material_prev.TilesX = 4;
            material_prev.TilesY = 4;
            material_prev.ActiveTileX = 0;
            material_prev.ActiveTileY = 2;
            material_prev.Alpha = 1.0f;
			material_prev.InitBillBoard();

            mGamePadObjects.Add(material_prev);

            Object2D material_next = new Object2D(GamePadHelpSize, GamePadHelpSize, 0, tex);
            material_next.Height = GamePadHelpSize * mRatio;
            material_next.Position = mNextButton.Position + new Vector3(-mNextButton.Width * 0.5f, mNextButton.Height * 0.5f + GamePadHelpSize * 0.5f, 0);
            material_next.TilesX = 4;
            material_next.TilesY = 4;
            material_next.ActiveTileX = 1;
            material_next.ActiveTileY = 2;
            material_next.Alpha = 1.0f;
			material_next.InitBillBoard();

            mGamePadObjects.Add(material_next);
        }

        /// <summary>
        /// Linear search of the current page. Returns the first button holding the material, or -1
        /// when that material is on another page.
        /// </summary>
        private int GetMaterialButtonIndex(int material)
        {
            int i = 0;
            foreach (MaterialButton2D but in mButtons)
            {
                if (but.MaterialType == material) return i;
                i++;
            }

            return -1;
        }

        /// <summary>
        /// The gamepad flow takes two presses. A on a slot stores it in mTargetSelected and moves
        /// the cursor to the source button with the same material. The second A copies that
        /// source's material into the slot, and B cancels back to the slot. The slot change stays
        /// local until SyncMaterialsToHUD runs.
        /// </summary>
        private void InputPlayer0_MouseButtonClicked(object sender, MouseClickedEventArgs e)
        {
            //Only handle if this is the focus
            if (Game1.Instance.InputPlayer0.CurrentScreen != this)
            {
                return;
            }

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                //Gamepad stuff  
                if (e.Button == Buttons.B && mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(null);
                    mSelectedObject = mTargetSelected;
                    mInChooseMaterialMode = false;
                }

                //Select the button and open new window + Apply source material to target
                if (e.Button == Buttons.A)
                {
                    MaterialButton2D selectedButton = (MaterialButton2D)mSelectedObject;

                    //If not in select mode, put in select mode
                    if (!mInChooseMaterialMode)
                    {
                        mTargetSelected = selectedButton;
                        int index = GetMaterialButtonIndex(mTargetSelected.MaterialType);
                        // Example: if the slot holds a material from page two while page one is
                        // shown, the lookup gives -1 and the cursor starts at the page's first
                        // button.
                        if (index == -1) index = 0;
                        mSelectedObject = mButtons[index];
                        SelectSourceMaterialButton(mSelectedObject as MaterialButton2D);
                        mInChooseMaterialMode = true;
                    }
                    else
                    {
                        MaterialButton2D sourceBut = (MaterialButton2D)mSelectedObject;
                        mTargetSelected.MaterialType = sourceBut.MaterialType;
                        SelectSourceMaterialButton(null);
                        mSelectedObject = mTargetSelected;
                        mInChooseMaterialMode = false;
                    }

                }
            }

            // Shoulder buttons page through sources for every input style. Passing the button
            // objects lets the scroll handler tell the direction by reference.
            if (e.Button == Buttons.RightShoulder)
            {
                mScrollButton_Clicked(mNextButton, null);
            }
            if (e.Button == Buttons.LeftShoulder)
            {
                mScrollButton_Clicked(mPrevButton, null);
            }
        }

        /// <summary>
        /// Clears the border on every source button and then, for a non-null argument, shows it on
        /// that one; null just clears.
        /// </summary>
        public void SelectSourceMaterialButton(MaterialButton2D sel)
        {
            foreach (MaterialButton2D but in mButtons)
            {
                but.ShowBorder = false;
            }

            if (sel == null) return;

            sel.ShowBorder = true;
        }

        /// <summary>
        /// Moves the slot border to sel and records it; sel must not be null. The bordered slot is
        /// what SyncMaterialsToHUD reports as the HUD's selected slot.
        /// </summary>
        public void SelectMaterialButton(MaterialButton2D sel)
        {
            foreach (MaterialButton2D but in mDropPositions)
            {
                but.ShowBorder = false;
            }

            mMaterialSelected = sel;

            mMaterialSelected.ShowBorder = true;
        }

        /// <summary>
        /// Copies each HUD slot's material into the slot at the same index. It notes the last
        /// bordered HUD slot, or 0 when none has a border.
        /// </summary>
        public void SyncMaterialsFromHUD()
        {
            //set initial materials of buttons
            int i = 0;
            int BorderIndex = 0;
            foreach (MaterialButton2D but in mDropPositions)
            {
                but.MaterialType = Game1.Instance.MainHUD.MaterialButtons[i].MaterialType;

                if(Game1.Instance.MainHUD.MaterialButtons[i].ShowBorder)
                {
                    BorderIndex = i;
                }

                i++;
            }

            //link gamepad with mouse and keyboard
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                // Choose mode is cleared first, so the SelectMaterialButton branch below is the
                // one taken.
                mInChooseMaterialMode = false;
                mSelectedObject = mDropPositions[BorderIndex];
                MaterialButton2D tbut2 = (MaterialButton2D)mSelectedObject;
                if (mInChooseMaterialMode) SelectSourceMaterialButton(tbut2);
                else SelectMaterialButton(tbut2);
            }
        }

        /// <summary>
        /// Writes slot materials into the HUD by index. For a gamepad it also selects the HUD slot
        /// matching the last bordered slot here, or 0 if none. Clearing choose mode at the end lets
        /// a following Back go through.
        /// </summary>
        public void SyncMaterialsToHUD()
        {
            //Update the HUD material list
            int i = 0;
            int BorderIndex = 0;
            foreach (MaterialButton2D but in mDropPositions)
            {
                Game1.Instance.MainHUD.MaterialButtons[i].MaterialType = but.MaterialType;

                if (but.ShowBorder) BorderIndex = i;

                i++;
            }

            //link gamepad selection with mouse/keyboard
            if (InputSimplifier.Instance.IsGamePadSupported)            
            {
                Game1.Instance.MainHUD.SelectMaterialButton(Game1.Instance.MainHUD.MaterialButtons[BorderIndex]);
            }

            mInChooseMaterialMode = false;
        }
        
        /// <summary>
        /// Disposes the list's previous buttons, then fills it row by row from
        /// mDefinedIDs[mMaterialIDStart] onward, centred on anchor. It links neighbours for gamepad
        /// moves, wrapping the last column to the first and the last row to the first.
        /// </summary>
        private void CreateMaterialButtons(int xCount, int yCount, float materialButtonsSize, List<MaterialButton2D> buttonList, Vector3 anchor)
        {
            foreach (MaterialButton2D matBut in buttonList)
            {
                mScreenObjects.Remove(matBut);
                matBut.Dispose();
            }

            buttonList.Clear();

            int count = 0;
            // Every grid, slots included, reads IDs starting at the current page start.
            int index = mMaterialIDStart;
            int maxSize = Game1.Instance.mBlockDefinitions.mDefinedIDs.Length;
            for (int y = 0; y < yCount; y++)
            {
                MaterialButton2D lastButton = null;
                for (int x = 0; x < xCount; x++)
                {
                    lastButton = new MaterialButton2D(materialButtonsSize, materialButtonsSize, 0);
                    lastButton.Alpha = 1.0f;
                    lastButton.Height = lastButton.Width * mRatio;
					lastButton.InitBillBoard();
                    lastButton.MaterialType = Game1.Instance.mBlockDefinitions.mDefinedIDs[index];
                    // Offsets are centred on the anchor. For 8 columns of width 0.048, column 0 is
                    // (0 - 3.5) * 0.048 * 2.2 = -0.37 on X. With 3 rows, the negated factor gives
                    // row 0 +3.5 widths on Y.
                    Vector3 offsetFromAnchor = new Vector3((x - (xCount - 1) / 2f) * lastButton.Width * 2.2f, (y - (yCount - 1) / 2f) * -lastButton.Width * 3.5f, 0f);
                    lastButton.Position = anchor + offsetFromAnchor;
                    lastButton.SupportsDrag = true;
                    lastButton.EndDragging += new EventHandler<EventArgs<Vector3>>(matBut_EndDragging);
                    buttonList.Add(lastButton);
                    mScreenObjects.Add(lastButton);

                    if (y > 0)
                    {
                        // count - xCount is the same column one row up.
                        MaterialButton2D temp = buttonList[count - xCount];
                        lastButton.Top = temp;
                        temp.Bottom = lastButton;
                    }

                    if (x > 0)
                    {
                        MaterialButton2D temp = buttonList[count - 1];
                        lastButton.Left = temp;
                        temp.Right = lastButton;
                    }

                    // The last column wraps Right back to the row's first button, at count - x.
                    if (x == xCount - 1)
                    {
                        MaterialButton2D temp = buttonList[count - x];
                        lastButton.Right = temp;
                        temp.Left = lastButton;
                    }

                    // The last row wraps Bottom to the same column in row 0, at count - y *
                    // xCount.
                    if (y == yCount - 1)
                    {
                        MaterialButton2D temp = buttonList[count - (y) * xCount];
                        lastButton.Bottom = temp;
                        temp.Top = lastButton;
                    }

                    count++;
                    index++;
                    // Stops once the IDs run out, so the last page may be partial; wrap links are
                    // then made only for the cells reached.
                    if (count == maxSize || index == Game1.Instance.mBlockDefinitions.mDefinedIDs.Length)
                        break;

                }

                if (count == maxSize || index == Game1.Instance.mBlockDefinitions.mDefinedIDs.Length)
                    break;
            }
            // Clears the overlay list that Draw renders last.
            mLiteRestrictObjects.Clear();
        }

        /// <summary>
        /// Runs for every button CreateMaterialButtons built, slots included, so dragging one slot
        /// onto another copies its material too. Each slot containing the drop point takes the
        /// dragged material.
        /// </summary>
        private void matBut_EndDragging(object sender, EventArgs<Vector3> e)
        {
            MaterialButton2D mb = (MaterialButton2D)sender;
            Vector3 pos = e.Value;

            foreach (MaterialButton2D but in mDropPositions)
            {
                if (but.ContainsPoint(pos))
                {
                    but.MaterialType = mb.MaterialType;
                }
            }
        }

        /// <summary>
        /// A slot click commits and closes. SyncMaterialsToHUD clears choose mode, so the Back that
        /// follows always proceeds. Then the HUD button under the clicked slot's position is
        /// selected.
        /// </summary>
        private void mMaterialButton_Clicked(object sender, EventArgs e)
        {
            MaterialButton2D mb = (MaterialButton2D)sender;

            SyncMaterialsToHUD();
            Back();

            foreach (MaterialButton2D but in Game1.Instance.MainHUD.MaterialButtons)
            {
                if (but.ContainsPoint(mb.Position))
                {
                    Game1.Instance.MainHUD.SelectMaterialButton(but);
                    break;
                }
            }
        }

        private void mCloseButton_Clicked(object sender, EventArgs e)
        {
            Back();
        }

        /// <summary>
        /// Pages by 24, the 8 by 3 grid size. Example with 60 IDs: Next moves the start from 0 to
        /// 24 to 48, then stops because 48 is not below 36. That last page has 12 buttons and Next
        /// is dimmed; Prev walks back and dims at 0.
        /// </summary>
        private void mScrollButton_Clicked(object sender, EventArgs e)
        {
            TextButton2D clickedButton = (TextButton2D)sender;
            int amount = 24;

            if (clickedButton == mPrevButton)
            {
                if (mMaterialIDStart > 0) mMaterialIDStart -= amount;
            }
            if (clickedButton == mNextButton)
            {
                if (mMaterialIDStart < Game1.Instance.mBlockDefinitions.mDefinedIDs.Length - amount) mMaterialIDStart += amount;
            }

            mNextButton.Alpha = 1f;
            mPrevButton.Alpha = 1f;
            if (mMaterialIDStart <= 0)
            {
                mMaterialIDStart = 0;
                mPrevButton.Alpha = 0.5f;
            }
            if (mMaterialIDStart >= Game1.Instance.mBlockDefinitions.mDefinedIDs.Length - amount)
            {
                mNextButton.Alpha = 0.5f;
            }

            // In choose mode the cursor's cell index on the old page is kept and clamped to the
            // new page's count, so a scroll leaves the cursor at the same grid position.
            int tindex = 0;
            if (mInChooseMaterialMode)
            {
                MaterialButton2D tbutton = (MaterialButton2D)mSelectedObject;
                tindex = GetMaterialButtonIndex(tbutton.MaterialType);
            }


            // New buttons start at unscaled coordinates, so each gets the title-safe repositioning
            // the constructor gave the first page.
            CreateMaterialButtons(8, 3, mButtonSize * 1.2f, mButtons, mAnchor);
            foreach (MaterialButton2D mb in mButtons)
            {
                RepositionScreenObjectSafe(mb, true);
            }

            if (tindex >= mButtons.Count) tindex = mButtons.Count - 1;
            if (mInChooseMaterialMode)
            {
                mSelectedObject = mButtons[tindex];
                SelectSourceMaterialButton(mSelectedObject as MaterialButton2D);
            }
        }

        /// <summary>
        /// Only accumulates elapsed time.
        /// </summary>
        public override void Update(float msec)
        {
            mMSec += msec;            
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            //Make it follow the selector
            if (mSelectedObject != null)
            {
                // The help icon tracks the selection each frame, offset right and down by the help
                // size scaled to the title-safe area.
                mMaterialApply_GamePadHelp.Position = mSelectedObject.Position + new Vector3(GamePadHelpSize * mSafeRatioX / mRatio, -GamePadHelpSize * mSafeRatioY, 0f);
            }

            mBackground.Draw(g, ate);

            foreach (MenuButton2D but in mScreenObjects)
            {
                but.Draw(g, ate);
            }

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                Game1.DrawStringInternal("Assign Materials To Slots", new Vector3(0f, 0.8f * mSafeRatioY, 0f), 1, (2 * mSafeRatioY) * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);
            }
            else
            {
                Game1.DrawStringInternal(LocalizedResources.Instance.GetString("MATERIALSELECTION"), new Vector3(0f, 0.8f * mSafeRatioY, 0f), 1, (2 * mSafeRatioY) * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont);
            }

            // Icons show only when a pad is connected, while the selection logic checks
            // IsGamePadSupported instead.
            if (InputSimplifier.Instance.IsGamePadConnected)
            {
                foreach (Object2D go in mGamePadObjects)
                {
                    go.Draw(g, ate);
                }
            }

            foreach (MenuButton2D liteRestrict in mLiteRestrictObjects) liteRestrict.Draw(g, ate);
            
        }


        /// <summary>
        /// Moves the cursor along Top and re-highlights in the active grid: sources in choose mode,
        /// slots otherwise. Top links wrap, so the top row leads to the bottom row. With no
        /// selection or no link, nothing happens.
        /// </summary>
        internal override void GoUp(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Top == null) return;

            mSelectedObject = mSelectedObject.Top;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D but = (MaterialButton2D)mSelectedObject;
                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(but);
                }
                else
                {
                    SelectMaterialButton(but);
                }
            }
        }

        /// <summary>
        /// Same as GoUp but along Bottom; from the bottom row it wraps to the top.
        /// </summary>
        internal override void GoDown(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Bottom == null) return;

            mSelectedObject = mSelectedObject.Bottom;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D but = (MaterialButton2D)mSelectedObject;
                if(mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(but);
                }
                else
                {
                    SelectMaterialButton(but);
                }
            }
        }

        /// <summary>
        /// Same as GoUp but along Left; from the first column it wraps to the last.
        /// </summary>
        internal override void GoLeft(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Left == null) return;

            mSelectedObject = mSelectedObject.Left;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D but = (MaterialButton2D)mSelectedObject;

                if(mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(but);
                }
                else
                {
                    SelectMaterialButton(but);
                }
            }
        }

        /// <summary>
        /// Same as GoUp but along Right; from the last column it wraps to the first.
        /// </summary>
        internal override void GoRight(bool digital)
        {
            if (mSelectedObject == null || mSelectedObject.Right == null) return;

            mSelectedObject = mSelectedObject.Right;
            if (mSelectedObject is MaterialButton2D)
            {
                MaterialButton2D but = (MaterialButton2D)mSelectedObject;

                if (mInChooseMaterialMode)
                {
                    SelectSourceMaterialButton(but);
                }
                else
                {
                    SelectMaterialButton(but);
                }
            }
        }

        /// <summary>
        /// Left empty; gamepad A presses are acted on in InputPlayer0_MouseButtonClicked.
        /// </summary>
        internal override void Select()
        {
        }

        /// <summary>
        /// Ignored in choose mode, so B must cancel first. Otherwise it unpauses, writes the slots
        /// to the HUD, closes through the base screen and returns input to game style.
        /// </summary>
        internal override void Back()
        {
            if (mInChooseMaterialMode) return;

            Game1.Instance.Paused = false;
            SyncMaterialsToHUD();
            base.Back();

            //Reset gamepad style
            InputSimplifier.Instance.InputStyle = InputSimplifier.InputMode.Game;
        }

	/// <summary>
	/// M closes the screen on press; releases and other keys are ignored.
	/// </summary>
	internal override void OnKeyChanged(Keys key, bool pressed)
	{
	    if(key == Keys.M)
	    {
		if (pressed)
		{
		    Back();
		}
	    }
	}
    }
}
