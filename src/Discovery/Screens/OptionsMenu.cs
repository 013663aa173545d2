/*
 * Builds and runs an options screen where text buttons, grouped into sub pages, set render
 * resolution, draw range, sky and fog, bloom, sound volume, Y-axis inversion and an online player
 * name. Init creates every button once. SelectSubPage then decides which buttons sit in
 * mScreenObjects, the list that Update and Draw walk, and mBut_Clicked turns a click into a call
 * to a Select method. Each Select method dims its row of buttons, stores or applies the mode and
 * lights the chosen button. Resolution and draw range keep the player's stored choice apart from
 * the mode in force, and Update puts the stored choice back whenever the two differ. Save and Load
 * write and read the stored modes behind a marker and a version number, and Load re-applies them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public partial class OptionsMenu : BaseScreen
    {
        private Object2D mBackground;
        private MenuButton2D mCloseButton;

        /// <summary>
        /// Main menu buttons; each of the first three opens one sub page, and Account opens the
        /// account page only after the cloud check.
        /// </summary>
        private TextButton2D mGraphics;
        private TextButton2D mSound;
        private TextButton2D mAccount;
        private TextButton2D mControls;

        private TextButton2D mBack;

        private TextButton2D mRes400;
        private TextButton2D mRes600;
        private TextButton2D mRes800;

        private TextButton2D mDrawNear;
        private TextButton2D mDrawMed;
        private TextButton2D mDrawFar;

        private TextButton2D mSkyOff;
        private TextButton2D mFogOff;
        private TextButton2D mFogOn;

        private TextButton2D mBloomOff;
        private TextButton2D mBloomLow;
        private TextButton2D mBloomHigh;

        private TextButton2D mSoundOff;
        private TextButton2D mSoundMin;
        private TextButton2D mSoundMax;

        private TextButton2D mUserNameLabel;
        private TextButton2D mUserNameInput;
        private TextButton2D mUserRegionLabel;
        private TextButton2D mUserRegionInput;

        private TextButton2D mYInvertedOff;
        private TextButton2D mYInvertedOn;

        public bool mShowAnimation;

        /// <summary>
        /// 0 means normal and 1 means inverted, as SelectYInverted writes it; it is saved last in
        /// version 2 streams.
        /// </summary>
        private int mYInverted;
        /// <summary>
        /// Sound mode 0 is off, 1 quiet and 2 loud, matching Game1.Instance.SoundEnabled;
        /// SelectSound turns any other value into 1.
        /// </summary>
        private int mSoundMode;
        /// <summary>
        /// The player's chosen resolution mode, which Save writes; it changes only when a Select
        /// call passes setNoStore false.
        /// </summary>
        private int mResolutionMode;
        /// <summary>
        /// The mode actually in force, set on every SelectResolution call; when it differs from
        /// mResolutionMode, Update restores the chosen mode.
        /// </summary>
        private int mCurrentlySetResolutionMode;
        /// <summary>
        /// Chosen draw range mode, kept as given even when a memory limit cuts the applied mode.
        /// </summary>
        private int mDrawRangeMode;
        /// <summary>
        /// Applied draw range mode after the memory clamp in SelectDrawRange.
        /// </summary>
        private int mCurrentlySetDrawRangeMode;
        /// <summary>
        /// Atmosphere mode 0 has no sky, 1 has sky without fog and 2 has sky with fog; fog regions
        /// are rebuilt with mAtmosphereMode &gt; 1, so only mode 2 turns fog on.
        /// </summary>
        private int mAtmosphereMode;
        /// <summary>
        /// Bloom mode 0 is off, 1 low and 2 high; SelectBloom turns any other value into 2.
        /// </summary>
        private int mBloomMode;

        private bool mGUIActive;

        /// <summary>
        /// Layout values are fractions of the screen; Init sets them again before building, so
        /// these starting values are replaced.
        /// </summary>
        private float xStart = 0.5f;
        private float yPos = 0.6f;
        private float butMulti = 2.25f;
        private float mTextSize = 1.75f;
        /// <summary>
        /// 0 is the main list, 1 graphics, 2 sound, 3 controls and 4 account; GoBack uses it to
        /// choose between returning to page 0 and leaving the screen.
        /// </summary>
        private int mSubPage;

        /// <summary>
        /// Fallback name, also used when the keyboard returns an empty string.
        /// </summary>
        private string mUserName = "PLAYER_DEFAULT";
        private string mUserRegion = "UNDEFINED";

        /// <summary>
        /// Linear-filtered sampler swapped into slot 0 while this screen draws.
        /// </summary>
        SamplerState mSamplerState = null;

        /// <summary>
        /// Every button Init builds, handed to RepositionObjectsSafe as one batch; mScreenObjects
        /// holds only the current page's subset.
        /// </summary>
        List<ScreenObject2D> mAllObjects = new List<ScreenObject2D>();

        public int YInverted
        {
            get
            {
                return mYInverted;
            }
        }

        /// <summary>
        /// The stored choice; CurrentlySetResolutionMode below gives the last applied mode, which
        /// may be a temporary one passed with setNoStore true.
        /// </summary>
        public int ResolutionMode
        {
            get
            {
                return mResolutionMode; 
            }
        }
        public int CurrentlySetResolutionMode
        {
            get
            {
                return mCurrentlySetResolutionMode; 
            }
        }
        /// <summary>
        /// Stored draw range choice, which may exceed the applied mode when the memory clamp is
        /// active.
        /// </summary>
        public int DrawRangeMode
        {
            get
            {
                return mDrawRangeMode; 
            }
        }
        public int CurrentlySetDrawRangeMode
        {
            get
            {
                return mCurrentlySetDrawRangeMode; 
            }
        }
        /// <summary>
        /// Modes start at -1, outside every range, so nothing counts as chosen until a Select call
        /// runs. Init must come before the Select calls, because every Select method sets Alpha on
        /// buttons that Init creates.
        /// </summary>
        public OptionsMenu(Texture2D tex)
        {
            mYInverted = 0;

            mSoundMode = -1;
            mResolutionMode = -1;
            mDrawRangeMode = -1;
            mAtmosphereMode = -1;
            mBloomMode = -1;

            // Created before Init, so Draw always has a sampler to swap in.
            mSamplerState= new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            Init();
            SelectSound(1);
            SelectAtmosphere(0);
            SelectBloom(1);
            SelectResolution(0, false);
            SelectDrawRange(1, false);
            // Later calls override earlier ones. The net start state is sound 1, bloom 1,
            // resolution 2, draw range 2 and atmosphere 2.
            SelectResolution(2, false);
            SelectDrawRange(2, false);
            SelectAtmosphere(2);
        }
        /// <summary>
        /// Builds every button once, links their navigation, repositions them as a batch and opens
        /// page 0 through Reset. Each page's layout starts at y 0.6 and moves down one row step of
        /// butHeight * butMulti per row.
        /// </summary>
        public void Init()
        {
            // Runs before mSafeRatioY is read for mTextSize below.
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);

            mScreenObjects = new List<ScreenObject2D>();
            mBackground = new Object2D(0.4f, 0.1f, 0, Game1.Instance.TitleTexture);

            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            // Text scales with the safe-area ratio. For a ratio of 0.9 the size is 1.125, and the
            // settings rows use three quarters of that, 0.84375.
            mTextSize = 1.25f * mSafeRatioY;
            mBackground.Width = 0.6f;
            mBackground.Height = mBackground.Width * 0.35f;
            mBackground.InitBillBoard();

            // Main menu, Back and Y-inversion buttons are two button widths wide.
            float xlen = butWidth * 2.0f;

            yPos = 0.6f;
            butMulti = 2.25f;
            // xStart is the left column of the three-button rows. For butWidth 0.1 it is 0.5 -
            // 0.225 = 0.275, so the columns sit at 0.275, 0.5 and 0.725, and after the next line
            // xPos is 0.5, which centres the main menu column.
            xStart = (0.5f) - (butWidth * butMulti);
            float xPos = xStart;
            xPos += butWidth * butMulti;

            mGraphics = new TextButton2D(xlen, butHeight, 0.0f);
            mGraphics.Text = LocalizedResources.Instance.GetString("Graphics");
            mGraphics.Color = Color.White;
            mGraphics.Size = mTextSize;
            mGraphics.ActiveTileX = 0;
            mGraphics.ActiveTileY = 5;
            mGraphics.Position = new Vector3(xPos , yPos, 0.0f);
            mGraphics.InitBillBoard();
            mGraphics.Clicked += new EventHandler(mBut_Clicked);
            // Each main menu button sits one row step below the one before it.
            yPos -= butHeight * butMulti;

            mAllObjects.Add(mGraphics);

            mSound = new TextButton2D(xlen, butHeight, 0.0f);
            mSound.Text = LocalizedResources.Instance.GetString("Sound");
            mSound.Color = Color.White;
            mSound.Size = mTextSize;
            mSound.ActiveTileX = 0;
            mSound.ActiveTileY = 5;
            mSound.Position = new Vector3(xPos, yPos, 0.0f);
            mSound.InitBillBoard();
            mSound.Clicked += new EventHandler(mBut_Clicked);
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mSound);

            mControls = new TextButton2D(xlen, butHeight, 0.0f);
            mControls.Text = LocalizedResources.Instance.GetString("Controls");
            mControls.Color = Color.White;
            mControls.Size = mTextSize;
            mControls.ActiveTileX = 0;
            mControls.ActiveTileY = 5;
            mControls.Position = new Vector3(xPos, yPos, 0.0f);
            mControls.InitBillBoard();
            mControls.Clicked += new EventHandler(mBut_Clicked);
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mControls);

            mAccount = new TextButton2D(xlen, butHeight, 0.0f);
            mAccount.Text = LocalizedResources.Instance.GetString("Account");
            mAccount.Color = Color.White;
            mAccount.Size = mTextSize;
            mAccount.ActiveTileX = 0;
            mAccount.ActiveTileY = 5;
            mAccount.Position = new Vector3(xPos, yPos, 0.0f);
            mAccount.InitBillBoard();
            mAccount.Clicked += new EventHandler(mBut_Clicked);

            // The sound row starts again at the top-left column.
            yPos = 0.6f;
            xPos = xStart;

            mSoundOff = new TextButton2D(butWidth, butHeight, 0.0f);
            mSoundOff.Text = LocalizedResources.Instance.GetString("SoundOff");
            mSoundOff.Color = Color.White;
            mSoundOff.Size = mTextSize;
            mSoundOff.ActiveTileX = 0;
            mSoundOff.ActiveTileY = 5;
            mSoundOff.Position = new Vector3(xPos, yPos, 0.0f);
            mSoundOff.InitBillBoard();
            mSoundOff.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSoundOff);

            mSoundMin = new TextButton2D(butWidth, butHeight, 0.0f);
            mSoundMin.Text = LocalizedResources.Instance.GetString("SoundQuiet");
            mSoundMin.Color = Color.White;
            mSoundMin.Size = mTextSize;
            mSoundMin.ActiveTileX = 0;
            mSoundMin.ActiveTileY = 5;
            mSoundMin.Position = new Vector3(xPos, yPos, 0.0f);
            mSoundMin.InitBillBoard();
            mSoundMin.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSoundMin);

            mSoundMax = new TextButton2D(butWidth, butHeight, 0.0f);
            mSoundMax.Text = LocalizedResources.Instance.GetString("SoundLoud");
            mSoundMax.Color = Color.White;
            mSoundMax.Size = mTextSize;
            mSoundMax.ActiveTileX = 0;
            mSoundMax.ActiveTileY = 5;
            mSoundMax.Position = new Vector3(xPos, yPos, 0.0f);
            mSoundMax.InitBillBoard();
            mSoundMax.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSoundMax);

            yPos = 0.6f;
            xPos = xStart;

            mUserNameLabel = new TextButton2D(butWidth, butHeight, 0.0f);
            mUserNameLabel.Text = LocalizedResources.Instance.GetString("Name") + ":";
            mUserNameLabel.Color = Color.White;
            mUserNameLabel.Size = mTextSize;
            mUserNameLabel.ActiveTileX = 0;
            mUserNameLabel.ActiveTileY = 5;
            mUserNameLabel.Position = new Vector3(xPos, yPos, 0.0f);
            mUserNameLabel.FeedBack = false;
            mUserNameLabel.InitBillBoard();
            mUserNameLabel.ShowBackground = false;
            mAllObjects.Add(mUserNameLabel);

            // The name field is one and a half times a main button wide and sits at x 0.5 + 1.5 *
            // butWidth, right of the label. It gets no Clicked handler here, because
            // SyncWithOnline and vk_Closed attach one only while the name can be changed.
            mUserNameInput = new TextButton2D(xlen*1.5f, butHeight, 0.0f);
            mUserNameInput.Text = mUserName;
            mUserNameInput.Color = Color.White;
            mUserNameInput.Size = mTextSize;
            mUserNameInput.ActiveTileX = 0;
            mUserNameInput.ActiveTileY = 5;
            mUserNameInput.Position = new Vector3(0.5f + (butWidth * 1.5f), 0.6f, 0.0f);
            mUserNameInput.InitBillBoard();
            xPos += butWidth * butMulti;
            yPos -= butHeight * butMulti;
            mAllObjects.Add(mUserNameInput);


            xPos = xStart;

            mUserRegionLabel = new TextButton2D(butWidth, butHeight, 0.0f);

            mUserRegionInput = new TextButton2D(xlen*1.5f, butHeight, 0.0f);

            yPos = 0.6f;
            xPos = xStart;

            // The Y-inversion pair uses the wide size, so the column step is xlen * butMulti,
            // twice the narrow step; for butWidth 0.1 the two buttons sit at 0.275 and 0.725.
            mYInvertedOff = new TextButton2D(xlen, butHeight, 0.0f);
            mYInvertedOff.Text = LocalizedResources.Instance.GetString("Controls_YNormal");
            mYInvertedOff.Color = Color.White;
            mYInvertedOff.Size = mTextSize;
            mYInvertedOff.ActiveTileX = 0;
            mYInvertedOff.ActiveTileY = 5;
            mYInvertedOff.Position = new Vector3(xPos, yPos, 0.0f);
            mYInvertedOff.InitBillBoard();
            mYInvertedOff.Clicked += new EventHandler(mBut_Clicked);
            xPos += xlen*butMulti;
            mAllObjects.Add(mYInvertedOff);

            mYInvertedOn = new TextButton2D(xlen, butHeight, 0.0f);
            mYInvertedOn.Text = LocalizedResources.Instance.GetString("Controls_YInverted");
            mYInvertedOn.Color = Color.White;
            mYInvertedOn.Size = mTextSize;
            mYInvertedOn.ActiveTileX = 0;
            mYInvertedOn.ActiveTileY = 5;
            mYInvertedOn.Position = new Vector3(xPos, yPos, 0.0f);
            mYInvertedOn.InitBillBoard();
            mYInvertedOn.Clicked += new EventHandler(mBut_Clicked);
            xPos += xlen * butMulti;
            mAllObjects.Add(mYInvertedOn);



            yPos = 0.6f;
            xPos = xStart;

            // The resolution, draw range, atmosphere and bloom rows make up the graphics page, one
            // row each, stepping down from y 0.6; their labels are three quarters of the menu text
            // size.
            mRes400 = new TextButton2D(butWidth, butHeight, 0.0f);
            // Resolution labels are fixed text and not localized; the button's position in the row
            // is the mode that mBut_Clicked passes to SelectResolution.
            mRes400.Text = "400x240";
            mRes400.Color = Color.White;
            mRes400.Size = mTextSize*0.75f;
            mRes400.ActiveTileX = 0;
            mRes400.ActiveTileY = 5;
            mRes400.Position = new Vector3(xPos, yPos, 0.0f);
            mRes400.InitBillBoard();
            mRes400.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mRes400);

            mRes600 = new TextButton2D(butWidth, butHeight, 0.0f);
            mRes600.Text = "600x360";
            mRes600.Color = Color.White;
            mRes600.Size = mTextSize * 0.75f;
            mRes600.ActiveTileX = 0;
            mRes600.ActiveTileY = 5;
            mRes600.Position = new Vector3(xPos, yPos, 0.0f);
            mRes600.InitBillBoard();
            mRes600.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mRes600);


            mRes800 = new TextButton2D(butWidth, butHeight, 0.0f);
            mRes800.Text = "800x480";
            mRes800.Color = Color.White;
            mRes800.Size = mTextSize * 0.75f;
            mRes800.ActiveTileX = 0;
            mRes800.ActiveTileY = 5;
            mRes800.Position = new Vector3(xPos, yPos, 0.0f);
            mRes800.InitBillBoard();
            mRes800.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mRes800);

            xPos = xStart;

            yPos -= butHeight * butMulti;
            xPos = xStart;


            mDrawNear = new TextButton2D(butWidth, butHeight, 0.0f);
            mDrawNear.Text = LocalizedResources.Instance.GetString("VisibilityNear");
            mDrawNear.Color = Color.White;
            mDrawNear.Size = mTextSize * 0.75f;
            mDrawNear.ActiveTileX = 0;
            mDrawNear.ActiveTileY = 5;
            mDrawNear.Position = new Vector3(xPos, yPos, 0.0f);
            mDrawNear.InitBillBoard();
            mDrawNear.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mDrawNear);

            mDrawMed = new TextButton2D(butWidth, butHeight, 0.0f);
            mDrawMed.Text = LocalizedResources.Instance.GetString("VisibilityMed");
            mDrawMed.Color = Color.White;
            mDrawMed.Size = mTextSize * 0.75f;
            mDrawMed.ActiveTileX = 0;
            mDrawMed.ActiveTileY = 5;
            mDrawMed.Position = new Vector3(xPos, yPos, 0.0f);
            mDrawMed.InitBillBoard();
            mDrawMed.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mDrawMed);


            mDrawFar = new TextButton2D(butWidth, butHeight, 0.0f);
            mDrawFar.Text = LocalizedResources.Instance.GetString("VisibilityFar");
            mDrawFar.Color = Color.White;
            mDrawFar.Size = mTextSize * 0.75f;
            mDrawFar.ActiveTileX = 0;
            mDrawFar.ActiveTileY = 5;
            mDrawFar.Position = new Vector3(xPos, yPos, 0.0f);
            mDrawFar.InitBillBoard();
            mDrawFar.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mDrawFar);

            yPos -= butHeight * butMulti;
            xPos = xStart;

            // The atmosphere row maps left to right onto modes 0, 1 and 2 in mBut_Clicked.
            mSkyOff = new TextButton2D(butWidth, butHeight, 0.0f);
            mSkyOff.Text = LocalizedResources.Instance.GetString("FogOff");
            mSkyOff.Color = Color.White;
            mSkyOff.Size = mTextSize * 0.75f;
            mSkyOff.ActiveTileX = 0;
            mSkyOff.ActiveTileY = 5;
            mSkyOff.Position = new Vector3(xPos, yPos, 0.0f);
            mSkyOff.InitBillBoard();
            mSkyOff.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mSkyOff);

            mFogOff = new TextButton2D(butWidth, butHeight, 0.0f);
            mFogOff.Text = LocalizedResources.Instance.GetString("FogOff");
            mFogOff.Color = Color.White;
            mFogOff.Size = mTextSize * 0.75f;
            mFogOff.ActiveTileX = 0;
            mFogOff.ActiveTileY = 5;
            mFogOff.Position = new Vector3(xPos , yPos, 0.0f);
            mFogOff.InitBillBoard();
            mFogOff.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mFogOff);

            mFogOn = new TextButton2D(butWidth, butHeight, 0.0f);
            mFogOn.Text = LocalizedResources.Instance.GetString("FogOn");
            mFogOn.Color = Color.White;
            mFogOn.Size = mTextSize * 0.75f;
            mFogOn.ActiveTileX = 0;
            mFogOn.ActiveTileY = 5;
            mFogOn.Position = new Vector3(xPos, yPos, 0.0f);
            mFogOn.InitBillBoard();
            mFogOn.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mFogOn);

            yPos -= butHeight * butMulti;
            xPos = xStart;

            // Bloom row, also mapped left to right onto modes 0, 1 and 2.
            mBloomOff = new TextButton2D(butWidth, butHeight, 0.0f);
            mBloomOff.Text = LocalizedResources.Instance.GetString("BloomOff");
            mBloomOff.Color = Color.White;
            mBloomOff.Size = mTextSize * 0.75f;
            mBloomOff.ActiveTileX = 0;
            mBloomOff.ActiveTileY = 5;
            mBloomOff.Position = new Vector3(xPos, yPos, 0.0f);
            mBloomOff.InitBillBoard();
            mBloomOff.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mBloomOff);


            mBloomLow = new TextButton2D(butWidth, butHeight, 0.0f);
            mBloomLow.Text = LocalizedResources.Instance.GetString("BloomLow");
            mBloomLow.Color = Color.White;
            mBloomLow.Size = mTextSize * 0.75f;
            mBloomLow.ActiveTileX = 0;
            mBloomLow.ActiveTileY = 5;
            mBloomLow.Position = new Vector3(xPos, yPos, 0.0f);
            mBloomLow.InitBillBoard();
            mBloomLow.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mScreenObjects.Add(mBloomLow);
            mAllObjects.Add(mBloomLow);



            mBloomHigh = new TextButton2D(butWidth, butHeight, 0.0f);
            mBloomHigh.Text = LocalizedResources.Instance.GetString("BloomHi");
            mBloomHigh.Color = Color.White;
            mBloomHigh.Size = mTextSize * 0.75f;
            mBloomHigh.ActiveTileX = 0;
            mBloomHigh.ActiveTileY = 5;
            mBloomHigh.Position = new Vector3(xPos, yPos, 0.0f);
            mBloomHigh.InitBillBoard();
            mBloomHigh.Clicked += new EventHandler(mBut_Clicked);
            xPos += butWidth * butMulti;
            mAllObjects.Add(mBloomHigh);



            xPos = xStart;

            // Back goes one row below bloom, in the centre column.
            yPos -= butHeight * butMulti;
            xPos += butWidth * butMulti;

            mBack = new TextButton2D(xlen, butHeight, 0.0f);
            mBack.Text = LocalizedResources.Instance.GetString("GoBack");
            mBack.Color = Color.White;
            mBack.Size = mTextSize;
            mBack.ActiveTileX = 0;
            mBack.ActiveTileY = 5;
            mBack.Position = new Vector3(xPos, yPos, 0.0f);
            mBack.InitBillBoard();
            // Back has its own handler, which goes through GoBack exactly as the hardware back
            // does.
            mBack.Clicked += new EventHandler(mBack_Clicked);
            mAllObjects.Add(mBack);

            // Links are set only after every button exists, because the buttons refer to each
            // other.
            ConnectButtons();


            // Repositioning runs once for the whole set, before the first page is shown.
            RepositionObjectsSafe(mAllObjects, true);

            // Reset opens page 0, which also replaces the gamepad selection made by ConnectButtons
            // with Back.
            Reset();

        }

        /// <summary>
        /// Sets Top, Bottom, Left and Right neighbours for directional movement. Some links are
        /// assigned twice and the later one wins. Going down, the main column runs Back, Sound,
        /// Controls and back to Back, and Graphics points up to Back and down to Sound.
        /// </summary>
        private void ConnectButtons()
        {
            mGraphics.Top = mBack;
            mGraphics.Bottom = mSound;

            mSound.Top = mGraphics;
            mSound.Bottom = mControls;

            mControls.Top = mSound;
            mControls.Bottom = mBack;

            mBack.Top = mControls;
            mBack.Bottom = mGraphics;

            mBack.Bottom = mSound;
            mSound.Top = mBack;

            // The three sound buttons wrap left and right into a ring, and moving down from any of
            // them goes to Back.
            mSoundOff.Right = mSoundMin;
            mSoundMin.Left = mSoundOff;

            mSoundMin.Right = mSoundMax;
            mSoundMax.Left = mSoundMin;

            mSoundMax.Right = mSoundOff;
            mSoundOff.Left = mSoundMax;

            mSoundOff.Bottom = mBack;
            mSoundMin.Bottom = mBack;
            mSoundMax.Bottom = mBack;


            // With only two buttons, both left and right jump to the other one.
            mYInvertedOff.Right = mYInvertedOn;
            mYInvertedOff.Left = mYInvertedOn;

            mYInvertedOn.Right = mYInvertedOff;
            mYInvertedOn.Left = mYInvertedOff;

            mYInvertedOff.Bottom = mBack;
            mYInvertedOn.Bottom = mBack;

            // With a gamepad, one button starts out selected; without one, mSelectedObject keeps
            // its previous value.
            if (InputSimplifier.Instance.IsGamePadSupported) mSelectedObject = mGraphics;
        }
        /// <summary>
        /// Refreshes the name field from the connection manager. A trial licence returns before any
        /// network call. The Clicked handler is removed first and added back only when logged in,
        /// so back-to-back syncs do not stack handlers and an offline field cannot open the
        /// keyboard.
        /// </summary>
        internal void SyncWithOnline()
        {
            if (AppLicense.IsTrial )return;

            {
                // The check uses the device's anonymous ID; LoggedIn and UserName are read right
                // after it.
                Game1.Instance.mConnectionManager.CheckUserID(AppLicense.GetDeviceAnonymousID());
            }
            // Delegate removal matches on target and method, so a new EventHandler instance still
            // removes the earlier subscription.
            mUserNameInput.Clicked -= new EventHandler(mBut_Clicked);
            if (Game1.Instance.mConnectionManager.LoggedIn)
            {
                mUserName = Game1.Instance.mConnectionManager.UserName;
                mUserNameInput.Text = mUserName;
                mUserNameInput.Clicked += new EventHandler(mBut_Clicked);
                mUserNameInput.Alpha = 1;
            }
            else
            {
                // Offline, the locally stored name is shown dimmed with a marker, and clicks stay
                // detached.
                mUserNameInput.Text = mUserName + " (offline)";
                mUserNameInput.Alpha = 0.5f;
            }
        }
        /// <summary>
        /// Shared handler for every settings button. It compares the sender by reference against
        /// each field and forwards the matching page or mode number. A sender that matches no field
        /// falls through with no effect.
        /// </summary>
        private void mBut_Clicked(object sender, EventArgs e)
        {
            TextButton2D but = (TextButton2D)sender;
            if (but == mGraphics)
            {
                SelectSubPage(1);
            }
            else if (but == mSound)
            {
                SelectSubPage(2);
            }
            else if (but == mControls)
            {
                SelectSubPage(3);
            }
            else if (but == mAccount)
            {
                // If the cloud check fails, the screen stays on its current page and no sync runs.
                if (!Game1.Instance.CheckCloudService()) return;
                SyncWithOnline();
                SelectSubPage(4);
            }
            else if (but == mUserNameInput)
            {
                // Opens the shared keyboard prefilled with the current name and limited to 16
                // characters. vk_Closed receives the result and unsubscribes itself, so later uses
                // of the keyboard by other screens do not reach this one.
                VirtualKeyboard vk = Game1.Instance.Keyboard;
                vk.IsNumeric = false;
                vk.Input = mUserName;
                vk.MaxLength = 16;
                vk.Closed += new EventHandler(vk_Closed);
                Game1.Instance.InputPlayer0.PushScreen(vk);
            }
            else if (but == mSoundOff)
            {
                SelectSound(0);
            }
            else if (but == mSoundMin)
            {
                SelectSound(1);
            }
            else if (but == mSoundMax)
            {
                SelectSound(2);
            }
            else if (but == mYInvertedOff)
            {
                SelectYInverted(0);
            }
            else if (but == mYInvertedOn)
            {
                SelectYInverted(1);
            }
            else if (but == mRes400)
            {
                SelectResolution(0, false);
            }
            else if (but == mRes600)
            {
                SelectResolution(1, false);
            }
            else if (but == mRes800)
            {
                SelectResolution(2, false);
            }
            else if (but == mDrawNear)
            {
                SelectDrawRange(0, false);
            }
            else if (but == mDrawMed)
            {
                SelectDrawRange(1, false);
            }
            else if (but == mDrawFar)
            {
                SelectDrawRange(2, false);
            }
            else if (but == mSkyOff)
            {
                SelectAtmosphere(0);
            }
            else if (but == mFogOff)
            {
                SelectAtmosphere(1);
            }
            else if (but == mFogOn)
            {
                SelectAtmosphere(2);
            }
            else if (but == mBloomOff)
            {
                SelectBloom(0);
            }
            else if (but == mBloomLow)
            {
                SelectBloom(1);
            }
            else if (but == mBloomHigh)
            {
                SelectBloom(2);
            }
        }

        /// <summary>
        /// Takes the typed name, sends it to the server and locks the field until the reply. The
        /// field is dimmed, relabelled and detached from clicks so a second edit cannot start while
        /// the update runs. The callback restores alpha and the handler for every result, and only
        /// result 0 shows the name the connection manager now reports.
        /// </summary>
        private void vk_Closed(object sender, EventArgs e)
        {
            VirtualKeyboard vk = Game1.Instance.Keyboard;
            vk.Closed -= new EventHandler(vk_Closed);
            mUserName = vk.Input;
            if (mUserName == "") mUserName = "PLAYER_DEFAULT";
            mUserNameInput.Clicked -= new EventHandler(mBut_Clicked);
            mUserNameInput.Alpha = 0.5f;
            mUserNameInput.Text = "...changing...";
            // The delegate runs when UpdateAccount reports back with its result code.
            Game1.Instance.mConnectionManager.UpdateAccount(mUserName, "",
                delegate(int result)
                {
                    var res = Game1.Instance.mConnectionManager.LastServerResponse;
                    if(result == 0)
                    {
                        mUserName = Game1.Instance.mConnectionManager.UserName;
                        mUserNameInput.Text = mUserName;
                    }
                    mUserNameInput.Alpha = 1;
                    mUserNameInput.Clicked += new EventHandler(mBut_Clicked);
                }
                );
        }

        /// <summary>
        /// Dims both buttons, then lights the inverted one for mode 1 and the normal one for any
        /// other mode. The Player flag is written only when a player exists; otherwise the mode is
        /// kept in mYInverted, which Save still records.
        /// </summary>
        public void SelectYInverted(int mode)
        {
            mYInvertedOff.Alpha = 0.5f;
            mYInvertedOn.Alpha = 0.5f;

            mYInverted = mode;

            switch (mYInverted)
            {
                case 1:
                    mYInvertedOn.Alpha = 1f;
                    break;
                default:
                    mYInvertedOff.Alpha = 1f;
                    break;
            }

            if (Game1.Instance.Player != null)
                Game1.Instance.Player.mInvertedY = mYInverted > 0;

        }

        /// <summary>
        /// Modes 0, 1 and 2 go straight to Game1.Instance.SoundEnabled. Any other value, such as an
        /// out-of-range saved mode, becomes 1, and mSoundMode is rewritten so Save writes back a
        /// valid mode.
        /// </summary>
        public void SelectSound(int mode)
        {
            mSoundOff.Alpha = 0.5f;
            mSoundMin.Alpha = 0.5f;
            mSoundMax.Alpha = 0.5f;

            mSoundMode = mode;

            switch (mSoundMode)
            {
                case 0:
                    Game1.Instance.SoundEnabled = 0;
                    mSoundOff.Alpha = 1f;
                    break;
                case 1:
                    Game1.Instance.SoundEnabled = 1;
                    mSoundMin.Alpha = 1f;
                    break;
                case 2:
                    Game1.Instance.SoundEnabled = 2;
                    mSoundMax.Alpha = 1f;
                    break;
                default:
                    Game1.Instance.SoundEnabled = 1;
                    mSoundMode = 1;
                    mSoundMin.Alpha = 1f;
                    break;
            }
        }
        
        /// <summary>
        /// Applies the mode and highlights its button. The mode is stored as the player's choice
        /// only when setNoStore is false, so a screen can apply its own mode for a while and the
        /// choice comes back through Update or ShowGame.
        /// </summary>
        public void SelectResolution(int mode, bool setNoStore)
        {
            // All three buttons are dimmed first, so only the applied mode stays lit.
            mRes400.Alpha = 0.5f;
            mRes600.Alpha = 0.5f;
            mRes800.Alpha = 0.5f;

            if (!setNoStore)
            {
                mResolutionMode = mode;
            }

            // The sizes are shares of the full 800x480 screen, so on a larger window the world is
            // drawn at the same share of it: 0→400x240 (half), 1→600x360 (three quarters), 2 and
            // any other value→800x480 (the whole window).
            switch (mode)
            {
                case 0:
                    Game1.Instance.ResolutionScale = 0.5f;
                    mRes400.Alpha = 1f;
                    break;
                case 1:
                    Game1.Instance.ResolutionScale = 0.75f;
                    mRes600.Alpha = 1f;
                    break;
                default:
                    Game1.Instance.ResolutionScale = 1f;
                    mRes800.Alpha = 1f;
                    break;
            }
            // Set from the requested mode even when setNoStore keeps mResolutionMode unchanged.
            // For SelectResolution(0, true) after a choice of 2, this holds 0 while ResolutionMode
            // stays 2, so the next Update calls SelectResolution(2, false).
            mCurrentlySetResolutionMode = mode;
        }

        /// <summary>
        /// Applies the mode's range and highlights its button. The mode is stored as the player's
        /// choice only when setNoStore is false, as in SelectResolution.
        /// </summary>
        public void SelectDrawRange(int mode, bool setNoStore)
        {
            mDrawNear.Alpha = 0.5f;
            mDrawMed.Alpha = 0.5f;
            mDrawFar.Alpha = 0.5f;

            if (!setNoStore)
            {
                mDrawRangeMode = mode;
            }

            // Without the 512MB licence flag, modes 3 and 4 are cut to 1 before use, while
            // mDrawRangeMode keeps the value that was asked for.
            if (!AppLicense.Is512MB && mode > 2)
                mode = 1;

            // Modes 0 to 4 map to Game1.Instance.DrawRange values 3, 4, 6, 7 and 10, and modes 2
            // to 4 all light the far button.
            switch (mode)
            {
                case 0:
                    Game1.Instance.DrawRange = 3;
                    mDrawNear.Alpha = 1f;
                    break;
                case 1:
                    Game1.Instance.DrawRange = 4;
                    mDrawMed.Alpha = 1f;
                    break;
                case 2:
                    Game1.Instance.DrawRange = 6;
                    mDrawFar.Alpha = 1;
                    break;
                case 3:
                    Game1.Instance.DrawRange = 7;
                    mDrawFar.Alpha = 1;
                    break;
                case 4:
                    Game1.Instance.DrawRange = 10;
                    mDrawFar.Alpha = 1;
                    break;
                default:
                    Game1.Instance.DrawRange = 3;
                    mDrawMed.Alpha = 1f;
                    break;
            }
            // Fog regions are rebuilt for the new range using the current atmosphere mode.
            Game1.Instance.RecalcFogRegions(mAtmosphereMode > 1);
            // The terrain's active list is emptied only for a stored choice, so a temporary mode
            // passed with setNoStore true leaves it alone.
            if (Game1.Instance.Terrain != null && !setNoStore)
                Game1.Instance.Terrain.ActiveList.Clear();

            // Records the mode after the clamp; without the flag, a request for mode 4 is applied
            // as 1 and this field holds 1.
            mCurrentlySetDrawRangeMode = mode;

        }

        /// <summary>
        /// Mode 0 turns the sky off, 1 turns it on without fog and 2 turns it on with fog; any
        /// other value becomes 2. The field is updated before RecalcFogRegions runs, so the rebuild
        /// sees the new mode.
        /// </summary>
        public void SelectAtmosphere(int mode)
        {
            mSkyOff.Alpha = 0.5f;
            mFogOff.Alpha = 0.5f;
            mFogOn.Alpha = 0.5f;

            mAtmosphereMode = mode;
            switch (mAtmosphereMode)
            {
                case 0:
                    Game1.Instance.SkyEnabled = false;
                    mSkyOff.Alpha = 1f;
                    break;
                case 1:
                    Game1.Instance.SkyEnabled = true;
                    mFogOff.Alpha = 1f;
                    break;
                case 2:
                    Game1.Instance.SkyEnabled = true;
                    mFogOn.Alpha = 1f;
                    break;
                default:
                    Game1.Instance.SkyEnabled = true;
                    mAtmosphereMode = 2;
                    mFogOn.Alpha = 1;
                    break;
            }
            Game1.Instance.RecalcFogRegions(mAtmosphereMode > 1);

        }

        /// <summary>
        /// Low and high bloom differ in threshold (0.5 against 0.45), intensity (1.25 against 1.75)
        /// and blur passes (2 against 3). Unknown values get the high settings and store 2, so Save
        /// writes a valid mode.
        /// </summary>
        public void SelectBloom(int mode)
        {
            mBloomOff.Alpha = 0.5f;
            mBloomLow.Alpha = 0.5f;
            mBloomHigh.Alpha = 0.5f;

            mBloomMode = mode;
            switch (mBloomMode)
            {
                case 0:
                    Game1.Instance.Bloom.Visible = false;
                    mBloomOff.Alpha = 1f;
                    break;
                case 1:
                    Game1.Instance.Bloom.Visible= true;
                    Game1.Instance.Bloom.BloomThreshold = 0.5f;
                    Game1.Instance.Bloom.BloomIntensity = 1.25f;
                    Game1.Instance.Bloom.BlurPasses = 2;
                    mBloomLow.Alpha = 1f;
                    break;
                case 2:
                    Game1.Instance.Bloom.Visible = true;
                    Game1.Instance.Bloom.BloomThreshold = 0.45f;
                    Game1.Instance.Bloom.BloomIntensity = 1.75f;
                    Game1.Instance.Bloom.BlurPasses = 3;
                   mBloomHigh.Alpha = 1f;
                    break;
                default:
                    Game1.Instance.Bloom.Visible = true;
                    Game1.Instance.Bloom.BloomThreshold = 0.45f;
                    Game1.Instance.Bloom.BloomIntensity = 1.75f;
                    Game1.Instance.Bloom.BlurPasses = 3;
                    mBloomMode = 2;
                    mBloomHigh.Alpha = 1f;
                    break;
            }
            // Fog regions are rebuilt here as well, with the atmosphere mode unchanged.
            Game1.Instance.RecalcFogRegions(mAtmosphereMode > 1);

        }

        private void mBack_Clicked(object sender, EventArgs e)
        {
            GoBack();
        }
        /// <summary>
        /// The hardware back and the on-screen Back button both go through GoBack.
        /// </summary>
        internal override void Back()
        {
            GoBack();
        }
        /// <summary>
        /// From a sub page it returns to page 0; from page 0 it pops this screen off player 0's
        /// input stack.
        /// </summary>
        public void GoBack()
        {
            if (mSubPage != 0)
            {
                SelectSubPage(0);
            }
            else
            {
                Game1.Instance.InputPlayer0.PopCurrent();
            }
        }

        /// <summary>
        /// Rebuilds mScreenObjects from scratch, so only the listed buttons are drawn and updated.
        /// Every page includes Back, and with a gamepad the selection moves to it on each page
        /// change.
        /// </summary>
        public void SelectSubPage(int page)
        {
            mSubPage = page;
            mScreenObjects.Clear();
            if (InputSimplifier.Instance.IsGamePadSupported)
                mSelectedObject = mBack;

            switch (mSubPage)
            {
                case 1:
                    mScreenObjects.Add(mRes400);
                    mScreenObjects.Add(mRes600);
                    mScreenObjects.Add(mRes800);
                    mScreenObjects.Add(mDrawNear);
                    mScreenObjects.Add(mDrawMed);
                    mScreenObjects.Add(mDrawFar);
                    // Without the 512MB flag the far draw range button is disabled on this page.
                    if (!AppLicense.Is512MB)
                        mDrawFar.Enabled = false;

                    mScreenObjects.Add(mSkyOff);
                    mScreenObjects.Add(mFogOn);

                    mScreenObjects.Add(mBack);

                    mScreenObjects.Add(mBloomOff);
                    mScreenObjects.Add(mBloomLow);
                    mScreenObjects.Add(mBloomHigh);

                    break;
                case 2:
                    mScreenObjects.Add(mSoundOff);
                    mScreenObjects.Add(mSoundMin);
                    mScreenObjects.Add(mSoundMax);

                    mScreenObjects.Add(mBack);

                    // Back is pointed at this page's buttons; page 0 sets its own links again when
                    // it is shown.
                    mBack.Top = mSoundOff;
                    mBack.Bottom = mSoundOff;
                    break;
                case 3:
                    mScreenObjects.Add(mYInvertedOff);
                    mScreenObjects.Add(mYInvertedOn);

                    mScreenObjects.Add(mBack);

                    mBack.Top = mYInvertedOff;
                    mBack.Bottom = mYInvertedOff;
                    break;
                case 4:
                    mScreenObjects.Add(mUserNameLabel);
                    mScreenObjects.Add(mUserNameInput);
                    mScreenObjects.Add(mBack);
                    break;
                default:
                    mScreenObjects.Add(mSound);
                    mScreenObjects.Add(mControls);
                    mScreenObjects.Add(mBack);

                    // Restores the main column links that pages 2 and 3 overwrite; after the later
                    // assignments Back points up to Controls and down to Sound.
                    mBack.Top = mControls;
                    mBack.Bottom = mGraphics;

                    mBack.Bottom = mSound;
                    mSound.Top = mBack;
                    break;
            }

        }

        /// <summary>
        /// Restarts the shared timer and shows page 0.
        /// </summary>
        public void Reset()
        {
            mMSec = 0;
            SelectSubPage(0);
        }
        /// <summary>
        /// Adds the elapsed milliseconds to the timer, re-applies any resolution or draw range mode
        /// that differs from the stored choice, and hands the timer to each button on the current
        /// page.
        /// </summary>
        public override void Update(float msec)
        {
            mMSec += msec;
            // A temporary mode applied with setNoStore true therefore lasts only until the next
            // Update.
            if (this.CurrentlySetResolutionMode != this.ResolutionMode)
            {
                this.SelectResolution(this.ResolutionMode, false);
            }
            if (this.CurrentlySetDrawRangeMode != this.DrawRangeMode)
            {
                this.SelectDrawRange(this.DrawRangeMode, false);
            }
            foreach (MenuButton2D obj in mScreenObjects)
            {
                obj.MSec = mMSec;
            }
           
        }


        /// <summary>
        /// Draws the localized title, the current page's buttons and then the selection marker, all
        /// with the linear sampler in slot 0.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // The previous sampler is kept and put back at the end, so other drawing keeps its own
            // filtering.
            SamplerState old = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            Vector3 titlePos = GetTitleSafePosition(new Vector3(0.0f, 0.6f, 0.0f), false);
            // The title is three times the menu text size, scaled to the large font.
            Game1.DrawStringInternal(LocalizedResources.Instance.GetString("Options"), titlePos, 1, mTextSize * 3f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, Color.LimeGreen);


            foreach (MenuButton2D obj in mScreenObjects)
            {
                obj.Draw(g, ate);
            }

            ShowSelected(g, ate);
            g.SamplerStates[0] = old;
        }

        /// <summary>
        /// Writes the marker and version 2, then the resolution, draw range, atmosphere, bloom and
        /// sound modes, the name, the region and Y inversion, in the order Load_Version_1 and
        /// Load_Version_2 read them.
        /// </summary>
        public void Save(Stream s)
        {
            int h = 12345678;
            int ver = 2;

            StreamHelpers.WriteInt32(s, h);
            StreamHelpers.WriteInt32(s, ver);

            // The stored choices are written, not the modes in force, so a temporary mode is not
            // saved.
            StreamHelpers.WriteInt32(s, mResolutionMode);
            StreamHelpers.WriteInt32(s, mDrawRangeMode);
            StreamHelpers.WriteInt32(s, mAtmosphereMode);
            StreamHelpers.WriteInt32(s, mBloomMode);
            StreamHelpers.WriteInt32(s, mSoundMode);
            StreamHelpers.WriteString(s, mUserName);
            StreamHelpers.WriteString(s, mUserRegion);
            StreamHelpers.WriteInt32(s, mYInverted);
        }

        /// <summary>
        /// Reads the header and dispatches by version. A stream without the marker is taken as
        /// version 0, which had no header, and is rewound so its first field is read as data. Any
        /// other version reads nothing more and leaves every setting as it was.
        /// </summary>
        public void Load(Stream s)
        {
            int h = StreamHelpers.ReadInt32(s);
            int ver = StreamHelpers.ReadInt32(s);

            if (h != 12345678)
            {
                ver = 0;
                s.Seek(0, SeekOrigin.Begin);
            }

            if (ver == 0)
            {
                Load_Version_0(s);
            }
            if (ver == 1)
            {
                Load_Version_1(s);
            }
            if (ver == 2)
            {
                Load_Version_2(s);
            }
        }

        /// <summary>
        /// Version 0 has no bloom field, so bloom keeps its current mode.
        /// </summary>
        private void Load_Version_0(Stream s)
        {
            mResolutionMode = StreamHelpers.ReadInt32(s);
            mDrawRangeMode = StreamHelpers.ReadInt32(s);
            mAtmosphereMode = StreamHelpers.ReadInt32(s);
            mSoundMode = StreamHelpers.ReadInt32(s);
            // The values just read are applied and kept as the player's choices.
            this.SelectResolution(mResolutionMode, false);
            this.SelectDrawRange(mDrawRangeMode, false);
            this.SelectAtmosphere(mAtmosphereMode);
            this.SelectSound(mSoundMode);

            mUserName = StreamHelpers.ReadString(s);
            mUserRegion = StreamHelpers.ReadString(s);
            // The text fields are set directly, because the Select calls above change only the
            // option buttons.
            mUserNameInput.Text = mUserName;
            mUserRegionInput.Text = mUserRegion;
        }

        private void Load_Version_1(Stream s)
        {
            mResolutionMode = StreamHelpers.ReadInt32(s);
            mDrawRangeMode = StreamHelpers.ReadInt32(s);
            mAtmosphereMode = StreamHelpers.ReadInt32(s);
            // Version 1 added bloom between atmosphere and sound, so it must be read in this slot.
            mBloomMode = StreamHelpers.ReadInt32(s);
            mSoundMode = StreamHelpers.ReadInt32(s);
            // Every field is read before the Select calls, so SelectDrawRange already sees the
            // loaded atmosphere mode when it rebuilds fog regions.
            this.SelectResolution(mResolutionMode, false);
            this.SelectDrawRange(mDrawRangeMode, false);
            this.SelectAtmosphere(mAtmosphereMode);
            this.SelectBloom(mBloomMode);
            this.SelectSound(mSoundMode);

            mUserName = StreamHelpers.ReadString(s);
            mUserRegion = StreamHelpers.ReadString(s);
            mUserNameInput.Text = mUserName;
            mUserRegionInput.Text = mUserRegion;
        }

        /// <summary>
        /// Version 2 is version 1 plus Y inversion at the end of the stream, matching the order
        /// Save writes.
        /// </summary>
        private void Load_Version_2(Stream s)
        {
            Load_Version_1(s);
            mYInverted = StreamHelpers.ReadInt32(s);
            this.SelectYInverted(mYInverted);
        }
    }
}
