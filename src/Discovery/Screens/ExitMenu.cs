/*
 * Shows an exit confirmation screen with a title and two text buttons. One button calls PopCurrent
 * on player 0's input handler; the other exits the game. The constructor lays the buttons out,
 * adjusts them for the title-safe area and links them for up/down navigation. Update feeds the
 * running time to each button, and Draw renders them under a linear sampler state that it swaps
 * out again afterwards.
 */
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
#endregion

namespace Discovery.Screens
{
    public class ExitMenu : BaseScreen
    {
        private Object2D mBackground;
        private MenuButton2D mCloseButton;
        private bool mGUIActive;

        TextButton2D mContinue;
        TextButton2D mExitGame;
        float xStart = 0.50f;
        float yPos = 0.6f;
        float butMulti = 2.25f;
        float mTextSize = 1.75f;

        SamplerState mSamplerState;
        public ExitMenu(Texture2D tex)
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;
            // Text size follows mSafeRatioY, which is read after RecalcTileSafeFactors has run
            // above.
            mTextSize = 1.25f * mSafeRatioY;
            
            float butWidth2 = butWidth * 2.0f;
            yPos = 0.6f;
            butMulti = 2.25f;
            // xStart moves left by butWidth*2.25 and xPos adds the same amount back below, so both
            // buttons sit at x = 0.5. Each button sits butHeight*2.25 below the previous one,
            // starting one step below 0.6.
            xStart = 0.5f - (butWidth * butMulti);
            float xPos = xStart;

            mScreenObjects = new List<ScreenObject2D>();
            mBackground = new Object2D(0.4f, 0.1f, 0.0f, Game1.Instance.TitleTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mBackground.Width = 0.6f;
            mBackground.Height = mBackground.Width * 0.35f;
            mBackground.InitBillBoard();

            yPos -= (butHeight * butMulti);
            xPos += (butWidth * butMulti);
            mContinue = new TextButton2D(butWidth2, butHeight, 0);
            mContinue.Text = "Go Back";
            mContinue.Color = Color.White;
            mContinue.Size = mTextSize;
            mContinue.ActiveTileX = 0;
            mContinue.ActiveTileY = 5;
            mContinue.Position = new Vector3(xPos, yPos, 0.0f);
            mContinue.InitBillBoard();
            mContinue.Clicked += new EventHandler(mContinue_Clicked);
            mScreenObjects.Add(mContinue);
            yPos -= (butHeight * butMulti);
            mExitGame = new TextButton2D(butWidth2, butHeight, 0);
            mExitGame.Text = "Exit Game";
            mExitGame.Color = Color.White;
            mExitGame.Size = mTextSize;
            mExitGame.ActiveTileX = 0;
            mExitGame.ActiveTileY = 5;
            mExitGame.Position = new Vector3(xPos, yPos, 0.0f);
            mExitGame.InitBillBoard();
            mExitGame.Clicked += new EventHandler(mExitGame_Clicked);
            mScreenObjects.Add(mExitGame);
            // ConnectButtons comes after both buttons exist, because it links them to each other.
            Reset();
            RepositionScreenObjectsSafe(true);
            ConnectButtons();
        }

        /// <summary>
        /// With two buttons, moving up or down from either one leads to the other, so navigation
        /// wraps around. When a gamepad is supported, the first button starts selected.
        /// </summary>
        private void ConnectButtons()
        {
            mContinue.Bottom = mExitGame;

            mExitGame.Top = mContinue;
            mExitGame.Bottom = mContinue;
            mContinue.Top = mExitGame;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mContinue;
            }
        }

        void mExitGame_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.Exit();
        }

        void mContinue_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.InputPlayer0.PopCurrent();
        }

        public void Reset()
        {
            mMSec = 0.0f;
        }
        /// <summary>
        /// Each object is cast to MenuButton2D, so every entry in mScreenObjects must be one. Each
        /// button reads the shared elapsed time through MSec.
        /// </summary>
        public override void Update(float msec)
        {
            mMSec += msec;
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.MSec = mMSec;
            }

        }
        /// <summary>
        /// Swaps in the linear sampler for slot 0 and restores the previous one at the end, so
        /// later drawing keeps its own filtering. The title uses the large font at twice the button
        /// text size, scaled by MainToLargeFontRatio.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            SamplerState ss = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;
            {
                Game1.DrawStringInternal("Exit Game?", GetTitleSafePosition(new Vector3(0.0f, 0.5f, 0.0f), false),
                    1, mTextSize * 2.0f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, Color.LimeGreen);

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
