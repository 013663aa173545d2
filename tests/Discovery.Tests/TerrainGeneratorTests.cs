/*
 * Checks that Perlin noise depends only on its seed: two generators seeded 1234 agree at 64
 * points, and one seeded 4321 differs at one or more of them.
 */
using Discovery;
using Xunit;

namespace Discovery.Tests
{
    public class TerrainGeneratorTests
    {
        // The generators sample Terrain.mPerlin / mPerlin2, built from the world's seed.
        [Fact]
        public void OneSeedGivesTheSameNoiseAndAnotherSeedOther()
        {
            Perlin a = new Perlin(), b = new Perlin(), c = new Perlin();
            a.Initialize(1234);
            b.Initialize(1234);
            c.Initialize(4321);
            bool differs = false;
            for (int i = 0; i < 64; i++)
            {
                // The points step by 0.37 in x and 0.21 in z; i = 10 samples (3.7, 2.1).
                float x = i * 0.37f, z = i * 0.21f;
                Assert.Equal(a.Noise2(x, z), b.Noise2(x, z));
                differs |= a.Noise2(x, z) != c.Noise2(x, z);
            }
            Assert.True(differs);
        }
    }
}
