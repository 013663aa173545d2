/*
 * Shows a modal dialog with a caption, multi-line body text and an OK button, optionally with a
 * Cancel button beside it. Show places the dialog on player 0's input stack. Either button pops it
 * off again and then raises Closed with true for OK or false for Cancel. Setting Text splits it
 * into the lines that Draw renders, spread evenly above and below a central height.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using SollaRio;
using ScreenSystem;

namespace Discovery.Screens
{
    public class MessageBoxScreen : ScreenSystem.BaseScreen
    {
        public event EventHandler<SollaRio.EventArgs<bool>> Closed;
        protected virtual void RaiseClosed(SollaRio.EventArgs<bool> e)
        {
            if (Closed!= null)
                Closed(this, e);
        }

        Object2D mBackground;
        float mRatio;
        TextButton2D mOKButton;
        TextButton2D mCancelButton;
        SamplerState mSamplerState;

        float mButtonSize = 0.04f;
        public string Caption { get { return mCaption; } set { mCaption = value; } }
        string mCaption = "";
        List<string> mBody = new List<string>();
        public bool ShowCancel { get { return mShowCancel; } set { mShowCancel = value; } }
        bool mShowCancel = false;
        /// <summary>
        /// Splits on '\n' only, so text with no newline gives one line and an empty string gives a
        /// single empty line.
        /// </summary>
        public string Text { get { return mText; } set { mText = value;
        string[] split = mText.Split("\n".ToCharArray());
        mBody.Clear();
        foreach (string line in split)
        {
            mBody.Add(line);
        }
        } }
        string mText = "";
        float mTextSize = 1.25f;
        Color mFontColor = Color.White;

        public MessageBoxScreen(Texture2D tex)
        {
            RecalcTileSafeFactors(Game1.Instance.TitleSafeArea, Game1.Instance.ScreenWidth, Game1.Instance.ScreenHeight);
            // Text size scales with the vertical safe-area ratio computed on the line above, so
            // these two calls must stay in this order.
            mTextSize = 1.25f * mSafeRatioY;

            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mRatio =  (float)Game1.Instance.ScreenWidth / (float)Game1.Instance.ScreenHeight;
            mScreenObjects = new List<ScreenObject2D>();
            mBackground = new Object2D(0.5f, 0.5f, 0f, tex);
            mBackground.Position = new Vector3(0.5f, 0.5f, 0f);
            mBackground.DiffuseColor = new Color(0.25f, 0.25f, 0.25f);
            mBackground.TilesX = 2;
            mBackground.TilesY = 2;
            mBackground.ActiveTileX = 1;
            mBackground.ActiveTileY = 0;
            mBackground.Alpha = 0.75f;
            mBackground.InitBillBoard();

            mOKButton = new TextButton2D(butWidth, butHeight, 0f);
            mOKButton.Position = new Vector3(0.5f, 0.2f, 0f);
            mOKButton.Text = "OK";
            mOKButton.Size = mTextSize;
            mOKButton.Color = Color.White;
            mOKButton.ActiveTileX = 0;
            mOKButton.ActiveTileY = 5;
            mOKButton.InitBillBoard();
            mOKButton.Clicked += new EventHandler(mOKButton_Clicked);
            this.mScreenObjects.Add(mOKButton);

            mCancelButton = new TextButton2D(butWidth, butHeight, 0f);
            mCancelButton.Position = new Vector3(0.5f, 0.2f, 0f);
            mCancelButton.Text = "Cancel";
            mCancelButton.Size = mTextSize;
            mCancelButton.Color = Color.White;
            mCancelButton.ActiveTileX = 0;
            mCancelButton.ActiveTileY = 5;
            mCancelButton.InitBillBoard();
            mCancelButton.Clicked += new EventHandler(mCancelButton_Clicked);
            this.mScreenObjects.Add(mCancelButton);


            // The background is not in mScreenObjects, so the override below positions it
            // separately after the base call has handled the list.
            RepositionScreenObjectsSafe(true);//resize
        }
        internal override void RepositionScreenObjectsSafe(bool resize)
        {
            base.RepositionScreenObjectsSafe(resize);
            this.RepositionScreenObjectSafe(mBackground, true);
        }

        void mOKButton_Clicked(object sender, EventArgs e)
        {
            // The screen is popped from the input stack before Closed is raised, so a handler that
            // shows another screen pushes it onto a stack that no longer holds this one.
            Game1.Instance.InputPlayer0.PopCurrent();
            RaiseClosed(new SollaRio.EventArgs<bool>(true));
        }
        void mCancelButton_Clicked(object sender, EventArgs e)
        {
            Game1.Instance.InputPlayer0.PopCurrent();
            RaiseClosed(new SollaRio.EventArgs<bool>(false));
        }

        public void Show()
        {
            Show(false);
        }
        public void Show(bool showCancel)
        {
            mShowCancel = showCancel;
            if (mShowCancel)
            {
                mOKButton.Position = new Vector3(0.3f, 0.2f, 0f);
                mCancelButton.Position = new Vector3(0.7f, 0.2f, 0f);
                // Removing before adding keeps exactly one Cancel handler attached even when
                // Show(true) is called repeatedly; removing a handler that is not attached does
                // nothing.
                mCancelButton.Clicked -= new EventHandler(mCancelButton_Clicked);
                mCancelButton.Clicked += new EventHandler(mCancelButton_Clicked);
            }
            else
            {
                mOKButton.Position = new Vector3(0.5f, 0.2f, 0f);
                // Detaching the handler means clicks on the Cancel button no longer raise Closed
                // while it is hidden.
                mCancelButton.Clicked -= new EventHandler(mCancelButton_Clicked);
            }
            mCancelButton.Visible = mShowCancel;
            // Pushing makes this screen the current input target until one of the buttons pops it.
            Game1.Instance.InputPlayer0.PushScreen(this);
        }

        public override void Update(float msec)
        {
        }
        public override void Draw(GraphicsDevice g, BasicEffect ate)
        {
            // Linear filtering is set on sampler 0 for this dialog, and the previous state is put
            // back once the body text has been drawn.
            SamplerState old = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;
            mBackground.Draw(g, ate);
            foreach (MenuButton2D menuButton in mScreenObjects)
            {
                menuButton.Draw(g, ate);
            }
            // The caption sits above the body, at 0.63 scaled by the safe ratio, and uses 1.75
            // times the base text size in the large font.
            Discovery.Game1.DrawStringInternal(mCaption, new Vector3(0f, 0.63f * mSafeRatioY, 0), 1,
                mTextSize * 1.75f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, mFontColor);

            {
                float currHeight = 0f;
                float deltaHeight = 0.15f;

                {
                    // The first line starts half the block's height above zero so the lines are
                    // spread evenly around it. With three lines they land at 0.15, 0 and -0.15,
                    // each multiplied by mSafeRatioY.
                    currHeight += deltaHeight * 0.5f * (mBody.Count - 1);
                    foreach (string line in mBody)
                    {
                        Discovery.Game1.DrawStringInternal(line, new Vector3(0f, currHeight * mSafeRatioY, 0), 1,
                            mTextSize * 1.25f * Game1.Instance.MainToLargeFontRatio, Game1.Instance.LargeFont, mFontColor);
                        currHeight -= deltaHeight;

                    }
                    g.SamplerStates[0] = old;
                }
            }
        }

    }
}
