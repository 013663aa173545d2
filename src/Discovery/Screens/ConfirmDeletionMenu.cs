/*
 * Shows a confirmation prompt naming a world, with two stacked text buttons. Go Back only pops the
 * screen. Delete removes the world from app storage, resets the world menu and then pops. The
 * caller must set WorldToDelete, the key handed to storage, and WorldName, the text shown in the
 * prompt, before the screen is used. Construction lays out and connects the buttons, and Update
 * pushes the accumulated time into each button each frame.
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
    /// Asks the player to confirm the deletion of a world.
    /// </summary>
    public class ConfirmDeletionMenu : BaseScreen
    {
        #region Properties

        Object2D mBackground;
        MenuButton2D mCloseButton;

        TextButton2D mGoBack;
        TextButton2D mDeleteWorld;

        bool mGUIActive;

        /// <summary>
        /// Passed unchanged to mAppStorage.DeleteWorld when Delete is clicked; mWorldName, by
        /// contrast, is only drawn.
        /// </summary>
        string mWorldToDelete;
        public string WorldToDelete
        {
            get { return mWorldToDelete; }
            set { mWorldToDelete = value; }
        }

        string mWorldName;
        public string WorldName
        {
            get { return mWorldName; }
            set { mWorldName = value; }
        }

        float mTextSize = 1.75f;
        float xStart = 0.5f;
        float yPos = 0.6f;
        float butMulti = 2.25f;


        SamplerState mSamplerState;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor initializes the menu contents.
        /// </summary>
        public ConfirmDeletionMenu(Texture2D tex)
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);

            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mScreenObjects = new List<ScreenObject2D>();

            mBackground = new Object2D(0.4f, 0.1f, 0, Game1.Instance.TitleTexture);
            mBackground.Position = new Vector3(0.5f, 0.5f,0);
            mBackground.Width = 0.6f;
            mBackground.Height = mBackground.Width*0.35f;
            mBackground.InitBillBoard();

            mTextSize = 1.25f * mSafeRatioY; 
            float buttonWidth = 0.2f;
            yPos = 0.6f;
            butMulti = 2.25f;
            // butWidth and butHeight come from BaseScreen; xStart is stepped back by one button
            // spacing so that adding the same spacing below lands exactly on 0.5.
            xStart = 0.5f - butWidth * butMulti;

            float moveX;
            float col = xStart;

            // Each button sits one spacing of butHeight × 2.25 below the last: Go Back at 0.6 −
            // 2.25·butHeight and Delete at 0.6 − 4.5·butHeight.
            yPos = yPos - butHeight * butMulti;
            moveX = butWidth * butMulti;
            // With butMulti 2.25, col = (0.5 − 2.25·butWidth) + 2.25·butWidth = 0.5, so both
            // buttons are centred horizontally whatever butWidth is.
            col += moveX;

            // The button is sized with the local 0.2 width, while the layout above is spaced with
            // the inherited butWidth.
            mGoBack = new TextButton2D(buttonWidth, butHeight, 0);
            mGoBack.Text = LocalizedResources.Instance.GetString("GoBack");
            mGoBack.Color = Color.White;
            mGoBack.Size = mTextSize;
            mGoBack.ActiveTileX = 0;
            mGoBack.ActiveTileY = 5;
            
            mGoBack.Position = new Vector3(col, yPos, 0);
            mGoBack.InitBillBoard();
            mGoBack.Clicked += new EventHandler(mGoBack_Clicked);
            mScreenObjects.Add(mGoBack);

            yPos = yPos - butHeight * butMulti;

            mDeleteWorld = new TextButton2D(buttonWidth, butHeight, 0);
            mDeleteWorld.Text = LocalizedResources.Instance.GetString("Delete");
            mDeleteWorld.Color = Color.Red;
            mDeleteWorld.Size = mTextSize;
            mDeleteWorld.ActiveTileX = 0;
            mDeleteWorld.ActiveTileY = 5;
            mDeleteWorld.Position = new Vector3(col, yPos, 0);
            mDeleteWorld.InitBillBoard();
            mDeleteWorld.Clicked += new EventHandler(mDeleteWorld_Clicked);
            mScreenObjects.Add(mDeleteWorld);


            // Reset selects Go Back before RepositionScreenObjectsSafe moves the already placed
            // buttons into the title-safe area.
            Reset();
            RepositionScreenObjectsSafe(true);
            ConnectButtons();
        }

        void ConnectButtons()
        {
            // Each button is both the Top and the Bottom neighbour of the other, so moving up or
            // down from either always reaches the other.
            mGoBack.Bottom = mDeleteWorld;         
            mDeleteWorld.Top = mGoBack;
            mDeleteWorld.Bottom = mGoBack;
            mGoBack.Top = mDeleteWorld;

            if (InputSimplifier.Instance.IsGamePadSupported == true)
            {
                mSelectedObject = mGoBack;
            }           
        }

        void mDeleteWorld_Clicked(object sender, EventArgs e)
        {
            // The world is deleted before WorldMenu.Reset runs, so the menu is rebuilt after the
            // deletion; this screen is popped last.
            Game1.Instance.mAppStorage.DeleteWorld(mWorldToDelete);
            Game1.Instance.WorldMenu.Reset();
            Game1.Instance.InputPlayer0.PopCurrent();
        }

        void mGoBack_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.InputPlayer0.PopCurrent();
        }

        #endregion

        #region Reset

        /// <summary>
        /// Clears the animation timer and selects Go Back no matter what input is available;
        /// ConnectButtons sets the same selection again only when a gamepad is supported.
        /// </summary>
        public void Reset()
        {
            mMSec = 0;
            mSelectedObject = mGoBack;
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Advances the animation time of the buttons.
        /// </summary>
        public override void Update(float msec)
        {
            mMSec += msec;
            // The foreach casts each entry to MenuButton2D, so mScreenObjects must hold only
            // MenuButton2D instances or the loop throws InvalidCastException.
            foreach (MenuButton2D b in mScreenObjects)
            {
                b.MSec = mMSec;
            }
        }

        /// <summary>
        /// Draws the screen objects.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // use the menu's own sampler while drawing, restore the previous one afterwards
            SamplerState tstate = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;


            // RealyDelete
            Vector3 pos = GetTitleSafePosition(new Vector3(0,0.6f,0),false);
            // The question sits at title-safe y 0.6, and the world name is drawn below it at 0.3.
            Game1.DrawStringInternal(LocalizedResources.Instance.GetString("RealyDelete"), 
                pos, 1, mTextSize * 1f, Game1.Instance.MainFont, Color.White);

            // world name
            pos = GetTitleSafePosition(new Vector3(0, 0.3f, 0), false);
            // " ?" is appended to the name, which uses the large font at twice the text size,
            // scaled by MainToLargeFontRatio.
            Game1.DrawStringInternal(mWorldName + " ?", pos, 1,
                mTextSize*2f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, 
                Color.White);


            foreach (MenuButton2D b in mScreenObjects)
            {
                b.Draw(g, ate);
            }

            // Called after the buttons so the selection highlight is drawn on top of them.
            ShowSelected(g, ate);

            // Restoring the saved sampler keeps this menu's linear filter from carrying over to
            // whatever draws next.
            g.SamplerStates[0] = tstate;
        }

        #endregion



    }

}
