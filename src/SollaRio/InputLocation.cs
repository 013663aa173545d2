using Microsoft.Xna.Framework;
using System;

namespace SollaRio
{
    /// <summary>
    /// event args for the input location state changed event
    /// </summary>
    public class InputLocationStateChangedEventArgs : EventArgs
    {
        private readonly InputState mNewState;
        private readonly InputState mOldState;

        /// <summary>
        /// the new state that has been entered
        /// </summary>
        public InputState NewState { get { return mNewState; } }

        /// <summary>
        /// the state we are coming from
        /// </summary>
        public InputState OldState { get { return mOldState; } }

        /// <summary>
        /// constructor for the input location state changed event args
        /// </summary>
        public InputLocationStateChangedEventArgs(InputState newstate, InputState oldstate)
        {
            mNewState = newstate;
            mOldState = oldstate;
        }
    }

    /// <summary>
    ///  internal class for representing an input location, i.e. same as touch input location or mouse input 
    /// </summary>
    public class InputLocation
    {
        protected float mStartTime;
        protected Vector3 mStartLocation;
        protected Vector3 mLastLocation;
        protected Vector3 mLocation;
        protected InputState mInputState;

        /// <summary>
        /// fired whenever the location state changes
        /// </summary>
        public event EventHandler<InputLocationStateChangedEventArgs> InputLocationStateChanged;

        protected virtual void RaiseInputLocationStateChanged(InputLocationStateChangedEventArgs e)
        {
            if (InputLocationStateChanged != null)
                InputLocationStateChanged(this, e);
        }

        /// <summary>
        /// the time at which the input was first established, for time based gestures
        /// </summary>
        public float StartTime { get { return mStartTime; } }

        /// <summary>
        /// the initial input location
        /// </summary>
        public Vector3 StartLocation { get { return mStartLocation; } }

        /// <summary>
        /// the most recently established input location
        /// </summary>
        public Vector3 LastLocation { get { return mLastLocation; } }

        /// <summary>
        /// the current input position
        /// </summary>
        public Vector3 Location { 
            get { return mLocation; }
            set
            {
                // Each assignment moves the previous value into LastLocation, so it always holds
                // the value just before the latest one.
                mLastLocation = mLocation;
                mLocation = value;               
            }
        }

        /// <summary>
        /// wether an event listener has been attached to the input location state changed event
        /// </summary>
        public bool Attached { get { return InputLocationStateChanged!=null; } }

        /// <summary>
        /// the  current state of the input
        /// </summary>
        public InputState InputState
        {
            get { return mInputState; }
            set
            {
                // Moved raises the event again even if the state is unchanged, so every move
                // update reaches listeners. Other states fire only when they change.
                if (mInputState != value || mInputState==InputState.Moved)
                {
                    // The args are built before the field is assigned, so OldState holds the state
                    // the input is leaving.
                    var le = new InputLocationStateChangedEventArgs(value, mInputState);
                    mInputState = value;
                    RaiseInputLocationStateChanged(le);
                }
            }
        }

        /// <summary>
        /// constuctor of the abstract and internal base of all input locations.
        /// </summary>
        /// <param name="loc">the initial location in normalized view coordinates</param>
        /// <param name="time">the time of the start event</param>
        public InputLocation(Vector3 loc, float time)
        {
            // All three locations start out equal, so the first move has a zero delta from both
            // the start and the last location.
            mStartTime = time;
            mStartLocation = loc;
            mLocation  = loc;
            mLastLocation = loc;
        }
    }

    /// <summary>
    /// internal class derived from InputLocation for representing a mouse input location
    /// </summary>
    public class MouseInputLocation : InputLocation
    {
        /// <summary>
        /// constuctor of the input location of a mouse input location.
        /// </summary>
        /// <param name="loc">the initial location in normalized view coordinates</param>
        /// <param name="time">the time of the start event</param>
        public MouseInputLocation(Vector3 loc, float time):base(loc,time)
        {
        }
    }
}
