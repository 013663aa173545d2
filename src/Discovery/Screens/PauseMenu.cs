/*
 * Shows the pause screen: a localized title and three stacked buttons for continue, options and
 * exit to the main menu. The constructor lays them out in normalized coordinates, maps them into
 * the title-safe area and links them in a loop for gamepad navigation. Continue and the Start
 * button resume through Back, which unpauses, pops the screen and shows the game. Exit starts a
 * screen transition and, only once it reaches black, clears the world and opens the main menu.
 * Update passes the running time to the buttons, and Draw sets linear filtering around its drawing
 * and restores the previous sampler afterwards.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SollaRio;
using ScreenSystem;
using Discovery.SpecialBlocks;
using ParallelTasks;

namespace Discovery.Screens
{
    public class PauseMenu : BaseScreen
    {
        SollaRio.Object2D mBackground;
        TextButton2D mContinue;
        TextButton2D mOptions;
        TextButton2D mExitGame;
        SamplerState mSamplerState;

        float mTextSize = 1.75f;
        float xStart = 0.5f;//% Right
        float yPos = 0.6f; //% Up
        float butMulti = 2.25f;

        public PauseMenu(Texture2D tex)
        {
            // Must run first, because the text size and the final repositioning both read the safe
            // ratios it sets.
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea,
                              Game1.Instance.ScreenWidth,
                              Game1.Instance.ScreenHeight);

            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mTextSize = 1.25f * mSafeRatioY;

            float buttonWidth = 0.2f;
            float butHeight = this.butHeight;
            yPos = 0.6f;
            butMulti = 2.25f;
            // With butWidth 0.075 and butMulti 2.25, the step is 0.16875, so xStart is 0.33125.
            // Adding the same step to xPos below puts every button at X = 0.5.
            xStart = 0.5f - butWidth * butMulti;

            float xPos = xStart;

            mScreenObjects = new List<ScreenObject2D>();

            mBackground = new Object2D(0.4f, 0.1f, 0f, Game1.Instance.TitleTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0f);
            mBackground.Width = 0.6f;
            mBackground.Height = mBackground.Width * 0.35f;
            mBackground.InitBillBoard();

            // Each button sits one step of butHeight·2.25 = 0.10125 below the previous one: Y is
            // 0.49875, 0.3975 and 0.29625.
            yPos -= butHeight * butMulti;
            xPos += butWidth * butMulti;


            mContinue = new TextButton2D(buttonWidth, butHeight, 0);
            mContinue.Text = LocalizedResources.Instance.GetString("Continue");
            mContinue.Color = Color.White;
            mContinue.Size = mTextSize;
            mContinue.ActiveTileX = 0;
            mContinue.ActiveTileY = 5;
            mContinue.Position = new Vector3(xPos, yPos, 0);
            mContinue.InitBillBoard();
            mContinue.Clicked += mContinue_Clicked;
            mScreenObjects.Add(mContinue);

            yPos -= butHeight * butMulti;

            mOptions = new TextButton2D(buttonWidth, butHeight, 0);
            mOptions.Text = LocalizedResources.Instance.GetString("Options");
            mOptions.Color = Color.White;
            mOptions.Size = mTextSize;
            mOptions.ActiveTileX = 0;
            mOptions.ActiveTileY = 5;
            mOptions.Position = new Vector3(xPos, yPos, 0);
            mOptions.InitBillBoard();
            mOptions.Clicked += mOptions_Clicked;
            mScreenObjects.Add(mOptions);

            yPos -= butHeight * butMulti;

            mExitGame = new TextButton2D(buttonWidth, butHeight, 0);
            mExitGame.Text = LocalizedResources.Instance.GetString("ExitToMainMenu");
            mExitGame.Color = Color.White;
            mExitGame.Size = mTextSize;
            mExitGame.ActiveTileX = 0;
            mExitGame.ActiveTileY = 5;
            mExitGame.Position = new Vector3(xPos, yPos, 0);
            mExitGame.InitBillBoard();
            mExitGame.Clicked += mExitGame_Clicked;
            mScreenObjects.Add(mExitGame);

            Reset();

            // Runs after all buttons are in mScreenObjects, because only listed objects are mapped
            // and resized into the safe area.
            RepositionScreenObjectsSafe(true);
            ConnectButtons();
        }

        private void ConnectButtons()
        {
            // The links form a loop, so moving down from Exit wraps to Continue and moving up from
            // Continue wraps to Exit.
            mContinue.Bottom = mOptions;
            mOptions.Top = mContinue;
            mOptions.Bottom = mExitGame;
            mExitGame.Top = mOptions;
            mExitGame.Bottom = mContinue;
            mContinue.Top = mExitGame;

            if (InputSimplifier.Instance.IsGamePadSupported)
            {
                mSelectedObject = mContinue;
            }
        }

        void mExitGame_Clicked(object sender, EventArgs e)
        {
            // Removing the handler before adding it keeps a single subscription even when Exit is
            // clicked more than once.
            Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToMainMenuHandler;
            Game1.Instance.InputPlayer0.TransitionStateChanged += TransitionToMainMenuHandler;
            Game1.Instance.InputPlayer0.MakeTransition(1.0f);
        }

        void TransitionToMainMenuHandler(object sender, TransitionStateChangedEventArgs e)
        {
            // The world is torn down only when the fade reaches black. The handler then
            // unsubscribes itself so later transitions do not return to the menu again.
            if (e.NewState == TransitionState.Black)
            {
                Game1.Instance.Terrain.SetWorld(null, true, 0);
                Game1.Instance.Terrain.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;
                Game1.Instance.ShowMainMenu();
                Game1.Instance.InputPlayer0.TransitionStateChanged -= TransitionToMainMenuHandler;
            }
        }

        internal override void OnMouseButtonClicked(Buttons but, Vector3 pos)
        {
            if (but == Buttons.Start)
            {
                Back();
            }
        }

        void mContinue_Clicked(object sender, EventArgs e)
        {
            Back();
        }

        void mOptions_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.ShowOptionsMenu(false);
        }
        
        public void Reset()
        {
            mMSec = 0;
        }

        internal override void Back()
        {
            // The game is unpaused before the screen is popped and the game screen is shown.
            Game1.Instance.Paused = false;
            base.Back();
            Game1.Instance.ShowGame();
        }

        public override void Update(float msec)
        {
            mMSec += msec;

            // The foreach casts each entry to MenuButton2D, so mScreenObjects must hold only that
            // type here.
            foreach (MenuButton2D item in mScreenObjects)
            {
                item.MSec = mMSec;
            }
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            SamplerState orgState = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            Vector3 titlePos = GetTitleSafePosition(new Vector3(0, 0.5f, 0f), false);
            // The title is scaled by the safe ratios without the safe offset, and drawn at twice
            // the button text size adjusted for the large font.
            Game1.DrawStringInternal(LocalizedResources.Instance.GetString("PAUSEMENU"), titlePos, 1, mTextSize * 2f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, Color.LimeGreen);
            foreach (MenuButton2D item in mScreenObjects)
            {
                item.Draw(g, ate);
            }

            // Called after the buttons so the highlight draws on top of them.
            ShowSelected(g, ate);
            g.SamplerStates[0] = orgState;
        }
    }
}
