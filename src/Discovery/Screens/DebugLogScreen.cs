/*
 * Keeps an in-memory list of coloured text messages and draws it as an overlay screen with a close
 * button. The constructor stores itself as the static instance, so other code reaches the most
 * recently built screen through Instance and calls Log or LogError. Each entry is inserted at the
 * front, so the newest is drawn at the top. Update only advances the clock on the buttons. Draw
 * swaps in a linear sampler, draws the button, then writes a copy of the log downward until the
 * rows run off the bottom, and restores the previous sampler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SollaRio;
using ScreenSystem;
using System.Diagnostics;
using System.Reflection;

namespace Discovery.Screens
{
    /// <summary>
    /// For debugging purposes only, a log that can be displayed on the gui in the event of an in-game crash.
    /// </summary>
    public class DebugLogScreen : BaseScreen
    {
        /// <summary>
        /// Overwritten by every constructor call, so it refers to the last screen built; it stays
        /// null until one is built.
        /// </summary>
        public static DebugLogScreen mInstance;

        public static DebugLogScreen Instance
        {
            get { return mInstance; }
        }

        Object2D mFillArea;
        MenuButton2D mCloseButton;

        float mRatio;

        private SamplerState mSamplerState;

        public class DebugLogEntry
        {
            public string mMessage;
            public Color mColor;

            public DebugLogEntry(string msg, Color col)
            {
                mMessage = msg;
                mColor = col;
            }

            public DebugLogEntry(string msg)
                : this(msg, Color.White)
            {
            }
        }

        /// <summary>
        /// Index 0 always holds the newest entry because every Log method inserts at the front;
        /// nothing removes entries, so the list only grows.
        /// </summary>
        List<DebugLogEntry> mLog = new List<DebugLogEntry>();
        private float mTextSize = 1.0f;

        public DebugLogScreen()
        {
            mInstance = this;

            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);

            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mRatio = (float)Game1.Instance.ScreenWidth / Game1.Instance.ScreenHeight;

            mScreenObjects = new List<ScreenObject2D>();

            mFillArea = new Object2D(1f, 1f, 0.05f, Game1.Instance.HelpTexture);
            mFillArea.Position = new Vector3(0.5f, 0.5f, 0);
            mFillArea.TilesX = 256;
            mFillArea.TilesY = 2;
            mFillArea.ActiveTileX = 0;
            mFillArea.ActiveTileY = 1;
            mFillArea.InitBillBoard();

            mCloseButton = new MenuButton2D(0.51f, 0.51f, 0.1f, Game1.Instance.HelpTexture);
            mCloseButton.Position = new Vector3(0.5f, 0.5f, 0);
            mCloseButton.DiffuseColor = Color.White;
            mCloseButton.TilesX = 1;
            mCloseButton.TilesY = 2;
            mCloseButton.ActiveTileX = 0;
            // The texture row is chosen from whether a gamepad is connected at construction time
            // and is not re-evaluated later.
            if (InputSimplifier.Instance.IsGamePadConnected) { mCloseButton.ActiveTileY = 1; }
            else { mCloseButton.ActiveTileY = 0; }
            mCloseButton.InitBillBoard();
            mCloseButton.Clicked += new EventHandler(mCloseButton_Clicked);
            mScreenObjects.Add(mCloseButton);

            RepositionScreenObjectsSafe(true);
        }

        void mCloseButton_Clicked(object sender, EventArgs e)
        {
            // Closing only calls PopCurrent on player 0's input; the logged entries stay in mLog.
            Game1.Instance.InputPlayer0.PopCurrent();
        }

        public override void Update(float msec)
        {
            mMSec += msec;

            // foreach casts every element to MenuButton2D, so anything of another type added to
            // mScreenObjects would throw InvalidCastException here and in Draw.
            foreach (MenuButton2D curObject in mScreenObjects)
            {
                curObject.MSec = mMSec;
            }
        }

        /// <summary>
        /// Adds a new log entry in white.
        /// </summary>
        public void Log(string msg)
        {
            mLog.Insert(0, new DebugLogEntry(msg));
        }

        public void Log(string msg, Color col)
        {
            mLog.Insert(0, new DebugLogEntry(msg, col));
        }

        /// <summary>
        /// Adds a new log entry, highlighted in red, prefixed with the name of the calling method.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ex"></param>
        public void LogError(string msg, Exception ex)
        {
            StackTrace st = new StackTrace();
            StackFrame[] frames = st.GetFrames();
            // Frame 0 is LogError itself, so frame 1 is its caller and the prefix names the method
            // that reported the error.
            StackFrame ResultFrame = frames[1];
            msg = ResultFrame.GetMethod().Name + " : " + msg;
            mLog.Insert(0, new DebugLogEntry(msg, Color.Red));
        }

        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // Recomputed every frame from mSafeRatioY, so a change in the safe-area factor shows
            // on the next draw.
            mTextSize = 0.6f * mSafeRatioY;

            SamplerState old = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;

            foreach (MenuButton2D curObject in mScreenObjects)
            {
                curObject.Draw(g, ate);
            }

            Color col = new Color(0, 255, 0);

            float top = -0.95f;
            float left = -0.95f;

            const float scale = 1.5f;

            float y = top;
            {
                // The row height is the height of "H" in the main font, converted from pixels to a
                // fraction of the screen and then scaled by text size and 1.5; e.g. a 20-pixel
                // glyph on a 720-pixel screen with mTextSize 0.6 gives 20/720*0.6*1.5 = 0.025 per
                // row.
                Vector2 vec = Game1.Instance.MainFont.MeasureString("H");
                vec.X = vec.X / Game1.Instance.ScreenWidth;
                vec.Y = vec.Y / Game1.Instance.ScreenHeight;
                vec *= mTextSize * scale;
                {
                    //also unlocks this list from others trying to modify it if paused.
                    List<DebugLogEntry> templog = new List<DebugLogEntry>(mLog);

                    foreach (DebugLogEntry ent in templog) 
                    {
                        // Rows start at -0.95 and drawing stops once y passes 0.95, so at 0.025
                        // per row about 77 entries are visible; older ones remain in the list but
                        // are not drawn.
                        if (y > 0.95f) break;

                        Game1.DrawStringInternal(ent.mMessage, new Vector3(left, y * mSafeRatioY, 0), 0, mTextSize, Game1.Instance.MainFont, ent.mColor);
                        y = y + vec.Y;
                    }

                    // Restores the sampler that was active before Draw, so later screens are not
                    // left with this linear filter.
                    g.SamplerStates[0] = old;
                }
            }
        }
    }
}
