/*
 * Runs the animated main menu. The constructor builds the title and a column of text buttons,
 * links them for up and down navigation and calls Reset. Reset parks each listed button at a
 * far-future fade start and detaches its click handler. Update advances a shared clock; after the
 * title has faded in, it slides the title upward and, once per Reset, schedules the buttons to
 * fade in half a unit apart and attaches their handlers. Update also polls server status on a
 * timer, forces fixed display options and hides the buy entry for licensed copies. Draw renders
 * the title, the buttons and a scrolling server message under point filtering.
 */
namespace Discovery.Screens
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using ScreenSystem;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Input;
    using SollaRio;

    //----------------------------------------------------

    public class MainMenu : BaseScreen
    {
        private const int ECHO_PORT = 7;
        private const int QOTD_PORT = 17;
        /// <summary>
        /// Title art that fades in and then slides from mTitleStart to mTitleTarget.
        /// </summary>
        private SollaRio.Object2D mTitle;
        private Vector3 mTitleStart;
        private Vector3 mTitleTarget;

        private TextButton2D mSinglePlayer;
        private TextButton2D mCoopPlay;
        private TextButton2D mOptions;
        private TextButton2D mInfo;
        private TextButton2D mBuy;
        private TextButton2D mExit;

        /// <summary>
        /// Set once the title animation has triggered the button fade-in; Reset clears it so the
        /// sequence can play again.
        /// </summary>
        private bool mGUIActive;
        private float mMOTDModifier = 0f;

        private float mTextSize = 1.5f;

        private SamplerState mSamplerState;

        /// <summary>
        /// Frame time accumulated since the last server-status check.
        /// </summary>
        private float mCheckOnlineTime = 0f;

        //----------------------------------------------------

        public MainMenu(Texture2D tex)
        {
            mSamplerState = new SamplerState();

            // Important, linear filtering (Wrap or Mirror) produces nasty border artefacts
            mSamplerState.Filter = TextureFilter.Point;

            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            // Depends on mSafeRatioY, so RecalcTileSafeFactors must run first.
            mTextSize = 1.25f * mSafeRatioY;  


            mScreenObjects = new System.Collections.Generic.List<ScreenObject2D>();

            mTitle = new Object2D(0.4f, 0.1f, 0, Game1.Instance.TitleTexture);
            mTitle.Position = new Vector3(0.5f, 0.5f, 0);

            // The fade starts at 2 and lasts 2 time units; End is set to a huge value, so it is
            // effectively never reached.
            mTitle.Start = 2f;
            mTitle.End = 50000000f;
            mTitle.FadeTime = 2.0f;
            mTitle.EnableFade = true;
            mTitle.Width = 0.45f;
            mTitle.Height = mTitle.Width * 0.35f;
            mTitle.TilesX = 1;
            mTitle.TilesY = 4;
            mTitle.ActiveTileX = 0;
            mTitle.ActiveTileY = 0;
            mTitle.InitBillBoard();

            // The column starts at 0.525, and each step moves down 2.25 button heights.
            float yPos = 0.525f;
            float factor = 2.25f;

            // Doubles the inherited butWidth in place, so every button built here is twice the
            // default width.
            butWidth *= 2;

            mSinglePlayer = new TextButton2D(butWidth, butHeight, 0);
            mSinglePlayer.Text = LocalizedResources.Instance.GetString("SinglePlayer");
            mSinglePlayer.Color = Color.White;
            mSinglePlayer.Size = mTextSize;
            mSinglePlayer.ActiveTileX = 0;
            mSinglePlayer.ActiveTileY = 5;
            mSinglePlayer.Position = new Vector3(0.5f, yPos, 0);
            mSinglePlayer.InitBillBoard();
            mScreenObjects.Add(mSinglePlayer);

            // Only one step is taken before both Co-op and Options, so they share a position;
            // Co-op is neither added to mScreenObjects nor linked for navigation.
            yPos -= butHeight * factor;

            mCoopPlay = new TextButton2D(butWidth, butHeight, 0);
            mCoopPlay.Text = LocalizedResources.Instance.GetString("PlayCoop");
            mCoopPlay.Color = Color.White;
            mCoopPlay.Size = mTextSize;
            mCoopPlay.ActiveTileX = 0;
            mCoopPlay.ActiveTileY = 5;
            mCoopPlay.Position = new Vector3(0.5f, yPos, 0);
            mCoopPlay.InitBillBoard();

            mOptions = new TextButton2D(butWidth, butHeight, 0);
            mOptions.Text = LocalizedResources.Instance.GetString("Options");
            mOptions.Color = Color.White;
            mOptions.Size = mTextSize;
            mOptions.ActiveTileX = 0;
            mOptions.ActiveTileY = 5;
            mOptions.Position = new Vector3(0.5f, yPos, 0);
            mOptions.InitBillBoard();
            mScreenObjects.Add(mOptions);


            yPos -= (butHeight * factor);

            mInfo = new TextButton2D(butWidth, butHeight, 0);
            mInfo.Text = LocalizedResources.Instance.GetString("Info");
            mInfo.Color = Color.White;
            mInfo.Size = mTextSize;
            mInfo.ActiveTileX = 0;
            mInfo.ActiveTileY = 5;
            mInfo.Position = new Vector3(0.5f, yPos, 0);
            mInfo.InitBillBoard();
            mScreenObjects.Add(mInfo);

            yPos -= (butHeight * factor);

            mBuy = new TextButton2D(butWidth, butHeight, 0);
            mBuy.Text = LocalizedResources.Instance.GetString("BuyFull");
            mBuy.Color = Color.White;
            mBuy.Size = mTextSize;
            mBuy.ActiveTileX = 0;
            mBuy.ActiveTileY = 5;
            mBuy.Position = new Vector3(0.5f, yPos, 0);
            mBuy.InitBillBoard();
            mScreenObjects.Add(mBuy);

            yPos -= (butHeight * factor);

            mExit = new TextButton2D(butWidth, butHeight, 0);
            mExit.Text = LocalizedResources.Instance.GetString("ExitGame");
            mExit.Color = Color.White;
            mExit.Size = mTextSize;
            mExit.ActiveTileX = 0;
            mExit.ActiveTileY = 5;
            mExit.Position = new Vector3(0.5f, yPos, 0);
            mExit.InitBillBoard();
            mScreenObjects.Add(mExit);

            yPos -= (butHeight * factor);

            // ConnectButtons sets the navigation links and, with a gamepad, the initial selection.
            ConnectButtons();

            RepositionScreenObjectsSafe(true);
            // Reset hides the buttons and places the title, so the intro animation starts from
            // time zero.
            Reset();
        }

        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mTitle, true);
        }

        /// <summary>
        /// Restarts the intro: it zeroes the clock, snaps the title to its start, and pushes every
        /// listed button's fade start far into the future so the buttons stay hidden.
        /// </summary>
        public void Reset()
        {
            mMSec = 0f;
            mTitle.Position = GetTitleSafePosition(new Vector3(0.5f, 0.5f, 0), true);

            // Start and target pass through the title-safe mapping once here, so the slide in
            // Update interpolates positions that are already adjusted.
            mTitleStart = GetTitleSafePosition(new Vector3(0.5f, 0.5f, 0), true);
            mTitleTarget = GetTitleSafePosition(new Vector3(0.5f, 0.775f, 0), true);

            mGUIActive = false;
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Start = 50000000f;
                mb.End = 50000000f;
                mb.FadeTime = 2.0f;
                mb.EnableFade = true;

                // Pairs with the += in Update; without this removal, a second Reset-and-activate
                // cycle would attach the handler twice and each click would fire twice.
                mb.Clicked -= new EventHandler(mButClicked);
            }
        }

        protected override void ShowSelected(Microsoft.Xna.Framework.Graphics.GraphicsDevice g, Microsoft.Xna.Framework.Graphics.BasicEffect ate)
        {
            // The selection highlight stays hidden until the first button has faded in. With Start
            // at activation time + 1.0 and FadeTime 2.0, that is 3 units after activation.
            if (mSinglePlayer.MSec < mSinglePlayer.FadeTime + mSinglePlayer.Start)
                return;
            base.ShowSelected(g, ate);
        }

        public override void Update(float msec)
        {
            // Polls server status every 5 units while disconnected and every 60 while connected;
            // the counter resets only after a poll.
            mCheckOnlineTime += msec;
            if (mCheckOnlineTime > 5f && !Game1.Instance.mConnectionManager.Connected)
            {
                Game1.Instance.CheckServerStatusSimple();
                mCheckOnlineTime = 0f;
            }
            if (mCheckOnlineTime > 60f && Game1.Instance.mConnectionManager.Connected)
            {
                Game1.Instance.CheckServerStatusSimple();
                mCheckOnlineTime = 0f;
            }


            // On every frame the menu updates, the options are forced back to resolution mode 2
            // and draw-range mode 1 whenever they differ.
            if(Game1.Instance.OptionsMenu.CurrentlySetResolutionMode != 2)
                Game1.Instance.OptionsMenu.SelectResolution(2, true);
            if (Game1.Instance.OptionsMenu.CurrentlySetDrawRangeMode != 1)
                Game1.Instance.OptionsMenu.SelectDrawRange(1, true);




            mMSec += msec;

            mTitle.MSec = mMSec;

            // The title slide begins when the fade ends, at 2 + 2 = 4. factor = (mMSec - 4) *
            // 0.75, capped at 1, so at mMSec 4.5 the title is 37.5% of the way there and it
            // arrives at about 5.33.
            if (mMSec > mTitle.Start + mTitle.FadeTime)
            {
                float factor = (mMSec - (mTitle.Start + mTitle.FadeTime)) * 0.75f;
                if (factor > 1f)
                    factor = 1f;
                mTitle.Position = Vector3.Lerp(mTitleStart, mTitleTarget, factor);


                // Runs once per Reset. Button i gets Start = now + 1.0 + 0.5·i, so with five
                // listed buttons the last one begins 3.0 after activation, and each gets its click
                // handler here.
                if (!mGUIActive)
                {
                    mGUIActive = true;
                    float delay = 1.0f;
                    foreach (MenuButton2D mb in mScreenObjects)
                    {
                        mb.Start = mMSec + delay;
                        delay += 0.5f;

                        mb.Clicked += new EventHandler(mButClicked);
                    }
                }
            }

            // Buttons share the title's clock, so their fades are measured against the same time.
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.MSec = mMSec;
            }

            // For licensed copies, the buy button is made invisible, taken out of fading and
            // unhooked, and navigation links Info and Exit directly to bypass it. This runs every
            // frame; repeating it changes nothing further.
            if (AppLicense.IsTrial || AppLicense.IsLite)
            {
                
            }
            else
            {
                mBuy.Text = LocalizedResources.Instance.GetString("Thanks");
                mBuy.Alpha = 0f;
                mBuy.EnableFade = false;
                mBuy.Clicked -= new EventHandler(mButClicked);

                mExit.Top = mInfo;
                mInfo.Bottom = mExit;
            }
        }


        private void mButClicked(object sender, EventArgs e)
        {
            TextButton2D b = (TextButton2D)sender;

            // Clicks are ignored until the first button has faded in, the same delay ShowSelected
            // uses.
            if (mSinglePlayer.MSec < mSinglePlayer.FadeTime + mSinglePlayer.Start)
                return;

            // Co-op has no action, and a sender matching no field is ignored as well.
            if (b == mCoopPlay)
            {
            }
            else if (b == mSinglePlayer)
            {
                // start a singleplayer game
                Game1.Instance.ShowWorldMenu();
            }
            else if (b == mOptions)
            {
                Game1.Instance.ShowOptionsMenu(true);
            }
            else if (b == mInfo)
            {
                Game1.Instance.ShowInfoScreen();
            }
            else if (b == mBuy)
            {
                AppLicense.Buy();
            }
            else if (b == mExit)
            {
                Game1.Instance.ShowExitMenu();
            }
        }

        public override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice g, Microsoft.Xna.Framework.Graphics.BasicEffect ate)
        {
            // backup current sampler state
            SamplerState oldState = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            mTitle.Draw(g, ate);

            // Colours are reset every frame; Co-op is outside the list, so the loop below does not
            // draw it.
            mCoopPlay.Color = Color.White;
            mSinglePlayer.Color = Color.White;

            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw(g, ate);
            }




            // The scroll length grows with the message: 0.05 per character plus 2.
            float motdScrollLength = 0.05f * Game1.Instance.mConnectionManager.ServerMOTD.Length + 2;

            // The offset moves from +L/2 towards -L/2 at 0.2 per time unit and then wraps.
            // Example: a 20-character message gives L = 3, so the text starts at 1.5, reaches 0 at
            // mMSec 7.5 and wraps just before 15.
            float motdOffsetX = -((mMSec * 0.2f) % motdScrollLength) + (motdScrollLength / 2f);

            Game1.DrawStringInternal(Game1.Instance.mConnectionManager.ServerMOTD, new Vector3(motdOffsetX, 0.2f * mSafeRatioY, 0), MenuItemTextAlign.Center, mTextSize * 0.5f, Game1.Instance.MainFont, Color.White);




            ShowSelected(g, ate); // override mscreen draw

            // restore original samplerstate
            g.SamplerStates[0] = oldState;
        }

        /// <summary>
        /// Builds a vertical ring, SinglePlayer, Options, Info, Buy, Exit and back to SinglePlayer,
        /// so moving past either end wraps around.
        /// </summary>
        private void ConnectButtons()
        {
            mSinglePlayer.Bottom = mOptions;
            mOptions.Top = mSinglePlayer;
            mOptions.Bottom = mInfo;
            mInfo.Top = mOptions;

            mInfo.Bottom = mBuy;
            mBuy.Top = mInfo;
            mBuy.Bottom = mExit;

            mExit.Top = mBuy;
            mExit.Bottom = mSinglePlayer;
            mSinglePlayer.Top = mExit;

            // A default selection is set only when gamepad input is supported; otherwise nothing
            // is preselected here.
            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mSinglePlayer;
            }
        }

        /// <summary>
        /// Opens the exit menu instead of running the base back behaviour.
        /// </summary>
        internal override void Back()
        {
            Game1.Instance.ShowExitMenu();
        }
    }
}
