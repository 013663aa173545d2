/*
 * Emits flame particles from a light block while mFire is set. Each Update adds elapsed time to a
 * private timer and, once it reaches 0.3, spawns one Fizzle particle from the shared particle pool
 * at the block's world position.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using SollaRio;
using Discovery.Objects;

namespace Discovery 
{
    public class LightCube
    {
        public Vector3 mPos; // Relative position
        public Vector3 mChunkPos; // Chunkposition from the terrain

        public byte mBrightness;

        private float mLastParticleTime = 0f;
        public bool mFire = true;

        public LightCube(Vector3 pos, byte brightness, Vector3 chunkPos)
        {
            mPos = pos;
            mChunkPos = chunkPos;
            mBrightness = brightness;
        }

        public void Update(float msec)
        {
            if (!mFire)
            {
                return;
            }

            mLastParticleTime += msec;
            if (mLastParticleTime < 0.3f)
            {
                return;
            }

            // Resetting to zero rather than subtracting 0.3 drops any overshoot, so at most one
            // particle is spawned per Update call.
            mLastParticleTime = 0;
            Particle p = Game1.Instance.Particles.Get();
            NWRandom r = Game1.Instance.Terrain.NonDetermRand;
            // World position is chunk plus relative position, offset to the block's horizontal
            // centre and slightly above its middle.
            Vector3 position = mChunkPos + mPos + new Vector3(0.5f, 0.6f, 0.5f);

            float horizontalSpeed = 0.3f;
            // For NextDouble values between 0 and 1, the sideways speed spans -0.15 to 0.15 on X
            // and Z, and the upward speed spans 0.5 to 1.0.
            p.Init(Particle.ParticleType.Fizzle, 
                   position, 
                   new Vector3(horizontalSpeed * ((float)r.NextDouble() - 0.5f), 
                               0.5f + 0.5f * (float)r.NextDouble(), 
                               horizontalSpeed * ((float)r.NextDouble() - 0.5f)), 
                   1.0f, 
                   0.2f);
        }
    }
}
