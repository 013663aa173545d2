/*
 * Keeps a block world of chunks, each 16×16 blocks wide and 64 blocks tall, around the player,
 * stores it in a dictionary stream and a data stream, and draws the chunks in view. A world is
 * opened through SetWorld and InitWorld. InitWorld either writes a fresh header or reads an
 * existing one through ReadFromStreams, then Init resets every chunk list and starts loading
 * around chunk (0,0). Draw calls SetPlayerPos, which requests the chunks inside the draw radius,
 * and each Update call loads at most one queued chunk, links neighbours through the dependency map
 * and relights chunks. Block edits go through SetTerrainType, which marks the edited chunk and any
 * bordering neighbours for rebuild. GetIndexByChunkCoord turns chunk positions into single integer
 * keys, and those keys tie together the index map, the active, inactive and init lists and the
 * on-disk dictionary of chunk blob offsets.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;
using SollaRio.container;
using Discovery.SpecialBlocks;
using System.Linq;
using Discovery.TerrainGenerators;
using System.IO;
using Discovery.Screens;

namespace Discovery {
    public class Terrain : IDisposable
    {

        public enum TerrainGenerationType { TG_Basic, TG_Extended, TG_Extended3D, TG_Number }
        TerrainGenerationType mChunkGenerationType;
        public TerrainGenerationType ChunkGenerationType
        {
            get { return mChunkGenerationType; }
            set { mChunkGenerationType = value; }
        }

        Discovery.TerrainGenerators.BasicTerrain mBasicTG = new BasicTerrain();
        Discovery.TerrainGenerators.ExtendedTerrain mExtendedTG = new ExtendedTerrain();
        Discovery.TerrainGenerators.ExtendedTerrain3D mExtended3DTG = new ExtendedTerrain3D();
        /// <summary>
        /// Both generators are built in Init, one from the world seed and one from the seed plus 2,
        /// so one stored seed fixes both.
        /// </summary>
        public Perlin mPerlin, mPerlin2;
        /// <summary>
        /// Supplies the fragment velocities in CreateBrokenParts; it is constructed without
        /// arguments rather than from the world seed.
        /// </summary>
        NWRandom mNonDetermRand;
        public NWRandom NonDetermRand { get { return mNonDetermRand; } }
        int mPerlinSeed;
        /// <summary>
        /// Block rows per chunk column. GetCubeAt accepts y from 0 to 63, and a chunk blob on disk
        /// holds 64·16·16 four-byte cells plus 24 bytes, 65560 bytes in all.
        /// </summary>
        const int mMapHeight = 64;
        public static int MapHeight { get { return mMapHeight; } }

        const int mChunkSize = 16;
        public static int ChunkSize { get { return mChunkSize; } }

        float baseHeight = 8;
        internal float BaseHeight { get { return baseHeight; } }

        /// <summary>
        /// Number of chunk slots along each axis of the index grid: 256 for new worlds, read from
        /// the header for loaded ones. The Half value shifts signed chunk coordinates into 0..N-1,
        /// and the FixOffset value is Half + Half·N, which is 32896 when N is 256.
        /// </summary>
        int mMaxWorldChunkCountPerDimension;
        int mMaxWorldChunkCountPerDimensionHalf, mMaxWorldChunkCountPerDimensionFixOffset;
        int mActiveTriangles, mVisibleTriangles;
        
        /// <summary>
        /// Chunks waiting for incremental rebuilding. Update advances only the first one per call
        /// and removes it once RebuildIncremental reports it done.
        /// </summary>
        internal List<Chunk> mRebuildQueue = new List<Chunk>();

        public int PerlinSeed
        {
            get
            {
                return mPerlinSeed;
            }
        }

        internal int MaxWorldChunkCountPerDimension
        {
            get
            {
                return mMaxWorldChunkCountPerDimension;
            }
        }

        internal int MaxWorldChunkCountPerDimensionHalf
        {
            get
            {
                return mMaxWorldChunkCountPerDimensionHalf;
            }
        }

        internal int ActiveTriangles
        {
            get
            {
                return mActiveTriangles;
            }
        }

        internal int VisibleTriangles
        {
            get
            {
                return mVisibleTriangles;
            }
        }


        internal bool DrawPresorted
        {
            get { return mDrawPresorted; }
            set { mDrawPresorted = value; }
        }

        /// <summary>
        /// Global tick of all triangles in the map.
        /// </summary>
        public float MSec
        {
            get
            {
                return mMSec;
            }
        }

        /// <summary>
        /// Identity of the world stored in the header; new worlds get a new one, and a loaded world
        /// keeps the one it read unless that was the default value.
        /// </summary>
        Guid mCurrentGUID;
        float mMSec;

        List<Portal> mPortals;
        internal List<Portal> Portals
        {
            get
            {
                return mPortals;
            }
        }

        /// <summary>
        /// Largest Chunk.mRayCount seen at the end of any Pick call.
        /// </summary>
        internal int mMaxRayCount;
        string mCurrentFileVersion;

        public string mWorldName = "Unnamed";

        internal string GetStatus
        {
            get
            {
                string s = "IndexCount " + mChunkIndexMap.Count + " InFOV " + inFOV.Count + " Active " + mActiveList.Count + " InA " + mInActiveList.Count + " ChunkToSh " + mChunksToRebuild.Count + " Relight " + mChunksToRelight.Count + " ChunkCache " + mChunkInstances.InstanceArray.Length + " InitList " + mInitList.Count + " DependMap " + mDependencyMap.Count;
                return s;
            }
        }

        internal bool mShowRayDebug = true;

        /// <summary>
        /// Creates a terrain without opening a world. The streams stay null and the chunk lists are
        /// built later by Init, so Loading reports true until then. IsValid and ValidateWorld use
        /// this form to read headers only.
        /// </summary>
        internal Terrain()
        {
            CreateTemplateCubes();
            mNonDetermRand = new NWRandom();
            mPortals = new List<Portal>();
            ChunkGenerationType = TerrainGenerationType.TG_Extended;
            // A world not yet made has no seed: -1 asks InitWorld for a random one.
            mPerlinSeed = -1;
        }

        /// <summary>
        /// Opens filename right away. closeOldWithSave is false here, but no stream is open yet, so
        /// SetWorld skips Close anyway.
        /// </summary>
        public Terrain(string filename, int preferredSeed)
            : this()
        {
            SetWorld(filename, false, preferredSeed);
        }

        #region IDisposable Members
        public void Dispose()
        {
            Close(true);
        }
        #endregion

        /// <summary>
        /// Tears down the open world. With save set and a named world, the header is rewritten and
        /// ClearChunkCaches(true) runs before compression, so each loaded chunk's Save happens
        /// before both streams are written to storage. Both streams are closed whether or not save
        /// is set, so Close needs InitWorld to have created them. The temporary copy is deleted
        /// only for a non-empty name, and all pooled chunk instances are freed last.
        /// </summary>
        internal void Close(bool save)
        {
            if (save && mWorldFileName != null)
            {
                SaveWorldState(mWorldDictionaryFileStream, false);
                ClearChunkCaches(true);
                Game1.Instance.mAppStorage.CompressAndSaveWorldFile(mWorldFileName + ".dic", mWorldDictionaryFileStream);
                Game1.Instance.mAppStorage.CompressAndSaveWorldFile(mWorldFileName + ".data", mWorldDataFileStream);
            }

            mWorldDictionaryFileStream.Close();
            mWorldDataFileStream.Close();

            if (mWorldFileName != null && mWorldFileName.Length > 0)
            {
                Game1.Instance.mAppStorage.DeleteWorldTemp(mWorldFileName);
            }
            mChunkInstances.FreeAll();
        }

        /// <summary>
        /// Saves the open world and reopens the same file, so header, portals and chunks are
        /// reloaded from what was just written. The seed argument only matters if the dictionary
        /// stream comes back empty.
        /// </summary>
        internal void SaveSnapshot()
        {
            SetWorld(mWorldFileName, true, mPerlinSeed);
        }

        /// <summary>
        /// Centres loading on chunk (0,0). Init sets mRootX and mRootZ to int.MinValue, so
        /// SetPlayerPos does not take its early return here.
        /// </summary>
        internal void CreateWorldGraphics()
        {
            SetPlayerPos(0, 0);
        }

        /// <summary>
        /// Casts the ray against every active chunk that has triangles and keeps the nearest hit,
        /// measured by the length of the Direction each chunk reports in rs. It returns false with
        /// a default rs when nothing is hit. The local copy's direction is normalised for the chunk
        /// tests, while its original length goes along as origR. Chunk.mRayCount is reset first, so
        /// mMaxRayCount records the peak per pick.
        /// </summary>
        internal bool Pick(Ray ray, out Ray rs, bool ignoreNonWalkable, bool returnSubBlockPosition)
        {
            Chunk.mRayCount = 0;
            rs = new Ray();
            Ray rschoice = new Ray();
            bool first = false;

            float origR = ray.Direction.Length();
            Vector3 origV = ray.Direction;
            if (ray.Direction != Vector3.Zero)
            {
                ray.Direction.Normalize();
            }

            foreach (int k in mActiveList)
            {
                Chunk ch = null;
                if (mChunkIndexMap.TryGetValue(k, out ch))
                {
                    if (ch.ChunkTriangleCount == 0) continue;
                    if (ch.Pick(ray, out rs, origR, ignoreNonWalkable, returnSubBlockPosition))
                    {
                        float currDist = rschoice.Direction.Length();
                        float newDist = rs.Direction.Length();
                        // The first hit is always taken; later hits replace it only when strictly
                        // closer, so on a tie the chunk met earlier in mActiveList wins.
                        if (!first || first && newDist < currDist)
                        {
                            rschoice = rs;
                            first = true;
                        }
                    }
                }
            }

            ray.Direction = origV;
            rs = rschoice;
            mMaxRayCount = Math.Max(mMaxRayCount, Chunk.mRayCount);
            return first;
        }

        /// <summary>
        /// GetCubeAt returns -1 for an unloaded chunk or a y outside 0..63. Masked with 1023 that
        /// becomes 1023, which falls in the 512-and-above range and so counts as not walkable, as
        /// do types 0 and 50.
        /// </summary>
        internal bool IsWalkable(int x, int y, int z)
        {
            int terrainType = GetTerrainType(x, y, z);
            if (terrainType == 0 || terrainType >= 512 || terrainType == 50) return false;
            return true;
        }

        /// <summary>
        /// Keeps the low 10 bits of the stored cell value as the block type; any higher bits of the
        /// cell are dropped here.
        /// </summary>
        internal int GetTerrainType(int x, int y, int z)
        {
            return GetCubeAt(x, y, z) & 1023;
        }

        /// <summary>
        /// Unlike GetCubeAt(Vector3), this floors the position first. X = -0.5 therefore maps to
        /// block -1 in chunk -1 rather than block 0 in chunk 0. It returns null when that chunk is
        /// not in mChunkIndexMap.
        /// </summary>
        internal Chunk GetChunkByPosition(Vector3 pos)
        {
            int xint = (int)Math.Floor(pos.X);
            int yint = (int)Math.Floor(pos.Y);
            int zint = (int)Math.Floor(pos.Z);

            // Integer division truncates toward zero, so a negative coordinate that is not a
            // multiple of 16 needs one step down to get floor division. x = -17 gives -17/16 = -1
            // with remainder -1, so chunk -2; x = -16 stays in chunk -1.
            int chunkIndX = xint / mChunkSize;
            int chunkIndZ = zint / mChunkSize;

            if (xint < 0 && xint % ChunkSize != 0)
                chunkIndX--;

            if (zint < 0 && zint % ChunkSize != 0)
                chunkIndZ--;

            int index = GetIndexByChunkCoord(chunkIndX, chunkIndZ);
            if (!mChunkIndexMap.ContainsKey(index))
                return null;
            Chunk ch = mChunkIndexMap[index];
            return ch;
        }

        /// <summary>
        /// Reads the raw stored cell at a world block position, or returns -1 when the chunk is not
        /// loaded or y lies outside 0..63. After the floor-style chunk lookup, subtracting the
        /// chunk origin leaves x and z in 0..15 for ordinary coordinates; x = -17 in chunk -2, for
        /// example, becomes local 15.
        /// </summary>
        internal int GetCubeAt(int x, int y, int z)
        {
            int chunkIndX = x / mChunkSize;
            int chunkIndZ = z / mChunkSize;

            if (x < 0 && x % mChunkSize != 0)
                chunkIndX--;

            if (z < 0 && z % mChunkSize != 0)
                chunkIndZ--;

            int index = GetIndexByChunkCoord(chunkIndX, chunkIndZ);
            if (!mChunkIndexMap.ContainsKey(index))
                return -1;
            Chunk ch = mChunkIndexMap[index];
            x -= chunkIndX * mChunkSize;
            z -= chunkIndZ * mChunkSize;

            if (x < 0 || x >= mChunkSize)
                return -1;
            if (y < 0 || y >= mMapHeight)
                return -1;
            if (z < 0 || z >= mChunkSize)
                return -1;
            // The chunk array is indexed with a shift of one on every axis, so local (0,0,0) reads
            // array cell (1,1,1).
            x++;
            y++;
            z++;
            return ch.mChunkCubeArray[Chunk.get1DIndex(x, y, z)];
        }

        /// <summary>
        /// The casts truncate toward zero instead of flooring, so a fractional negative position
        /// lands one block closer to the origin than GetChunkByPosition would place it.
        /// </summary>
        internal int GetCubeAt(Vector3 pos)
        {
            return GetCubeAt((int)pos.X, (int)pos.Y, (int)pos.Z);
        }

        /// <summary>
        /// Shorthand that rebuilds the affected chunks immediately.
        /// </summary>
        internal Chunk SetTerrainType(Vector3 addpos, int type, Vector3 hitpos, Ray pickRay)
        {
            return SetTerrainType(addpos, type, hitpos, pickRay, true);
        }


        /// <summary>
        /// Places a block of the given type at a world position by handing it to that type's
        /// BlockBase.SetToChunk along with the local position p. It returns the changed chunk, or
        /// null when the chunk is not loaded or the position is refused. The edited chunk, and any
        /// neighbour across the edited border, is then either rebuilt at once (shade) or only
        /// flagged with mNeedsRebuild. For example, addpos.X = -17 lies in chunk -2 at local x 15,
        /// so the east neighbour is touched too.
        /// </summary>
        internal Chunk SetTerrainType(Vector3 addpos, int type, Vector3 hitpos, Ray pickRay, bool shade)
        {
            int intx = (int)addpos.X;
            int inty = (int)addpos.Y;
            int intz = (int)addpos.Z;

            int chunkIndX = intx / mChunkSize;
            int chunkIndZ = intz / mChunkSize;

            if (intx < 0 && intx % mChunkSize != 0)
                chunkIndX--;

            if (intz < 0 && intz % mChunkSize != 0)
                chunkIndZ--;

            int index = GetIndexByChunkCoord(chunkIndX, chunkIndZ);
            if (!mChunkIndexMap.ContainsKey(index))
                return null;
            Chunk ch = mChunkIndexMap[index];

            // p keeps the fractional part of addpos and is what the block definition receives; the
            // integer locals are used only for the bounds checks and the border tests below.
            Vector3 newPos = new Vector3(chunkIndX * mChunkSize, 0, chunkIndZ * mChunkSize);
            Vector3 p = addpos - newPos;
            intx = (int)p.X;
            inty = (int)p.Y;
            intz = (int)p.Z;

            if (intx < 0 || intx == mChunkSize)
                return null;
            // Local rows 0 and 63 are refused, so the bottom and top layers of a chunk cannot be
            // edited through this method.
            if (inty < 1 || inty == mMapHeight - 1)
                return null;
            if (intz < 0 || intz == mChunkSize)
                return null;


            BlockBase tToSet = Game1.Instance.mBlockDefinitions.GetBlockInfo(type);
            tToSet.SetToChunk(ch, type, p, addpos, hitpos, pickRay);

            // A block at local x 0 or 15, or z 0 or 15, also refreshes the neighbour on that side.
            // West is x-1, East x+1, North z-1 and South z+1, matching AddNeededDependencies. A
            // corner block touches two neighbours, and diagonal neighbours are never refreshed
            // here.
            if (shade)
            {
                ch.Rebuild(true);
                if (intx == 0 && ch.mWest != null)
                    ch.mWest.Rebuild(true);
                if (intx == mChunkSize - 1 && ch.mEast != null)
                    ch.mEast.Rebuild(true);

                if (intz == 0 && ch.mNorth != null)
                    ch.mNorth.Rebuild(true);
                if (intz == mChunkSize - 1 && ch.mSouth != null)
                    ch.mSouth.Rebuild(true);
            }
            else
            {
                // Without shading only the flags are set, so the rebuild work is left to whatever
                // later reads mNeedsRebuild.
                ch.mNeedsRebuild = true;
                if (intx == 0 && ch.mWest != null)
                    ch.mWest.mNeedsRebuild = true;
                if (intx == mChunkSize - 1 && ch.mEast != null)
                    ch.mEast.mNeedsRebuild = true;

                if (intz == 0 && ch.mNorth != null)
                    ch.mNorth.mNeedsRebuild = true;
                if (intz == mChunkSize - 1 && ch.mSouth != null)
                    ch.mSouth.mNeedsRebuild = true;
            }

            return ch;
        }

        internal Chunk AddCube(Vector3 addpos, int type, Vector3 hitpos, Ray pickRay)
        {
            // Rows 62 and above are refused here, which is stricter than SetTerrainType's own
            // upper limit.
            if (addpos.Y >= MapHeight - 2)
            {
                return null;
            }
            return SetTerrainType(addpos, type, hitpos, pickRay);
        }

        /// <summary>
        /// Removes the block at pos by writing type 0 and spawning debris. The block's own
        /// definition can veto the removal in PreDelete; in that case nothing changes and null is
        /// returned. PostDelete runs while the old block is still in place, before the cell is
        /// cleared and the chunk rebuilt.
        /// </summary>
        internal Chunk DeleteCube(Vector3 pos)
        {
            int type = GetTerrainType((int)pos.X, (int)pos.Y, (int)pos.Z);

            BlockBase blockInfo = Game1.Instance.mBlockDefinitions.GetBlockInfo(type);
            if (!blockInfo.PreDelete(pos))
                return null;
            blockInfo.PostDelete(pos);
            Chunk ch = SetTerrainType(pos, 0, Vector3.Zero, new Ray());

            // These values feed CreateBrokenParts: a spread of 3, a lifetime of 3 and a fragment
            // size of 0.1.
            float bSize = 3;
            float lifeTime = 3;
            float randCubeSize = 0.1f;
            CreateBrokenParts(type, pos, bSize, lifeTime, randCubeSize);

            return ch;
        }

        /// <summary>
        /// Spawns six pooled fragments at the block centre, one per face texture (top, left, right,
        /// front, back, bottom). Each gets velocity spreadfactor·(r − 0.5) on x and z and 5 + 5r
        /// upward, with each r drawn separately from mNonDetermRand. For r in [0, 1) and
        /// spreadfactor 3, the sideways speed lies in [-1.5, 1.5) and the upward speed in [5, 10).
        /// </summary>
        internal void CreateBrokenParts(int mat, Vector3 pos, float spreadfactor, float lifetime, float size)
        {
            float leftX, leftY, rightX, rightY, frontX, frontY, backX, backY, topX, topY, bottomX, bottomY;
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(mat, out leftX, out leftY, out rightX, out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY, out bottomX, out bottomY);

            var cf = Game1.Instance.CubeFragments.Get();
            Vector3 fragPos = pos + new Vector3(0.5f, 0.5f, 0.5f);

            cf.Init(fragPos, new Vector3(spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f), 5 + 5 * (float)mNonDetermRand.NextDouble(), spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f)), topX, topY, lifetime, size);
            cf = Game1.Instance.CubeFragments.Get();
            cf.Init(fragPos, new Vector3(spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f), 5 + 5 * (float)mNonDetermRand.NextDouble(), spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f)), leftX, leftY, lifetime, size);
            cf = Game1.Instance.CubeFragments.Get();
            cf.Init(fragPos, new Vector3(spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f), 5 + 5 * (float)mNonDetermRand.NextDouble(), spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f)), rightX, rightY, lifetime, size);
            cf = Game1.Instance.CubeFragments.Get();
            cf.Init(fragPos, new Vector3(spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f), 5 + 5 * (float)mNonDetermRand.NextDouble(), spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f)), frontX, frontY, lifetime, size);
            cf = Game1.Instance.CubeFragments.Get();
            cf.Init(fragPos, new Vector3(spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f), 5 + 5 * (float)mNonDetermRand.NextDouble(), spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f)), backX, backY, lifetime, size);
            cf = Game1.Instance.CubeFragments.Get();
            cf.Init(fragPos, new Vector3(spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f), 5 + 5 * (float)mNonDetermRand.NextDouble(), spreadfactor * ((float)mNonDetermRand.NextDouble() - 0.5f)), bottomX, bottomY, lifetime, size);
        }

        /// <summary>
        /// Overload with time-based relighting in Update switched on.
        /// </summary>
        internal void Update(Vector3 playerPos, float msec)
        {
            Update(playerPos, msec, true);
        }

        #region Structure

        public int CreatorAccountID { get { return mCreatorAccountID; } }
        int mCreatorAccountID = -1;


        public Dictionary<int, int> ChunkFileOffset { get { return mChunkFileOffset; } }

        /// <summary>
        /// Byte offsets in the dictionary stream. World infos start at 0, the chunk dictionary (a
        /// count, then 8-byte index/offset pairs) starts at 65536, and a non-init save puts the
        /// screenshot and portals at 131072. The pairs fit (131072 − 65536 − 4) / 8 = 8191 times
        /// before reaching the second offset.
        /// </summary>
        public static int mFileHeaderSize = 65536;
        public static int mFileHeaderSize2 = 131072;


        /// <summary>
        /// True before Init has built the lists, and while any chunk still waits in
        /// mChunksToRebuild, mInitList or mRebuildQueue. FlushTerrainLoad keeps calling Update
        /// until this turns false.
        /// </summary>
        public bool Loading
        {
            get
            {
                if (mChunksToRebuild == null)
                    return true;
                if (mChunksToRebuild.Count > 0 || mInitList.Count > 0 || mRebuildQueue.Count > 0)
                    return true;
                return false;
            }
        }

        string mWorldFileName = "";
        /// <summary>
        /// Maps a chunk index to the byte offset of its blob in the data stream, mirroring the
        /// pairs stored after mFileHeaderSize in the dictionary stream.
        /// </summary>
        Dictionary<int, int> mChunkFileOffset;
        Stream mWorldDictionaryFileStream;
        public Stream WorldDictionaryFileStream { get { return mWorldDictionaryFileStream; } set { mWorldDictionaryFileStream = value; } }

        Stream mWorldDataFileStream;
        public Stream WorldDataFileStream { get { return mWorldDataFileStream; } set { mWorldDataFileStream = value; } }
        

        /// <summary>
        /// Saves and closes the open world, then opens filename (null: the title world).
        /// </summary>
        public void SetWorld(string filename)
        {
            SetWorld(filename, true, 0);
        }

        /// <summary>
        /// Closes any open world, saving it when closeOldWithSave is set, then resets the clock and
        /// sets the version to the application's current value before opening filename.
        /// LoadWorldInfos overwrites that version again when an existing header is read.
        /// </summary>
        public void SetWorld(string filename, bool closeOldWithSave, int preferredSeed)
        {
            if (mWorldDictionaryFileStream != null)
            {
                Close(closeOldWithSave);
            }

            mCurrentFileVersion = ApplicationStorage.FileVersion;
            mMSec = 0;
            InitWorld(filename, preferredSeed);
        }

        /// <summary>
        /// Opens the two streams for filename and either creates a new world header or reads the
        /// existing one, choosing by whether the dictionary stream is empty. A null filename uses
        /// memory streams only and leaves mWorldFileName null, so Close later neither saves nor
        /// deletes a temp copy. Init runs last in both cases and needs the seed and grid size that
        /// either branch sets.
        /// </summary>
        public void InitWorld(string filename, int seed)
        {
            mPortals.Clear();

            if (filename == null)
            {
                mWorldDictionaryFileStream = new MemoryStream();
                mWorldDataFileStream = new MemoryStream();
            }
            else
            {
                bool worldAvailable = false;
                // A missing .dic or .data file is replaced by an empty memory stream. A missing
                // dictionary therefore makes this a new world even when a data file exists.
                worldAvailable = Game1.Instance.mAppStorage.GetWorldDataFileStream(filename + ".dic", out mWorldDictionaryFileStream);
                if (!worldAvailable)
                {
                    mWorldDictionaryFileStream = new MemoryStream();
                }
                worldAvailable = Game1.Instance.mAppStorage.GetWorldDataFileStream(filename + ".data", out mWorldDataFileStream);
                if (!worldAvailable)
                {
                    mWorldDataFileStream = new MemoryStream();
                }
            }

            mWorldFileName = filename;

            if (mWorldDictionaryFileStream.Length == 0)
            {
                if (seed == -1)//leave -1 for random;
                {
                    // Casting the tick count to int keeps only its low 32 bits.
                    mPerlinSeed = (int)DateTime.Now.Ticks;
                }
                else
                {
                    mPerlinSeed = seed;
                }
                // New worlds get a 256-chunk grid, so chunk coordinates range from -128 to 127 on
                // each axis.
                mMaxWorldChunkCountPerDimension = 1 << 8;
                mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
                mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf + mMaxWorldChunkCountPerDimensionHalf * mMaxWorldChunkCountPerDimension;
                mCreatorAccountID = -1;
                mCurrentGUID = Guid.NewGuid();
                Game1.Instance.MainHUD.ReInitDefaultMaterialSlots();
                mMSec = 0;
                // In init mode the infos are written with the player at the origin and without a
                // screenshot, so the portal count follows the infos directly. CreateFileDictionary
                // then writes a zero entry count at mFileHeaderSize.
                SaveWorldState(mWorldDictionaryFileStream, true);
                CreateFileDictionary(mWorldDictionaryFileStream);
            }
            else
            {
                ReadFromStreams();
            }

            Init();
        }

        /// <summary>
        /// Reads a saved header in the layout that SaveWorldState wrote: world infos from offset 0,
        /// then the screenshot and portal list from mFileHeaderSize2, and last the chunk
        /// dictionary. The dictionary comes last because it needs mMaxWorldChunkCountPerDimension,
        /// read with the infos, to derive the index constants.
        /// </summary>
        void ReadFromStreams()
        {
            Vector3 playerPos, playerRot;
            LoadWorldInfos(out playerPos, out playerRot);
            Game1.Instance.Player.mPosition = playerPos;
            Game1.Instance.Player.mRotation = playerRot;

            Game1.Instance.MaterialSelectionScreen.SyncMaterialsFromHUD();
            Game1.Instance.Sky.MSec = mMSec;

            mWorldDictionaryFileStream.Position = mFileHeaderSize2;

            Game1.Instance.LoadScreenFromStream(mWorldDictionaryFileStream);

            mPortals = new List<Portal>();
            int pcount = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
            for (int i = 0; i < pcount; i++)
            {
                Portal p = new Portal();
                p.Load(mWorldDictionaryFileStream);
                mPortals.Add(p);
            }
            ReadFileDictionary();
        }

        /// <summary>
        /// Reads the world info block field by field, in exactly the order SaveWorldInfos writes
        /// it. Besides filling this terrain, it writes the twelve HUD material slots and the sky
        /// time, so even a header-only check such as IsValid changes those globals.
        /// </summary>
        internal void LoadWorldInfos(out Vector3 playerPos, out Vector3 playerRot)
        {
            mCurrentFileVersion = StreamHelpers.ReadString(mWorldDictionaryFileStream);
            {
                //try To read guid:
                string g1 = StreamHelpers.ReadString(mWorldDictionaryFileStream);
                Guid emptyGuid = new Guid();
                // Any string other than the default Guid's text must parse as a Guid, or the
                // constructor throws; IsValid and ValidateWorld catch that exception.
                if (emptyGuid.ToString() == g1)
                {
                    mCurrentGUID = Guid.NewGuid();
                }
                else
                {
                    mCurrentGUID = new Guid(g1);
                }
            }
            mPerlinSeed = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
            mMaxWorldChunkCountPerDimension = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
            mWorldName = StreamHelpers.ReadString(mWorldDictionaryFileStream);

            playerPos = StreamHelpers.ReadVector(mWorldDictionaryFileStream);
            playerRot = StreamHelpers.ReadVector(mWorldDictionaryFileStream);

            {
                Game1.Instance.MainHUD.MaterialButtons[0].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[1].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[2].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[3].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[4].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[5].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[6].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[7].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[8].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[9].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[10].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                Game1.Instance.MainHUD.MaterialButtons[11].MaterialType = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
            }

            Game1.Instance.MaterialSelectionScreen.SyncMaterialsFromHUD();

            mMSec = StreamHelpers.ReadFloat(mWorldDictionaryFileStream);
            Game1.Instance.Sky.MSec = mMSec;
            mCreatorAccountID = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);

            if (string.CompareOrdinal(mCurrentFileVersion, 0, "1.4.0.0", 0, 7) > 0)
            {
                ChunkGenerationType = (TerrainGenerationType)StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
            }
            else
            {
                ChunkGenerationType = TerrainGenerationType.TG_Basic;
            }
        }

        /// <summary>
        /// Returns whether the world info block of the dictionary stream can be read without an
        /// exception. The chunk dictionary, the portals and the data stream are not examined, and
        /// any failure is logged and reported as false.
        /// </summary>
        public static bool IsValid(Stream worldDicStream, Stream worldData)
        {
            try
            {
                Terrain t = new Terrain();
                t.WorldDictionaryFileStream = worldDicStream;

                Vector3 playerPos, playerRot;
                t.LoadWorldInfos(out playerPos, out playerRot);

                t.WorldDataFileStream = worldData;
            }
            catch (Exception ex)
            {
                Game1.Instance.DebugLog.Log(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the player's whole neighbourhood synchronously. It recomputes the player's chunk,
        /// calls SetPlayerPos, then calls Update in steps of 0.25 with reshading off until Loading
        /// reports false. mMSec is restored afterwards so the flush does not advance the world
        /// clock, and every active chunk is relit at the end. Each step loads at most one chunk
        /// from mInitList.
        /// </summary>
        public void FlushTerrainLoad()
        {
            Game1.Instance.Sky.Update(0f, Vector3.Zero, Vector3.Zero);

            Vector3 playerPos = Game1.Instance.Player.mPosition;
            // Truncate, then step negatives down: X = -20 gives -1.25, truncated to -1, then -2,
            // which is the chunk holding x = -20.
            int chunkindX = (int)(playerPos.X / mChunkSize);
            int chunkindZ = (int)(playerPos.Z / mChunkSize);
            if (playerPos.X < 0)
                chunkindX--;
            if (playerPos.Z < 0)
                chunkindZ--;

            SetPlayerPos(chunkindX, chunkindZ);

            float tmpSec = mMSec;

            while (Loading)
            {
                Update(playerPos, 0.25f, false);
            }

            mMSec = tmpSec;

            foreach (int i in mActiveList)
            {
                Chunk ch = null;
                if(mChunkIndexMap.TryGetValue(i,out ch))
                    ch.Relight();
            }
        }

        /// <summary>
        /// Writes the world info block at offset 0, then the portal list. When init is false it
        /// also records the player's position and rotation and stores a freshly rendered screenshot
        /// at mFileHeaderSize2, so the portals land after the screenshot. In init mode the player
        /// values stay zero and the portals directly follow the infos.
        /// </summary>
        private void SaveWorldState(Stream directoryStream, bool init)
        {
            directoryStream.Position = 0;

            Vector3 playerPos = Vector3.Zero;
            if (Game1.Instance.Player != null && !init)
                playerPos = Game1.Instance.Player.mPosition;
            Vector3 orien = Vector3.Zero;
            if (Game1.Instance.Player != null && !init)
                orien = Game1.Instance.Player.mRotation;
            SaveWorldInfos(directoryStream, playerPos, orien);

            if (!init)
            {
                directoryStream.Position = mFileHeaderSize2;
                Game1.Instance.RenderToTexture();
                Game1.Instance.SaveScreenToStream(directoryStream);
            }

            int pncount = mPortals.Count;
            StreamHelpers.WriteInt32(directoryStream, pncount);
            foreach (Portal p in mPortals)
            {
                p.Save(directoryStream);
            }
        }

        /// <summary>
        /// The field order here defines the header format that LoadWorldInfos reads back: version,
        /// GUID, seed, grid size, name, player position and rotation, twelve material slots, clock,
        /// creator account and generation type.
        /// </summary>
        internal void SaveWorldInfos(Stream directoryStream, Vector3 playerPos, Vector3 playerRot)
        {
            StreamHelpers.WriteString(directoryStream, mCurrentFileVersion);
            StreamHelpers.WriteString(directoryStream, mCurrentGUID.ToString());
            StreamHelpers.WriteInt32(directoryStream, mPerlinSeed);

            StreamHelpers.WriteInt32(directoryStream, mMaxWorldChunkCountPerDimension);

            StreamHelpers.WriteString(directoryStream, mWorldName);

            StreamHelpers.WriteVector(directoryStream, playerPos);
            StreamHelpers.WriteVector(directoryStream, playerRot);

            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[0].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[1].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[2].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[3].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[4].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[5].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[6].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[7].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[8].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[9].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[10].MaterialType);
            StreamHelpers.WriteInt32(directoryStream, Game1.Instance.MainHUD.MaterialButtons[11].MaterialType);

            StreamHelpers.WriteFloat(directoryStream, mMSec);
            Game1.Instance.Sky.MSec = mMSec;

            // The current account becomes the creator when none is set yet (-1), or when the user
            // holds the UploadOverWriteCreator permission bit; otherwise the stored creator is
            // kept.
            bool canOverwrite = (Game1.Instance.mConnectionManager.UserPerm & CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator) == CloudService.ConnectionManager.UserPermissions.UploadOverWriteCreator;
            if (mCreatorAccountID == -1 || canOverwrite)
            {
                mCreatorAccountID = Game1.Instance.mConnectionManager.AccountID;
            }
            StreamHelpers.WriteInt32(directoryStream, mCreatorAccountID);
            StreamHelpers.WriteInt32(directoryStream, (int)mChunkGenerationType);
        }

        /// <summary>
        /// Does a full header read on a throwaway terrain, then checks that the dictionary holds
        /// exactly one entry per whole 65560-byte blob in the data stream. ReadFromStreams already
        /// calls ReadFileDictionary, which rebuilds a mismatched dictionary into dicStream, so this
        /// check can rewrite the stream it validates.
        /// </summary>
        internal static bool ValidateWorld(Stream dicStream, Stream dataStream)
        {
            try
            {
                Terrain t = new Terrain();
                t.mWorldDictionaryFileStream = dicStream;
                t.mWorldDataFileStream = dataStream;

                t.ReadFromStreams();

                // 64 × 16 × 16 cells of 4 bytes make 65536 bytes; adding 24 gives 65560 bytes per
                // chunk blob. A data stream of 196690 bytes therefore counts as 3 blobs.
                int chunkblobsize = Terrain.MapHeight * Terrain.ChunkSize * Terrain.ChunkSize * 4 + 8 + 16;
                if (t.ChunkFileOffset.Count != dataStream.Length / chunkblobsize)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugLogScreen.Instance.LogError(ex.Message, ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts an empty chunk dictionary in memory and writes a zero entry count at
        /// mFileHeaderSize; AddNewChunkEntryToDictionary appends entries afterwards.
        /// </summary>
        private void CreateFileDictionary(Stream directoryTemp)
        {
            mChunkFileOffset = new Dictionary<int, int>();
            //store start position
            directoryTemp.Position = mFileHeaderSize;
            //write zero count                
            StreamHelpers.WriteInt32(directoryTemp, 0);
        }

        /// <summary>
        /// Loads the index-to-offset pairs from the dictionary stream into mChunkFileOffset, where
        /// a repeated chunk index keeps the last offset read. If the number of distinct entries
        /// differs from the number of whole blobs in the data stream, the mismatch is logged and
        /// the dictionary is rebuilt by scanning the data stream.
        /// </summary>
        private void ReadFileDictionary()
        {

            mChunkFileOffset = new Dictionary<int, int>();
            // The index constants must come from the grid size just read before any chunk index is
            // decoded or recomputed, including during recovery.
            mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
            mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf + mMaxWorldChunkCountPerDimensionHalf * mMaxWorldChunkCountPerDimension;

            int chunkblobsize = Terrain.MapHeight * Terrain.ChunkSize * Terrain.ChunkSize * 4 + 8 + 16;

            mWorldDictionaryFileStream.Position = mFileHeaderSize;
            //read new count
            int changedChunkFileCount = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
            for (int i = 0; i < changedChunkFileCount; i++)
            {
                int chunkindex = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                int val = StreamHelpers.ReadInt32(mWorldDictionaryFileStream);
                mChunkFileOffset[chunkindex] = val;
            }

            if (mChunkFileOffset.Count != mWorldDataFileStream.Length / chunkblobsize)
            {
                DebugLogScreen.Instance.LogError("ChunkFileOffset.Count ( " + mChunkFileOffset.Count + " != " + mWorldDataFileStream.Length / chunkblobsize, null);
                RecoverFileDictionaryEntries(mWorldDictionaryFileStream, mWorldDataFileStream);
            }
        }
        /// <summary>
        /// Builds a new dictionary stream from a data stream alone. It writes an init-mode header
        /// from this terrain's current fields, then one entry per blob found in chunkDataStream. It
        /// returns null if anything throws or the scan fails.
        /// </summary>
        internal Stream RecoverFileDictionaryComplete(Stream chunkDataStream)
        {
            try
            {
                MemoryStream directoryStream = new MemoryStream();

                SaveWorldState(directoryStream, true);

                // RecoverFileDictionaryEntries turns blob coordinates into keys with
                // GetIndexByChunkCoord, which depends on the half-size value, so that value must
                // be set first.
                mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
                mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf + mMaxWorldChunkCountPerDimensionHalf * mMaxWorldChunkCountPerDimension;

                if (!RecoverFileDictionaryEntries(directoryStream, chunkDataStream))
                    return null;

                return directoryStream;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Rewrites the chunk dictionary in dirTemp from the blobs themselves. Each blob begins
        /// with five 32-bit values, of which the second and third are the chunk x and z. The
        /// entry's offset is the blob's place in the scan, i·65560. The data stream's position is
        /// restored afterwards, and any exception makes the method return false.
        /// </summary>
        private bool RecoverFileDictionaryEntries(Stream dirTemp, Stream chunkDataStream)
        {
            try
            {
                mChunkFileOffset = new Dictionary<int, int>();
                int chunkblobsize = Terrain.MapHeight * Terrain.ChunkSize * Terrain.ChunkSize * 4 + 8 + 16;
                dirTemp.Position = mFileHeaderSize;
                long streamPosBackup = chunkDataStream.Position;


                chunkDataStream.Position = 0;
                // Only whole blobs are scanned; trailing bytes fewer than 65560 are ignored.
                int chunkcount = (int)chunkDataStream.Length / chunkblobsize;

                CreateFileDictionary(dirTemp);

                long curBlobOffset = 0;
                for (int i = 0; i < chunkcount; i++)
                {
                    StreamHelpers.ReadInt32(chunkDataStream);
                    int chunkPosX = StreamHelpers.ReadInt32(chunkDataStream);
                    int chunkPosZ = StreamHelpers.ReadInt32(chunkDataStream);
                    StreamHelpers.ReadInt32(chunkDataStream);
                    StreamHelpers.ReadInt32(chunkDataStream);

                    int chIndex = GetIndexByChunkCoord(chunkPosX, chunkPosZ);

                    AddNewChunkEntryToDictionary(dirTemp, chIndex, (int)curBlobOffset);

                    curBlobOffset += chunkblobsize;
                    // Seeking to the next multiple of the blob size skips the rest of the current
                    // blob after the five values read above.
                    chunkDataStream.Position = curBlobOffset;
                }
                chunkDataStream.Position = streamPosBackup;

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// Chunk Caches

        internal int AddNewChunkEntryToDictionary(int chunkindex)
        {
            // A new chunk's blob is given the current end of the data stream, so each entry added
            // this way points past every existing blob.
            int pos = (int)mWorldDataFileStream.Length;
            return AddNewChunkEntryToDictionary(mWorldDictionaryFileStream, chunkindex, pos);
        }


        /// <summary>
        /// Records chunkindex at the given offset both in mChunkFileOffset and in the stream: the
        /// stored count is read, incremented and written back, then the pair goes into slot count −
        /// 1. With 2 entries, for example, the count becomes 3 and the pair is written at 65536 + 4
        /// + 8·2 = 65556. Adding an index that is already present appends a second pair, while the
        /// in-memory map keeps only the newest offset.
        /// </summary>
        internal int AddNewChunkEntryToDictionary(Stream directoryTemp, int chunkindex, int chunkFileOffsetPos)
        {
            ChunkFileOffset[chunkindex] = chunkFileOffsetPos;
            directoryTemp.Position = mFileHeaderSize;
            int changedChunkFileCount = StreamHelpers.ReadInt32(directoryTemp);
            changedChunkFileCount++;

            directoryTemp.Position = mFileHeaderSize;
            StreamHelpers.WriteInt32(directoryTemp, changedChunkFileCount);

            directoryTemp.Position = 8 * (changedChunkFileCount - 1) + mFileHeaderSize + 4;
            StreamHelpers.WriteInt32(directoryTemp, chunkindex);
            StreamHelpers.WriteInt32(directoryTemp, chunkFileOffsetPos);
            return chunkFileOffsetPos;
        }

        #endregion

        #region Helper

        public Dictionary<int, Chunk> ChunkIndexMap { get { return mChunkIndexMap; } }
        public List<int> ActiveList { get { return mActiveList; } }
        public CachedInstanceManager<Chunk> ChunkInstances { get { return mChunkInstances; } }
        public List<Chunk> InFOV { get { return inFOV; } }

        /// <summary>
        /// Resets the in-memory world for the current seed and grid size. It rebuilds both noise
        /// generators, the index constants and an empty chunk map and queues, then starts loading
        /// around chunk (0,0).
        /// </summary>
        public void Init()
        {
            // int.MinValue never equals a real chunk coordinate, so the next SetPlayerPos always
            // recomputes the active set.
            mRootX = int.MinValue;
            mRootZ = int.MinValue;

            mPerlin = new Perlin();
            mPerlin2 = new Perlin();
            mPerlin.Initialize(mPerlinSeed);
            mPerlin2.Initialize(mPerlinSeed + 2);
            mMaxWorldChunkCountPerDimensionHalf = mMaxWorldChunkCountPerDimension / 2;
            mMaxWorldChunkCountPerDimensionFixOffset = mMaxWorldChunkCountPerDimensionHalf + mMaxWorldChunkCountPerDimensionHalf * mMaxWorldChunkCountPerDimension;

            mChunkIndexMap = new Dictionary<int, Chunk>();

            mActiveList = new List<int>();
            mInActiveList = new List<int>();

            mInitList = new List<int>();
            mChunksToRebuild = new List<Chunk>();
            mChunksToRelight = new List<Chunk>();
            CreateWorldGraphics();

        }

        static Dictionary<int, Vector2[]> mRadiusOffsets = new Dictionary<int, Vector2[]>();
        /// <summary>
        /// Fills mRadiusOffsets for radii 0 to 12 with every integer offset (i, k) whose length is
        /// strictly below r, keyed by that length in a BinaryArray. It must run before
        /// SetPlayerPos, which looks up Game1.Instance.DrawRange here, so the draw range must stay
        /// within 0..12. For r = 2 it keeps (0,0), the four axis offsets at length 1 and the four
        /// diagonals at about 1.41, nine in all.
        /// </summary>
        public static void PreCalcRadiusOffsets()
        {
            for(int r = 0; r < 13; r++){
                var list = new BinaryArray<float, Vector2>();
                Vector2 zero = Vector2.Zero;
                for (int i = -r; i <= r; i++)
                {
                    for (int k = -r; k <= r; k++)
                    {
                        Vector2 currVector = new Vector2(i, k);
                        float currDist = currVector.Length();
                        if (currDist < r)
                            list.Add(currDist, currVector);
                    }
                }
                // The strict test leaves radius 0 empty, so the centre offset is added by hand and
                // a draw range of 0 still loads the player's chunk.
                if (r == 0)
                    list.Add(0, Vector2.Zero);
                list.Build();
                mRadiusOffsets[r] = list.ValueArray.ToList().ToArray();
            }
        }

        int mRootX, mRootZ;

        /// <summary>
        /// Packs signed chunk coordinates into one non-negative key by shifting both by half the
        /// grid width. With N = 256, chunk (-1, 2) gives (−1 + 128) + (2 + 128)·256 = 33407. The
        /// key stays unique only while both coordinates lie within −Half..Half−1.
        /// </summary>
        public int GetIndexByChunkCoord(int chunkX, int chunkY)
        {
            int index = (chunkX + mMaxWorldChunkCountPerDimensionHalf) + (chunkY + mMaxWorldChunkCountPerDimensionHalf) * mMaxWorldChunkCountPerDimension;
            return index;
        }

        /// <summary>
        /// Inverse of GetIndexByChunkCoord: 33407 / 256 = 130, minus 128 gives z = 2, and 33407 −
        /// 130·256 − 128 gives x = −1.
        /// </summary>
        public void GetChunkCoordByIndex(int index, out int chunkX, out int chunkY)
        {
            chunkY = (index / mMaxWorldChunkCountPerDimension) - mMaxWorldChunkCountPerDimensionHalf;
            chunkX = index - ((chunkY + mMaxWorldChunkCountPerDimensionHalf) * mMaxWorldChunkCountPerDimension) - mMaxWorldChunkCountPerDimensionHalf;
        }

        Chunk benchCH = new Chunk();

        /// <summary>
        /// Keyed by the index of a chunk not yet loaded; each entry lists the chunks that asked for
        /// it as a neighbour. InformWaitingChunks resolves an entry when that chunk loads, and
        /// SetPlayerPos drops it when the index is unloaded.
        /// </summary>
        Dictionary<int, List<ChunkDependency>> mDependencyMap = new Dictionary<int, List<ChunkDependency>>();
        /// <summary>
        /// Chunks that passed the frustum test in the last Draw; DrawWaterLayer reuses this list.
        /// </summary>
        List<Chunk> inFOV = new List<Chunk>();

        /// <summary>
        /// Pool from which InitChunk takes chunks and to which unloading and clearing return them.
        /// </summary>
        private void CreateTemplateCubes()
        {
            mChunkInstances = new CachedInstanceManager<Chunk>(20);
        }

        /// <summary>
        /// Releases every loaded chunk, saving each one first when save is set, and empties every
        /// chunk list and map so nothing refers to a freed instance. Indices that were only queued
        /// in mInitList and never loaded are simply dropped.
        /// </summary>
        public void ClearChunkCaches(bool save)
        {
            // The active and inactive lists are merged without repeats, so no chunk is saved,
            // disposed or freed twice.
            List<int> newChunkList = new List<int>();
            foreach (int i in mActiveList)
            {
                if (!newChunkList.Contains(i))
                {
                    newChunkList.Add(i);
                }
            }
            foreach (int i in mInActiveList)
            {
                if (!newChunkList.Contains(i))
                {
                    newChunkList.Add(i);
                }
            }

            foreach (int i in newChunkList)
            {
                Chunk ch = null;
                if (mChunkIndexMap.TryGetValue(i, out ch))
                {
                    mChunksToRebuild.Remove(ch);
                    mChunksToRelight.Remove(ch);
                    if (save)
                    {
                        ch.Save();
                    }
                    ch.Dispose();
                    mChunkInstances.Free(ch);
                }
            }

            mRebuildQueue.Clear();
            mActiveList.Clear();
            mInActiveList.Clear();
            mChunkIndexMap.Clear();
            newChunkList.Clear();
            mDependencyMap.Clear();
            mInitList.Clear();
        }

        /// <summary>
        /// Returns the chunk coordinate for a world position by dividing by 16, subtracting one for
        /// negative coordinates, then truncating: X = -20 gives -1.25, then -2.25, then -2.
        /// </summary>
        public Vector2 GetChunkXZ(Vector3 pos)
        {
            float tmpx2 = pos.X / mChunkSize;
            float tmpz2 = pos.Z / mChunkSize;

            if (pos.X < 0)
                tmpx2--;
            if (pos.Z < 0)
                tmpz2--;

            return new Vector2((int)tmpx2, (int)tmpz2);
        }

        public void ResetBuffers()
        {
            // Only active chunks have their buffers reset; loaded inactive chunks keep theirs.
            foreach (int index in mActiveList)
            {
                Chunk ch = null;
                if (mChunkIndexMap.TryGetValue(index, out ch))
                    ch.ResetBuffers();
            }
        }

        /// <summary>
        /// Loads one chunk: takes an instance from the pool, lets it initialise itself at the
        /// decoded coordinates and registers it. If the index is in the active list, the chunk asks
        /// for its eight neighbours and is rebuilt and shown only when all are present; otherwise
        /// it is recorded as inactive. In both cases, chunks already waiting on this one are linked
        /// to it before its index leaves mInitList.
        /// </summary>
        private void InitChunk(int index)
        {
            int x, z;
            GetChunkCoordByIndex(index, out x, out z);

            Chunk newChunk = mChunkInstances.Get();
            
            newChunk.Init(this, x, z);

            mChunkIndexMap[index] = newChunk;

            if (mActiveList.Contains(index)) {
                if (AddNeededDependencies(newChunk))
                {
                    newChunk.Rebuild(false);
                    newChunk.Visible = true;
                }
            }
            else
            {
                mInActiveList.Add(index);
            }
            InformWaitingChunks(newChunk);
            mInitList.Remove(index);
        }

        /// <summary>
        /// Completes the neighbour links owed to a freshly loaded chunk. For each waiting dependant
        /// that is still loaded, the two chunks are linked in opposite directions: a dependant that
        /// wanted a North neighbour gets ch as mNorth, and ch gets it as mSouth. A dependant that
        /// now has all its neighbours moves from the inactive to the active list if it was
        /// inactive, and is rebuilt and shown. The entry is then removed, so each recorded
        /// dependency is handled once.
        /// </summary>
        private void InformWaitingChunks(Chunk ch)
        {
            List<ChunkDependency> waitingList = null;
            if (mDependencyMap.TryGetValue(ch.mIndex, out waitingList))
            {
                {
                    foreach (ChunkDependency der in waitingList)
                    {
                        int dependantChunkIndex = der.DependantChunkIndex;
                        Chunk dch = null;
                        if (mChunkIndexMap.TryGetValue(dependantChunkIndex, out dch))
                        {

                            //possible problems here if one chunk was read twice
                            switch (der.DependencyDirection)
                            {
                                case ChunkDependency.Direction.North:
                                    dch.mNorth = ch;
                                    ch.mSouth = dch;
                                    break;
                                case ChunkDependency.Direction.South:
                                    dch.mSouth = ch;
                                    ch.mNorth = dch;
                                    break;
                                case ChunkDependency.Direction.West:
                                    dch.mWest = ch;
                                    ch.mEast = dch;
                                    break;
                                case ChunkDependency.Direction.East:
                                    dch.mEast = ch;
                                    ch.mWest = dch;
                                    break;
                                case ChunkDependency.Direction.NorthWest:
                                    dch.mNorthWest = ch;
                                    ch.mSouthEast = dch;
                                    break;
                                case ChunkDependency.Direction.NorthEast:
                                    dch.mNorthEast = ch;
                                    ch.mSouthWest = dch;
                                    break;
                                case ChunkDependency.Direction.SouthWest:
                                    dch.mSouthWest = ch;
                                    ch.mNorthEast = dch;
                                    break;
                                case ChunkDependency.Direction.SouthEast:
                                    dch.mSouthEast = ch;
                                    ch.mNorthWest = dch;
                                    break;
                            }
                            if (dch.IsFullConnected)
                            {
                                if (mInActiveList.Contains(dependantChunkIndex))
                                {
                                    mInActiveList.Remove(dependantChunkIndex);
                                    if (!mActiveList.Contains(dependantChunkIndex))
                                        mActiveList.Add(dependantChunkIndex);
                                }
                                dch.Rebuild(false);
                                dch.Visible = true;
                            }
                        }
                    }
                    mDependencyMap.Remove(ch.mIndex);
                }
            }
        }



        #endregion

        #region update, load and deltaPlayerPos
        /// <summary>
        /// Advances the world by msec and does a bounded amount of loading work. Each call makes at
        /// most one incremental rebuild step and one chunk load, then runs every queued relight and
        /// the per-chunk updates. With timeReshade set it also queues the active chunk shaded
        /// longest ago for relighting. That happens at most once per 0.05 of accumulated msec, and
        /// only when the chunk's last shade is more than 3 behind the sky clock.
        /// </summary>
        public void Update(Vector3 playerPos, float msec, bool timeReshade)
        {
            mMSec += msec;
            mLastShadeAdd += msec;
            int chunkindX = (int)(playerPos.X / mChunkSize);
            int chunkindZ = (int)(playerPos.Z / mChunkSize);
            if (playerPos.X < 0)
                chunkindX--;
            if (playerPos.Z < 0)
                chunkindZ--;

            if (mRebuildQueue.Count > 0)
            {
                Chunk ch = mRebuildQueue[0];
                // Each step passes the head chunk a limit four beyond its mLastRebuildZ.
                if (ch.RebuildIncremental(ch.mLastRebuildZ + 4))
                {
                    mRebuildQueue.RemoveAt(0);
                    ch.Visible = true;
                }
            }


            {
                // The loop body runs once, so one index leaves mInitList per Update.
                for (int k = 1; k > 0; k--)
                {
                    if (mInitList.Count > 0)
                    {
                        int index = mInitList[0];
                        InitChunk(index);
                    }
                }
            }

            // The relights run over a copy because each chunk is removed from mChunksToRelight
            // inside the loop, which would otherwise break the enumeration.
            var initList = new List<Chunk>(mChunksToRelight);
            foreach (Chunk ch in initList)
            {
                ch.Relight();
                mChunksToRelight.Remove(ch);
            }

            float minLastShadeTime = float.MaxValue;
            Chunk chToRelightCand = null;

            foreach (int index in mActiveList)
            {

                Chunk ch = null;
                if (mChunkIndexMap.TryGetValue(index, out ch))
                {
                    ch.Update(msec);

                    // Tracks the active chunk with the smallest LastShadeTime; on a tie the one
                    // earlier in mActiveList is kept.
                    if (ch.LastShadeTime < minLastShadeTime)
                    {
                        minLastShadeTime = ch.LastShadeTime;
                        chToRelightCand = ch;
                    }

                    if (ch.mNeedsRelight)
                    {
                        ch.Relight();
                    }
                }

            }

            float age = Game1.Instance.Sky.MSec;
            float newShadeAddInterval = 3;
            float newShadeAddIntervalMin = 0.05f;

            // Example: with the sky clock at 10 and the oldest shade time at 6.5, the gap of 3.5
            // exceeds 3, so that chunk is queued, provided more than 0.05 has built up in
            // mLastShadeAdd since the last such pick.
            if (timeReshade && chToRelightCand != null && mLastShadeAdd > newShadeAddIntervalMin && age - minLastShadeTime > newShadeAddInterval)
            {
                mLastShadeAdd = 0;
                MarkChunkForLighting(chToRelightCand);
            }
        }

        /// <summary>
        /// Fills one empty neighbour slot of a chunk. If the neighbour at (x, y) is already loaded,
        /// it is stored through the ref and the method returns true. Otherwise the neighbour is
        /// queued for loading, a ChunkDependency naming the missing index, the direction and the
        /// waiting chunk is recorded under the missing index, and the method returns false. The
        /// list is not checked for repeats, so asking twice records two entries.
        /// </summary>
        private bool SatisfyDependency(int dependantChunkIndex, ref Chunk chunkConnectionToBeFilled, int x, int y, ChunkDependency.Direction dir)
        {
            int index;
            if (chunkConnectionToBeFilled == null)
            {
                Chunk node = AddChunkForCompleteDeferredLoading(x, y, false, out index);
                if (node != null)
                {
                    chunkConnectionToBeFilled = node;
                    return true;
                }
                if (mDependencyMap.ContainsKey(index) == false)
                    mDependencyMap[index] = new List<ChunkDependency>();
                mDependencyMap[index].Add(new ChunkDependency(index, dir, dependantChunkIndex));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requests all eight neighbours: North at z−1, South at z+1, West at x−1, East at x+1 and
        /// the four diagonals. It returns true only if every slot ends up filled. Every request
        /// runs regardless of earlier failures, so all missing neighbours are queued in one pass.
        /// </summary>
        private bool AddNeededDependencies(Chunk ch)
        {
            bool add = true;
            if (!SatisfyDependency(ch.mIndex, ref ch.mNorth, ch.mX, ch.mZ - 1, ChunkDependency.Direction.North))
                add = false;
            if (!SatisfyDependency(ch.mIndex, ref ch.mSouth, ch.mX, ch.mZ + 1, ChunkDependency.Direction.South))
                add = false;
            if (!SatisfyDependency(ch.mIndex, ref ch.mWest, ch.mX - 1, ch.mZ, ChunkDependency.Direction.West))
                add = false;
            if (!SatisfyDependency(ch.mIndex, ref ch.mEast, ch.mX + 1, ch.mZ, ChunkDependency.Direction.East))
                add = false;


            if (!SatisfyDependency(ch.mIndex, ref ch.mNorthWest, ch.mX - 1, ch.mZ - 1, ChunkDependency.Direction.NorthWest))
                add = false;
            if (!SatisfyDependency(ch.mIndex, ref ch.mNorthEast, ch.mX + 1, ch.mZ - 1, ChunkDependency.Direction.NorthEast))
                add = false;
            if (!SatisfyDependency(ch.mIndex, ref ch.mSouthWest, ch.mX - 1, ch.mZ + 1, ChunkDependency.Direction.SouthWest))
                add = false;
            if (!SatisfyDependency(ch.mIndex, ref ch.mSouthEast, ch.mX + 1, ch.mZ + 1, ChunkDependency.Direction.SouthEast))
                add = false;
            return add;
        }

        /// <summary>
        /// Adds the chunk with the specified index by pushing it on the init stack for setting the higher chunk dependencies.
        /// </summary>
        /// <param name="chunkIndex">Chunk index.</param>
        private Chunk AddChunkForCompleteDeferredLoading(int chunkIndex, bool recursive)
        {
            // SetPlayerPos passes recursive = true, so chunks inside the radius also pull in their
            // neighbours; SatisfyDependency passes false, so its lookups stop after one level.
            if (mChunkIndexMap.ContainsKey(chunkIndex))
            {
                Chunk ch = mChunkIndexMap[chunkIndex];
                if (recursive)
                    AddNeededDependencies(ch);
                return ch;
            }

            if (!mInitList.Contains(chunkIndex))
            {
                mInitList.Add(chunkIndex);
            }

            return null;
        }

        private Chunk AddChunkForCompleteDeferredLoading(int x, int z, bool recursive, out int chunkIndex)
        {
            int index = GetIndexByChunkCoord(x, z);
            chunkIndex = index;
            return AddChunkForCompleteDeferredLoading(index, recursive);
        }

        /// <summary>
        /// Recomputes which chunks surround the player. Each offset in the disc for the draw range
        /// becomes an active index that is queued for loading, or rebuilt if it is already loaded
        /// and fully linked. Active chunks that fall out of the disc are hidden and made inactive,
        /// and the player's chunk and its eight neighbours load on the spot. Inactive chunks more
        /// than drawRange + 3 chunks away on either axis are saved, disposed, returned to the pool
        /// and forgotten.
        /// </summary>
        private void SetPlayerPos(int xPlayerChunk, int zPlayerChunk)
        {
            // Skips all work while the player stays in the same chunk, unless nothing is active
            // yet.
            if (mRootX == xPlayerChunk && mRootZ == zPlayerChunk && mActiveList.Count > 0)
                return;


            int drawRange = Game1.Instance.DrawRange;
            // The whole disc must fit inside the grid, or the call changes nothing. With N = 256
            // and a draw range of 8, x must satisfy x − 8 ≥ −128 and x + 8 < 128, so x lies in
            // −120..119, and likewise z.
            if (xPlayerChunk - drawRange < -mMaxWorldChunkCountPerDimensionHalf)
                return;
            if (xPlayerChunk + drawRange >= mMaxWorldChunkCountPerDimensionHalf)
                return;
            if (zPlayerChunk - drawRange < -mMaxWorldChunkCountPerDimensionHalf)
                return;
            if (zPlayerChunk + drawRange >= mMaxWorldChunkCountPerDimensionHalf)
                return;

            List<int> newChunkList = new List<int>();


            foreach (Vector2 offset in mRadiusOffsets[drawRange])
            {//on mMaxWorldChunkCountPerDimension scale
                int index = GetIndexByChunkCoord((int)(xPlayerChunk + offset.X), (int)(zPlayerChunk + offset.Y));
                                

                Chunk chadded = AddChunkForCompleteDeferredLoading(index, true);
                if (chadded != null && chadded.IsFullConnected)
                {
                    chadded.Rebuild(false);
                }
                newChunkList.Add(index);
            }


            mRootX = xPlayerChunk;
            mRootZ = zPlayerChunk;

            //find the ActiveChunks that are no longer in Radius and mark them for unloading
            foreach (int i in mActiveList)
            {
                if (!newChunkList.Contains(i) && !mInActiveList.Contains(i))
                {
                    Chunk ch = null;
                    if (mChunkIndexMap.TryGetValue(i, out ch))
                        ch.Visible = false;
                    mInActiveList.Add(i);
                }
            }

            // The new list replaces the active list outright, so the active order follows the
            // offset order in mRadiusOffsets.
            mActiveList = newChunkList;

            // Loading the centre chunk and its ring immediately means the player's own chunk
            // exists before Update has worked through mInitList.
            LoadChunkInstantly(xPlayerChunk, zPlayerChunk, true);

            {
                List<int> unloadList = new List<int>();
                // Unloading uses a square of half-width drawRange + 3 around the player, wider
                // than the disc, so chunks just outside the disc stay loaded and are returned as
                // they are if requested again. With a range of 8, only chunks more than 11 away on
                // x or z are unloaded.
                int unloadDistFactor = drawRange + 3;

                //find the inactive chunks that are out of range and mark them for unloading
                foreach (int i in mInActiveList)
                {
                    int currX, currZ;
                    GetChunkCoordByIndex(i, out currX, out currZ);
                    if (Math.Abs(xPlayerChunk - currX) > unloadDistFactor ||
                        Math.Abs(zPlayerChunk - currZ) > unloadDistFactor)
                    {
                        unloadList.Add(i);
                    }
                }


                // Each unloaded index is also removed from the init queue and the dependency map,
                // so a later load of it starts with no old neighbour requests.
                foreach (int i in unloadList)
                {
                    Chunk ch = null;
                    if (mChunkIndexMap.TryGetValue(i, out ch)) 
                    {
                        {
                            mChunksToRebuild.Remove(ch);
                            mChunksToRelight.Remove(ch);
                            ch.Save();
                            ch.Dispose();
                            mChunkInstances.Free(ch);
                        }
                    }
                    mInitList.Remove(i);
                    mDependencyMap.Remove(i);
                    mChunkIndexMap.Remove(i);
                    mInActiveList.Remove(i);
                }
            }
        }
        /// <summary>
        /// Loads the chunk at (x, z) at once instead of through mInitList, and returns its index.
        /// With complete set, the eight neighbours are loaded first without their own rings. The
        /// centre is then initialised or, if it is already loaded but missing neighbours, asked for
        /// them again.
        /// </summary>
        public int LoadChunkInstantly(int x, int z, bool complete)
        {
            int index = GetIndexByChunkCoord(x, z);

            if (complete)
            {
                LoadChunkInstantly(x, z - 1, false);
                LoadChunkInstantly(x, z + 1, false);
                LoadChunkInstantly(x - 1, z, false);
                LoadChunkInstantly(x + 1, z, false);
                LoadChunkInstantly(x - 1, z - 1, false);
                LoadChunkInstantly(x + 1, z - 1, false);
                LoadChunkInstantly(x - 1, z + 1, false);
                LoadChunkInstantly(x + 1, z + 1, false);
            }

            Chunk ch = null;
            if (mChunkIndexMap.TryGetValue(index, out ch))
            {
                if (complete && !ch.IsFullConnected)
                {
                    AddNeededDependencies(ch);
                }
            }
            else
            {
                InitChunk(index);
            }

            return index;
        }
        #endregion

        #region drawing
        /// <summary>
        /// Draws the terrain around playerPos. It first updates the active set for the player's
        /// chunk, then rebuilds inFOV from the active chunks whose bounding box is not disjoint
        /// from the view frustum, counting triangles both of all active chunks and of those in
        /// view. Solid geometry of every chunk in view is drawn with SolidEffect, then transparent
        /// geometry with AlphaEffect; each effect takes its fog flag from Game1 and has its first
        /// pass applied once.
        /// </summary>
        public void Draw(Vector3 playerPos, Vector3 playerDir, float range)
        {
            mVisibleTriangles = 0;
            mActiveTriangles = 0;


            Vector2 chunkIndex = GetChunkXZ(playerPos);

            int chunkindX = (int)chunkIndex.X;
            int chunkindZ = (int)chunkIndex.Y;

            SetPlayerPos(chunkindX, chunkindZ);
            inFOV = new List<Chunk>();

            foreach (int i in mActiveList)
            {
                Chunk ch = null;
                if (mChunkIndexMap.TryGetValue(i, out ch))
                {
                    ch.Visible = true;

                    ContainmentType test = Game1.Instance.ViewFrustum.Contains(ch.mAABB);

                    if (test != ContainmentType.Disjoint)
                    {
                        inFOV.Add(ch);
                        mVisibleTriangles += ch.ChunkTriangleCount;
                    }
                    mActiveTriangles += ch.ChunkTriangleCount;
                }
            }


            Game1.Instance.SolidEffect.FogEnabled = Game1.Instance.mFogEnabled;
            Game1.Instance.SolidEffect.CurrentTechnique.Passes[0].Apply();

            foreach (Chunk ch in inFOV)
            {
                ch.DrawSolid();
            }

            Game1.Instance.AlphaEffect.FogEnabled = Game1.Instance.mFogEnabled;
            Game1.Instance.AlphaEffect.CurrentTechnique.Passes[0].Apply();

            foreach (Chunk ch in inFOV)
            {
                ch.DrawTransparent();
            }
        }

        /// <summary>
        /// Draws water for the chunks the last Draw call found in view, so it belongs after Draw in
        /// the same frame. It first switches SolidEffect's texture to the water texture.
        /// </summary>
        internal void DrawWaterLayer()
        {
            Game1.Instance.SolidEffect.Texture = Game1.Instance.WaterTexture.Texture;
            Game1.Instance.SolidEffect.CurrentTechnique.Passes[0].Apply();
            foreach (Chunk ch in inFOV)
            {
                ch.DrawWater();
            }
        }
        #endregion

        #region Rebuild
        public void MarkChunkForRelease(Chunk chunkToRelease)
        {
            int index = GetIndexByChunkCoord(chunkToRelease.mX, chunkToRelease.mZ);
            if (!mInActiveList.Contains(index))
            {
                mInActiveList.Remove(index);
            }
        }

        float mLastShadeAdd;

        /// <summary>
        /// Queues a chunk for relighting at most once; Update relights and removes every queued
        /// chunk on its next call.
        /// </summary>
        public void MarkChunkForLighting(Chunk chunkToRelight)
        {
            if (!mChunksToRelight.Contains(chunkToRelight))
            {
                mChunksToRelight.Add(chunkToRelight);
            }
        }

        #endregion

        #region fields
        bool mDrawPresorted = true;

        /// <summary>
        /// Loaded chunks by index. mActiveList holds the indices of the current draw disc,
        /// mInActiveList holds loaded chunks that were outside the active list when they loaded or
        /// left it later, and mInitList holds indices queued for loading. One index can be in both
        /// mActiveList and mInitList while it waits to load.
        /// </summary>
        Dictionary<int, Chunk> mChunkIndexMap;
        List<int> mInitList;
        List<int> mActiveList;
        List<int> mInActiveList;
        CachedInstanceManager<Chunk> mChunkInstances;
        List<Chunk> mChunksToRebuild;
        List<Chunk> mChunksToRelight;
        #endregion

    }

}
