/*
 * Fills a chunk's cube array with a height-field landscape in three passes. A parallel pass picks
 * one surface cube per column from two Perlin noises and a simplex temperature, and stores that
 * temperature per column. A second parallel pass walks each column from the top down: it fills
 * everything below the surface, adds water and small plants, and queues trees. A final sequential
 * pass builds the queued trees using the chunk's random generator. The static queue is created by
 * the constructor, so an instance must exist before GenerateChunk runs, and the queue is emptied
 * at the end of each call.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SollaRio;
using ParallelTasks;

namespace Discovery.TerrainGenerators
{
    public class ExtendedTerrain : TerrainGenBase
    {
        /// <summary>
        /// Shared by every instance and every GenerateChunk call. The second pass adds to it from
        /// several threads under a lock, and the tree pass reads and clears it.
        /// </summary>
        private static List<DeferredCreation> mDeferredObjects;

        public ExtendedTerrain()
            : base()
        {
            // Creating another instance replaces the shared list with an empty one.
            mDeferredObjects = new List<DeferredCreation>();
        }

        #region Chunk Generation
        /// <summary>
        /// Writes cubes only at x and z from 1 to chunkSize, leaving index 0 and chunkSize+1 on
        /// both axes untouched.
        /// </summary>
        static public void GenerateChunk(Chunk ch)
        {
            float perlinScale2 = 0.0390625f;

            int chunkSize = Terrain.ChunkSize;
            int chunkHeight = Terrain.MapHeight;
            int zChunk = ch.mZ * chunkSize;

            NWRandom rand = ch.ChunkRand;

            Terrain terrain = ch.ParentTerrain;
            int[] chunkCubeArray = ch.mChunkCubeArray;
            float[] tempArray = ch.mChunkTemperature;

            Perlin p1 = terrain.mPerlin;
            Perlin p2 = terrain.mPerlin2;
            float BaseHeight = terrain.BaseHeight;

            // Example: a BaseHeight of 32.7 truncates to 32, giving iBaseHeight 64 and iWaterLevel
            // 63.
            int iBaseHeight = (int)(BaseHeight) * 2;
            int iWaterLevel = iBaseHeight - 1;
            float chunkMultiplier = 1.0f;
            // With a chunk size of 16 this is 1/256, so the temperature changes slowly across many
            // chunks.
            float temperatureMultiplier = 1.0f / (chunkSize * (16.0f));
            float noiseMulti = 18;

            // Three bands are used in both passes: above desertTreshhold, between the two
            // thresholds, and below arcticTreshhold. The band chooses the surface, fill, water and
            // plant cube types.
            float arcticTreshhold = -0.1f;
            float desertTreshhold = 0.45f;

            /********************************************************************/
            /* Set the cubes based on the landscape height and temperature      */
            /********************************************************************/
            Parallel.For(1, chunkSize + 1, delegate(int z)
            {
                // Holds the world x of the current column. It is local to the delegate, so each
                // parallel row restarts it and then increments it with x.
                int xChunk = ch.mX * chunkSize;
                // z starts at 1, so z-1 maps the first interior row onto the chunk's first world
                // row.
                int zpos = zChunk + z - 1;

                int xzOffset = z * Chunk.zoffset;

                for (int x = 1; x < chunkSize + 1; x++)
                {
                    int offset = xzOffset + x * Chunk.xoffset;

                    // Sampled once per column as 0.4 times the simplex noise plus 0.3, before the
                    // altitude correction below.
                    float temperature = 0.4f * SimplexNoise.GetNoise(xChunk * temperatureMultiplier, zpos * temperatureMultiplier) + (0.3f);
                    
                    // The first noise is squared before being scaled by 0.175 of the map height,
                    // so small noise values stay flat and large ones rise steeply. The second
                    // noise, offset by 0.95 and scaled by 18, adds broader variation at 0.3 times
                    // the frequency.
                    int height = (int)(chunkMultiplier * Math.Pow(Math.Abs(p1.Noise2(xChunk * perlinScale2, zpos * perlinScale2)), 2) * 0.175f * chunkHeight);
                    height += (int)(noiseMulti * (p2.Noise2(xChunk * perlinScale2 * 0.3f, zpos * perlinScale2 * 0.3f) + 0.95f));

                    // Heights from half of iBaseHeight up to iBaseHeight are flattened to
                    // iBaseHeight, and lower heights are raised by half of it. With iBaseHeight
                    // 64, height 40 becomes 64 and height 20 becomes 52, which is below the water
                    // level of 63.
                    if (height < iBaseHeight / 2)
                        height = iBaseHeight + (height - iBaseHeight / 2);
                    else if (height < iBaseHeight)
                        height = iBaseHeight;

                    // Clamps the height to the range 1 through chunkHeight-2, which leaves room
                    // for the plant the second pass writes one cube above the surface.
                    if (height <= 1)
                        height = 1;
                    if (height > chunkHeight - 2)
                        height = chunkHeight - 2;

                    // Only columns at or below desertTreshhold cool with altitude, by 0.01 per
                    // cube. At height 50 the temperature drops by 0.5, so a column at 0.3 falls to
                    // -0.2, which is under arcticTreshhold.
                    if (temperature < desertTreshhold)
                        temperature -= 0.01f * height;

                    // Stored per column so the second pass picks matching cube types without
                    // sampling the noise again.
                    tempArray[z + x * Chunk.zdim] = temperature;

                    // Only the surface cube is written here. Everything under it stays 0 until the
                    // second pass fills the column.
                    if(temperature > desertTreshhold)
                        chunkCubeArray[offset + height] = 12;
                    else if (temperature > arcticTreshhold)
                        chunkCubeArray[offset + height] = 2;
                    else
                        chunkCubeArray[offset + height] = 79;

                    // A surface below the water level gets cube type 3 whatever its temperature.
                    if (height < iWaterLevel)
                    {
                        chunkCubeArray[offset + height] = 3;

                    }

                    xChunk++;

                }
            }
            );
            /********************************************************************/

            #region Small vegetation
            /********************************************************************/
            /* Set small vegetation.                                            */
            /********************************************************************/
            int[] preVegBuffer = new int[(chunkSize + 2) * (chunkSize + 2)];
            // All random values are drawn one after another before the parallel pass, so each
            // column gets the same value for a given seed regardless of thread scheduling.
            for (int i = 0; i < preVegBuffer.Length; i++)
            {
                int temp = rand.Next(0, 1024);
                preVegBuffer[i] = temp;
            }


            Parallel.For(1, chunkSize + 1, delegate(int z)
            {
                int zOffset = z * Chunk.zoffset;
                for (int x = 1; x < chunkSize + 1; x++)
                {
                    int xOffset = zOffset + x * Chunk.xoffset;

                    // This one value per column decides its plant or tree. Only a few values place
                    // anything, so most columns stay bare.
                    int rand2 = preVegBuffer[(z-1) * chunkSize + 1 + x - 1];


                    // Stays 0 above the surface, then counts every step down from the first
                    // non-empty cube. As a result the surface keeps its type, the cube directly
                    // under it gets 12 or 3, and every deeper cube becomes 4.
                    int blockCounter = 0;
                    for (int height = chunkHeight; height >= 0; height--)
                    {
                        int posInChunk = xOffset + height;

                        if (chunkCubeArray[posInChunk] > 0 || blockCounter > 0)
                        {
                            // Plants and trees go only on the first cube found, and only when it
                            // is at or above the water level, so surfaces under the water level
                            // stay bare.
                            if (blockCounter == 0 && height >= iWaterLevel)
                            {
                                float temperature = tempArray[z + x * Chunk.zdim];
                                // Between the thresholds, values 513 to 542 give cube 543 and the
                                // four single values give their own number. Below arcticTreshhold
                                // the range still gives 543 but the single values give 544. In
                                // every other case any match gives 544.
                                if (temperature > arcticTreshhold && temperature < desertTreshhold)
                                {
                                    if (rand2 > 512 && rand2 < 543)
                                        chunkCubeArray[posInChunk + 1] = 543;
                                    if (rand2 == 556)
                                        chunkCubeArray[posInChunk + 1] = 556;
                                    if (rand2 == 555)
                                        chunkCubeArray[posInChunk + 1] = 555;
                                    if (rand2 == 518)
                                        chunkCubeArray[posInChunk + 1] = 518;
                                    if (rand2 == 557)
                                        chunkCubeArray[posInChunk + 1] = 557;
                                }
                                else if (temperature < arcticTreshhold)
                                {
                                    if (rand2 > 512 && rand2 < 543)
                                        chunkCubeArray[posInChunk + 1] = 543;
                                    if (rand2 == 556)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 555)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 518)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 557)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                }
                                else
                                {
                                    if (rand2 > 512 && rand2 < 543)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 556)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 555)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 518)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                    if (rand2 == 557)
                                        chunkCubeArray[posInChunk + 1] = 544;
                                }

                                
                                // Values 1 to 4 queue a tree, but only where x and z are both from
                                // 3 to chunkSize-4. This keeps the leaves, which reach two cubes
                                // to each side, within the interior columns.
                                if (rand2 > 0 && rand2 < 5 &&
                                    x > 2 && x < chunkSize - 3 &&
                                    z > 2 && z < chunkSize - 3)
                                {
                                    // Rows run on several threads at once, so adds to the shared
                                    // list must be serialized.
                                    lock (mDeferredObjects)
                                    {
                                        // Columns above desertTreshhold get material 81 and all
                                        // others get 17. Both use a trunk-length range of 4 to 6,
                                        // and only 17 later receives leaves.
                                        if(temperature > desertTreshhold)
                                            mDeferredObjects.Add(new DeferredCreation(x, height, z, 81, 4, 6));
                                        else
                                            mDeferredObjects.Add(new DeferredCreation(x, height, z, 17, 4, 6));
                                    }
                                }
                            }

                            blockCounter++;
                            
                        }

                        if (blockCounter > 1)
                        {
                            float temperature = tempArray[z + x * Chunk.zdim];
                            if (temperature > desertTreshhold)
                                chunkCubeArray[posInChunk] = 12;
                            else if (temperature > arcticTreshhold)
                                chunkCubeArray[posInChunk] = 3;
                            else
                                chunkCubeArray[posInChunk] = 3;
                        }
                        // From the third cube down, every cube is overwritten again with 4, so the
                        // 12-or-3 choice above survives only in the cube directly under the
                        // surface.
                        if (blockCounter > 2)
                        {
                            float temperature = tempArray[z + x * Chunk.zdim];
                            if (temperature > desertTreshhold)
                                chunkCubeArray[posInChunk] = 4;
                            else if (temperature > arcticTreshhold)
                                chunkCubeArray[posInChunk] = 4;
                            else
                                chunkCubeArray[posInChunk] = 4;
                        }

                        // Everything below the surface is already non-zero, so only empty cells
                        // above it reach this branch. At exactly iWaterLevel, columns below
                        // arcticTreshhold get 80 and others get 9; lower cells always get 9.
                        if (height <= iWaterLevel && chunkCubeArray[posInChunk] == 0)
                        {
                            float temperature = tempArray[z + x * Chunk.zdim];
                            if (temperature > desertTreshhold)
                                chunkCubeArray[posInChunk] = 9;
                            else if (temperature > arcticTreshhold)
                                chunkCubeArray[posInChunk] = 9;
                            else
                                chunkCubeArray[posInChunk] = 80;
                            if (height < iWaterLevel)
                            {
                                chunkCubeArray[posInChunk] = 9;
                            }
                        }

                    }
                }
            }
            );
            /********************************************************************/
            #endregion

            /********************************************************************/
            /* Set deferred objects (currently just trees)                      */
            /********************************************************************/
            int additional;
            // Runs after the parallel pass, so trees can overwrite surface and plant cubes. The
            // trunk starts at the surface cube itself.
            // The parallel pass adds trees in thread order; sorting them keeps the draws below in
            // the same order for a seed.
            mDeferredObjects.Sort((a, b) => a.z != b.z ? a.z.CompareTo(b.z) : a.x.CompareTo(b.x));
            // For a material-17 tree, each tree consumes one draw for its trunk length and then
            // 123 noise draws for its leaf block. This is why the list order above matters for
            // reproducible chunks.
            foreach (DeferredCreation create in mDeferredObjects)
            {
                // Trunk length is drawn from the range stored in the queued entry.
                additional = rand.Next(create.additional1, create.additional2);

                // Create the trunk
                for (int i = create.y; i < create.y + additional; i++)
                {
                    // The trunk is written straight into the array from the surface cube upward,
                    // replacing the surface cube and any plant above it.
                    chunkCubeArray[Chunk.get1DIndex(create.x, i, create.z)] = create.material;
                }
                
                
                // Create the leaves
                int width = 2;
                // Only material 17 gets leaves; material 81 stays a bare column.
                if (create.material == 17)
                {
                    // Creates a sphere
                    for (int planesY = -width; planesY < width + 1; planesY++)
                    {
                        for (int planes = -width; planes < width + 1; planes++)
                        {
                            for (int xzCheck = -width; xzCheck < width + 1; xzCheck++)
                            {
                                // Skips the two cells directly under the centre, which belong to
                                // the trunk.
                                if (xzCheck == 0 && planes == 0 && planesY < 0)
                                    continue;

                                double noise = rand.NextDouble();

                                // A leaf is placed when (|dx|+1)(|dy|+1)(|dz|+1) times the noise
                                // is below 4.5, because 27 minus that product must exceed 22.5. An
                                // offset of one on every axis (product 8) needs noise below
                                // 0.5625, and a corner (product 27) needs noise below 1/6, so the
                                // crown thins outward.
                                double final = (width + 1) * (width + 1) * (width + 1) - (Math.Abs(xzCheck) + 1) * (Math.Abs(planesY) + 1) * (Math.Abs(planes) + 1) * noise;
                                if (final > 2.5f * (width + 1) * (width + 1))
                                {
                                    // The leaf block is centred on the cell just above the trunk's
                                    // last cube and goes through SetCubeType rather than a direct
                                    // array index.
                                    ch.SetCubeType(xzCheck + create.x, planesY + create.y + additional, planes + create.z, 18);
                                }
                            }
                        }
                    }
                }
            }
            // Emptied so the next chunk starts with no queued trees.
            mDeferredObjects.Clear();
            /********************************************************************/
        }
        #endregion
    }

}
