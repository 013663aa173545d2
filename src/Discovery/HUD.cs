/*
 * Builds and runs the in-game heads-up display. It has two touch pads for moving and looking, a
 * grid of up to six by two material slots, and small buttons for help, fly mode, screenshots and
 * the portal menu. It also draws a crosshair and lines of position, altitude and clock text. The
 * constructor measures the screen aspect ratio before Init creates every object, because sizes and
 * placement use that ratio. Input arrives through screen-system overrides (presses, clicks, key
 * changes, directional moves) and a mouse-wheel event, and most of it ends in selecting a material
 * slot or calling the shared Game1 instance. Draw renders everything in screen space each frame,
 * using positions that RepositionScreenObjectsSafe has already fitted into the title-safe area.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ScreenSystem;
using SollaRio;

namespace Discovery
{
	/// <summary>
	/// Holds one selected material button at a time. SelectMaterialButton also stores it in the
	/// base class's mSelectedObject, so gamepad navigation and the highlighted border stay in step.
	/// </summary>
	public class HUD : BaseScreen
	{
		/// <summary>
		/// The initial value is only a default, because Draw recomputes this every frame as 1.5
		/// times the horizontal safe ratio.
		/// </summary>
		private float mTextSize = 1.75f;

		/// <summary>
		/// Unit quad with corners at 0 and 1. Texture v runs opposite to y here, so the top edge (y
		/// = 1) samples the top row of the texture (v = 0).
		/// </summary>
		private VertexPositionColorTexture[] mQuadVertices = new VertexPositionColorTexture[4];
		/// <summary>
		/// Two line segments of length 0.01 that cross at the screen centre (0.5, 0.5). Draw
		/// renders them as a two-primitive LineList: vertices 0 and 1 form the vertical stroke, and
		/// 2 and 3 the horizontal one.
		/// </summary>
		private VertexPositionColorTexture[] mCrosshairVertices = new VertexPositionColorTexture[4];

		private bool mTabletMode = true;

		/// <summary>
		/// Screen width divided by height, for example 1280 / 720 ≈ 1.78. Many objects set Height =
		/// Width * mRatio so they look square on screen; a width of 0.04 then gives a height of
		/// about 0.071.
		/// </summary>
		private float mRatio = 1.0f;
		private float mButtonSize = 0.04f;
		/// <summary>
		/// The input location of a press that no HUD object claimed. It is null while nothing is
		/// being tracked, and only one location is tracked at a time.
		/// </summary>
		protected InputLocation mAssignedInputLocation;

        private float mMoveAreaSize;
        /// <summary>
        /// Setting the size replaces the move pad rather than resizing it. The old pad is taken out
        /// of mScreenObjects, a new pad with id 1 is built, and the new pad is added back only when
        /// no gamepad is supported. On the first call mMoveArea is null, so nothing is removed. In
        /// tablet mode the width is divided by mRatio so the pad is square on screen; a size of
        /// 0.35 at ratio 1.78 gives width ≈ 0.098 and height 0.175. Its position is (Width,
        /// Height), measured from the lower-left corner. mScreenObjects must exist before this
        /// setter runs.
        /// </summary>
        public float MoveAreaSize { get { return mMoveAreaSize; } set { if (mMoveArea != null) { if (!InputSimplifier.Instance.IsGamePadSupported) { mScreenObjects.Remove(mMoveArea); } } mMoveAreaSize = value; if (mTabletMode) { mMoveArea = new VirtualGamePad(1, mMoveAreaSize / 2.0f / mRatio, mMoveAreaSize / 2.0f, mRatio, 0.0f, Game1.Instance.GUITexture); } else { mMoveArea = new VirtualGamePad(1, mMoveAreaSize / 2.0f, mMoveAreaSize / 2.0f, mRatio, 0.0f, Game1.Instance.GUITexture); } mMoveArea.TilesX = 2; mMoveArea.TilesY = 2; mMoveArea.ActiveTileX = 1; mMoveArea.ActiveTileY = 0; mMoveArea.Alpha = 0.4f; mMoveArea.Position = new Vector3(mMoveArea.Width, mMoveArea.Height, 0.0f); mMoveArea.InitBillBoard(); if (!InputSimplifier.Instance.IsGamePadSupported) { mScreenObjects.Add(mMoveArea); } } }
 
		private float mLookAreaSize;
        /// <summary>
        /// Works like MoveAreaSize but builds pad id 2. The pad is mirrored to the right side by
        /// placing it at x = 1 − Width, so with width 0.098 it sits at x ≈ 0.902.
        /// </summary>
        public float LookAreaSize { get { return mLookAreaSize; } set { if (mLookArea != null) { if (!InputSimplifier.Instance.IsGamePadSupported) { mScreenObjects.Remove(mLookArea); } } mLookAreaSize = value; if (mTabletMode) { mLookArea = new VirtualGamePad(2, mLookAreaSize / 2.0f / mRatio, mLookAreaSize / 2.0f, mRatio, 0.0f, Game1.Instance.GUITexture); } else { mLookArea = new VirtualGamePad(2, mLookAreaSize / 2.0f, mLookAreaSize / 2.0f, mRatio, 0.0f, Game1.Instance.GUITexture); } mLookArea.TilesX = 2; mLookArea.TilesY = 2; mLookArea.ActiveTileX = 1; mLookArea.ActiveTileY = 0; mLookArea.Alpha = 0.4f; mLookArea.Position = new Vector3(1.0f - mLookArea.Width, mLookArea.Height, 0.0f); mLookArea.InitBillBoard(); if (!InputSimplifier.Instance.IsGamePadSupported) { mScreenObjects.Add(mLookArea); } } }


		/// <summary>
		/// Objects handed out by GetDebugObject2D. Draw shows them only when no gamepad is
		/// supported.
		/// </summary>
		private List<Object2D> mDebugObjects;

        private VirtualGamePad mMoveArea;
        public VirtualGamePad MoveArea { get { return mMoveArea; } }
        private VirtualGamePad mLookArea;
        public VirtualGamePad LookArea { get { return mLookArea; } }

		/// <summary>
		/// The material button that is currently highlighted. SelectMaterialButton is the only
		/// method in this class that assigns it.
		/// </summary>
		private MaterialButton2D mMaterialSelected;
		public MaterialButton2D MaterialSelected { get { return mMaterialSelected; } }

		/// <summary>
		/// The slot grid, in creation order: row 0 left to right, then row 1. The number keys and
		/// the mouse wheel index this list directly.
		/// </summary>
		private List<MaterialButton2D> mMaterialButtons;
        public List<MaterialButton2D> MaterialButtons { get { return mMaterialButtons; } }

        /// <summary>
        /// Edge length of most gamepad hint icons. GamePadHelpSize2 is the smaller edge used for
        /// the hint next to the fly button.
        /// </summary>
        private float GamePadHelpSize = 0.04f;
        private float GamePadHelpSize2 = 0.03f;
        /// <summary>
        /// Hint icons from the gamepad-buttons texture, which is a 4 by 4 atlas. Draw shows them
        /// only while a gamepad is connected.
        /// </summary>
        private List<Object2D> mGamePadObjects;
        /// <summary>
        /// This hint is repositioned in every Draw so it follows the selected object.
        /// </summary>
        private Object2D mMaterialApply_GamePadHelp;

        private Object2D mHelpSymbol;
        private MenuButton2D mHelpButton;
        private MenuButton2D mInfoBack;
        private MenuButton2D mFlyBackButton;
        private Object2D mFlySymbol;
        private MenuButton2D mScreenShotBackButton;
        private Object2D mScreenShotSymbol;
        private MenuButton2D mDebugButton;
        private MenuButton2D mPauseBackButton;
        private Object2D mPauseSymbol;


        /// <summary>
        /// Localized prefixes. Draw appends the numbers to these to form the coordinate, altitude
        /// and time lines.
        /// </summary>
        readonly string coord = LocalizedResources.Instance.GetString("HUD_Coordinate");
        readonly string altimeter = LocalizedResources.Instance.GetString("HUD_Altimeter");
        readonly string time = LocalizedResources.Instance.GetString("HUD_Time");


		/// <summary>
		/// Symbols drawn on top of their buttons. They are kept out of mScreenObjects, so they
		/// never receive presses; RepositionScreenObjectsSafe moves them separately and Draw draws
		/// each one explicitly.
		/// </summary>
		private List<Object2D> mOtherObjects;

        public event EventHandler Clicked;
        /// <summary>
        /// Invokes the Clicked event with this HUD as sender. When no handler is attached, nothing
        /// happens.
        /// </summary>
        protected virtual void RaiseClicked(EventArgs e)
        {
            if (this.Clicked != null)
                this.Clicked(this, e);
        }

		public HUD()
		{
            // The ratio must be set before Init, because the pad setters and every Height = Width
            // * mRatio line inside it read it.
            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;
            mAssignedInputLocation = null;
            // Corners are listed as top-left, top-right, bottom-left, bottom-right, which is the
            // order a triangle strip expects.
            mQuadVertices[0].Position = new Vector3(0, 1, 0); mQuadVertices[0].Color = Microsoft.Xna.Framework.Color.White; mQuadVertices[0].TextureCoordinate = new Vector2(0, 0);
            mQuadVertices[1].Position = new Vector3(1, 1, 0); mQuadVertices[1].Color = Microsoft.Xna.Framework.Color.White; mQuadVertices[1].TextureCoordinate = new Vector2(1, 0);
            mQuadVertices[2].Position = new Vector3(0, 0, 0); mQuadVertices[2].Color = Microsoft.Xna.Framework.Color.White; mQuadVertices[2].TextureCoordinate = new Vector2(0, 1);
            mQuadVertices[3].Position = new Vector3(1, 0, 0); mQuadVertices[3].Color = Microsoft.Xna.Framework.Color.White; mQuadVertices[3].TextureCoordinate = new Vector2(1, 1);
            float size = 0.005f;
            // size is half the stroke length, so each stroke spans from 0.495 to 0.505.
            mCrosshairVertices[0].Position = new Vector3(0.5f, 0.5f + size, 0); mCrosshairVertices[0].Color = Microsoft.Xna.Framework.Color.White; mCrosshairVertices[0].TextureCoordinate = new Vector2(0, 0);
            mCrosshairVertices[1].Position = new Vector3(0.5f, 0.5f - size, 0); mCrosshairVertices[1].Color = Microsoft.Xna.Framework.Color.White; mCrosshairVertices[1].TextureCoordinate = new Vector2(1, 0);
            mCrosshairVertices[2].Position = new Vector3(0.5f - size, 0.5f, 0); mCrosshairVertices[2].Color = Microsoft.Xna.Framework.Color.White; mCrosshairVertices[2].TextureCoordinate = new Vector2(0, 1);
            mCrosshairVertices[3].Position = new Vector3(0.5f + size, 0.5f, 0); mCrosshairVertices[3].Color = Microsoft.Xna.Framework.Color.White; mCrosshairVertices[3].TextureCoordinate = new Vector2(1, 1);
			
            // ConnectButtons must run after Init, because it reads the material buttons that Init
            // creates.
            Init();
            ConnectButtons();

		}

        /// <summary>
        /// When gamepad input is supported, focus starts on the first material slot so directional
        /// moves have an object to begin from.
        /// </summary>
        private void ConnectButtons()
        {
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mMaterialButtons[0];
            }
        }

        private void Init()
		{
            // Safe-area factors are computed first, because RepositionScreenObjectsSafe at the end
            // of Init uses them.
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);

			// The list is created before the two size setters below, because they add their pads
			// to it.
			mScreenObjects = new List<ScreenObject2D>();
            MoveAreaSize = 0.35f;
            LookAreaSize = 0.35f;
			mDebugObjects = new List<Object2D>();
			mMaterialButtons = new List<MaterialButton2D>();
			mOtherObjects = new List<Object2D>();
            // Buttons are built at width 0.04 and then given Height = Width * mRatio. At ratio
            // 1.78 this is about 0.071, so they look square.
            mHelpButton = new MenuButton2D(0.04f, 0.04f, 0.0f, Game1.Instance.GUITexture);
            mHelpButton.Height = mHelpButton.Width*mRatio;
            mHelpButton.Position = new Vector3(0.95f, 0.76f, 0.0f);
            mHelpButton.DiffuseColor = Microsoft.Xna.Framework.Color.White;
            mHelpButton.TilesX = 2;
			mHelpButton.TilesY = 2;
			mHelpButton.ActiveTileX = 1;
			mHelpButton.ActiveTileY = 0;
			mHelpButton.Alpha = 0.5f;
			mHelpButton.InitBillBoard();
			mHelpButton.Clicked += new EventHandler(mHelpButton_Clicked);
			mScreenObjects.Add(mHelpButton);

            // The symbol takes its button's size and position so it sits exactly on top of it. Its
            // tile is picked from an 8 by 8 atlas.
            mHelpSymbol = new Object2D(mHelpButton.Width, mHelpButton.Height, 0.0f, Game1.Instance.GUITexture);
            mHelpSymbol.Height = mHelpButton.Width * mRatio;
            mHelpSymbol.Position = mHelpButton.Position;
            mHelpSymbol.TilesX = 8;
			mHelpSymbol.TilesY = 8;
			mHelpSymbol.ActiveTileX = 3;
			mHelpSymbol.ActiveTileY = 2;
			mHelpSymbol.Alpha = 1.0f;
			mHelpSymbol.InitBillBoard();
			mOtherObjects.Add(mHelpSymbol);

            mInfoBack = new MenuButton2D(0.15f, 0.075f, 0.0f, Game1.Instance.GUITexture);
            mInfoBack.Position = new Vector3(0.15f, 0.91f, 0.0f);
            mInfoBack.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
            mInfoBack.TilesX = 2;
			mInfoBack.TilesY = 2;
			mInfoBack.ActiveTileX = 1;
			mInfoBack.ActiveTileY = 0;
			mInfoBack.Alpha = 0.3f;
			mInfoBack.InitBillBoard();
			mInfoBack.Clicked += new EventHandler(mInfoBack_Clicked);
			mScreenObjects.Add(mInfoBack);

            // Without a hardware back key, the info button moves right: x changes from 0.15 to 0.1
            // + 0.15 = 0.25. Draw derives the text column from this x.
            if (!InputSimplifier.Instance.IsHWBackSupported)
            {
                mInfoBack.Position.X = 0.1f + mInfoBack.Width;
            }

			mFlyBackButton = new MenuButton2D(0.04f, 0.04f, 0.0f, Game1.Instance.GUITexture);
			mFlyBackButton.Height = mFlyBackButton.Width * mRatio;
	        mFlyBackButton.Position = new Vector3(0.95f, 0.92f, 0.0f);
	        mFlyBackButton.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
	        mFlyBackButton.TilesX = 2;
			mFlyBackButton.TilesY = 2;
			mFlyBackButton.ActiveTileX = 1;
			mFlyBackButton.ActiveTileY = 0;
			mFlyBackButton.Alpha = 0.5f;
			mFlyBackButton.InitBillBoard();
			mFlyBackButton.Clicked += new EventHandler(mFlyButton_Clicked);
			mScreenObjects.Add(mFlyBackButton);

			mFlySymbol = new Object2D(mFlyBackButton.Width, mFlyBackButton.Height, 0.0f, Game1.Instance.GUITexture);
			mFlySymbol.Height = mFlyBackButton.Width * mRatio;
            mFlySymbol.Position = mFlyBackButton.Position;
	        mFlySymbol.TilesX = 8;
			mFlySymbol.TilesY = 8;
			mFlySymbol.ActiveTileX = 0;
			mFlySymbol.ActiveTileY = 2;
			mFlySymbol.Alpha = 1.0f;
			mFlySymbol.InitBillBoard();
			mOtherObjects.Add(mFlySymbol);

   		    // The pause button and its symbol are set up here, but Init adds neither of them to
   		    // mScreenObjects or mOtherObjects.
   		    mPauseBackButton = new MenuButton2D(0.04f, 0.04f, 0.0f, Game1.Instance.GUITexture);
			mPauseBackButton.Height = mPauseBackButton.Width * mRatio;
			mPauseBackButton.Position = new Vector3(0.05f, 0.76f, 0.0f);
			mPauseBackButton.DiffuseColor = Microsoft.Xna.Framework.Color.PaleVioletRed;
			mPauseBackButton.TilesX = 2;
			mPauseBackButton.TilesY = 2;
			mPauseBackButton.ActiveTileX = 1;
			mPauseBackButton.ActiveTileY = 0;
			mPauseBackButton.Alpha = 0.5f;
			mPauseBackButton.InitBillBoard();
			mPauseBackButton.Clicked += new EventHandler(mPauseButton_Clicked);

			mPauseSymbol = new Object2D(mPauseBackButton.Width, mPauseBackButton.Height, 0.0f, Game1.Instance.GUITexture);
			mPauseSymbol.Height = mPauseBackButton.Width * mRatio;
            mPauseSymbol.Position = mPauseBackButton.Position;
	        mPauseSymbol.TilesX = 8;
			mPauseSymbol.TilesY = 8;
			mPauseSymbol.ActiveTileX = 3;
			mPauseSymbol.ActiveTileY = 2;
			mPauseSymbol.Alpha = 1.0f;
			mPauseSymbol.InitBillBoard();

			mScreenShotBackButton = new MenuButton2D(0.04f, 0.04f, 0.0f, Game1.Instance.GUITexture);
			mScreenShotBackButton.Height = mScreenShotBackButton.Width * mRatio;
            mScreenShotBackButton.Position = new Vector3(0.95f, 0.6f, 0.0f);
            mScreenShotBackButton.DiffuseColor = Microsoft.Xna.Framework.Color.White;
            mScreenShotBackButton.TilesX = 2;
			mScreenShotBackButton.TilesY = 2;
			mScreenShotBackButton.ActiveTileX = 1;
			mScreenShotBackButton.ActiveTileY = 0;
			mScreenShotBackButton.Alpha = 0.5f;
			mScreenShotBackButton.InitBillBoard();
			mScreenShotBackButton.Clicked += new EventHandler(mScreenShotBackButton_Clicked);
			mScreenObjects.Add(mScreenShotBackButton);

			mScreenShotSymbol = new Object2D(mScreenShotBackButton.Width, mScreenShotBackButton.Height, 0.0f, Game1.Instance.GUITexture);
			mScreenShotSymbol.Height = mScreenShotBackButton.Width * mRatio;
            mScreenShotSymbol.Position = mScreenShotBackButton.Position;
	        mScreenShotSymbol.TilesX = 8;
			mScreenShotSymbol.TilesY = 8;
			mScreenShotSymbol.ActiveTileX = 2;
			mScreenShotSymbol.ActiveTileY = 2;
			mScreenShotSymbol.Alpha = 1.0f;
			mScreenShotSymbol.InitBillBoard();
			mOtherObjects.Add(mScreenShotSymbol);

     		// The debug button is set up and wired to mDebugButton_Clicked, but Init does not add
     		// it to mScreenObjects.
     		mDebugButton = new MenuButton2D(0.05f, 0.05f, 0.0f, Game1.Instance.GUITexture);
			mDebugButton.Height = mDebugButton.Width * mRatio;
			mDebugButton.Position = new Vector3(0.8f, 0.91f, 0.0f);
			mDebugButton.DiffuseColor = Microsoft.Xna.Framework.Color.CornflowerBlue;
			mDebugButton.TilesX = 2;
			mDebugButton.TilesY = 2;
			mDebugButton.ActiveTileX = 1;
			mDebugButton.ActiveTileY = 0;
			mDebugButton.Alpha = 0.5f;
			mDebugButton.InitBillBoard();
			mDebugButton.Clicked += new EventHandler(mDebugButton_Clicked);

            // Requests six columns by two rows of 0.04-wide slots. They are centred on x = 0.5 and
            // y = 0.04 * 3.5 = 0.14, which gives rows at y = 0.21 and y = 0.07.
            CreateMaterialButtons(6, 2, mButtonSize, mMaterialButtons, new Vector3(0.5f, 0.0f + mButtonSize * 3.5f, 0.0f));

			// Must come after CreateMaterialButtons and the corner buttons, because the hint icons
			// are placed relative to their positions.
			InitGamePadHelper();

            // The default slots cover indexes 0 to 11, so this needs at least twelve buttons.
            // Selecting slot 0 afterwards sets both the highlight and the navigation focus.
            ReInitDefaultMaterialSlots();
            SelectMaterialButton(mMaterialButtons[0]);
            
            // The wheel handler checks on each event whether this HUD is the current screen, so it
            // does nothing while another screen is active.
            Game1.Instance.InputPlayer0.MouseWheelChanged += new EventHandler<EventArgs<int>>(InputPlayer0_MouseWheelChanged);

            // Moves and resizes the hint icons and symbols into the safe area. resize is true, so
            // their sizes are scaled as well.
            RepositionScreenObjectsSafe(true);
            
        }

        /// <summary>
        /// Disposes any old buttons, then fills buttonList row by row, taking material ids in order
        /// from the block definitions. It links each button to its neighbours so directional input
        /// can move across the grid, and the links wrap at the edges. It stops as soon as there are
        /// no more defined ids; a partly filled last row then lacks some wrap links.
        /// </summary>
        private void CreateMaterialButtons(int xCount, int yCount, float materialButtonsSize, List<MaterialButton2D> buttonList, Vector3 anchor)
        {
            // Old buttons are removed from mScreenObjects and disposed before the list is cleared,
            // so no stale button keeps receiving presses or drawing.
            foreach (MaterialButton2D mb2d in buttonList)
            {
                mScreenObjects.Remove(mb2d);
                mb2d.Dispose();
            }
            buttonList.Clear();

            int num = 0;
            // Caps the grid at the number of defined ids, so num never indexes past mDefinedIDs.
            int MaxButtons = Game1.Instance.mBlockDefinitions.mDefinedIDs.Length;
            for (int y = 0; y < yCount; y++)
            {
                for (int x = 0; x < xCount; x++)
                {
                    MaterialButton2D mb2d = new MaterialButton2D(materialButtonsSize, materialButtonsSize, 0.0f);
                    mb2d.Alpha = 1.0f;
                    mb2d.Height = mb2d.Width * mRatio;
                    mb2d.InitBillBoard();
                    mb2d.MaterialType = Game1.Instance.mBlockDefinitions.mDefinedIDs[num];
                    // Offsets are centred on the anchor. With xCount 6 and width 0.04, columns sit
                    // (x − 2.5) × 0.088 from it, so column 0 is at −0.22 and column 5 at +0.22.
                    // Rows are 0.14 apart, and row 0 is above row 1 because of the negated width.
                    Vector3 add3 = new Vector3((x - (xCount - 1) / 2.0f) * mb2d.Width * 2.2f, (y - (yCount - 1) / 2.0f) * -mb2d.Width * 3.5f, 0.0f);
                    mb2d.Position = anchor + add3;
                    mb2d.Clicked += new EventHandler(mMaterialButton_Clicked);
                    mb2d.SupportsHolding = true;
					mb2d.Holding += new EventHandler(mMaterialButton_Holding);
                    buttonList.Add(mb2d);
                    mScreenObjects.Add(mb2d);
                    // The button directly above is xCount entries earlier in the list. With six
                    // columns, button 7 links up to button 1.
                    if (y > 0)
                    {
                        MaterialButton2D topButton = buttonList[num - xCount];
                        mb2d.Top = topButton;
                        topButton.Bottom = mb2d;
                    }
                    if (x > 0)
                    {
                        MaterialButton2D leftButton = buttonList[num - 1];
                        mb2d.Left = leftButton;
                        leftButton.Right = mb2d;
                    }
                    // In the last column, num − x is the first button of the same row. Right from
                    // the last column therefore wraps to the first, and Left from the first wraps
                    // to the last.
                    if (x == xCount - 1)
                    {
                        MaterialButton2D rightButton = buttonList[num - x];
                        mb2d.Right = rightButton;
                        rightButton.Left = mb2d;
                    }
                    // In the last row, num − y * xCount is the button in the same column of row 0.
                    // Down from the last row wraps to the top, and with two rows Top and Bottom
                    // both point to the other row.
                    if (y == yCount - 1)
                    {
                        MaterialButton2D bottomButton = buttonList[num - y * xCount];
                        mb2d.Bottom = bottomButton;
                        bottomButton.Top = mb2d;
                    }
                    num++;
                    // Returning here stops both loops once every defined id is used.
                    if (num == MaxButtons) return;
                }
            }


        }

        /// <summary>
        /// Maps each hint icon and symbol from full-screen coordinates into the safe area as p *
        /// ratio + offset. With ratio 0.9 and offset 0.05, x = 0 becomes 0.05 and x = 1 becomes
        /// 0.95. The current position is read as input, so each call applies the mapping again on
        /// top of earlier ones.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);

            foreach (Object2D o2d in mGamePadObjects)
            {
                Vector3 p = o2d.Position;
                o2d.Position = new Vector3(p.X * mSafeRatioX + mSafeOffsetX, p.Y * mSafeRatioY + mSafeOffsetY, p.Z);
                if (resize)
                {
                    // Sizes scale by the same ratios. The billboard is rebuilt so the new size
                    // takes effect.
                    o2d.Width = o2d.Width * mSafeRatioX;
                    o2d.Height = o2d.Height * mSafeRatioY;
                    o2d.InitBillBoard();
                }
            }
            foreach (Object2D oo2d in mOtherObjects)
            {
                Vector3 p = oo2d.Position;
                oo2d.Position = new Vector3(p.X * mSafeRatioX + mSafeOffsetX, p.Y * mSafeRatioY + mSafeOffsetY, p.Z);
                if (resize)
                {
                    oo2d.Width = oo2d.Width * mSafeRatioX;
                    oo2d.Height = oo2d.Height * mSafeRatioY;
                    oo2d.InitBillBoard();
                }
            }
        }

        /// <summary>
        /// Creates the hint icons that sit next to the first material slot, the fly button, the
        /// help button and the info button. All use tiles from a 4 by 4 atlas. They are only drawn
        /// while a gamepad is connected.
        /// </summary>
        private void InitGamePadHelper()
        {
            mGamePadObjects = new List<Object2D>();
            Texture2D helpTexture = Game1.Instance.ResourceManager.GetTexture("gamepadbuttons.png");

            Object2D materialSelectHelp = new Object2D(GamePadHelpSize, GamePadHelpSize, 0.0f, helpTexture);
            materialSelectHelp.Height = GamePadHelpSize * mRatio;
            // This icon is offset up and left of the first slot by 1.5 icon sizes.
            materialSelectHelp.Position = mMaterialButtons[0].Position + new Vector3(-GamePadHelpSize * 1.5f, GamePadHelpSize * 1.5f, 0.0f);
            materialSelectHelp.TilesX = 4;
            materialSelectHelp.TilesY = 4;
            materialSelectHelp.ActiveTileX = 0;
            materialSelectHelp.ActiveTileY = 0;
            materialSelectHelp.Alpha = 1.0f;
            materialSelectHelp.InitBillBoard();
            mGamePadObjects.Add(materialSelectHelp);

            mMaterialApply_GamePadHelp = new Object2D(GamePadHelpSize, GamePadHelpSize, 0.0f, helpTexture);
            mMaterialApply_GamePadHelp.Height = GamePadHelpSize * mRatio;
            // The x offset is divided by mRatio, so the horizontal and vertical gaps look equal on
            // screen. Draw later moves this icon to follow the selection.
            mMaterialApply_GamePadHelp.Position = mMaterialButtons[0].Position + new Vector3(GamePadHelpSize * 1.0f/mRatio, -GamePadHelpSize * 1.0f, 0.0f);
            mMaterialApply_GamePadHelp.TilesX = 4;
            mMaterialApply_GamePadHelp.TilesY = 4;
            mMaterialApply_GamePadHelp.ActiveTileX = 0;
            mMaterialApply_GamePadHelp.ActiveTileY = 1;
            mMaterialApply_GamePadHelp.Alpha = 1.0f;
            mMaterialApply_GamePadHelp.InitBillBoard();
            mGamePadObjects.Add(mMaterialApply_GamePadHelp);


            // This icon is built with the smaller size but offset by the larger GamePadHelpSize.
            Object2D o2d = new Object2D(GamePadHelpSize2, GamePadHelpSize2, 0.0f, helpTexture);
            o2d.Height = GamePadHelpSize2 * mRatio;
            o2d.Position = mFlyBackButton.Position + new Vector3(-GamePadHelpSize*1.0f, GamePadHelpSize*1.0f, 0.0f);
            o2d.TilesX = 4;
            o2d.TilesY = 4;
            o2d.ActiveTileX = 1;
            o2d.ActiveTileY = 3;
            o2d.Alpha = 1.0f;
            o2d.InitBillBoard();
            mGamePadObjects.Add(o2d);
            Object2D oo2d = new Object2D(GamePadHelpSize, GamePadHelpSize, 0.0f, helpTexture);
            oo2d.Height = GamePadHelpSize * mRatio;
            oo2d.Position = mHelpButton.Position + new Vector3(-GamePadHelpSize*1.0f, GamePadHelpSize*1.0f, 0.0f);
            oo2d.TilesX = 4;
            oo2d.TilesY = 4;
            oo2d.ActiveTileX = 3;
            oo2d.ActiveTileY = 1;
            oo2d.Alpha = 1.0f;
            oo2d.InitBillBoard();
            mGamePadObjects.Add(oo2d);
            Object2D ooo2d = new Object2D(GamePadHelpSize, GamePadHelpSize, 0.0f, helpTexture);
            ooo2d.Height = GamePadHelpSize * mRatio;
            // Placed half the info button's width plus 1.5 icon sizes to the right of the info
            // button's position, and one icon size up.
            ooo2d.Position = mInfoBack.Position + new Vector3(mInfoBack.Width * 0.5f + GamePadHelpSize * 1.5f, GamePadHelpSize * 1.0f, 0.0f);
            ooo2d.TilesX = 4;
            ooo2d.TilesY = 4;
            ooo2d.ActiveTileX = 2;
            ooo2d.ActiveTileY = 1;
            ooo2d.Alpha = 1.0f;
            ooo2d.InitBillBoard();
            mGamePadObjects.Add(ooo2d);
        }

        /// <summary>
        /// Handles button clicks forwarded by the screen system. Terrain edits target the screen
        /// centre, where the crosshair is, when a gamepad is supported or when a non-touch device
        /// is in Game input mode; otherwise they target the normalized mouse position.
        /// </summary>
        internal override void OnMouseButtonClicked(Buttons but, Vector3 pos)
        {
            Vector3 normalized = InputSimplifier.Instance.MousePosNormalized;
            if (InputSimplifier.Instance.IsGamePadSupported || 
                (!InputSimplifier.Instance.IsTouchSupported && InputSimplifier.Instance.InputStyle == InputSimplifier.InputMode.Game))
            {
                normalized = new Vector3(0.5f, 0.5f, 0.0f);
            }
            // These buttons call the same handlers as the on-screen buttons, passing null for
            // sender and args; the handlers do not use either. Start pauses directly, because Back
            // ignores its call while a gamepad is supported.
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                if (but == Buttons.RightStick)
                {
                    mFlyButton_Clicked(null, null);
                }
                if (but == Buttons.Y)
                {
                    mInfoBack_Clicked(null, null);
                }
                if (but == Buttons.B)
                {
                    mHelpButton_Clicked(null, null); 
                }
                if (but == Buttons.X)
                {
                    Game1.Instance.ShowMaterialSelection();
                }
                if (but == Buttons.Start)
                {
                    ForcedBack();
                }
            }
            // Both triggers edit the terrain at the chosen point. They differ only in the boolean
            // flag passed to ModifyTerrain.
            if (but == Buttons.RightTrigger)
            {
                Game1.Instance.ModifyTerrain(normalized, false);
            }
            if (but == Buttons.LeftTrigger)
            {
                Game1.Instance.ModifyTerrain(normalized, true);
            }
        }

		/// <summary>
		/// Finds the selected slot and steps from it by whole wheel notches of 120 units each.
		/// Scrolling +120 moves to the previous slot, and −120 to the next. If no slot matches
		/// mMaterialSelected, nothing changes.
		/// </summary>
		void InputPlayer0_MouseWheelChanged(object sender, EventArgs<int> e)
		{
            if (Game1.Instance.InputPlayer0.CurrentScreen != this) return;
            for (int i = 0; i < mMaterialButtons.Count; i++)
            {
                MaterialButton2D mb2d = mMaterialButtons[i];
                if (mb2d == mMaterialSelected)
                {
                    // Integer division drops partial notches, so a value of 60 moves zero slots
                    // and keeps the same selection.
                    i -= e.Value / 120;
                    // In C#, % keeps the sign of the dividend, so a negative remainder is fixed up
                    // afterwards. With 12 slots, index 0 minus 1 gives −1, which becomes 11.
                    i %= mMaterialButtons.Count;
                    if (i < 0) i += mMaterialButtons.Count;
                    SelectMaterialButton(mMaterialButtons[i]);
                    return;
                }
            }
		}

        /// <summary>
        /// Sets fixed material ids on the first twelve slots and on the last slot. It throws if
        /// there are fewer than twelve buttons.
        /// </summary>
        public void ReInitDefaultMaterialSlots()
        {
            mMaterialButtons[ 0].MaterialType = 47;
            mMaterialButtons[ 1].MaterialType = 5;
            mMaterialButtons[ 2].MaterialType = 20;
            mMaterialButtons[ 3].MaterialType = 4;  
            mMaterialButtons[ 4].MaterialType = 556;
            mMaterialButtons[ 5].MaterialType = 46;
            mMaterialButtons[ 6].MaterialType = 50;  
            mMaterialButtons[ 7].MaterialType = 275;  
            mMaterialButtons[ 8].MaterialType = 48;
            mMaterialButtons[ 9].MaterialType = 1;
            mMaterialButtons[10].MaterialType = 7;
            mMaterialButtons[11].MaterialType = 89;
            mMaterialButtons[mMaterialButtons.Count - 1].MaterialType = 274;
        }

        void mHelpButton_Clicked(object sender, EventArgs e)
        {

            Game1.Instance.ShowHelpScreen();
		}

        /// <summary>
        /// Runs Init again, which recreates every list and object, resets the pad sizes, reselects
        /// slot 0 and places everything in the safe area once more.
        /// </summary>
        void mDebugButton_Clicked(object sender, EventArgs e)
        {

            Init();

		}


        void mFlyButton_Clicked(object sender, EventArgs e)
        {
            SwitchFlyMode();
        }

        /// <summary>
        /// Toggles the game-wide fly flag and updates the fly button to match. In fly mode the
        /// button is CornflowerBlue and uses symbol tile column 1; otherwise it is BurlyWood with
        /// column 0.
        /// </summary>
        internal void SwitchFlyMode()
        {
            if (!Game1.Instance.FlyMode)
            {
                Game1.Instance.FlyMode = true;
                mFlyBackButton.DiffuseColor = Microsoft.Xna.Framework.Color.CornflowerBlue;
                mFlySymbol.ActiveTileX = 1;
            }
            else
            {
                Game1.Instance.FlyMode = false;
                mFlyBackButton.DiffuseColor = Microsoft.Xna.Framework.Color.BurlyWood;
                mFlySymbol.ActiveTileX = 0;
            }
            // Both billboards are rebuilt after their colour and tile change. Every setup in this
            // class calls InitBillBoard after setting these properties.
            mFlyBackButton.InitBillBoard();
            mFlySymbol.InitBillBoard();
        }

        void mPauseButton_Clicked(object sender, EventArgs e)
        {

            Game1.Instance.ShowPauseMenu();
        }

		void mScreenShotBackButton_Clicked(object sender, EventArgs e)
		{
			Game1.Instance.SaveScreenShot();
		}

        void mInfoBack_Clicked(object sender, EventArgs e)
        {

            Game1.Instance.ShowPortalMenu();
        }

		void mMaterialButton_Holding(object sender, EventArgs e)
		{
            Game1.Instance.ShowMaterialSelection();
		}

        void mMaterialButton_Clicked(object sender, EventArgs e)
        {
            // Only material buttons subscribe to this handler, so sender is always a
            // MaterialButton2D.
            MaterialButton2D model = (MaterialButton2D)(sender);
            SelectMaterialButton(model);
        }

        /// <summary>
        /// Clears the border on every slot and then sets it on sel alone, so exactly one slot is
        /// highlighted. Also makes sel the navigation focus. sel must not be null.
        /// </summary>
        public void SelectMaterialButton(MaterialButton2D sel)
        {
            foreach (MaterialButton2D mb2d in mMaterialButtons)
            {
                mb2d.ShowBorder = false;
            }
            mMaterialSelected = sel;
            mSelectedObject = mMaterialSelected;
            mMaterialSelected.ShowBorder = true;
        }

        /// <summary>
        /// In Gui input mode, every screen object is offered the press, even after one has claimed
        /// it. If nothing claims it and no other press is tracked, the location is remembered so
        /// its release can edit the terrain. The return value is false in that case, even while
        /// tracking.
        /// </summary>
        public override bool OnPressed(InputLocation il)
        {
            bool returnval = false;
            // Screen objects receive presses only in Gui input style.
            if (InputSimplifier.Instance.InputStyle == InputSimplifier.InputMode.Gui)
            {
                foreach (ScreenObject2D mss in mScreenObjects)
                {
                    if (mss.OnPressed(il))
                    {
                        returnval = true;
                    }
                }
            }
            if (!returnval)
            {
                if (mAssignedInputLocation == null)
                {
                    mAssignedInputLocation = il;
                    mAssignedInputLocation.InputLocationStateChanged += mAssignedInputLocation_InputLocationStateChanged;
                }
            }
            return returnval;
        }

        /// <summary>
        /// When the tracked press is released, this unsubscribes, edits the terrain at the release
        /// location with the flag false, and clears the field so a new press can be tracked.
        /// </summary>
        protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
        {
            if (e.NewState == InputState.Released)
            {
                mAssignedInputLocation.InputLocationStateChanged -= mAssignedInputLocation_InputLocationStateChanged;
                Game1.Instance.ModifyTerrain(mAssignedInputLocation.Location, false);
                mAssignedInputLocation = null;
            }
        }

        /// <summary>
        /// Only the two virtual pads need per-frame updates. The buttons react through their
        /// events.
        /// </summary>
        public override void Update(float msec)
		{
            mMoveArea.Update(msec);
            mLookArea.Update(msec);
        }

        /// <summary>
        /// Draws in a fixed order so symbols sit over buttons, with the crosshair and text on top
        /// of them; gamepad hints come last.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // Identity view and world matrices keep every HUD vertex in screen space, independent
            // of the camera.
            ate.View = Matrix.Identity;
			ate.World = Matrix.Identity;

			if (mSelectedObject != null)
			{
				// Puts the apply hint just below and to the right of the focused object. It uses
				// the same offset as InitGamePadHelper, scaled by the current safe ratios.
				mMaterialApply_GamePadHelp.Position = mSelectedObject.Position + new Vector3(GamePadHelpSize*mSafeRatioX/mRatio, -GamePadHelpSize * mSafeRatioY, 0.0f);
			}

			// Converts the info button's x from the 0..1 range into −1..1 and steps left by 1.7
			// widths. Before safe-area scaling, x = 0.15 and width 0.15 give xc = −1 + 0.3 − 0.255
			// = −0.955.
			float xc = (0.0f - 1.0f + mInfoBack.Position.X * 2.0f - mInfoBack.Width * 1.7f) * 1.0f;
            // The first text line sits at 0.9 scaled by the vertical safe ratio. Each later line
            // is 0.075 lower.
            float yc = 0.9f*mSafeRatioY;
            if (!InputSimplifier.Instance.IsGamePadSupported)
            {
                foreach (Object2D mss2 in mDebugObjects)
                {
                    mss2.Draw(g, ate);
                }
            }

			foreach (ScreenObject2D mss in mScreenObjects)
			{
				mss.Draw(g, ate);
			}
            mFlySymbol.Draw(g, ate);
            mHelpSymbol.Draw(g, ate);
            mScreenShotSymbol.Draw(g, ate);

            // Texturing is switched off so the crosshair lines draw in plain vertex colour. It is
            // switched back on so later sprites and text draw with textures again.
            ate.TextureEnabled = false;
			ate.CurrentTechnique.Passes[0].Apply();
            g.DrawUserPrimitives(PrimitiveType.LineList, mCrosshairVertices, 0, 2);
            ate.TextureEnabled = true;

            // Casting to int truncates toward zero, so x = −3.7 is shown as −3. The Z component is
            // shown as the second coordinate and Y as the altitude.
            Vector3 pos = Game1.Instance.Player.mPosition;
            // With a safe ratio of 0.9, the size is 1.35, and text is drawn at 0.65 of that, about
            // 0.88.
            mTextSize = 1.5f * mSafeRatioX;
            string str = coord + ((int)pos.X).ToString() + " , " + ((int)pos.Z).ToString();
            Game1.DrawStringInternal(str, new Vector3(xc, yc, 0.0f), 0, mTextSize * 0.65f, Game1.Instance.MainFont, Color.AntiqueWhite);
            str = altimeter + ((int)pos.Y).ToString() + " m";
            Game1.DrawStringInternal(str, new Vector3(xc, yc - 0.075f, 0.0f), 0, mTextSize * 0.65f, Game1.Instance.MainFont, Color.AntiqueWhite);

            Sky sky = Game1.Instance.Sky;
            // D2 pads to two digits, so 7 hours and 5 minutes show as 07:05.
            str = time + sky.Hour.ToString("D2") + ":" + sky.Min.ToString("D2");
            Game1.DrawStringInternal(str, new Vector3(xc, yc - 0.15f, 0.0f), 0, mTextSize * 0.65f, Game1.Instance.MainFont, Color.AntiqueWhite);
            // Hints depend on a gamepad being connected right now, while the layout choices
            // elsewhere depend only on gamepad support.
            if (InputSimplifier.Instance.IsGamePadConnected)
            {
                foreach (Object2D gamePadObject in mGamePadObjects)
                {
                    gamePadObject.Draw(g, ate);
                }
            }

		}

        /// <summary>
        /// Creates a 0.05-sized marker using tile 15,15 of the 16 by 16 material atlas and
        /// registers it for drawing. The caller sets its position and should hand it back through
        /// FreeDebugObject2D.
        /// </summary>
        public Object2D GetDebugObject2D()
        {
            Object2D mss2 = new Object2D(0.05f, 0.05f, 0.0f, Game1.Instance.MaterialTexture);
            mss2.TilesX = 16;
			mss2.TilesY = 16;
			mss2.ActiveTileX = 15;
			mss2.ActiveTileY = 15;
            mss2.Alpha = 1.0f;
            mss2.Position = new Vector3(0.0f, 0.0f, 0.0f);
            mss2.InitBillBoard();
            mDebugObjects.Add(mss2);

            return mss2;
        }

        /// <summary>
        /// Only stops drawing the object. It does not dispose it.
        /// </summary>
        public void FreeDebugObject2D(Object2D obj)
        {
            mDebugObjects.Remove(obj);
        }

        /// <summary>
        /// Only digital moves navigate. The links come from CreateMaterialButtons, so moves wrap:
        /// with six columns and two rows, Up from slot 0 goes to slot 6.
        /// </summary>
        internal override void GoUp(bool digital)
        {
            if (mSelectedObject != null && mSelectedObject.Top != null && digital)
            {
                mSelectedObject = mSelectedObject.Top;
                if (mSelectedObject is MaterialButton2D)
                {
                    MaterialButton2D mss = (MaterialButton2D)mSelectedObject;
                    SelectMaterialButton(mss);   
                }
            }
        }

        /// <summary>
        /// Down from the bottom row wraps to the same column of the top row, as set up by
        /// CreateMaterialButtons.
        /// </summary>
        internal override void GoDown(bool digital)
        {
            if (mSelectedObject != null && mSelectedObject.Bottom != null && digital)
            {
                mSelectedObject = mSelectedObject.Bottom;
                if (mSelectedObject is MaterialButton2D)
                {
                    MaterialButton2D mss = (MaterialButton2D)mSelectedObject;
                    SelectMaterialButton(mss);
                }
            }
        }

        /// <summary>
        /// Left from the first column wraps to the last slot of the same row. For example, slot 0
        /// goes to slot 5.
        /// </summary>
        internal override void GoLeft(bool digital)
        {
            if (mSelectedObject != null && mSelectedObject.Left != null && digital)
            {
                mSelectedObject = mSelectedObject.Left;
                if (mSelectedObject is MaterialButton2D)
                {
                    MaterialButton2D mss = (MaterialButton2D)mSelectedObject;
                    SelectMaterialButton(mss);
                }
            }
        }

        /// <summary>
        /// Right from the last column wraps to the first slot of the same row.
        /// </summary>
        internal override void GoRight(bool digital)
        {
            if (mSelectedObject != null && mSelectedObject.Right != null && digital)
            {
                mSelectedObject =  mSelectedObject.Right;
                if (mSelectedObject is MaterialButton2D)
                {
                    MaterialButton2D mss = (MaterialButton2D)mSelectedObject;
                    SelectMaterialButton(mss);
                }
            }
        }

        /// <summary>
        /// Reacts only to key presses, never releases. Number keys follow the keyboard row: 1 to 9
        /// select slots 0 to 8, and 0 selects slot 9.
        /// </summary>
        internal override void OnKeyChanged(Keys key, bool pressed)
        {
            if (key == Keys.M && pressed)
            {
                Game1.Instance.ShowMaterialSelection();
            }
            if (key == Keys.P && pressed)
             {
                 Game1.Instance.ShowPortalMenu();
             }
             if (key == Keys.D1 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[0]);
             }
             if (key == Keys.D2 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[1]);
             }
             if (key == Keys.D3 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[2]);
             }
             if (key == Keys.D4 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[3]);
             }
             if (key == Keys.D5 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[4]);
             }
             if (key == Keys.D6 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[5]);
             }
             if (key == Keys.D7 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[6]);
             }
             if (key == Keys.D8 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[7]);
             }
             if (key == Keys.D9 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[8]);
             }
             if (key == Keys.D0 && pressed)
             {
                 SelectMaterialButton(mMaterialButtons[9]);
             }
             // Alt switches between game mode (mouse look) and GUI mode (the pointer clicks the
             // HUD's buttons and edits where it points).
             if ((key == Keys.LeftAlt || key == Keys.RightAlt) && pressed)
             {
                 InputSimplifier.Instance.InputStyle = InputSimplifier.Instance.InputStyle == InputSimplifier.InputMode.Game
                     ? InputSimplifier.InputMode.Gui : InputSimplifier.InputMode.Game;
             }
        }

        /// <summary>
        /// With gamepad support this is ignored, because the Start button already reaches
        /// ForcedBack through OnMouseButtonClicked.
        /// </summary>
        internal override void Back()
        {
            if (!InputSimplifier.Instance.IsGamePadSupported)
            {
                ForcedBack();
            }
        }

        /// <summary>
        /// Pauses the game before the pause menu is shown.
        /// </summary>
        private void ForcedBack()
        {
            Game1.Instance.Paused = true;
            Game1.Instance.ShowPauseMenu();
        }
	}

}
