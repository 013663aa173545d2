using System;
using System.Linq;
using SollaRio;

namespace Discovery
{
    public class Perlin
    {
        private byte[] mPermutationTable;
        private float[] mGradientX;
        private float[] mGradientY;
        private float[] mGradientZ;

        private int mSize = 256;
        /// <summary>
        /// Wrapping with &amp; mMask needs mSize to be a power of two and mMask to equal mSize - 1.
        /// It also maps negative lattice coordinates into range (-1 &amp; 255 = 255), so the noise
        /// repeats every 256 units on each axis.
        /// </summary>
        private int mMask = 255;

        /// <summary>
        /// The tables start all zero, so until Initialize runs every Noise call returns 0.
        /// </summary>
        public Perlin()
        {
            mPermutationTable = new byte[mSize];
            mGradientX = new float[mSize];
            mGradientY = new float[mSize];
            mGradientZ = new float[mSize];
        }

        /// <summary>
        /// Rebuilds every table from nSeed, so calling it again replaces the previous noise
        /// completely.
        /// </summary>
        public void Initialize(int nSeed)
        {
            int i, j, k;

            // Setup up the pseudorandom number generator with the seed
            NWRandom random = new NWRandom(nSeed);

            // Fill the permutation table with ordered values
            for (i = 0; i < mSize; i++)
            {
                mPermutationTable[i] = (byte)i;
            }

            // Scramble those values
            for (i = 0; i < mSize; i++)
            {
                // Pick a random index into the table
                j = random.Next(int.MaxValue) & mMask;

                // Swap those indices
                k = mPermutationTable[i];
                mPermutationTable[i] = mPermutationTable[j];
                mPermutationTable[j] = (byte)k;
            }

            // Create the gradient lookup table
            for (i = 0; i < mSize; i++)
            {
                // Dividing by 0x3FFFFFFF, about half of int.MaxValue, and subtracting 1 maps 0 to
                // -1, 0x3FFFFFFF to 0 and int.MaxValue to about 1. This gives components in
                // roughly [-1, 1].
                mGradientX[i] = ((float)random.Next(int.MaxValue) / (float)0x3FFFFFFF) - 1;
                mGradientY[i] = ((float)random.Next(int.MaxValue) / (float)0x3FFFFFFF) - 1;
                mGradientZ[i] = ((float)random.Next(int.MaxValue) / (float)0x3FFFFFFF) - 1;
            }
        }

        /// <summary>
        /// One-dimensional noise indexes the gradients directly by lattice cell, without the
        /// permutation table. At integer x the offset is 0, so the result there is 0.
        /// </summary>
        public float Noise1(float x)
        {
            // Determine the corners
            int xi0 = (int)Math.Floor(x);
            int xi1 = xi0 + 1;

            // Calculate offsets
            float xf0 = (x - xi0);
            float xf1 = xf0 - 1;

            // Wrap indices
            xi0 &= mMask;
            xi1 &= mMask;

            #region Cosine
            // The gradient function calculates the dot product between the
            // pseudorandom gradient and the offset from the input
            // coordinate to the lattice point.
            float g0 = this.mGradientX[xi0] * xf0;
            float g1 = this.mGradientX[xi1] * xf1;

            // Compute the fade (3 * x^2 - 2 * x^3)
            float xfComp = 3 - 2 * xf0;
            // Smoothstep weight: u is 0.15625 at xf0 = 0.25 and 0.5 at xf0 = 0.5. The next line
            // then blends linearly from g0 toward g1 by u.
            float u = xfComp * xf0 * xf0;

            // Interpolate the weights
            float retVal = g0 - u * (g0 - g1);
            #endregion

            return retVal;
        }

        public float Noise2(float x, float y)
        {
            // Determine the corners
            int xi0 = (int)Math.Floor(x);
            int xi1 = xi0 + 1;
            int yi0 = (int)Math.Floor(y);
            int yi1 = yi0 + 1;

            // Calculate offsets
            float xf0 = (x - xi0);
            float xf1 = xf0 - 1;
            float yf0 = (y - yi0);
            float yf1 = yf0 - 1;

            // Wrap indices
            xi0 &= mMask;
            xi1 &= mMask;
            yi0 &= mMask;
            yi1 &= mMask;

            // Lookup gradient indices
            int A = this.mPermutationTable[(yi0 + (this.mPermutationTable[xi0])) & mMask];
            int B = this.mPermutationTable[(yi0 + (this.mPermutationTable[xi1])) & mMask];
            int AA = this.mPermutationTable[(yi1 + (this.mPermutationTable[xi0])) & mMask];
            int BA = this.mPermutationTable[(yi1 + (this.mPermutationTable[xi1])) & mMask];

            #region Cosine
            // The gradient function calculates the dot product between the
            // pseudorandom gradient vector and the vector from the input
            // coordinate to the lattice corner.

            float g00 = (this.mGradientX[A] * xf0) + (this.mGradientY[A] * yf0);
            float g10 = (this.mGradientX[B] * xf1) + (this.mGradientY[B] * yf0);
            float g01 = (this.mGradientX[AA] * xf0) + (this.mGradientY[AA] * yf1);
            float g11 = (this.mGradientX[BA] * xf1) + (this.mGradientY[BA] * yf1);

            // Compute the X fade (3 * x^2 - 2 * x^3)
            float xfComp = 3 - 2 * xf0;
            float xfComp2 = 3 - 2 * yf0;
            float u = xfComp * xf0 * xf0;
            float v = xfComp2 * yf0 * yf0;

            // Compute the interpolation of the noise values
            float retVal0 = g00 - u * (g00 - g10);
            float retVal1 = g01 - u * (g01 - g11);
            float retVal2 = retVal0 - v * (retVal0 - retVal1);
            #endregion

            return retVal2;
        }

