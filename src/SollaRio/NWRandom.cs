using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SollaRio
{
    //This is used to ensure that a network comp will be forced to use the same random since c# doesnt guarantee that setting a seed will work,
    //and in fact on hardware it does not! (since we need it to work anywhere anyhow)
    public class NWRandom
    {
        private uint m_w = 6543416;
        private uint m_z = 68567;

        public NWRandom()
        {
        }

        public NWRandom(uint seed)
        {
            SetSeed(seed);
        }

        public NWRandom(int seed)
        {
            SetSeed((uint)seed);
        }

        public void SetSeed(uint seed)
        {
            // Only m_w depends on the seed, while m_z always starts at its default.
            m_w = (uint)(6543416 + seed);
        }

        private uint GetUint()
        {
            m_z = 36969 * (m_z & 65535) + (m_z >> 16);
            m_w = 18000 * (m_w & 65535) + (m_w >> 16);
            return (m_z << 16) + m_w;
        }

        // Generate Random Number from 0.0 to 1.0          
        public double NextDouble() 
        {
            uint u = GetUint();
            // Example: (u + 1) * 2^-32, so the result lies in (0, 1] and can be exactly 1.0 when u
            // = uint.MaxValue.
            return (u + 1.0) * 2.328306435454494e-10;
        }  
        public int Next(int intRange)
        {
            double a = NextDouble();
            // Because NextDouble can return 1.0, this can return intRange itself.
            return (int)(a * intRange);
        }
        public int Next(int min, int max)
        {
            // The same applies here: the result can equal max.
            int r = max - min;
            double a = NextDouble();
            return (int)(a * r) + min;
        }
    }
}
