/*
 * Base for per-frame world objects used as cached instances: it holds an elapsed time, a position
 * and a direction, and supplies do-nothing defaults for subclasses to override. By default an
 * object never asks to be destroyed, always reports active and ignores writes to Active, while
 * Reset, Update and Draw do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SollaRio;

namespace Discovery
{
    public class DynamicObject 
        : ICachedInstance
    {
        protected float mMSec;
        public float MSec { get { return mMSec; } set { mMSec = value; } }

        protected Vector3 mPosition;
        public Vector3 Position { get { return mPosition; } set { mPosition = value; } }
       
        protected Vector3 mDirection;
        public Vector3 Direction { get { return mDirection; } set { mDirection = value; } }

        public virtual bool Destroy 
        {
            get { return false; }
        }

        public virtual bool Active 
        {
            get
            {
                return true;
            }

            set
            {

            }
        }

        public virtual void Reset()
        { }


        public virtual void Update(float msec)
        {

        }

        public virtual void Draw(GraphicsDevice g, AlphaTestEffect ate)
        { }

    }
}
