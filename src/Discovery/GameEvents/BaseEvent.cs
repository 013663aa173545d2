/*
 * Base for timed game events: Update adds elapsed time into MSec, Destroy stays false unless a
 * subclass overrides it, and Draw does nothing, so subclasses supply the real behaviour by
 * overriding these members.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery.GameEvents
{
    public class BaseEvent
    {
        protected float mMSec = 0f;
        public float MSec
        {
            get { return mMSec; }
            set { mMSec = value; }
        }
        public virtual bool Destroy
        {
            get { return false; } 
        }
        protected Vector3 mPosition;
        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public virtual void Update(float msec)
        {
            mMSec += msec;
        }

        public virtual void Draw(GraphicsDevice g, BasicEffect eff)
        {
        }
    }
}
