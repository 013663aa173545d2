/*
 * Shows an info panel: Init lays out a dimmed background, the title art, four text buttons in a
 * two-by-two grid, two icon buttons and a close button, all in normalized screen coordinates. The
 * constructor computes the screen ratio before calling Init. Every button except the close button
 * goes into mScreenObjects and shares mButClicked, which tells senders apart by reference and
 * forwards to a license, marketplace or mail call. Update pushes the running clock into each
 * listed button and, for licensed copies, turns the buy button into a dimmed label. Draw swaps in
 * a point-filtered sampler, paints background, title, version and credit text, then the buttons,
 * and restores the previous sampler.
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

    public class InfoScreen : BaseScreen
    {
        /// <summary>
        /// Four text buttons arranged as a two-by-two grid; each is wired to mButClicked and added
        /// to mScreenObjects, so the list-driven loops in Update and Draw handle their timing and
        /// drawing.
        /// </summary>
        private TextButton2D mBuy;
        private TextButton2D mInviteFriend;
        private TextButton2D mReviewApp;
        private TextButton2D mSubmitBug;

        /// <summary>
        /// Square icon buttons on a lower row that open other apps through AppLicense.GotoApp.
        /// </summary>
        private MenuButton2D mAuroraAd;
        private MenuButton2D mMadPixAd;

        /// <summary>
        /// Title and background are never put into mScreenObjects, so they are drawn and
        /// repositioned by hand.
        /// </summary>
        private Object2D mTitle;
        private Object2D mBackground;

        /// <summary>
        /// Kept apart from mScreenObjects; its click goes to mCloseButton_Clicked rather than
        /// mButClicked.
        /// </summary>
        private MenuButton2D mCloseButton;

        /// <summary>
        /// Screen width divided by screen height; used to turn a normalized width into a normalized
        /// height covering the same number of pixels.
        /// </summary>
        private float mRatio;

        /// <summary>
        /// Shared text scale: Init sets it for the button labels and Draw overwrites it every frame
        /// for the credit text, so this initial value is only a default.
        /// </summary>
        private float mTextSize = 1.75f;

        /// <summary>
        /// Created once per screen and placed in sampler slot 0 only while Draw runs.
        /// </summary>
        private SamplerState mSamplerState;

        //----------------------------------------------------

        public InfoScreen()
        {
            mSamplerState = new SamplerState();

            // Important, linear filtering (Wrap or Mirror) produces nasty border artefacts
            mSamplerState.Filter = TextureFilter.Point;

            // Computed before Init because the icon and close buttons derive their heights from
            // it. Example: at 1280×720 the ratio is about 1.778, so a 0.05-wide icon gets a height
            // of about 0.0889, which is 64 pixels in both directions.
            mRatio = (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;

            Init();
        }

        private void Init()
        {
            // Must run first, because it sets mSafeRatioY, which the text size below depends on.
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);

            // A new list on every Init call, so rerunning Init replaces the previous button set
            // instead of appending to it.
            mScreenObjects = new System.Collections.Generic.List<ScreenObject2D>();

            mBackground = new Object2D(0.5f, 0.5f, 0, Game1.Instance.GUITexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0);
            // A dark grey tint at 75% alpha dims whatever lies behind the panel; tile (1,0) of the
            // 2×2 atlas selects the panel image.
            mBackground.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;
            mBackground.InitBillBoard();


            mTitle = new Object2D(0.4f, 0.1f, 0, Game1.Instance.TitleTexture);
            mTitle.Position = new Vector3(0.5f, 0.86f, 0);

            mTitle.Width = 0.25f;            
            // Keeps the title's aspect fixed: the height is 35% of the 0.25 width, about 0.0875.
            mTitle.Height = mTitle.Width * 0.35f;
            mTitle.TilesX = 1;
            mTitle.TilesY = 4;
            mTitle.ActiveTileX = 0;
            mTitle.ActiveTileY = 0;
            mTitle.InitBillBoard();

            // Button labels scale with the safe-area vertical ratio, so the text shrinks when the
            // title-safe region is smaller.
            mTextSize = 1.25f * mSafeRatioY;

            // yPos is the centre height of the first row; factor spaces the rows 2.25 button
            // heights apart.
            float yPos = 0.475f;
            float factor = 2.25f;

            float width = 0.175f;

            mBuy = new TextButton2D(width, butHeight, 0);
            mBuy.Text = LocalizedResources.Instance.GetString("Info_BuyFull");
            mBuy.Color = Color.White;
            mBuy.Size = mTextSize;
            mBuy.ActiveTileX = 0;
            mBuy.ActiveTileY = 5;
            // The left column is shifted left of centre by 1.1 button widths; with a width of
            // 0.175 that is 0.1925, putting the centres at about 0.3075 and 0.6925.
            mBuy.Position = new Vector3(0.5f - (mBuy.Width * 1.1f), yPos, 0);
            mBuy.InitBillBoard();
            // All grid and icon buttons share mButClicked, which picks the action by comparing the
            // sender with the fields.
            mBuy.Clicked += new EventHandler(mButClicked);
            mScreenObjects.Add(mBuy);


            mInviteFriend = new TextButton2D(width, butHeight, 0);
            mInviteFriend.Text = LocalizedResources.Instance.GetString("Info_InviteFriend");
            mInviteFriend.Color = Color.White;
            mInviteFriend.Size = mTextSize;
            mInviteFriend.ActiveTileX = 0;
            mInviteFriend.ActiveTileY = 5;
            // The right column mirrors the left one about the screen centre.
            mInviteFriend.Position = new Vector3(0.5f + (mInviteFriend.Width * 1.1f), yPos, 0);
            mInviteFriend.InitBillBoard();
            mInviteFriend.Clicked += new EventHandler(mButClicked);
            mScreenObjects.Add(mInviteFriend);


            // The second row sits 2.25 button heights below the first.
            yPos -= butHeight * factor;


            mReviewApp = new TextButton2D(width, butHeight, 0);
            mReviewApp.Text = LocalizedResources.Instance.GetString("Info_ReviewApp");
            mReviewApp.Color = Color.White;
            mReviewApp.Size = mTextSize;
            mReviewApp.ActiveTileX = 0;
            mReviewApp.ActiveTileY = 5;
            mReviewApp.Position = new Vector3(0.5f - (mReviewApp.Width * 1.1f), yPos, 0);
            mReviewApp.InitBillBoard();
            mReviewApp.Clicked += new EventHandler(mButClicked);
            mScreenObjects.Add(mReviewApp);


            mSubmitBug = new TextButton2D(width, butHeight, 0);
            mSubmitBug.Text = LocalizedResources.Instance.GetString("Info_SubmitBug");
            mSubmitBug.Color = Color.White;
            mSubmitBug.Size = mTextSize;
            mSubmitBug.ActiveTileX = 0;
            mSubmitBug.ActiveTileY = 5;
            mSubmitBug.Position = new Vector3(0.5f + (mSubmitBug.Width * 1.1f), yPos, 0);
            mSubmitBug.InitBillBoard();
            mSubmitBug.Clicked += new EventHandler(mButClicked);
            mScreenObjects.Add(mSubmitBug);


            // The icon row uses a fixed height rather than continuing from the grid rows.
            yPos = 0.15f;

            mAuroraAd = new MenuButton2D(0.05f, 0.05f, 0, Game1.Instance.GUITexture);
            mAuroraAd.Position = new Vector3(0.5f - (mAuroraAd.Width * 1.1f), yPos, 0);
            mAuroraAd.DiffuseColor = Color.White;
            // Height is width times mRatio, so the icon is square in pixels even though
            // coordinates are normalized.
            mAuroraAd.Height = mAuroraAd.Width * mRatio;
            mAuroraAd.TilesX = 4;
            mAuroraAd.TilesY = 4;
            mAuroraAd.ActiveTileX = 1;
            // Tiles (1,3) and (0,3) of the 4×4 atlas select the two icons.
            mAuroraAd.ActiveTileY = 3;
            mAuroraAd.InitBillBoard();
            mAuroraAd.Clicked += new EventHandler(mButClicked);
            mScreenObjects.Add(mAuroraAd);

            mMadPixAd = new MenuButton2D(0.05f, 0.05f, 0, Game1.Instance.GUITexture);
            mMadPixAd.Position = new Vector3(0.5f + (mMadPixAd.Width * 1.1f), yPos, 0);
            mMadPixAd.DiffuseColor = Color.White;
            mMadPixAd.Height = mMadPixAd.Width * mRatio;
            mMadPixAd.TilesX = 4;
            mMadPixAd.TilesY = 4;
            mMadPixAd.ActiveTileX = 0;
            mMadPixAd.ActiveTileY = 3;
            mMadPixAd.InitBillBoard();
            mMadPixAd.Clicked += new EventHandler(mButClicked);
            mScreenObjects.Add(mMadPixAd);


            yPos -= butHeight * factor;

            mCloseButton = new MenuButton2D(0.05f, 0.05f, 0, Game1.Instance.GUITexture);
            // Placed near the bottom-right corner and tinted red; it uses the 2×2 atlas tile
            // (1,0), the same tile as the background.
            mCloseButton.Position = new Vector3(0.9f, 0.05f, 0f);
            mCloseButton.DiffuseColor = Color.Red;
            mCloseButton.Height = mCloseButton.Width * mRatio;
            mCloseButton.TilesX = 2;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 1;
            mCloseButton.ActiveTileY = 0;
            mCloseButton.InitBillBoard();
            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);


            Game1.Instance.InputPlayer0.MouseButtonClicked += new EventHandler<MouseClickedEventArgs>(InputPlayer0_MouseButtonClicked);


            // Fits positions and sizes to the title-safe area once everything is built, with
            // resizing enabled.
            RepositionScreenObjectsSafe(true);

        }

        /// <summary>
        /// Title and background are outside mScreenObjects, so they get their own safe-area fit
        /// after the base call.
        /// </summary>
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            RepositionScreenObjectSafe(mTitle, true);
            RepositionScreenObjectSafe(mBackground, true);
        }

        private void InputPlayer0_MouseButtonClicked(object sender, MouseClickedEventArgs e)
        {
            if (Game1.Instance.InputPlayer0.CurrentScreen == this)
            {
            }
        }

        /// <summary>
        /// Rebuilds the whole screen by running Init again.
        /// </summary>
        private void mCloseButton_Clicked(object sender, EventArgs e)
        {
            Init();
        }


        public override void Update(float msec)
        {
            // mMSec accumulates the per-frame delta and is copied into every listed button, which
            // uses it for its own timing.
            mMSec += msec;

            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.MSec = mMSec;
            }

            // Only licenses that are neither trial nor lite reach the else branch. There the buy
            // button becomes a half-transparent thank-you label and loses its handler. This runs
            // every frame, and removing a handler that is already detached has no effect, because
            // delegate removal matches by target and method.
            if(AppLicense.IsTrial || AppLicense.IsLite)
            {
                
            }
            else
            {
                mBuy.Text = LocalizedResources.Instance.GetString("Info_Thanks");
                mBuy.Alpha = 0.5f;
                mBuy.Clicked -= new EventHandler(mButClicked);
            }
        }

        private void mButClicked(object sender, EventArgs e)
        {
            // The action is chosen by reference comparison against the fields; a sender that
            // matches none of them does nothing.
            MenuButton2D b = (MenuButton2D)sender;

            // Exceptions from the platform calls are logged by message and swallowed, so a failed
            // launch leaves the screen running.
            try
            {
                if (b == mAuroraAd)
                {
                    AppLicense.GotoApp("AURORA_APP_ID_PLACEHOLDER");
                }
                else if (b == mMadPixAd)
                {
                    AppLicense.GotoApp("MADPIX_APP_ID_PLACEHOLDER");
                }
                else if (b == mBuy)
                {
                    AppLicense.Buy();
                }
                else if (b == mReviewApp)
                {
                    AppLicense.OpenMarketplaceReview();
                }
                else if (b == mSubmitBug)
                {
                    AppLicense.SendBugReport("Discovery");
                }
                else if (b == mInviteFriend)
                {
                    AppLicense.SendEmail("Discovery");
                }
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.Log(ex.Message);
            }
        }



        public override void Draw(Microsoft.Xna.Framework.Graphics.GraphicsDevice g, Microsoft.Xna.Framework.Graphics.BasicEffect ate)
        {
            
            // backup current sampler state
            SamplerState oldState = g.SamplerStates[0];
            // Point filtering applies to everything drawn below; slot 0 gets its earlier state
            // back at the end, so other screens keep their own sampler.
            g.SamplerStates[0] = mSamplerState;

            

            mBackground.Draw(g, ate);

            mTitle.Draw(g, ate);

            // The text scale is overridden every frame for the strings below; the buttons keep the
            // Size assigned to them in Init.
            mTextSize = 2.25f * mSafeRatioY;

            float linespacing = 0.1f;
            Color col = Color.White;

            // Version line: only IsTrial produces TRIAL, so every other license state, lite
            // included, prints FULL.
            string title = AppLicense.AssemblyInfo;
            title += " - ";
            if (AppLicense.IsTrial)
            {
                title += "TRIAL";
            }
            else
                title += "FULL";

            // The version text sits just above the panel centre, at 0.5 + 0.025.
            Game1.DrawStringInternal(title, GetTitleSafePosition(new Vector3(0f, mBackground.Position.Y + linespacing * 0.25f, 0), false),
                MenuItemTextAlign.Center, mTextSize * 0.4f, Game1.Instance.MainFont, col);

            // Credit rows are anchored at height 0.35, with labels left-aligned at -0.7 and names
            // right-aligned at 0.7; each later row steps down by a multiple of linespacing.
            Vector3 posLeft = new Vector3(-0.7f, linespacing * 3.5f, 0);
            Vector3 posRight = new Vector3(0.7f, linespacing * 3.5f, 0);


            Game1.DrawStringInternal("Code & GFX", GetTitleSafePosition(new Vector3(posLeft.X, posLeft.Y, 0), false),
                MenuItemTextAlign.Left, mTextSize * 0.5f, Game1.Instance.MainFont, col);


            Game1.DrawStringInternal("Alex Doe", GetTitleSafePosition(new Vector3(posRight.X, posRight.Y, 0), false),
                MenuItemTextAlign.Right, mTextSize * 0.5f, Game1.Instance.MainFont, col);


            Game1.DrawStringInternal("Music", GetTitleSafePosition(new Vector3(posLeft.X, posLeft.Y - (linespacing * 1.5f), 0), false),
                MenuItemTextAlign.Left, mTextSize * 0.5f, Game1.Instance.MainFont, col);

            Game1.DrawStringInternal("Sam Roe", GetTitleSafePosition(new Vector3(posRight.X, posRight.Y - (linespacing * 1f), 0), false),
                MenuItemTextAlign.Right, mTextSize * 0.5f, Game1.Instance.MainFont, col);

            Game1.DrawStringInternal("Jamie Doe", GetTitleSafePosition(new Vector3(posRight.X, posRight.Y - (linespacing * 2f), 0), false),
                MenuItemTextAlign.Right, mTextSize * 0.5f, Game1.Instance.MainFont, col);





            // The footer lines sit 0.6, 0.8 and 0.9 below the credit anchor, which puts them at
            // -0.25, -0.45 and -0.55.
            Game1.DrawStringInternal("Further infos - Please visit", GetTitleSafePosition(new Vector3(0, posRight.Y - (linespacing * 6), 0), false),
                MenuItemTextAlign.Center, mTextSize * 0.65f, Game1.Instance.MainFont, col);

            Game1.DrawStringInternal("http://www.gamemaker.example", GetTitleSafePosition(new Vector3(0, posRight.Y - (linespacing * 8), 0), false),
                MenuItemTextAlign.Center, mTextSize * 0.5f, Game1.Instance.MainFont, col);

            Game1.DrawStringInternal("http://www.musicmaker.example", GetTitleSafePosition(new Vector3(0, posRight.Y - (linespacing * 9), 0), false),
                MenuItemTextAlign.Center, mTextSize * 0.5f, Game1.Instance.MainFont, col);

            // Buttons are drawn after the text so they layer on top, and ShowSelected runs last.
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw(g, ate);
            }
            ShowSelected(g, ate);

            // restore original samplerstate
            g.SamplerStates[0] = oldState;
        }

        internal override void Select()
        {
            
        }

        internal override void Back()
        {
            base.Back();
        }
    }
}
