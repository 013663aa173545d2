/*
 * Shows a help overlay on top of the main HUD. It consists of a textured fill area, a close button
 * that calls PopCurrent on player 0's input handler and, when no gamepad is connected, groups of
 * localized help text at fixed title-safe positions. The constructor picks the close button's look
 * from the gamepad state at that moment, while Draw checks it again every frame for the text.
 * Update passes the running time to every screen object. Draw swaps in a linear sampler state and
 * restores it at the end.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Text;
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
    public class HelpScreen : BaseScreen
    {
        
        private Object2D mFillArea;
        private MenuButton2D mCloseButton;
        private float mRatio;

        private SamplerState mSamplerState;
        public HelpScreen() 
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;
            mRatio = ((float)Game1.Instance.ScreenWidth)/((float)Game1.Instance.ScreenHeight);
            mScreenObjects = new List<ScreenObject2D>();
            // The fill area shows tile (0, 1) of the help texture cut into a 256-by-2 grid. It is
            // not in mScreenObjects, so it gets no MSec updates and Draw draws it on its own.
            mFillArea = new Object2D(1.0f, 1.0f, 0.05f, Game1.Instance.HelpTexture);
            mFillArea.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mFillArea.TilesX = 256;
            mFillArea.TilesY = 2;
            mFillArea.ActiveTileX = 0;
            mFillArea.ActiveTileY = 1;
            mFillArea.InitBillBoard();
            mCloseButton = new MenuButton2D(0.51f, 0.51f, 0.1f, Game1.Instance.HelpTexture);
            mCloseButton.Position = new Vector3(0.5f, 0.5f, 0.0f);
            mCloseButton.DiffuseColor = Color.White;
            mCloseButton.TilesX = 1;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 0;
            // The close button's look is fixed here; connecting or removing a pad later does not
            // change it. With a pad it shows the second row of the help texture. Without one it is
            // a full-size, dark grey, half-transparent tile (1, 0) from the 2-by-2 GUI texture.
            if (InputSimplifier.Instance.IsGamePadConnected)
            {
                mCloseButton.ActiveTileY = 1;
            }
            else
            {
                mCloseButton.BillboardTexture = Game1.Instance.GUITexture;
                mCloseButton.Width = 1.0f;
                mCloseButton.Height = 1.0f;
                mCloseButton.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
                mCloseButton.TilesX = 2;
                mCloseButton.TilesY = 2;
                mCloseButton.ActiveTileX = 1;
                mCloseButton.ActiveTileY = 0;
                mCloseButton.Alpha = 0.5f;
            }
            mCloseButton.InitBillBoard();
            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);
            mScreenObjects.Add(mCloseButton);
            RepositionScreenObjectsSafe(true);
        }
        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.InputPlayer0.PopCurrent();
        }
        /// <summary>
        /// Each object is cast to MenuButton2D, so every entry in mScreenObjects must be one.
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
        /// The HUD is drawn first, under whatever sampler state is current, so the help lies over
        /// it. The linear sampler set next applies to the buttons, the fill area and the text.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            Game1.Instance.MainHUD.Draw(g, ate);
            SamplerState ss = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;
            foreach (MenuButton2D mb in mScreenObjects)
            {
                mb.Draw(g, ate);
            }
            // Drawn after the close button, so it covers the button where the two overlap.
            mFillArea.Draw(g, ate);
            
            
            {
                {
                    {
                        {
                            {
                                

                                float yPos;
                                float xPos;
                                float yMove;
                                float scaleup;
                                // Text appears only while no gamepad is connected, checked every
                                // frame. Each line moves down by -0.08 * 1.2 = -0.096, so the
                                // first group sits at y 0.75, 0.654 and 0.558 before
                                // GetTitleSafePosition maps it.
                                if (!SollaRio.InputSimplifier.Instance.IsGamePadConnected)
                                {
                                    yMove = -0.08f;
                                    xPos = -0.45f;
                                    yPos = 0.75f;
                                    scaleup = 1.2f;
                                    yMove *= scaleup;
                                    Color textColor = Color.White;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_Your_current_coordinates"),
                                        GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_and_level_time_CLICK_to"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_enter_portal_menu"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    // Each group starts from its own anchor: fly mode at (0.55,
                                    // 0.90), material slots at (0, -0.30) and the screenshot label
                                    // at (0.65, 0.15).
                                    yPos = 0.90f;
                                    xPos = 0.55f;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_Fly_mode_CLICK_to"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_toggle_between"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("Controls_Fly_Walk"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;

                                    yPos = -0.30f;
                                    xPos = 0.00f;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_Material_Slots"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_CLICK_to_select_material"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_HOLD_to_open_material"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("HELP_selection_screen"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;

                                    yPos = 0.15f;
                                    xPos = 0.65f;
                                    Game1.DrawStringInternal(LocalizedResources.Instance.GetString("Screenshot"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                        1, scaleup, Game1.Instance.MainFont, textColor);
                                    yPos += yMove;

                                    // On touch devices two more labels go at (-0.75, -0.35) and
                                    // (0.75, -0.35), one on each side.
                                    if (SollaRio.InputSimplifier.Instance.IsTouchSupported)
                                    {
                                        yPos = -0.35f;
                                        xPos = -0.75f;
                                        Game1.DrawStringInternal(LocalizedResources.Instance.GetString("Controls_Move"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                            1, scaleup, Game1.Instance.MainFont, textColor);
                                        yPos += yMove;
                                        yPos = -0.35f;
                                        xPos = 0.75f;
                                        Game1.DrawStringInternal(LocalizedResources.Instance.GetString("Controls_Look"), GetTitleSafePosition(new Vector3(xPos, yPos, 0), false),
                                            1, scaleup, Game1.Instance.MainFont, textColor);
                                        yPos += yMove;

                                    }

                                }
                                // Restores the sampler state saved before the buttons were drawn,
                                // whether or not the text was shown.
                                g.SamplerStates[0] = ss;
                            }
                        }
                    }
                }
            }
            
        }
    }
}
