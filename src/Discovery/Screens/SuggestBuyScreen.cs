/*
 * Purchase prompt shown over a paused game in one of two modes, chosen through CurrSuggestMode.
 * The constructor builds the background, the title and three text buttons through Init, and every
 * button routes its clicks to mButClicked, which buys the full version, fades to the main menu or
 * opens the web gallery. Update keeps the game paused each frame and, once the license is no
 * longer a trial, marks the buy button done and returns to the game. Draw writes the message for
 * the current mode and shows only the button that mode uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public class SuggestBuyScreen : BaseScreen
    {
        private Object2D mTitle;
        private Object2D mBackground;
        private MenuButton2D mCloseButton;
        private TextButton2D mBuy;
        private TextButton2D mOpenWebBrowser;
        private TextButton2D mGotoMainMenu;
        /// <summary>
        /// Screen width divided by height, computed before Init so the close button can be sized to
        /// look square on screen.
        /// </summary>
        private float mRatio;
        private float mTextSize = 1.75f;
        private SamplerState mSamplerState;

        /// <summary>
        /// EndOfTrial offers the main menu button and blocks Back; AccessCloud offers the gallery
        /// button and lets Back resume the game.
        /// </summary>
        public enum SuggestBuyScreenMode : int
        {
            EndOfTrial = 0,
            AccessCloud = 1
        }

        SuggestBuyScreenMode mCurrSuggestMode;
        public SuggestBuyScreenMode CurrSuggestMode
        {
            get { return mCurrSuggestMode; }
            set { mCurrSuggestMode = value; }
        }

        public SuggestBuyScreen()
        {
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;
            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;
            Init();
        }

        private void Init()
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            // The list is rebuilt from scratch, so a second call to Init, as the close button
            // makes, replaces every button rather than adding duplicates.
            mScreenObjects = new List<ScreenObject2D>();

            mBackground = new Object2D(1f / 2f, 1f / 2f, 0.0f, Game1.Instance.GUITexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0f);
            mBackground.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;
            mBackground.InitBillBoard();

            mTitle = new Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
            mTitle.Position = new Vector3(0.5f, 0.86f, 0f);
            mTitle.Width = 0.25f;
            mTitle.Height = mTitle.Width * 0.35f;
            mTitle.TilesX = 1;
            mTitle.TilesY = 4;
            mTitle.ActiveTileX = 0;
            mTitle.ActiveTileY = 0;
            mTitle.InitBillBoard();

            // Overrides the 1.75 field initializer; Draw sets the same value again each frame.
            mTextSize = 1.25f;

            float currY = 0.25f;
            float spacing = 2.25f;
            butWidth = 0.175f;

            mBuy = new TextButton2D(butWidth, butHeight, 0.0f);
            mBuy.Color = Color.White;
            mBuy.Size = mTextSize;
            mBuy.ActiveTileX = 0;
            mBuy.ActiveTileY = 5;
            // Buy sits left of centre by 1.1 button widths; with a width of 0.175 that puts it at
            // X 0.3075, and the main menu button mirrors it at 0.6925.
            mBuy.Position = new Vector3(0.5f - mBuy.Width * 1.1f, currY, 0f);
            mBuy.Text = "Buy Full Version";
            mBuy.Clicked += mButClicked;
            mBuy.InitBillBoard();
            mScreenObjects.Add(mBuy);
            
            mGotoMainMenu = new TextButton2D(butWidth, butHeight, 0.0f);
            mGotoMainMenu.Color = Color.White;
            mGotoMainMenu.Size = mTextSize;
            mGotoMainMenu.ActiveTileX = 0;
            mGotoMainMenu.ActiveTileY = 5;
            mGotoMainMenu.Position = new Vector3(0.5f + mGotoMainMenu.Width * 1.1f, currY, 0);
            mGotoMainMenu.Text = "Goto Main Menu";
            mGotoMainMenu.Clicked += mButClicked;
            mGotoMainMenu.InitBillBoard();
            mScreenObjects.Add(mGotoMainMenu);

            mOpenWebBrowser = new TextButton2D(butWidth, butHeight, 0.0f);
            mOpenWebBrowser.Color = Color.White;
            mOpenWebBrowser.Size = mTextSize;
            mOpenWebBrowser.ActiveTileX = 0;
            mOpenWebBrowser.ActiveTileY = 5;
            // The gallery button takes the same spot as the main menu button; Draw enables only
            // one of the two for each mode, so they never appear together.
            mOpenWebBrowser.Position = new Vector3(0.5f + mOpenWebBrowser.Width * 1.1f, currY, 0);
            mOpenWebBrowser.Text = "Open Web Gallery";
            mOpenWebBrowser.Clicked += mButClicked;
            mOpenWebBrowser.InitBillBoard();
            mScreenObjects.Add(mOpenWebBrowser);

            // currY is not read after this, so the spacing step changes no layout.
            currY -= butHeight * spacing;

            mCloseButton = new MenuButton2D(0.05f, 0.05f, 0f, Game1.Instance.GUITexture);
            mCloseButton.Position = new Vector3(0.9f, 0.05f, 0);
            mCloseButton.DiffuseColor = Color.Red;
            // Scaling height by the aspect ratio keeps the button square on screen; at 16:9 a
            // width of 0.05 gives a height of about 0.089.
            mCloseButton.Height = mCloseButton.Width * mRatio;
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.InitBillBoard();
            mCloseButton.Clicked += mCloseButton_Clicked;

            // Must run after all buttons exist, because it links them to each other for
            // navigation.
            ConnectButtons();
        }

        void ConnectButtons()
        {
            // Left and Right links let a gamepad move between the buy and main menu buttons.
            mBuy.Right = mGotoMainMenu;

            mGotoMainMenu.Left = mBuy;
            
            // With a gamepad, the buy button starts selected, so there is always a focused button
            // to press.
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mBuy;
            }
        }

        /// <summary>
        /// Calls Init, which rebuilds every object and resets the selection; it does not dismiss
        /// the screen.
        /// </summary>
        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            Init();
        }

        public override void Update(float msec)
        {
            mMSec += msec;

            // Set again on every frame so the game underneath stays paused for as long as this
            // screen is updated.
            Game1.Instance.Paused = true;

            // Each button receives the screen's accumulated time rather than its own.
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.MSec = mMSec;
            }

            // Runs on every frame after purchase; repeating the handler removal is harmless,
            // because removing a delegate that is no longer attached leaves the event unchanged.
            if (!AppLicense.IsTrial)
            {
                mBuy.Text = "Thanks!";
                mBuy.Alpha = 0.5f;
                mBuy.Clicked -= mButClicked;
                Game1.Instance.ShowGame();
            }
        }

        private void mButClicked(object sender, EventArgs e)
        {
            MenuButton2D b = (MenuButton2D)sender;
            // Failures in the license, transition or browser calls are logged instead of
            // propagated, so a failed click leaves the screen usable.
            try
            {
                if (b == mBuy)
                {
                    AppLicense.Buy();
                }
                else if (b == mGotoMainMenu)
                {
                    // Removing before adding ensures the handler is attached only once, even if
                    // the button is pressed several times before the fade finishes.
                    Game1.Instance.InputPlayer0.TransitionStateChanged -= new EventHandler<TransitionStateChangedEventArgs>(TransitionToMainMenuHandler);
                    Game1.Instance.InputPlayer0.TransitionStateChanged += new EventHandler<TransitionStateChangedEventArgs>(TransitionToMainMenuHandler);
                    Game1.Instance.InputPlayer0.MakeTransition(1.0f);
                }
                else if (b == mOpenWebBrowser)
                {
                    AppLicense.OpenWebBrowser(Game1.Instance.mConnectionManager.ServerAdress + "gallery.html");
                }
            }
            catch (Exception x)
            {
                Game1.Instance.DebugLog.LogError(x.Message, x);
            }
        }

        private void TransitionToMainMenuHandler(object sender, TransitionStateChangedEventArgs e)
        {
            // The world is cleared and the menu shown only once the fade reaches full black, so
            // the switch is hidden from the player.
            if (e.NewState == TransitionState.Black)
            {
                Game1.Instance.Terrain.SetWorld(null);
                Game1.Instance.ShowMainMenu();
                // The handler detaches itself so later transitions do not send the player to the
                // main menu again; a new delegate with the same target and method matches the
                // attached one.
                Game1.Instance.InputPlayer0.TransitionStateChanged -= new EventHandler<TransitionStateChangedEventArgs>(TransitionToMainMenuHandler);
            }
        }

        internal override void Back()
        {
            // In EndOfTrial mode Back does nothing, so the player cannot return to the game
            // without buying or going to the main menu.
            if (mCurrSuggestMode == SuggestBuyScreenMode.AccessCloud)
            {
                // Unpauses before leaving, because Update has been forcing Paused to true on every
                // frame.
                Game1.Instance.Paused = false;
                base.Back();
            }
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // The device's current sampler is saved and restored at the end, so the linear
            // filtering applies only to this screen's drawing.
            SamplerState ss = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            mBackground.Draw(g, ate);
            mTitle.Draw(g, ate);

            mTextSize = 1.25f;
            float deltaY = 0.15f;
            Color c = Color.White;

            // Both optional buttons are hidden and disabled first, and the mode check then turns
            // on just one, so switching modes never leaves a stale button active.
            mGotoMainMenu.Visible = false;
            mGotoMainMenu.Enabled = false;
            mOpenWebBrowser.Visible = false;
            mOpenWebBrowser.Enabled = false;

            if (mCurrSuggestMode == SuggestBuyScreenMode.EndOfTrial)
            {
                mGotoMainMenu.Visible = true;
                mGotoMainMenu.Enabled = true;
                // Each text line's Y is the background's Y minus a further multiple of 0.15, so
                // the second line sits 0.3 below it and the third 0.45 below it.
                Game1.DrawStringInternal("The trial period for this world is over.", new Vector3(0.0f, mBackground.Position.Y + deltaY * -2f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
                Game1.DrawStringInternal("Please buy the game or start a new world.", new Vector3(0.0f, mBackground.Position.Y + deltaY * -3f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
            }
            else
            {
                mOpenWebBrowser.Visible = true;
                mOpenWebBrowser.Enabled = true;
                Game1.DrawStringInternal("Cloud functionality is", new Vector3(0.0f, mBackground.Position.Y + deltaY * -1f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
                Game1.DrawStringInternal("only available in full version.", new Vector3(0.0f, mBackground.Position.Y + deltaY * -2f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
                Game1.DrawStringInternal("Please buy the game to backup/share", new Vector3(0.0f, mBackground.Position.Y + deltaY * -3f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
                Game1.DrawStringInternal("your worlds or to", new Vector3(0.0f, mBackground.Position.Y + deltaY * -4f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
                Game1.DrawStringInternal("download worlds from other users.", new Vector3(0.0f, mBackground.Position.Y + deltaY * -5f, 0), 1, mTextSize * 1.0f, Game1.Instance.MainFont, c);
            }

            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw(g, ate);
            }

            ShowSelected(g, ate);

            g.SamplerStates[0] = ss;
        }
    }
}
