/*
 * Immutable event payload for a click, pairing a Buttons value with a three-component position,
 * both fixed by the constructor.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SollaRio
{
    public class MouseClickedEventArgs : EventArgs
    {
        public Buttons Button
        {
            get { return mButton; }
        }

        public Vector3 MousePos
        {
            get { return mMousePos; }
        }
        
        private Buttons mButton;
        private Vector3 mMousePos;

        /// <summary>
        /// The Vector3 is stored as passed, so the caller decides its coordinate space.
        /// </summary>
        public MouseClickedEventArgs(Buttons but, Vector3 mousePos)
        {
            mButton = but;
            mMousePos = mousePos;
        }
    }
}
