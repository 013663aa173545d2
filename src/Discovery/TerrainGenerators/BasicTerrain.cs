/*
 * Fills a chunk's cube array with terrain from two Perlin noise fields, then adds soil, plants and
 * trees. A first parallel pass sets one surface cube per column. A second parallel pass scans each
 * column downward, fills everything below the surface and queues tree positions in a static list.
 * A final sequential step builds the queued trees from the chunk's random generator and empties
 * the list. Columns use local indices 1 to chunkSize. The per-column random values come from the
 * chunk's generator in a fixed order, so the same generator state gives the same chunk.
 */
using System;
using System.Collections.Generic;
using ParallelTasks;

namespace Discovery.TerrainGenerators
{
    /// <summary>
    /// Only the static GenerateChunk does the work. An instance's only effect is to replace the
    /// shared deferred list.
    /// </summary>
    public class BasicTerrain : TerrainGenBase
    {
        
        /// <summary>
        /// Shared by every GenerateChunk call. It is filled under a lock during the second pass and
        /// emptied at the end.
        /// </summary>
        static List<DeferredCreation> mDeferredObjects; 

        public BasicTerrain()
            : base()
        {
            mDeferredObjects = new List<DeferredCreation>();
          
        }

        public static void GenerateChunk(Chunk ch)
        {
            // Noise is sampled at world coordinates times this scale. The second field uses four
            // times the frequency, for finer detail.
            float perlinScale2 = 0.0390625f;
            int chunkSize = Terrain.ChunkSize;
            int chunkHeight = Terrain.MapHeight;
            // World z of the chunk's first row. Local row z maps to zChunk + z - 1, and the column
            // x starts at ch.mX * chunkSize in the same way.
            int zChunk = ch.mZ * chunkSize;
            global::SollaRio.NWRandom chunkRand = ch.ChunkRand;
            Terrain t = ch.ParentTerrain;

            int[] chunkCubeArray = ch.mChunkCubeArray;

            Perlin perlinFunc1 = t.mPerlin;
            Perlin perlinFunc2 = t.mPerlin2;

            float baseheight = t.BaseHeight;

            int iBaseHeight = (int)baseheight;
            float chunkMultiplier = 1.0f;
            float noiseMulti = 9.0f;

            float snowHeight = 24.0f;
            Parallel.For(1, chunkSize + 1, delegate(int z)
            {
                int x = ch.mX * chunkSize;
                int zf = zChunk + z - 1;
                // Each call writes only within its own z * Chunk.zoffset row offset. Inside a row,
                // xcoord * Chunk.xoffset picks the column and the height is added directly as y.
                int zf2 = z * Chunk.zoffset;
                for (int xcoord = 1; xcoord < chunkSize + 1; xcoord++)
                {
                    int idx1 = zf2 + xcoord * Chunk.xoffset;
                    
                    // |noise|² keeps the big shapes positive and flattens low values. For example,
                    // noise 0.5 with a MapHeight of 128 gives 0.25 × 128 = 32. A second-field
                    // value of 0.1 adds (int)0.9 = 0, giving 32.
                    int height = (int)((chunkMultiplier * Math.Pow(Math.Abs(perlinFunc1.Noise2(x * perlinScale2, zf * perlinScale2)), 2.000f) * (chunkHeight)) );
                    height += (int)(noiseMulti * perlinFunc2.Noise2(x * perlinScale2 * 4, zf * perlinScale2 * 4));

                    // Compresses low and negative heights toward 1. For example, -10 becomes
                    // (int)(-2.0) + 1 = -1, and 0 becomes 1.
                    if (height <= 1)
                    {
                        height = (int)(0.2f * height) + 1;
                    }

                    // After the base offset, the height is clamped to 1 through MapHeight - 2.
                    // This leaves room above the surface for the plant written at idx + 1 in the
                    // second pass.
                    height += iBaseHeight;

                    if (height <= 1)
                    {
                        height = 1;
                    }
                    if (height > chunkHeight - 2)
                    {
                        height = (chunkHeight - 2) ;
                    }
                   
                    // Below height 24 the surface cube is material 2; at 24 or above it is
                    // material 79.
                    if (height < snowHeight)
                    {
                        chunkCubeArray[idx1 + height] = 2;
                    }
                    else
                    {
                        chunkCubeArray[idx1 + height] = 79;
                    }
                    x++;
                }
            });
            // Holds one value per column, in the range 0–1023, indexed (z - 1) * chunkSize +
            // (xcoord - 1).
            int[] columnRands = new int[chunkSize * chunkSize];
            for (int k = 0; k < columnRands.Length; k++)
            {
                columnRands[k] = chunkRand.Next(0, 1024);
            }
            Parallel.For(1, chunkSize + 1, delegate(int z)
            {
                int zcalc = z * Chunk.zoffset;
                for (int xcoord = 1; xcoord < chunkSize + 1; xcoord++)
                {
                    int calc = zcalc + xcoord * Chunk.xoffset;
                    // One random draw per column decides plants and trees; the draws are taken in
                    // order before the loop so the result does not depend on thread timing.
                    int i = columnRands[(z - 1) * chunkSize + (xcoord - 1)];
                    // Counts the cells visited since the scan reached the column's highest
                    // non-empty cube. 0 means the surface has not been reached yet.
                    int lastMaterial=0;
                    // Goes top-down, so the first non-empty cube found is the surface. The plant
                    // written above it is never revisited.
                    for (int y = chunkHeight; y >= 0; y--)
                    {
                        int idx = calc + y;
                        if (chunkCubeArray[idx] > 0 || lastMaterial>0)
                        {
                            if (lastMaterial == 0)
                            {
                                // Values 513–542 (30 of 1024) place material 543 above the
                                // surface. Single values 518, 555, 556 and 557 place their own
                                // number.
                                if (i > 512 && i < 543)
                                {
                                    chunkCubeArray[idx + 1] = 543;
                                }
                                if (i == 556)
                                {
                                    chunkCubeArray[idx + 1] = 556;
                                }
                                if (i == 555)
                                {
                                    chunkCubeArray[idx + 1] = 555;
                                }
                                if (i == 518)
                                {
                                    chunkCubeArray[idx + 1] = 518;
                                }
                                if (i == 557)
                                {
                                    chunkCubeArray[idx + 1] = 557;
                                }
                                // Values 1–4 queue a tree, but only for columns 3 to chunkSize-4
                                // on both axes. This keeps its radius-2 crown away from the chunk
                                // edge.
                                if (i > 0 && i < 5 &&
                                    xcoord > 2 && xcoord < chunkSize - 3 && z > 2 && z < chunkSize - 3
                                    )
                                {
                                    lock (mDeferredObjects)
                                    {
                                        mDeferredObjects.Add(new DeferredCreation(xcoord, y, z, 17, 4, 6));
                                    }
                                }


                            }
                            // The surface keeps its material. The next cell down hits only the > 1
                            // test and becomes 3. Every deeper cell, down to y = 0, hits both
                            // tests and ends as 4.
                            lastMaterial++;
                        }
                        if (lastMaterial > 1)
                        {
                            chunkCubeArray[idx] = 3;
                        }
                        if (lastMaterial > 2)
                        {
                            chunkCubeArray[idx] = 4;
                        }
                    }
                }
            });
            // Trees are built after the parallel passes so trunks and leaves are not overwritten
            // by the soil pass. They come in thread order, so they are sorted first.
            mDeferredObjects.Sort((a, b) => a.z != b.z ? a.z.CompareTo(b.z) : a.x.CompareTo(b.x));
            foreach (DeferredCreation d in mDeferredObjects)
            {
                // d.additional1 and d.additional2 are the bounds passed to Next. For the queued
                // trees these are 4 and 6.
                int tall = chunkRand.Next(d.additional1, d.additional2);
                // The trunk takes tall cells starting at d.y and going up, written straight into
                // this chunk's array.
                for (int y = d.y; y < d.y + tall; y++)
                {
                    chunkCubeArray[Chunk.get1DIndex(d.x, y, d.z)] = d.material;
                }
                // Only material 17 gets a crown: a 5×5×5 block centred one cell above the trunk's
                // last cube.
                int radius = 2;
                if (d.material == 17)
                {

                    for (int cy = -radius; cy < radius + 1; cy++)
                    {
                        for (int cz = -radius; cz < radius + 1; cz++)
                        {
                            for (int cx = -radius; cx < radius + 1; cx++)
                            {
                                // Skips the cells directly below the crown centre, which are trunk
                                // cells, so leaves never replace the trunk.
                                if (cx == 0 && cz == 0 && cy < 0)
                                {
                                    continue;
                                }
                                double rand = chunkRand.NextDouble();
                                // Leaves appear where 27 − (|cx|+1)(|cy|+1)(|cz|+1)·rand > 22.5.
                                // For example, the centre and (1,1,0) always pass, (1,1,1) needs
                                // rand < 0.5625, and a corner (2,2,2) needs rand < 1/6. This gives
                                // a rounded, ragged crown.
                                double val = (radius + 1) * (radius + 1) * (radius + 1) -
                                    (Math.Abs(cx) + 1) * (Math.Abs(cy) + 1) * (Math.Abs(cz) + 1) * rand;
                                if (val > 2.5f * (radius + 1) * (radius + 1))
                                {
                                    ch.SetCubeType(cx + d.x, cy + d.y + tall, cz + d.z, 18);
                                }
                            }
                        }
                    }
                }
            }
            // Emptied so the next chunk starts with no leftover trees.
            mDeferredObjects.Clear();
        }
    }
}
