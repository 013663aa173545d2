/*
 * Turns a single tracked pointer into click, hold and drag events for a textured 2D button.
 * OnPressed claims an input location that lands inside the button and subscribes to that
 * location's state changes. The handler raises Holding or StartDragging at most once per press
 * when those are supported. On release it raises Clicked if the pointer is still inside and no
 * hold happened, raises EndDragging if a drag was running, and frees the location for the next
 * press. Draw dims a disabled button and, while dragging, draws a second copy under the pointer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace ScreenSystem
{
    public class MenuButton2D : ScreenObject2D
    {
        private Boolean mPressedInside;
        private bool mFeedBack = true;
        private bool mSupportsDrag = false;
        private bool mSupportsHolding = false;
        /// <summary>
        /// Set by the Raise methods and reset on release; protected so subclasses can read them.
        /// </summary>
        protected bool mDragging = false;
        protected bool mHolding = false;

        public bool FeedBack
        {
            get { return mFeedBack; }
            set { mFeedBack = value; }
        }

        public bool SupportsDrag
        {
            get { return mSupportsDrag; }
            set { mSupportsDrag = value; }
        }

        public bool SupportsHolding
        {
            get { return mSupportsHolding; }
            set { mSupportsHolding = value; }
        }

        public bool IsDragging
        {
            get { return mDragging; }
        }

        public bool IsHolding
        {
            get { return mHolding; }
        }

        public MenuButton2D(float width, float height, float depth, Texture2D texture)
            : base(width, height, depth, texture)
        {
        }

        #region EMClicked
        /// <summary>
        /// Clicked is always raised here with null arguments.
        /// </summary>
        protected virtual void RaiseClicked(EventArgs e)
        {
            if (Clicked != null)
                Clicked(this, e);
        }
        public event EventHandler Clicked;
        #endregion
        #region EMHolded
        /// <summary>
        /// The flag is set before subscribers run, so a press that became a hold raises no Clicked
        /// when it is released.
        /// </summary>
        protected virtual void RaiseHolding(EventArgs e)
        {
            mHolding = true;
            if (Holding != null)
                Holding(this, e);
        }
        public event EventHandler Holding;
        #endregion
        #region EMDraggedStart
        /// <summary>
        /// The flag is set first, so further Moved events during the same press do not start the
        /// drag again.
        /// </summary>
        protected virtual void RaiseStartDragging(EventArgs<Vector3> e)
        {
            mDragging = true;
            if (StartDragging != null)
                StartDragging(this, e);
        }
        public event EventHandler<EventArgs<Vector3>> StartDragging;
        #endregion
        #region EMDraggedEnd
        protected virtual void RaiseEndDragging(EventArgs<Vector3> e)
        {
            mDragging = false;
            if (EndDragging != null)
                EndDragging(this, e);
        }
        public event EventHandler<EventArgs<Vector3>> EndDragging;
        #endregion

        #region overriden methods
        //Disposes anything that is still running and may not get disposed by the garbage collector
        #region Dispose
        public override void Dispose()
        {
        }
        #endregion
        #region InputGestureUp
        /// <summary>
        /// Returns true only when this button claims the press, which tells other buttons not to
        /// respond. A second pointer arriving while one is already assigned is refused.
        /// </summary>
        public override bool OnPressed(InputLocation inputloc)
        {
            if (!mEnabled)
                return false;

            bool inside = ContainsPoint((inputloc.Location));
            if (inside && mAssignedInputLocation == null)
            {
                mAssignedInputLocation = inputloc;
                mAssignedInputLocation.InputLocationStateChanged += mAssignedInputLocation_InputLocationStateChanged;
                mPressedInside = true;
                return true;
            }

            // Any unclaimed press clears mPressedInside, even if an earlier press is still being
            // tracked.
            mPressedInside = false;
            return false;
        }

        protected void mAssignedInputLocation_InputLocationStateChanged(object sender, InputLocationStateChangedEventArgs e)
        {
            if (e.NewState == InputState.Released)
            {
                // Unsubscribes before anything else, so later state changes of this location no
                // longer reach the handler.
                mAssignedInputLocation.InputLocationStateChanged -= mAssignedInputLocation_InputLocationStateChanged;
                // Clicked fires before EndDragging, so a drag released over the button also raises
                // Clicked unless a hold occurred.
                if (ContainsPoint((mAssignedInputLocation.Location)) && !mHolding)
                {
                    RaiseClicked(null);
                }
                if (mDragging)
                {
                    RaiseEndDragging(new EventArgs<Vector3>(mAssignedInputLocation.Location));
                }
                mAssignedInputLocation = null;
                mHolding = false;
                mDragging = false;
            }

            // A drag starts once the pointer is more than 0.05 from where it started. A move of
            // 0.04 does not start one; a move of 0.06 does.
            if (mSupportsDrag && !mDragging && e.NewState == InputState.Moved)
            {
                const float DistanceTriggerThreshold = 0.05f;
                if ((mAssignedInputLocation.Location - mAssignedInputLocation.StartLocation).Length() > DistanceTriggerThreshold)
                {
                    RaiseStartDragging(new EventArgs<Vector3>(mAssignedInputLocation.Location));
                }
            }

            // Raised at most once per press, because RaiseHolding sets mHolding and only a release
            // clears it.
            if (mSupportsHolding && !mHolding && e.NewState == InputState.Holding)
            {
                RaiseHolding(null);
            }
        }

        private void InputSimplifier_Holding(object sender, EventArgs e)
        {
            if (mPressedInside && mEnabled)
            {
                RaiseHolding(e);
            }
        }
        #endregion
        #region Draw
        /// <summary>
        /// Alpha is halved only for the duration of this draw and restored at the end. For example,
        /// a stored Alpha of 0.8 draws at 0.4 while disabled and stays 0.8 afterwards.
        /// </summary>
        public override void Draw(GraphicsDevice g, BasicEffect eff)
        {
            if (!mVisible)
                return;
            float temp = Alpha;

            if (!mEnabled)
                Alpha = 0.5f * temp;
            else
                Alpha = temp;

            base.Draw(g, eff);

            // The copy under the pointer reuses the same quad and the texture that base.Draw left
            // on the effect, and is drawn at alpha 0.7.
            if (mDragging)
            {
                Vector3 pos = mAssignedInputLocation.Location;
                Matrix crossWorld = eff.World;
                eff.World = Matrix.CreateTranslation(pos.X, pos.Y, pos.Z);
                eff.Alpha = 0.7f;
                eff.CurrentTechnique.Passes[0].Apply();
                g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVPC, 0, 2);
                eff.Alpha = 1.0f;
            }

            Alpha = temp;
        }
        #endregion
        #endregion
    }
}
