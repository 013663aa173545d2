/*
 * Exercises the game's Terrain and ApplicationStorage through one shared Game: saving and
 * reloading a world, repeatable generation per seed, converting uncompressed world files, and
 * trimming the cache. Every test drives the same Terrain instance. Each one ends by switching to
 * an unnamed world and, where it changed it, setting ChunkGenerationType back to TG_Extended,
 * which leaves the state the next test expects. SurfaceOfChunk00 reduces chunk (0,0) to one ground
 * height per column, so two generations can be compared as plain arrays.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another and hands each the same
    /// GameFixture, which matters here because all of them change one Terrain.
    /// </summary>
    [Collection("Game")]
    public class WorldTests
    {
        private readonly GameFixture mGame;

        public WorldTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// Loads chunk (0,0) and returns, for each column at index x * ChunkSize + z, the y of its
        /// ground; a column holding none of the listed types keeps 0.
        /// </summary>
        private int[] SurfaceOfChunk00(Terrain t)
        {
            t.LoadChunkInstantly(0, 0, false);
            int[] heights = new int[Terrain.ChunkSize * Terrain.ChunkSize];
            for (int x = 0; x < Terrain.ChunkSize; x++)
                for (int z = 0; z < Terrain.ChunkSize; z++)
                    for (int y = Terrain.MapHeight - 1; y >= 0; y--)
                    {
                        // The ground only (grass, sand, stone, snow, soil, where a trunk stands the
                        // trunk's foot): plants, cacti and trees are drawn from the chunk's random
                        // numbers.
                        int type = t.GetTerrainType(x, y, z);
                        // A type 17 cell overwrites the entry at every step down, so a stack of
                        // them ends at its lowest cell. The first listed ground type then records
                        // its own y only if no 17 sits directly above it, and stops the scan.
                        // Example: 17 from y 70 down to 65 over ground at 64 gives 65, while bare
                        // ground at 64 gives 64.
                        if (type == 17) heights[x * Terrain.ChunkSize + z] = y;
                        else if (type == 2 || type == 3 || type == 4 || type == 12 || type == 79)
                        {
                            if (t.GetTerrainType(x, y + 1, z) != 17) heights[x * Terrain.ChunkSize + z] = y;
                            break;
                        }
                    }
            return heights;
        }

        [Fact]
        public void AWorldIsSavedAndLoadedWithItsNameSeedTypeAndBlocks()
        {
            Terrain t = mGame.Game.Terrain;
            ApplicationStorage storage = mGame.Game.mAppStorage;
            // Chunk (0,0) holds this cell, and it is read back at (5, 60, 5) after the reload.
            Vector3 block = new Vector3(5, 60, 5);

            // As WorldDetails makes a new world and the pause menu leaves it.
            t.InitWorld("World2", 4242);
            // Set after InitWorld and before SaveSnapshot, so the reload must bring back "Hill"
            // from the snapshot.
            t.mWorldName = "Hill";
            t.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended3D;
            t.SaveSnapshot();
            t.LoadChunkInstantly(0, 0, false);
            t.SetTerrainType(block, 1, Vector3.Zero, new Ray());
            // The world is left with true before the .dic file is asserted to exist, and the block
            // set above is expected back after loading.
            t.SetWorld(null, true, 0);
            Assert.True(storage.FileExists("WorldData\\World2.dic"));

            t.SetWorld("World2", false, 0);
            Assert.Equal("Hill", t.mWorldName);
            Assert.Equal(4242, t.PerlinSeed);
            Assert.Equal(Terrain.TerrainGenerationType.TG_Extended3D, t.ChunkGenerationType);
            t.LoadChunkInstantly(0, 0, false);
            Assert.Equal(1, t.GetTerrainType(5, 60, 5));

            // Restores the defaults the other tests leave, then removes both world files and
            // asserts they are gone.
            t.SetWorld(null, true, 0);
            t.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;
            storage.DeleteWorld("World2");
            Assert.False(storage.FileExists("WorldData\\World2.dic"));
            Assert.False(storage.FileExists("WorldData\\World2.data"));
        }

        [Fact]
        public void TwoSeedsGiveDifferentTerrainAndOneSeedTheSame()
        {
            Terrain t = mGame.Game.Terrain;
            try
            {
                // For each generator, seed 11 twice must give identical surfaces and seed 12 must
                // differ. TG_Extended3D is the exception: there only the first surface is checked
                // to have some ground above y 0.
                foreach (Terrain.TerrainGenerationType type in new[] { Terrain.TerrainGenerationType.TG_Basic, Terrain.TerrainGenerationType.TG_Extended, Terrain.TerrainGenerationType.TG_Extended3D })
                {
                    t.ChunkGenerationType = type;
                    t.SetWorld(null, false, 11);
                    int[] first = SurfaceOfChunk00(t);
                    t.SetWorld(null, false, 11);
                    Assert.Equal(first, SurfaceOfChunk00(t));
                    // ExtendedTerrain3D shapes its ground by position alone.
                    t.SetWorld(null, false, 12);
                    if (type == Terrain.TerrainGenerationType.TG_Extended3D)
                        Assert.Contains(first, h => h > 0);
                    else
                        Assert.NotEqual(first, SurfaceOfChunk00(t));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so later tests start from TG_Extended and
                // seed 0.
                t.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;
                t.SetWorld(null, false, 0);
            }
        }

        [Fact]
        public void OneSeedGivesTheSamePlantsAndTrees()
        {
            Terrain t = mGame.Game.Terrain;
            try
            {
                // Compares every block of 12 by 12 chunks, so cells drawn from each chunk's random
                // numbers are covered, not just the ground; TG_Extended3D is not included here.
                foreach (Terrain.TerrainGenerationType type in new[] { Terrain.TerrainGenerationType.TG_Basic, Terrain.TerrainGenerationType.TG_Extended })
                {
                    t.ChunkGenerationType = type;
                    // Two runs with seed 11 fill one list each in the same chunk, x, z, y order,
                    // so equal lists mean equal blocks in equal places.
                    System.Collections.Generic.List<int>[] runs = { new(), new() };
                    foreach (var blocks in runs)
                    {
                        t.SetWorld(null, false, 11);
                        for (int cx = 0; cx < 12; cx++)
                            for (int cz = 0; cz < 12; cz++)
                            {
                                t.LoadChunkInstantly(cx, cz, false);
                                for (int x = 0; x < Terrain.ChunkSize; x++)
                                    for (int z = 0; z < Terrain.ChunkSize; z++)
                                        for (int y = 0; y < Terrain.MapHeight; y++)
                                            blocks.Add(t.GetTerrainType(cx * Terrain.ChunkSize + x, y, cz * Terrain.ChunkSize + z));
                            }
                    }
                    Assert.Equal(runs[0], runs[1]);
                }
            }
            finally
            {
                t.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;
                t.SetWorld(null, false, 0);
            }
        }

        [Fact]
        public void AnOldUncompressedWorldIsConvertedAndStillLoads()
        {
            ApplicationStorage storage = mGame.Game.mAppStorage;
            Terrain t = mGame.Game.Terrain;
            t.InitWorld("World2", 7);
            t.mWorldName = "Old";
            t.SaveSnapshot();
            // Leaves the world first, so the files rewritten below are the ones just saved.
            t.SetWorld(null, true, 0);
            // Rewrite both files as an old version stored them: not compressed.
            foreach (string name in new[] { "World2.dic", "World2.data" })
            {
                Stream plain;
                // The stream is read to its end into memory and closed before the same file is
                // overwritten.
                storage.GetWorldDataFileStream(name, out plain);
                MemoryStream copy = new MemoryStream();
                ApplicationStorage.CopyStream(plain, copy);
                plain.Close();
                // Writing leaves the copy's position at its end, and rewinding makes
                // SaveStreamToFile write the whole content.
                copy.Position = 0;
                storage.SaveStreamToFile("WorldData", name, copy);
            }

            // ConvertWorlds must report true, and the world must then load with its saved name and
            // seed.
            Assert.True(storage.ConvertWorlds());

            t.SetWorld("World2", false, 0);
            Assert.Equal("Old", t.mWorldName);
            Assert.Equal(7, t.PerlinSeed);
            t.SetWorld(null, true, 0);
            storage.DeleteWorld("World2");
        }

        [Fact]
        public void TheCacheKeepsOnlyTheNewestFiles()
        {
            ApplicationStorage storage = mGame.Game.mAppStorage;
            // The pauses space the three writes apart, so test0 is written first and test2 last.
            for (int i = 0; i < 3; i++)
            {
                storage.SaveStreamToFile("Cache", "test" + i + ".jpg", new MemoryStream(new byte[] { (byte)i }));
                System.Threading.Thread.Sleep(20);
            }
            // Keeping 2 of the 3 files must drop test0. test2 is read back with its one byte, 2,
            // and both kept files are deleted afterwards.
            storage.DeleteCacheFilesSmart("Cache", 2);
            Assert.Null(storage.LoadFile("Cache", "test0.jpg"));
            Stream kept = storage.LoadFile("Cache", "test2.jpg");
            Assert.Equal(2, kept.ReadByte());
            kept.Close();
            storage.DeleteFile("Cache", "test1.jpg");
            storage.DeleteFile("Cache", "test2.jpg");
        }
    }
}
