/*
 * Computes 2D and 3D simplex noise from one fixed permutation table. GetNoise skews the input into
 * a simplex grid and finds which simplex holds the point. It then sums one falloff-weighted
 * gradient term per corner through Corner and scales the sum. Both overloads share FastFloor, the
 * gradient table and the permutation, so equal inputs always give equal output.
 */
using System;

namespace Discovery.TerrainGenerators
{
    /// <summary>
    /// Simplex noise in two and three dimensions, about -1..1, on one fixed permutation.
    /// </summary>
    public static class SimplexNoise
    {
        /// <summary>
        /// Twelve gradients, each with exactly one zero component; the 2D overload passes z as 0,
        /// so only their x and y parts count there.
        /// </summary>
        private static readonly int[][] sGrad3 =
        {
            new[] { 1, 1, 0 }, new[] { -1, 1, 0 }, new[] { 1, -1, 0 }, new[] { -1, -1, 0 },
            new[] { 1, 0, 1 }, new[] { -1, 0, 1 }, new[] { 1, 0, -1 }, new[] { -1, 0, -1 },
            new[] { 0, 1, 1 }, new[] { 0, -1, 1 }, new[] { 0, 1, -1 }, new[] { 0, -1, -1 },
        };
        private static readonly int[] sPerm = MakePermutation();

        /// <summary>
        /// A Fisher–Yates shuffle seeded with 0 gives the same order on every run. The table is
        /// stored twice over (512 entries), so nested lookups such as ii + 1 + sPerm[jj + 1], which
        /// can reach 255 + 1 + 255 = 511, stay in range without a second wrap.
        /// </summary>
        private static int[] MakePermutation()
        {
            int[] p = new int[256];
            for (int i = 0; i < 256; i++) p[i] = i;
            Random random = new Random(0);
            for (int i = 255; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int t = p[i]; p[i] = p[j]; p[j] = t;
            }
            int[] perm = new int[512];
            for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
            return perm;
        }

        /// <summary>
        /// Floors for non-integer negatives, where a plain cast truncates toward zero: for -1.5 the
        /// cast gives -1, and subtracting one gives -2.
        /// </summary>
        private static int FastFloor(float x)
        {
            return x > 0 ? (int)x : (int)x - 1;
        }

        /// <summary>Contribution of one simplex corner at offset (x, y, z) with gradient gi.</summary>
        private static float Corner(int gi, float x, float y, float z, float r2)
        {
            // Falloff: a corner farther than sqrt(r2) adds nothing. Inside that radius it adds t
            // to the fourth power times the dot product of its gradient with the offset.
            float t = r2 - x * x - y * y - z * z;
            if (t < 0) return 0f;
            int[] g = sGrad3[gi];
            t *= t;
            return t * t * (g[0] * x + g[1] * y + g[2] * z);
        }

        public static float GetNoise(float xin, float yin)
        {
            const float F2 = 0.36602540378f; // (sqrt(3) - 1) / 2
            const float G2 = 0.2113248654f;  // (3 - sqrt(3)) / 6
            // Skew to find the cell. For example, with xin = yin = 1: s = 0.732, i = j = 1, t =
            // 0.4226, and x0 = y0 = 0.4226.
            float s = (xin + yin) * F2;
            int i = FastFloor(xin + s);
            int j = FastFloor(yin + s);
            float t = (i + j) * G2;
            float x0 = xin - (i - t);
            float y0 = yin - (j - t);
            // The middle corner steps along whichever offset is larger. In the example x0 > y0 is
            // false, so i1 = 0 and j1 = 1.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;
            float x1 = x0 - i1 + G2, y1 = y0 - j1 + G2;
            float x2 = x0 - 1f + 2f * G2, y2 = y0 - 1f + 2f * G2;
            // Wrapping to 0..255 makes the noise repeat every 256 cells along each axis.
            int ii = i & 255, jj = j & 255;
            float n = Corner(sPerm[ii + sPerm[jj]] % 12, x0, y0, 0f, 0.5f)
                    + Corner(sPerm[ii + i1 + sPerm[jj + j1]] % 12, x1, y1, 0f, 0.5f)
                    + Corner(sPerm[ii + 1 + sPerm[jj + 1]] % 12, x2, y2, 0f, 0.5f);
            return 70f * n;
        }

        public static float GetNoise(float xin, float yin, float zin)
        {
            const float F3 = 1f / 3f;
            const float G3 = 1f / 6f;
            float s = (xin + yin + zin) * F3;
            int i = FastFloor(xin + s), j = FastFloor(yin + s), k = FastFloor(zin + s);
            float t = (i + j + k) * G3;
            float x0 = xin - (i - t), y0 = yin - (j - t), z0 = zin - (k - t);
            int i1, j1, k1, i2, j2, k2;
            // Sorting x0, y0 and z0 picks the middle two corners: the first steps along the
            // largest offset and the second along the two largest. For x0 = 0.5, y0 = 0.3, z0 =
            // 0.1 this gives (1,0,0), then (1,1,0).
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }
            int ii = i & 255, jj = j & 255, kk = k & 255;
            // Sums the four corners: the base corner, the two chosen above and the far corner
            // (1,1,1), each offset by a multiple of G3, with a squared radius of 0.6.
            float n = Corner(sPerm[ii + sPerm[jj + sPerm[kk]]] % 12, x0, y0, z0, 0.6f)
                    + Corner(sPerm[ii + i1 + sPerm[jj + j1 + sPerm[kk + k1]]] % 12, x0 - i1 + G3, y0 - j1 + G3, z0 - k1 + G3, 0.6f)
                    + Corner(sPerm[ii + i2 + sPerm[jj + j2 + sPerm[kk + k2]]] % 12, x0 - i2 + 2f * G3, y0 - j2 + 2f * G3, z0 - k2 + 2f * G3, 0.6f)
                    + Corner(sPerm[ii + 1 + sPerm[jj + 1 + sPerm[kk + 1]]] % 12, x0 - 1f + 3f * G3, y0 - 1f + 3f * G3, z0 - 1f + 3f * G3, 0.6f);
            return 32f * n;
        }
    }
}
