/*
 * Immutable event payload pairing one XNA key with a pressed flag, both set once at construction.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace SollaRio
{
    public class KeyboardEventArgs : EventArgs
    {
        public Keys Key
        {
            get { return mKey; }
        }

        public bool Pressed
        {
            get { return mPressed; }
        }

        private Keys mKey;
        private bool mPressed;

        /// <summary>
        /// Any Keys value is accepted and stored unchanged.
        /// </summary>
        public KeyboardEventArgs(Keys key, bool pressed)
        {
            mKey = key;
            mPressed = pressed;
        }
    }
}
