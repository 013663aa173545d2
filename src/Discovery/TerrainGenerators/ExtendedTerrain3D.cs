/*
 * Fills a chunk using 3D simplex noise. Each interior cell becomes cube type 3 where the noise at
 * its world position exceeds a threshold that rises linearly with height, so a column can hold
 * several separate solid runs instead of a single surface. It then builds any trees in its own
 * static list the same way ExtendedTerrain does and clears the list. That list is created by this
 * class's constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SollaRio;

namespace Discovery.TerrainGenerators
{
    public class ExtendedTerrain3D : TerrainGenBase
    {
        private static List<DeferredCreation> mDeferredObjects;

        public ExtendedTerrain3D()
            : base()
        {
            mDeferredObjects = new List<DeferredCreation>();
        }

        #region Chunk Generation
        static public void GenerateChunk(Chunk ch)
        {
            float perlinScale2 = 0.0390625f;

            int ChunkSize = Terrain.ChunkSize;
            int mapHeight = Terrain.MapHeight;
            int xChunk = ch.mX * ChunkSize;
            int zChunk = ch.mZ * ChunkSize;

            NWRandom rand = ch.ChunkRand;

            Terrain terrain = ch.ParentTerrain;
            int[] chunkCubeArray    = ch.mChunkCubeArray;

            Perlin p1 = terrain.mPerlin;
            Perlin p2 = terrain.mPerlin2;
            float BaseHeight = terrain.BaseHeight;


            float waterMulti = 1.25f;

            // ySlice acts as the z axis here: it steps by Chunk.zoffset and advances zChunk, so
            // the loops run over z, then x, then height.
            for (int ySlice = 1; ySlice < ChunkSize + 1; ySlice++)
            {
                // Restarts the world x at the start of each row.
                xChunk = ch.mX * ChunkSize;
                int hy = ySlice * Chunk.zoffset;

                for (int xSlice = 1; xSlice < ChunkSize + 1; xSlice++)
                {
                    int hx = xSlice;
                    int index = hy + hx * Chunk.xoffset;

                    // Height 0 is never written.
                    for (int ySpace = 1; ySpace < mapHeight; ySpace++)
                    {
                        // x and z are sampled at half the frequency used for height.
                        float noise1 = SimplexNoise.GetNoise(xChunk * perlinScale2 * 0.5f, ySpace * perlinScale2 * 1.0f, zChunk * perlinScale2 * 0.5f);

                        float waterDepth = waterMulti - (waterMulti * (mapHeight - ySpace) / mapHeight);
                        // The threshold actually used is waterMulti*ySpace/mapHeight. With
                        // mapHeight 128, a cell at height 64 needs noise above 0.625 and one at
                        // 127 needs about 1.24, so solid cells become rarer higher up.
                        waterDepth = waterMulti * (ySpace) / mapHeight;

                        if (noise1 > waterDepth)
                        {
                            chunkCubeArray[index + ySpace] = 3;
                        }



                    }
                    xChunk++;
                }
                zChunk++;
            }

            int additional;
            // Trunks and leaves follow the same rules as ExtendedTerrain and consume the chunk's
            // random generator in list order.
            foreach (DeferredCreation create in mDeferredObjects)
            {
                additional = rand.Next(create.additional1, create.additional2);

                for (int i = create.y; i < create.y + additional; i++)
                {
                    chunkCubeArray[Chunk.get1DIndex(create.x, i, create.z)] = create.material;
                }
                
                int width = 2;

                if (create.material == 17)
                {
                    for (int planesY = -width; planesY < width + 1; planesY++)
                    {
                        for (int planes = -width; planes < width + 1; planes++)
                        {
                            for (int xzCheck = -width; xzCheck < width + 1; xzCheck++)
                            {
                                if (xzCheck == 0 && planes == 0 && planesY < 0)
                                    continue;

                                double noise = rand.NextDouble();
                                double final = (width + 1) * (width + 1) * (width + 1) - (Math.Abs(xzCheck) + 1) * (Math.Abs(planesY) + 1) * (Math.Abs(planes) + 1) * noise;
                                if (final > 2.5f * (width + 1) * (width + 1))
                                {
                                    ch.SetCubeType(xzCheck + create.x, planesY + create.y + additional, planes + create.z, 18);
                                }
                            }
                        }
                    }
                }

            }
            // Emptied so the next chunk starts with no queued trees.
            mDeferredObjects.Clear();
        }
        #endregion
    }

}