        public float Noise3(float x, float y, float z)
        {
            // Determine the corners
            int xi0 = (int)Math.Floor(x);
            int xi1 = xi0 + 1;
            int yi0 = (int)Math.Floor(y);
            int yi1 = yi0 + 1;
            int zi0 = (int)Math.Floor(z);
            int zi1 = zi0 + 1;

            // Calculate offsets
            float xf0 = (x - xi0);
            float xf1 = xf0 - 1;
            float yf0 = (y - yi0);
            float yf1 = yf0 - 1;
            float zf0 = (z - zi0);
            float zf1 = zf0 - 1;

            // Wrap indices
            xi0 &= mMask;
            xi1 &= mMask;
            yi0 &= mMask;
            yi1 &= mMask;
            zi0 &= mMask;
            zi1 &= mMask;

            // Lookup gradient indices
            int A = this.mPermutationTable[(zi0 + this.mPermutationTable[(yi0 + this.mPermutationTable[xi0]) & mMask]) & mMask];
            int B = this.mPermutationTable[(zi0 + this.mPermutationTable[(yi0 + this.mPermutationTable[xi1]) & mMask]) & mMask];
            int AA = this.mPermutationTable[(zi0 + this.mPermutationTable[(yi1 + this.mPermutationTable[xi0]) & mMask]) & mMask];
            int BA = this.mPermutationTable[(zi0 + this.mPermutationTable[(yi1 + this.mPermutationTable[xi1]) & mMask]) & mMask];
            int AB = this.mPermutationTable[(zi1 + this.mPermutationTable[(yi0 + this.mPermutationTable[xi0]) & mMask]) & mMask];
            int BB = this.mPermutationTable[(zi1 + this.mPermutationTable[(yi0 + this.mPermutationTable[xi1]) & mMask]) & mMask];
            int ABA = this.mPermutationTable[(zi1 + this.mPermutationTable[(yi1 + this.mPermutationTable[xi0]) & mMask]) & mMask];
            int BBA = this.mPermutationTable[(zi1 + this.mPermutationTable[(yi1 + this.mPermutationTable[xi1]) & mMask]) & mMask];

            // The gradient function calculates the dot product between the
            // pseudorandom gradient vector and the vector from the input
            // coordinate to the unit cube vertex.
            float g000 = (this.mGradientX[A] * xf0) + (this.mGradientY[A] * yf0) + (this.mGradientZ[A] * zf0);
            float g100 = (this.mGradientX[B] * xf1) + (this.mGradientY[B] * yf0) + (this.mGradientZ[B] * zf0);
            float g010 = (this.mGradientX[AA] * xf0) + (this.mGradientY[AA] * yf1) + (this.mGradientZ[AA] * zf0);
            float g110 = (this.mGradientX[BA] * xf1) + (this.mGradientY[BA] * yf1) + (this.mGradientZ[BA] * zf0);
            float g001 = (this.mGradientX[AB] * xf0) + (this.mGradientY[AB] * yf0) + (this.mGradientZ[AB] * zf1);
            float g101 = (this.mGradientX[BB] * xf1) + (this.mGradientY[BB] * yf0) + (this.mGradientZ[BB] * zf1);
            float g011 = (this.mGradientX[ABA] * xf0) + (this.mGradientY[ABA] * yf1) + (this.mGradientZ[ABA] * zf1);
            float g111 = (this.mGradientX[BBA] * xf1) + (this.mGradientY[BBA] * yf1) + (this.mGradientZ[BBA] * zf1);

            // Compute the X fade (3 * x^2 - 2 * x^3)
            float xfComp = 3 - 2 * xf0;
            float xfComp2 = 3 - 2 * yf0;
            float xfComp3 = 3 - 2 * zf0;
            float u = xfComp * xf0 * xf0;
            float v = xfComp2 * yf0 * yf0;
            float w = xfComp3 * zf0 * zf0;

            // Compute the trilinear interpolation of the weights
            float i00 = g000 - u * (g000 - g100);
            float i10 = g010 - u * (g010 - g110);
            float i01 = g001 - u * (g001 - g101);
            float i11 = g011 - u * (g011 - g111);
            float i0 = i00 - v * (i00 - i10);
            float i1 = i01 - v * (i01 - i11);
            float retVal = i0 - w * (i0 - i1);

            return retVal;
        }
    }
}
