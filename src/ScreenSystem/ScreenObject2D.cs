using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ScreenSystem
{
    //This is the base class of all 2D sprites used in the MenuScreen
    //it enables Drawing and a Position (on the screen)

    public abstract class ScreenObject2D : SollaRio.Object2D, IDisposable
    {
        #region proprietary variables/members
        /// <summary>
        /// Null until a subclass captures an input in OnPressed. MenuButton2D holds at most one at
        /// a time and clears it on release.
        /// </summary>
        protected SollaRio.InputLocation mAssignedInputLocation;
        //the four neighbour sprites
        public ScreenObject2D Top;
        public ScreenObject2D Bottom;
        public ScreenObject2D Left;
        public ScreenObject2D Right;
        protected bool mEnabled = true;

        public bool Enabled
        {
            get { return mEnabled; }
            set { mEnabled = value; }
        }
        #endregion

        #region Constructor/Dispose
        //constructor
        public ScreenObject2D(float width, float height, float depth, Texture2D texture)
            : base(width, height, depth, texture)
        {
            mEnabled = true;
            mAssignedInputLocation = null;
        }

        //Disposes anything that is still running and may not get disposed by the garbage collector
        public virtual void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// Called for each new press; each implementation decides whether the point hits it.
        /// </summary>
        public abstract bool OnPressed(SollaRio.InputLocation inputloc);      // return true if operation potentially interferes with other
                                                                              // buttons and they should not be also "pressed"
    }
}
