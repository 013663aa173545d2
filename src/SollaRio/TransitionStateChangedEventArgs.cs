/*
 * Immutable event payload recording a move between two TransitionState values, both fixed at
 * construction.
 */
using System;

namespace SollaRio
{
    public class TransitionStateChangedEventArgs : EventArgs
    { 
        private TransitionState mNewState;
        public TransitionState NewState
        {
            get { return mNewState; }
        }

        private TransitionState mOldState;
        public TransitionState OldState
        {
            get { return mOldState; }
        }

        /// <summary>
        /// Parameter order is new state first, then old; swapping them silently reverses the
        /// reported transition.
        /// </summary>
        public TransitionStateChangedEventArgs(TransitionState newstate, TransitionState oldstate)
        {
            mNewState = newstate;
            mOldState = oldstate;
        }
    }
}
