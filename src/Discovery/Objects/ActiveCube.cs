/*
 * Counts elapsed time against a lifetime: Update adds milliseconds to mMSec, Active holds while
 * mMSec is below Lifetime, and Destroy turns true once mMSec passes it. Reset and setting Active
 * to true restart the count at zero. Init stores position, direction, lifetime and size. Draw
 * renders nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Discovery.Objects
{
    public class ActiveCube : DynamicObject
    {
        float mLifetime;

        public float Lifetime
        {
            get { return mLifetime; }
            set { mLifetime = value; }
        }

        public override bool Destroy
        {
            get { return mMSec > mLifetime; }
        }

        public override void Reset()
        {
            mMSec = 0f;
        }

        public override bool Active
        {
            get
            {
                return mMSec < mLifetime;
            }
            set
            {
                if (value)
                {
                    mMSec = 0f;
                }
                else
                {
                    // Setting Active to false jumps the count to exactly Lifetime. Active then
                    // reads false, but Destroy stays false until the next Update adds more time,
                    // because Destroy uses a strict greater-than.
                    mMSec = mLifetime;
                }
            }
        }

        float mSize = 1f;

		public ActiveCube()
		{
        }

        public void Init(Vector3 pos, Vector3 dir, float texX, float texY, float lt, float size)
        {
            mSize = size;
            mPosition = pos;
            mDirection = dir;
            mLifetime = lt;   
        }

        public override void Update(float msec)
        {
            mMSec += msec;
        }

        public override void Draw(GraphicsDevice g, AlphaTestEffect ate)
        {
        }
    }
}
