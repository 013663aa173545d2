/*
 * Plays a title sequence made of a tiled gradient background, three logos that fade in one second
 * apart with the third drifting upward, and a blinking prompt. Clicking the close button, or Back,
 * starts a transition on player 0. Once the screen goes black, stored worlds are converted and the
 * main menu is shown. Update drives everything from the accumulated mMSec, which each logo and
 * button reads as its own clock. It also forces resolution mode 2 whenever another mode is set.
 * Draw renders the background with the effect's world matrix temporarily replaced, then the logos
 * and prompt, and finally restores the sampler state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public class StartScreen : BaseScreen
    {
        Object2D mRentaza;
        Object2D mPresents;
        Object2D mHIFI;
        MenuButton2D mCloseButton;

        /// <summary>
        /// mHIFI is moved between these two points in Update; the target is 0.025 higher in Y than
        /// the start.
        /// </summary>
        Vector3 mHIFIStart;
        Vector3 mHIFITarget;

        bool mGUIActive = false;

        float mRatio;

        private SamplerState mSamplerState;

        /// <summary>
        /// The four corners of one two-triangle strip forming the background quad; InitBackground
        /// fills them and Draw renders them.
        /// </summary>
        protected VertexPositionColorTexture[] mVPC = new VertexPositionColorTexture[4];

        private float mTextSize = 1.75f;

        public StartScreen()
        {
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mRatio = (float)Game1.Instance.ScreenWidth / Game1.Instance.ScreenHeight;

            Init();
        }

        void Init()
        {
            // Resetting the shared clock makes the logo Start times (1, 2 and 3) count from when
            // Init runs.
            mMSec = 0;

            mHIFIStart = new Vector3(0.85f, 0.2f, 0);
            mHIFITarget = new Vector3(0.85f, 0.225f, 0);

            InitBackground();

            mScreenObjects = new List<ScreenObject2D>();

            mRentaza = new Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
            mRentaza.Position = new Vector3(0.5f, 0.5f, 0);

            mRentaza.Width = 0.4f;
            mRentaza.Height = mRentaza.Width * 0.35f;
            mRentaza.TilesX = 2;
            mRentaza.TilesY = 8;
            mRentaza.ActiveTileX = 0;
            mRentaza.ActiveTileY = 2;

            mRentaza.Start = 1;
            mRentaza.End = 50000000;
            mRentaza.FadeTime = 2;
            mRentaza.EnableFade = true;

            mRentaza.InitBillBoard();

            mPresents = new Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
            mPresents.Position = new Vector3(0.5f, 0.4f, 0);

            mPresents.Width = 0.45f;
            mPresents.Height = mPresents.Width * 0.35f;
            mPresents.TilesX = 2;
            mPresents.TilesY = 8;
            mPresents.ActiveTileX = 0;
            mPresents.ActiveTileY = 3;

            // The logos start one after another: Rentaza at 1, Presents at 2, HIFI at 3.
            mPresents.Start = mRentaza.Start + 1f;
            mPresents.End = 50000000;
            mPresents.FadeTime = 2;
            mPresents.EnableFade = true;

            mPresents.InitBillBoard();

            mHIFI = new Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
            mHIFI.Position = mHIFIStart;
            mHIFI.Width = 0.1f;
            // The height scales with the screen's width/height ratio; at 1280x720 that is 0.1 *
            // 1.78 ≈ 0.178.
            mHIFI.Height = mHIFI.Width * mRatio;
            mHIFI.TilesX = 4;
            mHIFI.TilesY = 4;
            mHIFI.ActiveTileX = 2;
            mHIFI.ActiveTileY = 1;

            mHIFI.Start = mPresents.Start + 1f;  
            mHIFI.End = 50000000;
            mHIFI.FadeTime = 4;
            mHIFI.EnableFade = true;
            
            mHIFI.InitBillBoard();

            mCloseButton = new MenuButton2D(0.5f, 0.5f, 0, Game1.Instance.HelpTexture);
            mCloseButton.Position = new Vector3(0.5f, 0.5f, 0);
            mCloseButton.DiffuseColor = Color.White;
            mCloseButton.TilesX = 1;
            mCloseButton.TilesY = 1;
            mCloseButton.ActiveTileX = 0;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.InitBillBoard();
            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);
            mScreenObjects.Add(mCloseButton);

            ConnectButtons();
        }

        private void ConnectButtons()
        {
            // Without gamepad support no object is preselected, and mSelectedObject keeps whatever
            // value it had.
            if (!InputSimplifier.Instance.IsGamePadSupported) { return; }

            mSelectedObject = mCloseButton;

        }

        public void InitBackground()
        {
            float xRadius = 0.52f;
            float yRadius = 0.52f;
            float zBack = -0.1f;
            // count is the U coordinate at the right edge. With the default wrap addressing of
            // mSamplerState, the gradient texture repeats 72 times across the quad and stretches
            // once vertically.
            float count = 72.0f;

            mVPC[0].Color = Color.White;
            mVPC[0].TextureCoordinate.X = 0;
            mVPC[0].TextureCoordinate.Y = 0;
            mVPC[1].Color = Color.White; ;
            mVPC[1].TextureCoordinate.X = count;
            mVPC[1].TextureCoordinate.Y = 0;
            mVPC[2].Color = Color.White;
            mVPC[2].TextureCoordinate.X = 0;
            mVPC[2].TextureCoordinate.Y = 1;
            mVPC[3].Color = Color.White; ;
            mVPC[3].TextureCoordinate.X = count;
            mVPC[3].TextureCoordinate.Y = 1;

            // The vertex order top-left, top-right, bottom-left, bottom-right is the order a
            // two-triangle strip needs. Draw translates by 0.5, so the 1.04-wide quad spans -0.02
            // to 1.02.
            mVPC[0].Position.X = -xRadius;
            mVPC[0].Position.Y = yRadius;
            mVPC[0].Position.Z = zBack;
            mVPC[1].Position.X = xRadius;
            mVPC[1].Position.Y = yRadius;
            mVPC[1].Position.Z = zBack;
            mVPC[2].Position.X = -xRadius;
            mVPC[2].Position.Y = -yRadius;
            mVPC[2].Position.Z = zBack;
            mVPC[3].Position.X = xRadius;
            mVPC[3].Position.Y = -yRadius;
            mVPC[3].Position.Z = zBack;
        }

        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            // Removing the handler before adding it keeps it attached only once, even when the
            // button is clicked or Back is pressed repeatedly.
            Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToMainMenuHandler;
            Game1.Instance.InputPlayer0.TransitionStateChanged += TransitionToMainMenuHandler;
            Game1.Instance.InputPlayer0.MakeTransition(1);
        }

        void TransitionToMainMenuHandler(object sender, TransitionStateChangedEventArgs e)
        {
            switch (e.NewState)
            {
                // Only the Black state acts. The handler then detaches itself, so later
                // transitions on player 0 do not repeat the world conversion and the menu switch.
                case TransitionState.Black:   
                    Game1.Instance.mAppStorage.ConvertWorlds();
                    Game1.Instance.ShowMainMenu();
                    Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToMainMenuHandler;
                    break;
            }
        }

        public override void Update(float msec)
        {
            mMSec += msec;

            mRentaza.MSec = mMSec;
            mPresents.MSec = mMSec;
            mHIFI.MSec = mMSec;

            // This is checked every frame, so mode 2 is reapplied if anything changes the
            // resolution while this screen is running.
            if (Game1.Instance.OptionsMenu.CurrentlySetResolutionMode != 2)
            {
                Game1.Instance.OptionsMenu.SelectResolution(2, true);
            }
            
            if (mMSec > mHIFI.Start)
            {
                // The ratio stays negative until the fade ends, and Vector3.Lerp does not clamp
                // it. Just after mMSec 3 the ratio is -3, giving Y = 0.2 - 3*0.025 = 0.125. The
                // logo passes 0.2 at mMSec 7 and stays at 0.225 from about 8.33.
                float ratio = (mMSec - (mHIFI.Start + mHIFI.FadeTime)) * 0.75f;
                if (ratio > 1) { ratio = 1; }
                mHIFI.Position = Vector3.Lerp(mHIFIStart, mHIFITarget, ratio);
            }

            foreach (MenuButton2D curObject in mScreenObjects)
            {
                curObject.MSec = mMSec;
            }
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            SamplerState old = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            Matrix oldWorld = ate.World;

            // The translation centres the background quad on (0.5, 0.5). The previous world matrix
            // is restored before the logos are drawn, so they keep their own transform.
            ate.World = Matrix.CreateTranslation(0.5f, 0.5f, 0f);
            ate.Texture = Game1.Instance.GradientTexture;
            ate.Alpha = 1f;
            // Apply comes after the texture and alpha are set so that both take effect for the
            // background draw.
            ate.CurrentTechnique.Passes[0].Apply();

            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, mVPC, 0, 2);

            ate.World = oldWorld;

            mRentaza.Draw(g, ate);
            mPresents.Draw(g, ate);
            mHIFI.Draw(g, ate);

            string strWelcome = "PRESS BUTTON TO PLAY";

            // The prompt blinks: it is drawn only during the first half of each second of mMSec.
            if (mMSec % 1.0f < 0.5f)
                Game1.DrawStringInternal(strWelcome, GetTitleSafePosition(new Vector3(0f, -0.9f, 0f), false), 1, mTextSize * 0.4f, Game1.Instance.MainFont, Color.AntiqueWhite);

            g.SamplerStates[0] = old;
        }

        internal override void Back()
        {
            // Back reuses the click handler, so it also transitions to the main menu.
            mCloseButton_Clicked(null, null);
        }
    }
}
