/*
 * Immutable event payload reporting a change on one Buttons value together with a pressed flag,
 * both set once by the constructor.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace SollaRio
{
    public class MouseChangedEventArgs : EventArgs
    {
        public bool Pressed
        {
            get { return mPressed; }
        }

        private Buttons mButton;
        public Buttons Button
        {
            get { return mButton; }
        }

        private bool mPressed;

        /// <summary>
        /// Both arguments are stored exactly as passed.
        /// </summary>
        public MouseChangedEventArgs(Buttons but, bool pressed)
        {
            mButton = but;
            mPressed = pressed;
        }
    }
}
