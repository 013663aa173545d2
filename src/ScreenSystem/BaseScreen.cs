/*
 * Base for menu screens, holding their screen objects, elapsed time and the object selected for
 * gamepad navigation. RecalcTileSafeFactors derives scale and offset values from the title-safe
 * rectangle, and the reposition methods apply them to normalized object positions and sizes.
 * Directional moves follow the Top, Bottom, Left and Right links of the selected object, and
 * Select fakes a press at its centre. Back removes the screen from the InputSimplifier stack;
 * derived screens supply Update and Draw.
 */
using System;
using System.Collections.Generic;
using SollaRio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Discovery.Screens;
using ParallelTasks;
using Microsoft.Xna.Framework.Input;

namespace ScreenSystem
{
    public abstract class BaseScreen
    {
        protected List<ScreenObject2D> mScreenObjects;
        protected float mMSec;
        protected ScreenObject2D mSelectedObject;

        protected float mSafeRatioX = 1;
        protected float mSafeRatioY = 1;
        protected float mSafeOffsetX = 0;
        protected float mSafeOffsetY = 0;

        protected float butWidth = 0.075f;
        protected float butHeight = 0.045f;

        public BaseScreen()
        {
            mScreenObjects = new List<ScreenObject2D>();
            mSelectedObject = null;
        }

        internal bool IsCurrentScreen
        {
            get
            {
                return InputSimplifier.Instance.CurrentScreen == this;
            }
        }

        public virtual bool OnPressed(InputLocation il)
        {
            bool ret = false;
            // Every object receives the input, with no early exit; the result is true if any of
            // them handled it.
            foreach (ScreenObject2D screenObject in mScreenObjects)
            {
                if (screenObject.OnPressed(il))
                    ret = true;
            }
            return ret;
        }

        protected virtual void ShowSelected(GraphicsDevice g, BasicEffect ate)
        {
            if (mSelectedObject == null)
                return;
            if (!InputSimplifier.Instance.IsGamePadConnected)
                return;

            float oldAlpha = mSelectedObject.Alpha;
            // Alpha pulses between 0.5 and 1.0. The selected object is drawn a second time with
            // additive blending, then its alpha, fade flag and the device blend state are
            // restored.
            float newAlpha = ((float)Math.Sin(mMSec * 3) * 0.25f + 0.75f);
            mSelectedObject.Alpha = newAlpha;
            bool oldFade = mSelectedObject.EnableFade;
            mSelectedObject.EnableFade = false;
            BlendState old = g.BlendState;
            g.BlendState = BlendState.Additive;
            mSelectedObject.Draw(g, ate);
            mSelectedObject.Alpha = oldAlpha;
            g.BlendState = old;
            mSelectedObject.EnableFade = oldFade;
        }

        internal virtual void RecalcTileSafeFactors(Rectangle targetRect, int origWidth, int origHeight)
        {
            // Normalized scale and centring offset of the safe rectangle. For a width of 1280 with
            // a safe width of 1152, the ratio is 0.9 and the offset is (128·0.5)/1280 = 0.05.
            mSafeRatioX = (float)targetRect.Width / (float)origWidth;
            mSafeRatioY = (float)targetRect.Height / (float)origHeight;

            mSafeOffsetX = ((origWidth - targetRect.Width) * 0.5f) / (float)origWidth;
            mSafeOffsetY = ((origHeight - targetRect.Height) * 0.5f) / (float)origHeight;
        }

        internal virtual void RepositionScreenObjectsSafe(bool resize = true)
        {
            RepositionObjectsSafe(mScreenObjects, resize);
        }

        internal virtual void RepositionObjectsSafe(List<ScreenObject2D> objects, bool resize)
        {
            foreach (ScreenObject2D item in objects)
            {
                RepositionScreenObjectSafe(item, resize);
            }
        }

        protected Vector3 GetTitleSafePosition(Vector3 normPos, bool addOffset)
        {
            // With the values above, X = 0.5 becomes 0.45, and 0.5 again once the offset is added;
            // Z passes through unchanged.
            Vector3 retPos = new Vector3(normPos.X * mSafeRatioX,
                                    normPos.Y * mSafeRatioY, normPos.Z);

            if (addOffset)
                retPos += new Vector3(mSafeOffsetX, mSafeOffsetY, 0);

            return retPos;
        }

        /// <summary>
        /// Each call maps the current position and size again, so an object must be repositioned
        /// only once.
        /// </summary>
        protected void RepositionScreenObjectSafe(Object2D but, bool resize)
        {
            Vector3 pos = but.Position;
            but.Position = GetTitleSafePosition(pos, true);
            if (resize)
            {
                but.Width *= mSafeRatioX;
                but.Height *= mSafeRatioY;
                but.InitBillBoard();
            }
        }

        internal virtual void GoUp(bool digital)
        {
            // When the linked object is disabled, the method recurses and keeps following the same
            // link until it reaches an enabled object or an object with no link.
            if (mSelectedObject == null ||
                mSelectedObject.Top == null)
                return;

            mSelectedObject = mSelectedObject.Top;
            if (!mSelectedObject.Enabled)
                GoUp(digital);
        }

        internal virtual void GoDown(bool digital)
        {
            if (mSelectedObject == null ||
                mSelectedObject.Bottom == null)
                return;

            mSelectedObject = mSelectedObject.Bottom;
            if (!mSelectedObject.Enabled)
                GoDown(digital);
        }

        internal virtual void GoLeft(bool digital)
        {
            if (mSelectedObject == null ||
                mSelectedObject.Left == null)
                return;

            mSelectedObject = mSelectedObject.Left;
            if (!mSelectedObject.Enabled)
                GoLeft(digital);
        }

        internal virtual void GoRight(bool digital)
        {
            if (mSelectedObject == null ||
                mSelectedObject.Right == null)
                return;
            mSelectedObject = mSelectedObject.Right;
            if (!mSelectedObject.Enabled)
                GoRight(digital);
        }

        internal virtual void Select()
        {
            if (mSelectedObject == null)
                return;

            // The press is placed at the centre of the selected object so the object's own hit
            // test accepts it.
            InputLocation loc = new InputLocation(mSelectedObject.Position
                + new Vector3(mSelectedObject.Width * 0.5f, mSelectedObject.Height * 0.5f, 0), 0f);

            loc.InputState = InputState.Pressed;
            mSelectedObject.OnPressed(loc);
            loc.InputState = InputState.Released;
        }

        internal virtual void OnKeyChanged(Keys key, bool pressed)
        {

        }

        internal virtual void OnMouseButtonClicked(Buttons but, Vector3 pos) 
        {
            
        }

        internal virtual void Back()
        {
            // Removes whichever screen is current on the InputSimplifier stack.
            InputSimplifier.Instance.PopCurrent();
        }

        public abstract void Update(float msec);
        public abstract void Draw(GraphicsDevice g, BasicEffect ate);
    }
}
