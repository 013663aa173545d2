/*
 * Holds one box of voxel terrain: a padded block array with matching sunlight and block-light
 * arrays, plus three GPU mesh layers (solid, transparent and water) built from it. Init resets the
 * instance and calls CreateChunk, which loads the blocks from the world file or runs a generator
 * and then seeds sunlight. A rebuild runs InitRebuild, one or more RebuildIncremental slices and
 * then FinishRebuild, while Relight only recolours the vertices it kept. Before both,
 * BlendInNeighbourChunks copies the facing cells of up to eight linked neighbours into a one-cell
 * border, so faces and light at the edges can be resolved. Geometry, index and lighting output
 * pass through static fields on BlockBase and static scratch arrays, so these steps work on one
 * chunk at a time; Pick walks a ray through the blocks cell by cell, and Save writes the interior
 * back when the chunk is dirty.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Ionic.Zlib;
using SollaRio;
using Discovery.TerrainGenerators;
using ParallelTasks;

namespace Discovery
{
	/// <summary>
	/// A constructed chunk is not usable until Init has given it a parent terrain and coordinates.
	/// Init can be called again to reuse the same instance for other coordinates, because it resets
	/// links, buffers, lights and blocks before building the chunk again.
	/// </summary>
	public class Chunk : ICachedInstance, IDisposable
	{
        /// <summary>
        /// Written by Save at the start of every chunk record, ahead of the coordinates and sizes.
        /// </summary>
        private const int MAGIC_CHUNK_NUMBER = 1234567890;
        /// <summary>
        /// Padded array extents: x and z cells run from 0 to ChunkSize + 1 and y cells from 0 to
        /// MapHeight + 1, with the first and last index forming a one-cell border.
        /// Terrain.ChunkSize + 2 and Terrain.MapHeight + 2 must therefore fit within these values.
        /// </summary>
        internal const int xdim = 18;
        internal const int ydim = 66;
        internal const int zdim = 18;

        /// <summary>
        /// Extents of the larger volume used only by mBrightnessCheck. x and z are shifted by
        /// mChunkSize before indexing, so light spreading can mark cells that lie in neighbouring
        /// chunks as well.
        /// </summary>
        private const int xdimXL = 50;
        private const int ydimXL = 66;
        private const int zdimXL = 50;

        /// <summary>
        /// Strides for get1DIndex: y changes fastest, then x, then z. With these sizes zoffset is
        /// 18 * 66 = 1188 and xoffset is 66, so cell (1, 1, 1) sits at 1188 + 66 + 1 = 1255, and
        /// the cell above any cell sits at its index plus one.
        /// </summary>
        internal static int zoffset = xdim * ydim;
        internal static int xoffset = ydim;

		/// <summary>
		/// Strides of the XL volume: zoffsetXL is 50 * 66 = 3300, and xoffsetXL takes ydim, which
		/// has the same value as ydimXL.
		/// </summary>
		private static int zoffsetXL = xdimXL * ydimXL;
		private static int xoffsetXL = ydim;

        /// <summary>
        /// Copied from Terrain in the constructor. Interior cells are 1..mChunkSize along x and z
        /// and 1..mChunkHeight along y.
        /// </summary>
        private int mChunkSize = 0;
        private int mChunkHeight = 0;

        /// <summary>
        /// Block values in get1DIndex order, border included. The low ten bits (value &amp; 1023)
        /// select the block definition and GetBlockIntensity reads the bits above them. The rebuild
        /// and relight loops treat a value of 0 as empty.
        /// </summary>
        public int[] mChunkCubeArray = null;

        /// <summary>
        /// Light levels 0..15 in the same layout as mChunkCubeArray: one array for sunlight and one
        /// for light from light blocks.
        /// </summary>
        public byte[] mChunkLightArray_Sun = null;
        public byte[] mChunkLightArray_Lights = null;

        public float[] mChunkTemperature = null;

		/// <summary>
		/// CPU copies of the last uploaded meshes. They are kept so that lost buffer content can be
		/// uploaded again, and so that Relight can recolour the vertices without rebuilding
		/// geometry.
		/// </summary>
		private VertexPositionColorTexture[] mChunkVertices = null;
		private VertexPositionColorTexture[] mChunkVerticesTransparent = null;
		private VertexPositionColorTexture[] mChunkWaterVerticesTransparent = null;

		/// <summary>
		/// Counts from the last FinishRebuild. A positive vertex count always goes with non-null
		/// buffers for that layer, and ResetBuffers relies on this rule.
		/// </summary>
		private int mVertCount = 0;
		private int mVertTransCount = 0;
		private int mVertWaterTransCount = 0;

		private int mIndexCount = 0;
		private int mIndexTransCount = 0;
		private int mIndexWaterTransCount = 0;

		private DynamicVertexBuffer mChunkVB = null;
		private DynamicIndexBuffer mChunkIB = null;

		private DynamicVertexBuffer mChunkTransparentVB = null;
		private DynamicIndexBuffer mChunkTransparentIB = null;

		private DynamicVertexBuffer mChunkWaterTransparentVB = null;
		private DynamicIndexBuffer mChunkWaterTransparentIB = null;

        /// <summary>
        /// Index count divided by three for each layer; this is the primitive count passed to the
        /// draw calls.
        /// </summary>
        private int mChunkVBTriangleCount = 0;
        private int mChunkTransparentVBTriangleCount = 0;
        private int mChunkWaterTransparentVBTriangleCount = 0;

		/// <summary>
		/// Index staging shared by every chunk, with 16-bit indices and room for 64000 each.
		/// BlockBase fills it during a rebuild, and FinishRebuild copies it into the GPU index
		/// buffers.
		/// </summary>
		private static short[] mChunkIndeces = new short[64000];
		private static short[] mChunkIndecesTransparent = new short[64000];
		private static short[] mChunkWaterIndecesTransparent = new short[64000];

		/// <summary>
		/// Links to the eight surrounding chunks. By the offsets in GetCubeType, south is +z, north
		/// is -z, east is +x and west is -x, and each diagonal combines two of these. Null means
		/// the neighbour is not linked: reads toward it give -1 for blocks or 0 for light, and its
		/// border cells are not refreshed.
		/// </summary>
		public Chunk mNorth = null;
		public Chunk mNorthEast = null;
		public Chunk mEast = null;
		public Chunk mSouthEast = null;
		public Chunk mSouth = null;
		public Chunk mSouthWest = null;
		public Chunk mWest = null;
		public Chunk mNorthWest = null;

		/// <summary>
		/// World-space bounds of the interior, set by CreateChunk; mChunkCenter is their midpoint.
		/// </summary>
		public BoundingBox mAABB;
		public Vector3 mChunkCenter = Vector3.Zero;

		public int mX = 0;
		public int mZ = 0;
		/// <summary>
		/// Stays -1 until Init asks the terrain for this chunk's index.
		/// </summary>
		public int mIndex = -1;

		private bool mActive = false;

		/// <summary>
		/// Fade-in amount: Update raises it by mFadeSpeed * msec while the chunk is visible, and
		/// hiding the chunk sets it back to 0.
		/// </summary>
		private float mFade = 0f;
		private float mFadeSpeed;

		private bool mIsActiveChunk = false;

        private Terrain mParentTerrain;

        /// <summary>
        /// Counts every cell that Pick visits, across all chunks; nothing in this class resets it.
        /// </summary>
        public static int mRayCount = 0;

        /// <summary>
        /// mDirty gates Save. mNeedsRebuild lets InitRebuild run when buffers already exist.
        /// mNeedsRelight is set by FinishRebuild and by neighbours' light changes, and cleared by
        /// Relight.
        /// </summary>
        public bool mDirty = false;
        public bool mNeedsRebuild = false;
        public bool mNeedsRelight = false;

        private List<Discovery.Objects.ActiveCube> mActiveObjects = null;

        /// <summary>
        /// Created in Init and seeded with the chunk's terrain index.
        /// </summary>
        private NWRandom mChunkRand = null;

        /// <summary>
        /// Set to the sky's time when the chunk is shaded and then advanced by Update;
        /// mLastShadeTime keeps the value from the last shade.
        /// </summary>
        private float mMSec = 0;
        private float mLastShadeTime = 0;

		/// <summary>
		/// Takes padded coordinates, so the first interior cell is get1DIndex(1, 1, 1). There is no
		/// bounds check, and out-of-range input lands on some other cell or past the end of the
		/// array.
		/// </summary>
		public static int get1DIndex(int x, int y, int z)
		{
			return z * zoffset + x * xoffset + y;
		}

		/// <summary>
		/// Used only with x and z already shifted by mChunkSize, as in PropagateBrightnessToXYZ.
		/// </summary>
		public static int get1DIndexXL(int x, int y, int z)
		{
			return z * zoffsetXL + x * xoffsetXL + y;
		}

        public int ChunkTriangleCount
        {
            get { return mChunkVBTriangleCount + mChunkTransparentVBTriangleCount + mChunkWaterTransparentVBTriangleCount; }
        }

        public bool IsFullConnected
        { 
            get
            {
                return mNorth != null && mNorthEast != null && mNorthWest != null && mEast != null && mSouthEast != null && mSouthWest != null && mWest != null && mSouth != null;
            }
        }

		/// <summary>
		/// Hiding resets fade to 0, so the chunk fades in from nothing each time it is shown again.
		/// </summary>
		public bool Visible
		{
			get { return mActive; }
			set
			{
				mActive = value;
				if (!mActive)
				{
					mFade = 0f;
				}
			}
		}

        public void Reset()
        { 
        }

        public bool Active
        {
            get { return mIsActiveChunk; }
            set { mIsActiveChunk = value; }
        }

        public Terrain ParentTerrain
        {
            get { return mParentTerrain; }
        }        


        public List<Discovery.Objects.ActiveCube> ActiveObjects
        {
            get { return mActiveObjects; }
        }

        public NWRandom ChunkRand
        {
            get { return mChunkRand; }
        }

        public float MSec
        {
            get { return mMSec; }
            set { mMSec = value; }
        }

        public float LastShadeTime
        {
            get { return mLastShadeTime; }
        }

#region Construct/Destruct

		/// <summary>
		/// Allocates every array once per instance. Init reuses these arrays for each later set of
		/// coordinates.
		/// </summary>
		public Chunk()
		{
			mFade = 0;
			mFadeSpeed = 0.5f;
			mChunkSize = Terrain.ChunkSize;
			mChunkHeight = Terrain.MapHeight;

			mActiveObjects = new List<Discovery.Objects.ActiveCube>();

			mChunkCubeArray = new int[xdim * ydim * zdim];

			mChunkLightArray_Sun = new byte[xdim * ydim * zdim];
			mChunkLightArray_Lights = new byte[xdim * ydim * zdim];
            // Strides for GetArrayIndexFromXYZ, taken from the terrain sizes rather than from the
            // padded constants.
            mYStride = mChunkSize + 2;
            mZStride = mYStride * (mChunkHeight + 2);

            mChunkTemperature = new float[zdim * xdim]; 
            // Also clears the static mBrightnessCheck flags that every chunk shares.
            InitLightPropagationContainers();
		}

		/// <summary>
		/// Next z slice for RebuildIncremental to build, from 1 to mChunkSize + 1. The value
		/// mChunkSize + 1 means every slice has been built.
		/// </summary>
		internal int mLastRebuildZ = 1;
        /// <summary>
        /// Reused between rebuilds and handed to BlockBase as the places to add vertices;
        /// FinishRebuild turns them into arrays.
        /// </summary>
        private List<VertexPositionColorTexture> mTempChunkVerticesList = new List<VertexPositionColorTexture>();
        private List<VertexPositionColorTexture> mTempChunkTransparentVerticesList = new List<VertexPositionColorTexture>();
        private List<VertexPositionColorTexture> mTempChunkWaterTransparentVerticesList = new List<VertexPositionColorTexture>();

        /// <summary>
        /// True from construction until the first FinishRebuild, and again during each rebuild; the
        /// draw methods skip the chunk while it is set.
        /// </summary>
        internal bool mRebuilding = true;

        private int mYStride;
        private int mZStride;

		/// <summary>
		/// Here x changes fastest, then y, then z, which is the reverse of get1DIndex. Example with
		/// a size of 16 and a height of 64: (1, 1, 1) gives 1 + 1 * 18 + 1 * 1188 = 1207.
		/// </summary>
		public int GetArrayIndexFromXYZ(int x, int y, int z)
		{
			int rs = x + y * mYStride + z * mZStride;
			return rs;
		}

        /// <summary>
        /// Fills the array with value. It writes the first 4096 elements (or all of them, if there
        /// are fewer) one by one, then copies that filled prefix forward in blocks of 4096 bytes;
        /// each bool is one byte for Buffer.BlockCopy. Example: the 165000 flags take 4096 single
        /// writes and 40 copies, the last one 1160 bytes long.
        /// </summary>
        public static void MemSetBool(bool[] array, bool value)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            //Do the per item setting up high then do a faster block copy setting down for arrays larger than 4K
            int i = 0;
            int uStartBlockCopy = Math.Min(4096, array.Length);
            while (i < uStartBlockCopy)
            {
                array[i++] = value;
            }

            //Keep using BlockCopy to smear the initial value of the array down the entire array.
            uStartBlockCopy = array.Length;
            // Every copy reads from offset 0, which the first loop has already filled. Each copy
            // is capped at 4096 bytes, so it never reads past the part that is already filled.
            for (; i < uStartBlockCopy; i += 4096)
            {
                Buffer.BlockCopy(array, 0, array, i, Math.Min(4096, uStartBlockCopy - i));
            }
        }

        /// <summary>
        /// Same fill as MemSetBool, for byte arrays. A 21384-byte light array takes 4096 single
        /// writes and then 5 copies, the last one 904 bytes long.
        /// </summary>
        public static void MemSetByte(byte[] array, byte value)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            //Do the per item setting up high then do a faster block copy setting down for arrays larger than 4K
            int i = 0;
            int uStartBlockCopy = Math.Min(4096, array.Length);
            while (i < uStartBlockCopy)
            {
                array[i++] = value;
            }

            //Keep using BlockCopy to smear the initial value of the array down the entire array.
            uStartBlockCopy = array.Length;
            for (; i < uStartBlockCopy; i += 4096)
            {
                Buffer.BlockCopy(array, 0, array, i, Math.Min(4096, uStartBlockCopy - i));
            }
        }

        /// <summary>
        /// Same fill for ints, but Buffer.BlockCopy counts bytes. For the 21384-int block array
        /// (85536 bytes), the first loop writes 1024 ints, and the copies then cover the remaining
        /// 81440 bytes, the last one 3616 bytes long.
        /// </summary>
        public static void MemSetInt(int[] array, int value)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            int i = 0;
            int uLength = array.Length * sizeof(int);

            //Do the per item setting up high then do a faster block copy setting down for arrays larger than 4K
            int uStartBlockCopy = Math.Min(4096, uLength);
            while (i * sizeof(int) < uStartBlockCopy)
            {
                array[i++] = value;
            }
            // From here on, i is a byte offset rather than an element index.
            i *= sizeof(int);

            //Keep using BlockCopy to smear the initial value of the array down the entire array.
            uStartBlockCopy = uLength;
            for (; i < uStartBlockCopy; i += 4096)
            {
                Buffer.BlockCopy(array, 0, array, i, Math.Min(4096, uStartBlockCopy - i));
            }
        }

		/// <summary>
		/// Prepares this instance for chunk (xPos, zPos) of parent and then fills it.
		/// InitLightPropagationContainers must run before CreateChunk, because Load adds its light
		/// blocks to the fresh mLights it creates. The block array is zeroed first so that border
		/// cells do not keep values from the chunk's previous coordinates.
		/// </summary>
		public void Init(Terrain parent, int xPos, int zPos)
		{
            mMSec = 0;
            mLastShadeTime = 0;
            mDirty = false;
            mNeedsRebuild = false;
            mNeedsRelight = false;

			mParentTerrain = parent;
			mX = xPos;
			mZ = zPos;
			mIndex = parent.GetIndexByChunkCoord(mX, mZ);

			// Only this side of each link is cleared; neighbours that still point here are not
			// changed, unlike in Dispose.
			mNorth = null;
			mNorthEast = null;
			mEast = null;
			mSouthEast = null;
			mSouth = null;
			mSouthWest = null;
			mWest = null;
			mNorthWest = null;

            mActiveObjects.Clear();
            // Disposes the buffers and clears them with their vertex and triangle counts.
            ReleaseBuffers();

			// Cleared here because ReleaseBuffers resets vertex and triangle counts but not index
			// counts.
			mIndexCount = 0;
			mIndexTransCount = 0;
			mIndexWaterTransCount = 0;

            InitLightPropagationContainers();
            MemSetInt(mChunkCubeArray, 0);

            mChunkRand = new NWRandom(mParentTerrain.GetIndexByChunkCoord(mX, mZ));

            CreateChunk();
		}

		/// <summary>
		/// Disposes all six buffers, sets them to null and zeroes vertex and triangle counts. Index
		/// counts and the CPU vertex copies stay as they are; every draw method skips its layer
		/// afterwards because its buffer is null.
		/// </summary>
		private void ReleaseBuffers()
		{
			if (mChunkVB != null) mChunkVB.Dispose();
			if (mChunkIB != null) mChunkIB.Dispose();
			if (mChunkTransparentVB != null) mChunkTransparentVB.Dispose();
			if (mChunkTransparentIB != null) mChunkTransparentIB.Dispose();
			if (mChunkWaterTransparentVB != null) mChunkWaterTransparentVB.Dispose();
			if (mChunkWaterTransparentIB != null) mChunkWaterTransparentIB.Dispose();
			mChunkVB = null;
			mChunkIB = null;
			mChunkTransparentVB = null;
			mChunkTransparentIB = null;
			mChunkWaterTransparentVB = null;
			mChunkWaterTransparentIB = null;
			mVertCount = 0;
			mVertTransCount = 0;
			mVertWaterTransCount = 0;
			mChunkVBTriangleCount = 0;
			mChunkTransparentVBTriangleCount = 0;
			mChunkWaterTransparentVBTriangleCount = 0;
		}

        /// <summary>
        /// Unlinks the chunk from both sides: each linked neighbour drops the link that points back
        /// here (north loses its south link, and so on), so no neighbour keeps reading this chunk's
        /// arrays. The GPU buffers are released afterwards.
        /// </summary>
        public void Dispose()
        {
            if (mNorth != null)
            {
                mNorth.mSouth = null;
            }

            mNorth = null;

            if(mNorthEast != null)
            { 
                mNorthEast.mSouthWest = null;
            }

            mNorthEast = null;
            if(mEast != null)            
            { 
                mEast.mWest = null;
            }

            mEast = null;
            if (mSouthEast != null)            
            {
                mSouthEast.mNorthWest = null;
            }
            mSouthEast = null;
            if (mSouth != null)
            {
                mSouth.mNorth = null;
            }
            mSouth = null;

            if (mSouthWest != null)            
            {
                mSouthWest.mNorthEast = null;
            }
            
            mSouthWest = null;
            if (mWest != null)            
            {
                mWest.mEast = null;
            }
            mWest = null;

            if (mNorthWest != null)            
            {
                mNorthWest.mSouthEast = null;
            }
            mNorthWest = null;
            ReleaseBuffers();

        }

		/// <summary>
		/// Loads or generates the blocks, then sets the bounds and the initial sunlight. mX is
		/// scaled into world x and mZ into world z.
		/// </summary>
		public void CreateChunk()
        {
            // Only the solid triangle count is cleared here; the buffers stay until the next
            // rebuild replaces them.
            mChunkVBTriangleCount = 0;

            int xPosOffset = mX * mChunkSize;
            int zPosOffset = mZ * mChunkSize;

            // Returns false when the world file has no entry for this chunk or reading it throws.
            // In either case the blocks come from the generator chosen below.
            bool loadResult = Load();

            if(!loadResult)
            {
                Terrain.TerrainGenerationType generationType = mParentTerrain.ChunkGenerationType;
                
                switch(generationType)
                {
                    case Terrain.TerrainGenerationType.TG_Extended:
                        {
                            ExtendedTerrain.GenerateChunk(this); 
                            break;
                        }

                    case Terrain.TerrainGenerationType.TG_Extended3D:
                        {
                            ExtendedTerrain3D.GenerateChunk(this);
                            break;
                        }

                    default:
                        {
                            BasicTerrain.GenerateChunk(this); 
                            break;
                        }
                }
            }

			// World-space bounds: with a chunk size of 16 and a height of 64, chunk (2, -1) spans
			// x 32..48, y 0..64 and z -16..0, and its centre is (40, 32, -8).
			Vector3 AABB_Min = new Vector3(xPosOffset, 0, zPosOffset);
			Vector3 AABB_Max = AABB_Min + new Vector3(mChunkSize, mChunkHeight, mChunkSize);
			mAABB = new BoundingBox(AABB_Min, AABB_Max);
			mChunkCenter = (AABB_Max - AABB_Min) / 2 + AABB_Min;

            // Sunlight starts at 15 in the top border layer and is then carried down every
            // interior column. Block lights are not computed here; PreShade computes them through
            // PropagateBlockLightsInitially.
            InitSunLight();
            PropagateSunLight();            
        }

        /// <summary>
        /// Copies the neighbour cells that touch this chunk into its border, for blocks, sunlight
        /// and block light alike, over y = 1..mChunkHeight only. Each side copies the neighbour's
        /// first or last interior slice, and each diagonal copies one corner column. Border cells
        /// toward a missing neighbour keep whatever they held before.
        /// </summary>
        public void BlendInNeighbourChunks()
        {
            if (mSouth != null)
            {
                // Here zoffsetloc is the x index: the source is the south neighbour's z = 1 slice,
                // and the target is this chunk's z = mChunkSize + 1 border.
                for (int zoffsetloc = 1; zoffsetloc < mChunkSize + 1; zoffsetloc++)
                {
                    int myChunkOffset = zoffset + zoffsetloc * xoffset + 1;
                    int otherChunkOffset = (mChunkSize + 1) * zoffset + zoffsetloc * xoffset + 1;

                    // Each step moves one cell up in y, because y is the index that changes
                    // fastest.
                    for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                    {
                        mChunkCubeArray[otherChunkOffset] = mSouth.mChunkCubeArray[myChunkOffset];
                        mChunkLightArray_Sun[otherChunkOffset] = mSouth.mChunkLightArray_Sun[myChunkOffset];
                        mChunkLightArray_Lights[otherChunkOffset] = mSouth.mChunkLightArray_Lights[myChunkOffset];

                        myChunkOffset++;
                        otherChunkOffset++;
                    }
                }
            }

            if (mNorth != null)
            {
                for (int zoffsetloc = 1; zoffsetloc < mChunkSize + 1; zoffsetloc++)
                {
                    // The north neighbour's last interior slice (z = mChunkSize) goes into this
                    // chunk's z = 0 border.
                    int myChunkOffset = mChunkSize * zoffset + zoffsetloc * xoffset + 1;
                    int otherChunkOffset = zoffsetloc * xoffset + 1;

                    for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                    {
                        mChunkCubeArray[otherChunkOffset] = mNorth.mChunkCubeArray[myChunkOffset];
                        mChunkLightArray_Sun[otherChunkOffset] = mNorth.mChunkLightArray_Sun[myChunkOffset];
                        mChunkLightArray_Lights[otherChunkOffset] = mNorth.mChunkLightArray_Lights[myChunkOffset];

                        myChunkOffset++;
                        otherChunkOffset++;
                    }
                }
            }

            if (mEast != null)
            {
                for (int zoffsetloc = 1; zoffsetloc < mChunkSize + 1; zoffsetloc++)
                {
                    // Here zoffsetloc really is z: the east neighbour's x = 1 row goes into this
                    // chunk's x = mChunkSize + 1 border.
                    int myChunkOffset = zoffsetloc * zoffset + xoffset + 1;
                    int otherChunkOffset = zoffsetloc * zoffset + (mChunkSize + 1) * xoffset + 1;

                    for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                    {
                        mChunkCubeArray[otherChunkOffset] = mEast.mChunkCubeArray[myChunkOffset];
                        mChunkLightArray_Sun[otherChunkOffset] = mEast.mChunkLightArray_Sun[myChunkOffset];
                        mChunkLightArray_Lights[otherChunkOffset] = mEast.mChunkLightArray_Lights[myChunkOffset];

                        myChunkOffset++;
                        otherChunkOffset++;
                    }
                }
            }

            if (mWest != null)
            {
                for (int zoffsetloc = 1; zoffsetloc < mChunkSize + 1; zoffsetloc++)
                {
                    // The west neighbour's x = mChunkSize row goes into this chunk's x = 0 border.
                    int myChunkOffset = zoffsetloc * zoffset + mChunkSize * xoffset + 1;
                    int otherChunkOffset = zoffsetloc * zoffset + 1;

                    for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                    {
                        mChunkCubeArray[otherChunkOffset] = mWest.mChunkCubeArray[myChunkOffset];
                        mChunkLightArray_Sun[otherChunkOffset] = mWest.mChunkLightArray_Sun[myChunkOffset];
                        mChunkLightArray_Lights[otherChunkOffset] = mWest.mChunkLightArray_Lights[myChunkOffset];

                        myChunkOffset++;
                        otherChunkOffset++;
                    }
                }
            }

            if (mNorthWest != null)
            {
                // The north-west neighbour's corner column (x = mChunkSize, z = mChunkSize) goes
                // into this chunk's corner (0, 0).
                int myChunkOffset = mChunkSize * zoffset + mChunkSize * xoffset + 1;
                int otherChunkOffset = 1;

                for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                {
                    mChunkCubeArray[otherChunkOffset] = mNorthWest.mChunkCubeArray[myChunkOffset];
                    mChunkLightArray_Sun[otherChunkOffset] = mNorthWest.mChunkLightArray_Sun[myChunkOffset];
                    mChunkLightArray_Lights[otherChunkOffset] = mNorthWest.mChunkLightArray_Lights[myChunkOffset];

                    myChunkOffset++;
                    otherChunkOffset++;
                }
            }

            if (mNorthEast != null)
            {
                // The north-east neighbour's column at x = 1, z = mChunkSize goes into this
                // chunk's column at x = mChunkSize + 1, z = 0.
                int myChunkOffset = mChunkSize * zoffset + xoffset + 1;
                int otherChunkOffset = (mChunkSize + 1) * xoffset + 1;

                for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                {
                    mChunkCubeArray[otherChunkOffset] = mNorthEast.mChunkCubeArray[myChunkOffset];
                    mChunkLightArray_Sun[otherChunkOffset] = mNorthEast.mChunkLightArray_Sun[myChunkOffset];
                    mChunkLightArray_Lights[otherChunkOffset] = mNorthEast.mChunkLightArray_Lights[myChunkOffset];

                    myChunkOffset++;
                    otherChunkOffset++;
                }
            }

            if (mSouthWest != null)
            {
                for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                {
                    // The south-west neighbour's column at x = mChunkSize, z = 1 goes into this
                    // chunk's column at x = 0, z = mChunkSize + 1; the indices are built with
                    // get1DIndex instead of running offsets.
                    mChunkCubeArray[get1DIndex(0, yoffset, mChunkSize + 1)] = mSouthWest.mChunkCubeArray[get1DIndex(mChunkSize, yoffset, 1)];
                    mChunkLightArray_Sun[get1DIndex(0, yoffset, mChunkSize + 1)] = mSouthWest.mChunkLightArray_Sun[get1DIndex(mChunkSize, yoffset, 1)];
                    mChunkLightArray_Lights[get1DIndex(0, yoffset, mChunkSize + 1)] = mSouthWest.mChunkLightArray_Lights[get1DIndex(mChunkSize, yoffset, 1)];
                }
            }

            if (mSouthEast != null)
            {
                for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                {
                    // The south-east neighbour's column at (1, 1) goes into this chunk's corner at
                    // (mChunkSize + 1, mChunkSize + 1).
                    mChunkCubeArray[get1DIndex(mChunkSize + 1, yoffset, mChunkSize + 1)] = mSouthEast.mChunkCubeArray[get1DIndex(1, yoffset, 1)];
                    mChunkLightArray_Sun[get1DIndex(mChunkSize + 1, yoffset, mChunkSize + 1)] = mSouthEast.mChunkLightArray_Sun[get1DIndex(1, yoffset, 1)];
                    mChunkLightArray_Lights[get1DIndex(mChunkSize + 1, yoffset, mChunkSize + 1)] = mSouthEast.mChunkLightArray_Lights[get1DIndex(1, yoffset, 1)];
                }
            }
        }
#endregion

#region Building

        /// <summary>
        /// Returns false and changes nothing when solid buffers exist, forced is false and
        /// mNeedsRebuild is clear; a chunk with an empty solid layer has no mChunkVB, so it
        /// rebuilds on every call. Otherwise it blocks drawing, refreshes the border and light
        /// through PreShade, and points BlockBase's static vertex and index targets at this chunk
        /// with index counters at 0. Those targets and index arrays are static, so FinishRebuild
        /// must run before another chunk's InitRebuild.
        /// </summary>
        internal bool InitRebuild(bool forced)
        {
            if(mChunkVB != null && !forced && !mNeedsRebuild)
            {
                return false;            
            }

            mRebuilding = true;
            PreShade();

            // Records the sky time at which this shading happened.
            mMSec = Game1.Instance.Sky.MSec;
            mLastShadeTime = mMSec;

			mVertCount = 0;
			mVertTransCount = 0;
			mVertWaterTransCount = 0;

			mIndexCount = 0;
			mIndexTransCount = 0;
			mIndexWaterTransCount = 0;

            mTempChunkVerticesList.Clear();
            mTempChunkTransparentVerticesList.Clear();
            mTempChunkWaterTransparentVerticesList.Clear();

            Discovery.SpecialBlocks.BlockBase.vertListToAdd = mTempChunkVerticesList;
			Discovery.SpecialBlocks.BlockBase.currIndex = mIndexCount;
			Discovery.SpecialBlocks.BlockBase.indexArrayToAdd = mChunkIndeces;

			Discovery.SpecialBlocks.BlockBase.vertTransListToAdd = mTempChunkTransparentVerticesList;
			Discovery.SpecialBlocks.BlockBase.currTransIndex = mIndexTransCount;
			Discovery.SpecialBlocks.BlockBase.indexTransArrayToAdd = mChunkIndecesTransparent;

			Discovery.SpecialBlocks.BlockBase.vertWaterListToAdd = mTempChunkWaterTransparentVerticesList;
			Discovery.SpecialBlocks.BlockBase.currWaterIndex = mIndexWaterTransCount;
			Discovery.SpecialBlocks.BlockBase.indexWaterArrayToAdd = mChunkWaterIndecesTransparent;

			// The rebuild restarts at the first interior slice.
			mLastRebuildZ = 1;

            return true;
        }

		/// <summary>
		/// Builds every slice in one call by asking for slices up to mChunkSize + 1.
		/// </summary>
		internal void Rebuild(bool forced)
		{
            if(!InitRebuild(forced))
            {
                return;
            }


			int chunkTranslateZ = mChunkSize + 1;

			RebuildIncremental(chunkTranslateZ);            
		}

		/// <summary>
		/// Builds geometry for z slices mLastRebuildZ through nextRebuildZ - 1. It returns true
		/// once slices 1..mChunkSize are all done and FinishRebuild has uploaded the result. With a
		/// size of 16, calls with 5, 9, 13 and 17 build slices 1-4, 5-8, 9-12 and 13-16, and only
		/// the last call returns true. A value at or below mLastRebuildZ builds nothing and returns
		/// false; larger values are clamped to mChunkSize + 1.
		/// </summary>
		internal bool RebuildIncremental(int nextRebuildZ)
		{
			if (mLastRebuildZ == mChunkSize + 1)
			{
				return true;
			}

			if (nextRebuildZ > mChunkSize + 1)
			{
				nextRebuildZ = mChunkSize + 1;
			}

			int chunkTranslateX = mX * mChunkSize;
			int chunkTranslateZ = mZ * mChunkSize;

			// World z of the first slice to build: slice 1 sits at mZ * mChunkSize.
			chunkTranslateZ += mLastRebuildZ - 1;

			for (int zoffsetloc = mLastRebuildZ; zoffsetloc < nextRebuildZ; zoffsetloc++)
			{
				// World x starts again for every slice; padded x = 1 is world x mX * mChunkSize.
				chunkTranslateX = mX * mChunkSize;

				int locZOffset = zoffsetloc * zoffset;

				// This loop variable hides the static xoffset stride, so the stride has to be
				// written as Chunk.xoffset inside the loop.
				for (int xoffset = 1; xoffset < mChunkSize + 1; xoffset++)
				{
					int locXOffset = locZOffset + xoffset * Chunk.xoffset;
					for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
					{
						int chunkOffset = locXOffset + yoffset;

						int cubeType = mChunkCubeArray[chunkOffset];
						if (cubeType != 0)
						{
                            Discovery.SpecialBlocks.BlockBase blockbase = Game1.Instance.mBlockDefinitions.GetBlockInfo(cubeType);
                            int mychunktype = mChunkCubeArray[chunkOffset];
							// x and z are passed as world coordinates, but y is passed as the
							// padded index 1..mChunkHeight. The six neighbour values are x - 1, x
							// + 1, y - 1, y + 1, z + 1 and z - 1, in that order. At the edges they
							// come from the border filled by BlendInNeighbourChunks in PreShade,
							// so faces that meet a neighbour depend on that copy being current.
							blockbase.CreateCubeGeometry
                            (
                                chunkTranslateX,
                                yoffset,
								chunkTranslateZ,
                                ref mychunktype,
                                mChunkCubeArray[chunkOffset - Chunk.xoffset],
                                mChunkCubeArray[chunkOffset + Chunk.xoffset],
                                mChunkCubeArray[chunkOffset - 1],
                                mChunkCubeArray[chunkOffset + 1],
                                mChunkCubeArray[chunkOffset + Chunk.zoffset],
                                mChunkCubeArray[chunkOffset - Chunk.zoffset]
                            );

                            // The block can change the value it receives by ref, and the new value
                            // is stored back in the array.
                            mChunkCubeArray[chunkOffset] = mychunktype;
						}
					}

					chunkTranslateX++;
				}

				chunkTranslateZ++;
			}

			if (nextRebuildZ > mLastRebuildZ)
			{
				mLastRebuildZ = nextRebuildZ;
			}

			if (mLastRebuildZ == mChunkSize + 1)
			{
				FinishRebuild();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads the counts that BlockBase built up, keeps array copies of the vertex lists and,
		/// for each layer, replaces the GPU buffers with new ones sized exactly to those counts, or
		/// drops them when the layer is empty. It then clears mNeedsRebuild, sets mNeedsRelight so
		/// that Relight colours the new vertices, and clears mRebuilding so drawing resumes.
		/// </summary>
		private void FinishRebuild()
		{
            mVertCount = Discovery.SpecialBlocks.BlockBase.vertListToAdd.Count;
			mVertTransCount = Discovery.SpecialBlocks.BlockBase.vertTransListToAdd.Count;
			mVertWaterTransCount = Discovery.SpecialBlocks.BlockBase.vertWaterListToAdd.Count;

			mIndexCount = Discovery.SpecialBlocks.BlockBase.currIndex;
			mIndexTransCount = Discovery.SpecialBlocks.BlockBase.currTransIndex;
			mIndexWaterTransCount = Discovery.SpecialBlocks.BlockBase.currWaterIndex;

            mChunkVertices = mTempChunkVerticesList.ToArray();

			if (mVertCount > 0)
			{
				if (mChunkVB != null)
				{
					mChunkVB.Dispose();
				}

				if (mChunkIB != null) mChunkIB.Dispose();
				mChunkVB = new DynamicVertexBuffer(Game1.Instance.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, mVertCount, BufferUsage.WriteOnly);
				mChunkIB = new DynamicIndexBuffer(Game1.Instance.GraphicsDevice, IndexElementSize.SixteenBits, mIndexCount, BufferUsage.WriteOnly);

				mChunkVB.SetData(mChunkVertices, 0, mVertCount);
				mChunkIB.SetData(mChunkIndeces, 0, mIndexCount);

				// A triangle list uses three indices per triangle, so 36 indices give 12
				// triangles.
				mChunkVBTriangleCount = mIndexCount / 3;
			}
			else
			{
				if (mChunkVB != null) mChunkVB.Dispose();
				if (mChunkIB != null) mChunkIB.Dispose();
				mChunkVB = null;
				mChunkVBTriangleCount = 0;
				mChunkIB = null;
			}

            mChunkVerticesTransparent = mTempChunkTransparentVerticesList.ToArray();

			if (mVertTransCount > 0)
			{
				if (mChunkTransparentVB != null)
				{
					mChunkTransparentVB.Dispose();
				}

				if (mChunkTransparentIB != null) mChunkTransparentIB.Dispose();
				mChunkTransparentVB = new DynamicVertexBuffer(Game1.Instance.GraphicsDevice, typeof(VertexPositionColorTexture), mVertTransCount, BufferUsage.None);
				mChunkTransparentIB = new DynamicIndexBuffer(Game1.Instance.GraphicsDevice, IndexElementSize.SixteenBits, mIndexTransCount, BufferUsage.None);

				mChunkTransparentVB.SetData(mChunkVerticesTransparent, 0, mVertTransCount);
				mChunkTransparentIB.SetData(mChunkIndecesTransparent, 0, mIndexTransCount);

				mChunkTransparentVBTriangleCount = mIndexTransCount / 3;
			}
			else
			{
				if (mChunkTransparentVB != null) mChunkTransparentVB.Dispose();
				if (mChunkTransparentIB != null) mChunkTransparentIB.Dispose();
				mChunkTransparentVB = null;
				mChunkTransparentVBTriangleCount = 0;
				mChunkTransparentIB = null;
			}

            mChunkWaterVerticesTransparent = mTempChunkWaterTransparentVerticesList.ToArray();

			if (mVertWaterTransCount > 0)
			{
				if (mChunkWaterTransparentVB != null)
				{
					mChunkWaterTransparentVB.Dispose();
				}

				if (mChunkWaterTransparentIB != null) mChunkWaterTransparentIB.Dispose();
				mChunkWaterTransparentVB = new DynamicVertexBuffer(Game1.Instance.GraphicsDevice, typeof(VertexPositionColorTexture), mVertWaterTransCount, BufferUsage.None);
				mChunkWaterTransparentIB = new DynamicIndexBuffer(Game1.Instance.GraphicsDevice, IndexElementSize.SixteenBits, mIndexWaterTransCount, BufferUsage.None);

				mChunkWaterTransparentVB.SetData(mChunkWaterVerticesTransparent, 0, mVertWaterTransCount);
				mChunkWaterTransparentIB.SetData(mChunkWaterIndecesTransparent, 0, mIndexWaterTransCount);

				mChunkWaterTransparentVBTriangleCount = mIndexWaterTransCount / 3;
			}
			else
			{
				if (mChunkWaterTransparentVB != null) mChunkWaterTransparentVB.Dispose();
				if (mChunkWaterTransparentIB != null) mChunkWaterTransparentIB.Dispose();
				mChunkWaterTransparentVB = null;
				mChunkWaterTransparentVBTriangleCount = 0;
				mChunkWaterTransparentIB = null;
			}

            // Drawing is allowed again only after all three layers have been replaced.
            mNeedsRebuild = false;
            mNeedsRelight = true;
            mRebuilding = false;
		}
#endregion

#region GraphicsMemoryManagement
        /// <summary>
        /// Uploads the kept CPU copies again. The device's reset calls it (ReinitGraphics), which
        /// is when the buffers are lost.
        /// </summary>
        public void ResetBuffers()
        {
            // A layer is uploaded again only when its vertex count is positive. FinishRebuild and
            // ReleaseBuffers keep that count tied to the layer's buffers existing, so the buffers
            // are not null here.
            if (mVertCount > 0)
            {
                mChunkVB.SetData(mChunkVertices, 0, mVertCount);

                mChunkIB.SetData(mChunkIndeces, 0, mIndexCount);
            }

            if (mVertTransCount > 0)
            {
                mChunkTransparentVB.SetData(mChunkVerticesTransparent, 0, mVertTransCount);

                mChunkTransparentIB.SetData(mChunkIndecesTransparent, 0, mIndexTransCount);
            }

            if (mVertWaterTransCount > 0)
            {
                mChunkWaterTransparentVB.SetData(mChunkWaterVerticesTransparent, 0, mVertWaterTransCount);

                mChunkWaterTransparentIB.SetData(mChunkWaterIndecesTransparent, 0, mIndexWaterTransCount);
            }
        }
#endregion

		/// <summary>
		/// Reads a block by unpadded chunk-local coordinates (0..mChunkSize - 1) and follows
		/// neighbour links when x or z falls outside that range. A y outside 0..mChunkHeight - 1
		/// reads as 0, and a cell toward a missing neighbour reads as -1. Example with a size of
		/// 16: (-1, 5, 3) becomes mWest.GetCubeType(15, 5, 3), and (16, 5, -2) becomes
		/// mNorthEast.GetCubeType(0, 5, 14).
		/// </summary>
		private int GetCubeType(int x, int y, int z)
		{
			if (y < 0 || y > mChunkHeight - 1)
			{
				return 0;
			}

			if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
			{
				return mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)];
			}

			// Diagonals are checked first because a cell that is outside on both x and z belongs
			// to a corner neighbour. If that neighbour is missing, the straight checks below also
			// fail their range tests and the result is -1.
			if (mSouthEast != null && x >= mChunkSize && z >= mChunkSize)
			{
				return mSouthEast.GetCubeType(x - mChunkSize, y, z - mChunkSize);
			}

			if (mNorthEast != null && x >= mChunkSize && z < 0)
			{
				return mNorthEast.GetCubeType(x - mChunkSize, y, z + mChunkSize);
			}

			if (mSouthWest != null && x < 0 && z >= mChunkSize)
			{
				return mSouthWest.GetCubeType(x + mChunkSize, y, z - mChunkSize);
			}
			if (mNorthWest != null && x < 0 && z < 0)
			{
                return mNorthWest.GetCubeType(x + mChunkSize, y, z + mChunkSize);
			}

			if (x >= 0 && x < mChunkSize)
			{
				if (mSouth != null && z >= mChunkSize)
				{
					return mSouth.GetCubeType(x, y, z - mChunkSize);
				}
				else if (mNorth != null && z < 0)
				{
                    return mNorth.GetCubeType(x, y, z + mChunkSize);
				}
			}

			if (z >= 0 && z < mChunkSize)
			{
				if (mEast != null && x >= mChunkSize)
				{
					return mEast.GetCubeType(x - mChunkSize, y, z);
				}
				else if (mWest != null && x < 0)
				{
                    return mWest.GetCubeType(x + mChunkSize, y, z);
				}
			}

			return -1;
		}

		/// <summary>
		/// Writes material into this chunk, or into the linked neighbour that covers x or z after
		/// shifting by one chunk size. Negative y is ignored, and so is a cell toward a missing
		/// neighbour. Only the block array changes; flags and lighting are left to the caller.
		/// </summary>
		internal void SetCubeType(int x, int y, int z, int material)
		{
			if (y < 0)
			{
				return;
			}

			if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
			{
				mChunkCubeArray[get1DIndex(x, y, z)] = material;
				return;
			}

			if (mSouthEast != null && x >= mChunkSize && z >= mChunkSize)
			{
				mSouthEast.mChunkCubeArray[get1DIndex(x - mChunkSize, y, z - mChunkSize)] = material;
				return;
			}

			if (mNorthEast != null && x >= mChunkSize && z < 0)
			{
				mNorthEast.mChunkCubeArray[get1DIndex(x - mChunkSize, y, z + mChunkSize)] = material;
				return;
			}

			if (mSouthWest != null && x < 0 && z >= mChunkSize)
			{
                mSouthWest.mChunkCubeArray[get1DIndex(x + mChunkSize, y, z - mChunkSize)] = material;
				return;
			}
			if (mNorthWest != null && x < 0 && z < 0)
			{
				mNorthWest.mChunkCubeArray[get1DIndex(x + mChunkSize, y, z + mChunkSize)] = material;
				return;
			}

			if (mSouth != null && z >= mChunkSize)
			{
				mSouth.mChunkCubeArray[get1DIndex(x, y, z - mChunkSize)] = material;
				return;
			}
			else if (mNorth != null && z < 0)
			{
				mNorth.mChunkCubeArray[get1DIndex(x, y, z + mChunkSize)] = material;
				return;
			}

			if (mEast != null && x >= mChunkSize)
			{
				mEast.mChunkCubeArray[get1DIndex(x - mChunkSize, y, z)] = material;
				return;
			}
			else if (mWest != null && x < 0)
			{
				mWest.mChunkCubeArray[get1DIndex(x + mChunkSize, y, z)] = material;
			}
		}

		private Ray tempPickRay = new Ray();
		private Ray tempPickRayResult = new Ray();

		/// <summary>
		/// Finds the first block in this chunk along the ray, within maxDistance. The ray enters
		/// the chunk's box and then steps from cell to cell with a 3D DDA grid walk, each time
		/// crossing whichever cell face the ray reaches first. On a hit, rs.Position is the ray's
		/// origin and rs.Direction reaches the block's box, plus the block's own offset when
		/// returnSubBlockPosition is set. It returns false when the ray misses the box, meets it
		/// too far away or leaves the chunk, so callers must test other chunks themselves.
		/// </summary>
		public bool Pick(Ray ray, out Ray rs, float maxDistance, bool ignoreNonWalkable, bool returnSubBlockPosition)
		{
			rs = new Ray();

			try
			{
				Vector3 ChunkMin = new Vector3(mX * mChunkSize, 0, mZ * mChunkSize);

				BoundingBox aabb = new BoundingBox(ChunkMin, ChunkMin + new Vector3(mChunkSize, mChunkHeight, mChunkSize));
				float? distance = ray.Intersects(aabb);
				if (distance == null || Math.Abs(distance.Value) > maxDistance || distance.Value < 0)
				{
					return false;
				}

				Vector3 pos = ray.Position;
				Vector3 looksAt = ray.Direction;

				// Moves the start to the box entry point plus a tiny step along the ray, so the
				// floors below land in the cell being entered rather than on its face.
				pos = pos + looksAt * (distance.Value + 0.00001f);

				if (looksAt.LengthSquared() > 0) // avoid division by 0
				{
					looksAt.Normalize();
				}

				int blockInd_x = (int)Math.Floor(pos.X - ChunkMin.X);
				int blockInd_y = (int)Math.Floor(pos.Y - ChunkMin.Y);
				int blockInd_z = (int)Math.Floor(pos.Z - ChunkMin.Z);

				// An entry exactly on a far face floors to mChunkSize or mChunkHeight, and
				// rounding can give -1; both cases are pulled back to the nearest valid cell.
				if (blockInd_x == mChunkSize) blockInd_x = mChunkSize - 1;
				if (blockInd_y == mChunkHeight) blockInd_y = mChunkHeight - 1;
				if (blockInd_z == mChunkSize) blockInd_z = mChunkSize - 1;

				if (blockInd_x == -1) blockInd_x = 0;
				if (blockInd_y == -1) blockInd_y = 0;
				if (blockInd_z == -1) blockInd_z = 0;

				int stepX = Math.Sign(looksAt.X);
				int stepY = Math.Sign(looksAt.Y);
				int stepZ = Math.Sign(looksAt.Z);

				// A zero direction never reaches a face, so the walk could not advance.
				if (stepX == 0 && stepY == 0 && stepZ == 0)
				{
					return false;
				}

				// bound holds the position within its unit cell, from 0 to 1 on each axis. The %
				// operator keeps the sign of a negative coordinate, which is why 1 is added: x =
				// -2.25 gives -0.25 and then 0.75.
				Vector3 bound = pos;

				bound.X = bound.X % 1;
				bound.Y = bound.Y % 1;
				bound.Z = bound.Z % 1;

				if (bound.X < 0)
				{
					bound.X += 1;
				}
				if (bound.Y < 0)
				{
					bound.Y += 1;
				}
				if (bound.Z < 0)
				{
					bound.Z += 1;
				}

				// When the position is exactly on a face and the ray moves in the negative
				// direction, the next face counts as a whole cell away. tMax then starts at 1 /
				// |d| instead of 0.
				if (bound.X == 0 && stepX == -1)
				{
					bound.X = 1;
				}

				if (bound.Y == 0 && stepY == -1)
				{
					bound.Y = 1;
				}

				if (bound.Z == 0 && stepZ == -1)
				{
					bound.Z = 1;
				}

				// tMax is the distance along the ray, in units of the normalized direction, to the
				// next face on each axis; tDelta is the distance needed to cross one whole cell.
				// Example: for direction (0.6, 0.8, 0) at x fraction 0.25, tMaxX = 0.75 / 0.6 =
				// 1.25 and tDeltaX = 1 / 0.6 ≈ 1.67. An axis with no movement keeps float.MaxValue
				// and is never chosen.
				float tMaxX = float.MaxValue;
				float tMaxY = float.MaxValue;
				float tMaxZ = float.MaxValue;

				if (looksAt.X != 0)
				{
					tMaxX = (stepX == 1) ? (1 - bound.X) / Math.Abs(looksAt.X) : (bound.X) / Math.Abs(looksAt.X);
				}
				if (looksAt.Y != 0)
				{
					tMaxY = (stepY == 1) ? (1 - bound.Y) / Math.Abs(looksAt.Y) : (bound.Y) / Math.Abs(looksAt.Y);
				}
				if (looksAt.Z != 0)
				{
					tMaxZ = (stepZ == 1) ? (1 - bound.Z) / Math.Abs(looksAt.Z) : (bound.Z) / Math.Abs(looksAt.Z);
				}

				float tDeltaX = float.MaxValue;
				float tDeltaY = float.MaxValue;
				float tDeltaZ = float.MaxValue;

				if (ray.Direction.X != 0)
				{
					tDeltaX = 1 / Math.Abs(looksAt.X);
				}
				if (ray.Direction.Y != 0)
				{
					tDeltaY = 1 / Math.Abs(looksAt.Y);
				}
				if (ray.Direction.Z != 0)
				{
					tDeltaZ = 1 / Math.Abs(looksAt.Z);
				}

				// The first index outside the chunk in the direction of travel: -1 when stepping
				// down, or mChunkSize (mChunkHeight for y) when stepping up, for example 16 with a
				// size of 16. Reaching it ends the walk.
				int invalidBlockIndexX = -1;
				int invalidBlockIndexY = -1;
				int invalidBlockIndexZ = -1;
				if (stepX == 1)
				{
					invalidBlockIndexX += mChunkSize + 1;
				}
				if (stepY == 1)
				{
					invalidBlockIndexY += mChunkHeight + 1;
				}
				if (stepZ == 1)
				{
					invalidBlockIndexZ += mChunkSize + 1;
				}

				for (;;)
				{
					mRayCount++;
					Vector3 cubeMin = new Vector3(blockInd_x, blockInd_y, blockInd_z) + ChunkMin;
					BoundingBox blockBoundingBox = new BoundingBox(cubeMin, cubeMin + Vector3.One);

					// The +1 skips the border. Only the low ten bits choose the block definition
					// and the switch case.
					int blockType = mChunkCubeArray[get1DIndex(blockInd_x + 1, blockInd_y + 1, blockInd_z + 1)];
					int blockProp = blockType & 1023;
					bool cubeVisible = Game1.Instance.mBlockDefinitions.IsBlockTypeCollider(blockProp);

					switch (blockProp)
					{
						// Values 0 and 9 are passed over without testing the block.
						case 0:
							break;
						case 9:
							break;
						default:
							{
								// With ignoreNonWalkable set, only blocks that the definitions
								// report as colliders can stop the ray.
								if (cubeVisible || !ignoreNonWalkable)
								{
									// Distance along the original ray to this cell's box. A
									// distance beyond maxDistance ends the search as a miss.
									distance = ray.Intersects(blockBoundingBox);
									if (distance == null || distance.Value > maxDistance)
									{
										return false;
									}

									Vector3 hitPoint = ray.Position + ray.Direction * distance.Value;

									rs.Position = ray.Position;
									// rs.Position + rs.Direction is the point where the ray meets
									// the cell's box.
									rs.Direction = ray.Direction * distance.Value;

									Discovery.SpecialBlocks.BlockBase blockbase = Game1.Instance.mBlockDefinitions.GetBlockInfo(blockProp);
									if (blockbase != null)
									{
										// The block's own test receives the hit point in
										// cell-local coordinates, with the cell's minimum at the
										// origin, and the distance still left.
										tempPickRay.Position = hitPoint - cubeMin;
										tempPickRay.Direction = ray.Direction;

                                        bool result = blockbase.Pick(tempPickRay, out tempPickRayResult, maxDistance - distance.Value, blockType, ignoreNonWalkable);

                                        // This break leaves only the switch, so when the ray
                                        // misses the block's own shape, the walk carries on to the
                                        // next cell.
                                        if (!result)
                                        {
                                            break;
                                        }

										if (returnSubBlockPosition)
										{
											rs.Direction = rs.Direction + tempPickRayResult.Direction;
										}

										return true;
									}

									return true;
								}
								break;
							}
					}

					// Steps along the axis with the smallest tMax. On ties X gives way to Y or Z,
					// and Y gives way to Z.
					if (tMaxX < tMaxY)
					{
						if (tMaxX < tMaxZ)
						{
							blockInd_x = blockInd_x + stepX;
							if (blockInd_x == invalidBlockIndexX)
							{
								return false;
							}

							tMaxX = tMaxX + tDeltaX;
						}
						else
						{
							blockInd_z = blockInd_z + stepZ;
							if (blockInd_z == invalidBlockIndexZ)
							{
								return false;
							}

							tMaxZ = tMaxZ + tDeltaZ;
						}
					}
					else
					{
						if (tMaxY < tMaxZ)
						{
							blockInd_y = blockInd_y + stepY;
							if (blockInd_y == invalidBlockIndexY)
							{
								return false;
							}

							tMaxY = tMaxY + tDeltaY;
						}
						else
						{
							blockInd_z = blockInd_z + stepZ;
							if (blockInd_z == invalidBlockIndexZ)
							{
								return false;
							}

							tMaxZ = tMaxZ + tDeltaZ;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception is logged, and the method falls through to return false.
				Game1.Instance.DebugLog.Log(ex.Message);
			}

			return false;

		}
        
		/// <summary>
		/// Fade can end slightly above 1 because it is only compared before the add. mMSec advances
		/// even while the game is paused, but light blocks are updated only while it is not paused.
		/// </summary>
		public void Update(float msec)
		{
            if (mActive && mFade < 1)
            {
				mFade += mFadeSpeed * msec;
            }

			mMSec += msec;

            if(!Game1.Instance.Paused)
            {
                foreach (LightCube l in mLights)
                {
                    l.Update(msec);
                }
            }
		}

        #region Drawing

		/// <summary>
		/// Skips drawing while a rebuild runs, when the layer has no buffer, or when the chunk is
		/// hidden. If the device lost buffer content, the kept CPU copies are uploaded again first.
		/// Solid geometry uses the culling rasterizer state.
		/// </summary>
		public void DrawSolid()
		{
			if (!mRebuilding && mChunkVB != null && Visible)
			{
                if (mChunkVB.IsContentLost)
                {
                    mChunkVB.SetData(mChunkVertices, 0, mVertCount);
                }

                if (mChunkIB.IsContentLost)
                {
                    mChunkIB.SetData(mChunkIndeces, 0, mIndexCount);
                }

                Game1.Instance.GraphicsDevice.RasterizerState = Game1.Instance.mCull;
				Game1.Instance.GraphicsDevice.SetVertexBuffer(mChunkVB);
				Game1.Instance.GraphicsDevice.Indices = mChunkIB;
                Game1.Instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mVertCount, 0, mChunkVBTriangleCount);
            }
		}

		/// <summary>
		/// Transparent geometry uses the non-culling state, so both sides of its faces are drawn.
		/// </summary>
		public void DrawTransparent()
		{
			if (!mRebuilding && mChunkTransparentVB != null && Visible)
			{
                if (mChunkTransparentVB.IsContentLost)
                {
                    mChunkTransparentVB.SetData(mChunkVerticesTransparent, 0, mVertTransCount);
                }

                if (mChunkTransparentIB.IsContentLost)
                {
                    mChunkTransparentIB.SetData(mChunkIndecesTransparent, 0, mIndexTransCount);
                }
                Game1.Instance.GraphicsDevice.RasterizerState = Game1.Instance.mNoCull;
				Game1.Instance.GraphicsDevice.SetVertexBuffer(mChunkTransparentVB);
				Game1.Instance.GraphicsDevice.Indices = mChunkTransparentIB;
                Game1.Instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mVertTransCount, 0, mChunkTransparentVBTriangleCount);
            }
		}

		/// <summary>
		/// Water is drawn the same way as the transparent layer, from its own buffers.
		/// </summary>
		public void DrawWater()
		{
			if (!mRebuilding && mChunkWaterTransparentVB != null && Visible)
			{
                if (mChunkWaterTransparentVB.IsContentLost)
                {
                    mChunkWaterTransparentVB.SetData(mChunkWaterVerticesTransparent, 0, mVertWaterTransCount);
                }

                if (mChunkWaterTransparentIB.IsContentLost)
                {
                    mChunkWaterTransparentIB.SetData(mChunkWaterIndecesTransparent, 0, mIndexWaterTransCount);
                }

                Game1.Instance.GraphicsDevice.RasterizerState = Game1.Instance.mNoCull;
				Game1.Instance.GraphicsDevice.SetVertexBuffer(mChunkWaterTransparentVB);
				Game1.Instance.GraphicsDevice.Indices = mChunkWaterTransparentIB;
                Game1.Instance.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mVertWaterTransCount, 0, mChunkWaterTransparentVBTriangleCount);
			}
		}
#endregion

		public static int uncompressedBytes = 0;
		public static int compressedBytes = 0;
		public static int compressedCount = 0;


		/// <summary>
		/// Reads the blocks from the world data stream at the offset the terrain lists for this
		/// chunk's index. The record has five header ints followed by the interior blocks, with z
		/// changing fastest, then y, then x, which is the order Save writes. Blocks whose low ten
		/// bits are 50 or 89 also get a LightCube of brightness 8 at their unpadded local position;
		/// for 89 the cube's mFire is cleared.
		/// </summary>
		public bool Load()
		{
			try
			{
                int index = mParentTerrain.GetIndexByChunkCoord(mX, mZ);

                if(mParentTerrain.ChunkFileOffset.ContainsKey(index))
                { 
                    int fileOffset = mParentTerrain.ChunkFileOffset[index];

                    mParentTerrain.WorldDataFileStream.Position = fileOffset;
                    
                    int magicNumber = (StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream));
                    int chunkX = (StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream));
                    int chunkZ = (StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream));
                    int sideDimension = (StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream));
                    int height = (StreamHelpers.ReadInt32(mParentTerrain.WorldDataFileStream));

                    // The loops below take mChunkSize * mChunkSize * mChunkHeight entries from
                    // this array in order.
                    int[] cubeLoadArray = StreamHelpers.ReadInt32Array(mParentTerrain.WorldDataFileStream);
                    int cubeArrayCount= 0;

                    for (var chunkX_loc = 1; chunkX_loc < mChunkSize + 1; chunkX_loc++)
                    {
                        for (var chunkY_loc = 1; chunkY_loc < mChunkHeight + 1; chunkY_loc++)
                        {
                            for (var chunkZ_loc = 1; chunkZ_loc < mChunkSize + 1; chunkZ_loc++)
                            {
                                mChunkCubeArray[get1DIndex(chunkX_loc, chunkY_loc, chunkZ_loc)] = cubeLoadArray[cubeArrayCount];

                                int blocktype = cubeLoadArray[cubeArrayCount] & 1023;
                                if(blocktype == 50 || blocktype == 89)
                                {
                                    // The position has the border removed (the padded index minus
                                    // 1), and the last argument is the chunk's world origin.
                                    LightCube lc = new LightCube(new Vector3(chunkX_loc - 1, chunkY_loc - 1, chunkZ_loc - 1), 8, new Vector3(mX * mChunkSize, 0, mZ * mChunkSize));

                                    mLights.Add(lc);

                                    if (blocktype == 89)
                                    {
                                        lc.mFire = false;
                                    }
                                }
                                
                                cubeArrayCount++;
                            }
                        }
                    }
                    return true;

                }
			}
			catch (Exception e)
			{
				// A failed read is logged and reported as false, and CreateChunk then generates
				// the chunk, which also replaces any cells filled before the failure.
				Game1.Instance.DebugLog.Log(e.Message);
			}

			return false;
		}

		/// <summary>
		/// Writes the chunk only when mDirty is set, at its listed offset or at a new entry from
		/// AddNewChunkEntryToDictionary. The record is the magic number, mX, mZ, mChunkSize and
		/// mChunkHeight, then the interior as one int array in x, y, z loop order; with a size of
		/// 16 and a height of 64 that array holds 16384 values. Exceptions are logged and mDirty is
		/// cleared either way, so a failed write is not tried again until the chunk is marked dirty
		/// once more.
		/// </summary>
		public void Save()
		{
			if (!mDirty)
			{
                return;
			}

            int index = -1; 

			try
			{
                index = mParentTerrain.GetIndexByChunkCoord(mX, mZ);

                int fileOffset;
                if (mParentTerrain.ChunkFileOffset.ContainsKey(index))
				{
                    fileOffset = mParentTerrain.ChunkFileOffset[index];
					mParentTerrain.WorldDataFileStream.Position = fileOffset;
				}
                else
				{
                    fileOffset = mParentTerrain.AddNewChunkEntryToDictionary(index);
					mParentTerrain.WorldDataFileStream.Position = fileOffset;
				}

                StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, MAGIC_CHUNK_NUMBER);
                StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mX);
                StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mZ);
                StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mChunkSize);
                StreamHelpers.WriteInt32(mParentTerrain.WorldDataFileStream, mChunkHeight);

                int[] cubeSaveArray = new int[mChunkSize * mChunkSize * mChunkHeight];
                int cubeSaveArrayCount = 0;

                for (var x_save = 1; x_save < mChunkSize + 1; x_save++)
                {
                    for (var y_save = 1; y_save < mChunkHeight + 1; y_save++)
                    {
                        for (var z_save = 1; z_save < mChunkSize + 1; z_save++)
                        {
                            cubeSaveArray[cubeSaveArrayCount]=mChunkCubeArray[get1DIndex(x_save, y_save, z_save)];
                            cubeSaveArrayCount++;
                        }
                    }
                }

                StreamHelpers.WriteInt32Array(mParentTerrain.WorldDataFileStream, cubeSaveArray);                
			}
			catch (Exception e)
			{
				Game1.Instance.DebugLog.Log(e.Message);
			}

			mDirty = false;
		}

		#region Propagate Lights

        /// <summary>
        /// Visited flags for light spreading. Every chunk shares them, and each
        /// PropagateBlockLights clears them first. x and z are shifted by mChunkSize, so with a
        /// size of 16 they can range from -16 to 33 within the 50-cell extent.
        /// </summary>
        private static bool[] mBrightnessCheck = new bool[xdimXL * ydimXL * zdimXL];

        /// <summary>
        /// Brightness of lights placed by AddLight, and how far outside the chunk
        /// InitLightsFromChunk still accepts lights. InformLightChangeToNeighbours also uses it as
        /// the split point between the north/west and south/east sides.
        /// </summary>
        private static byte lightIntensity = 8;

		/// <summary>
		/// Sixteen lists of positions waiting to spread, one for each brightness level from 0 to
		/// 15.
		/// </summary>
		private List<Vector3>[] mLightToPropagate;

		/// <summary>
		/// Replaces the buckets and the light list with empty ones, so any lights held until now
		/// are dropped, and clears the shared visited flags.
		/// </summary>
		internal void InitLightPropagationContainers()
		{
			mLightToPropagate = new List<Vector3>[16];
			for (int i = 0; i < 16; i++)
			{
				mLightToPropagate[i] = new List<Vector3>();
			}

			ResetBrightnessCheck();

			mLights = new List<LightCube>();
		}

		

		private void ResetBrightnessCheck()
		{
            MemSetBool(mBrightnessCheck, false);
		}
        
		private List<LightCube> mLights = new List<LightCube>();

		/// <summary>
		/// Linear search for the first light at exactly (x, y, z); returns null when there is none.
		/// </summary>
		private LightCube GetLightCube(int side, int x, int y, int z)
		{
			var lst = mLights;
			Vector3 lk = new Vector3(x, y, z);
			for (int i = 0; i < lst.Count; i++)
			{
				LightCube light = lst[i];
				if (light.mPos == lk)
				{
					return light;
				}
			}

			return null;
		}

		/// <summary>
		/// Flags the neighbours on the side of a change for relighting. Coordinates below
		/// lightIntensity count as near the north or west edge, and the rest as near the south or
		/// east edge. Example: z = 3, x = 12 flags north, east and north-east.
		/// </summary>
		private void InformLightChangeToNeighbours(int z, int x)
		{
			if (z < lightIntensity && mNorth != null)
			{
				mNorth.mNeedsRelight = true;
			}

			if (z >= lightIntensity && mSouth != null)
			{
				mSouth.mNeedsRelight = true;
			}

			if (x < lightIntensity && mWest != null)
			{
				mWest.mNeedsRelight = true;
			}

			if (x >= lightIntensity && mEast != null)
			{
				mEast.mNeedsRelight = true;
			}

			if (z < lightIntensity && x < lightIntensity && mNorthWest != null)
			{
				mNorthWest.mNeedsRelight = true;
			}

			if (z < lightIntensity && x >= lightIntensity && mNorthEast != null)
			{
				mNorthEast.mNeedsRelight = true;
			}

			if (z >= lightIntensity && x < lightIntensity && mSouthWest != null)
			{
				mSouthWest.mNeedsRelight = true;
			}

			if (z >= lightIntensity && x >= lightIntensity && mSouthEast != null)
			{
				mSouthEast.mNeedsRelight = true;
			}
		}

		/// <summary>
		/// Adds a light block at unpadded (x, y, z) only when the full block value there is 0, 50
		/// or 89. Nothing checks for a light already at that spot, so calling this twice adds two
		/// entries. Neighbours are flagged either way, and this chunk's light arrays are not
		/// recomputed here.
		/// </summary>
		public void AddLight(int x, int y, int z)
		{
			int type = mChunkCubeArray[get1DIndex(x + 1, y + 1, z + 1)];
			if (type == 0 || type == 50 || type == 89)
			{
				LightCube lc = new LightCube(new Vector3(x, y, z), lightIntensity, new Vector3(mX * mChunkSize, 0, mZ * mChunkSize));
				mLights.Add(lc);
				if (type == 89)
				{
					lc.mFire = false;
				}
			}

			InformLightChangeToNeighbours(z, x);
		}

		/// <summary>
		/// Removes the first light found at that spot. If there is none, List.Remove is given null
		/// and removes nothing, but neighbours are still flagged.
		/// </summary>
		public void RemoveLight(int x, int y, int z)
		{
			LightCube lc = GetLightCube(0, x, y, z);
			mLights.Remove(lc);
			InformLightChangeToNeighbours(z, x);
		}

		/// <summary>
		/// Queues ch's lights, moved into this chunk's local frame, into the bucket for each
		/// light's brightness. Lights more than lightIntensity outside this chunk on x or z are
		/// skipped, and a position already in its bucket is not added again. Example with a size of
		/// 16: a light at (5, 10, 14) in the north neighbour becomes (5, 10, -2) and is kept, while
		/// one at (5, 10, 2) becomes (5, 10, -14) and is skipped.
		/// </summary>
		private bool InitLightsFromChunk(Chunk ch)
		{
			int li = lightIntensity;

			if (ch == null)
			{
				return false;
			}

			var lst = ch.mLights;
			if (lst.Count == 0)
			{
				return false;
			}

			// Offset from this chunk's origin to ch's origin, in blocks.
			Vector3 chunkTranslate = new Vector3(ch.mX * mChunkSize, 0, ch.mZ * mChunkSize) - new Vector3(mX * mChunkSize, 0, mZ * mChunkSize);

			foreach (LightCube l in lst)
			{
				Vector3 pos2 = l.mPos + chunkTranslate;

				if (pos2.X > mChunkSize + li || pos2.X < -li || pos2.Z > mChunkSize + li || pos2.Z < -li)
				{
					continue;
				}

				List<Vector3> tmp = mLightToPropagate[(int)l.mBrightness];
				if (!tmp.Contains(l.mPos + chunkTranslate))
				{
					tmp.Add(l.mPos + chunkTranslate);
				}
			}

			return true;
		}

		/// <summary>
		/// Rebuilds this chunk's block-light array from scratch: it queues lights from itself and
		/// every linked neighbour, zeroes the array and spreads the light. With recursive set, each
		/// linked neighbour then does the same with recursive false. That picks up this chunk's
		/// lights in the neighbours and stops the calls from spreading further.
		/// </summary>
		public void PropagateBlockLightsInitially(bool recursive)
		{
			InitLightsFromChunk(this);
			InitLightsFromChunk(mNorth);
			InitLightsFromChunk(mEast);
			InitLightsFromChunk(mSouth);
			InitLightsFromChunk(mWest);
			InitLightsFromChunk(mNorthEast);
			InitLightsFromChunk(mNorthWest);
			InitLightsFromChunk(mSouthEast);
			InitLightsFromChunk(mSouthWest);

            // Zeroed after queuing but before spreading; stale higher levels would otherwise fail
            // the <= test in PropagateBrightnessToXYZ and stop light from spreading.
            MemSetByte(mChunkLightArray_Lights,0);
			PropagateBlockLights();

			if (recursive)
			{
				if (mNorth != null) mNorth.PropagateBlockLightsInitially(false);
				if (mEast != null) mEast.PropagateBlockLightsInitially(false);
				if (mSouth != null) mSouth.PropagateBlockLightsInitially(false);
				if (mWest != null) mWest.PropagateBlockLightsInitially(false);

				if (mNorthEast != null) mNorthEast.PropagateBlockLightsInitially(false);
				if (mNorthWest != null) mNorthWest.PropagateBlockLightsInitially(false);
				if (mSouthEast != null) mSouthEast.PropagateBlockLightsInitially(false);
				if (mSouthWest != null) mSouthWest.PropagateBlockLightsInitially(false);
			}
		}        

		/// <summary>
		/// Spreads light breadth-first by level. Each position queued at level i lights its six
		/// face neighbours at i - 1 and queues them there, and the next, lower pass picks them up.
		/// Example: a light of 8 gives adjacent cells 7, the cells next to those 6, and so on down
		/// to 1. Level 1 is cleared without spreading because it would give 0, and the foreach is
		/// safe because new positions only go into a lower bucket.
		/// </summary>
		private void PropagateBlockLights()
		{
			ResetBrightnessCheck();

			for (byte i = 15; i > 1; i--)
			{
				List<Vector3> lst = mLightToPropagate[i];

				foreach (Vector3 vec in lst)
				{
					int x = (int)vec.X;
					int y = (int)vec.Y;
					int z = (int)vec.Z;

					byte bl = (byte)(i - 1);
					PropagateBrightnessToXYZ(x - 1, y, z, bl);
					PropagateBrightnessToXYZ(x + 1, y, z, bl);
					PropagateBrightnessToXYZ(x, y - 1, z, bl);
					PropagateBrightnessToXYZ(x, y + 1, z, bl);
					PropagateBrightnessToXYZ(x, y, z - 1, bl);
					PropagateBrightnessToXYZ(x, y, z + 1, bl);
				}
				lst.Clear();
			}
			mLightToPropagate[1].Clear();
		}

		/// <summary>
		/// Lights one cell when its block lets light through and its current block-light level is
		/// no higher than brightnesslevel. Only cells inside this chunk are written; cells in
		/// neighbours are read but left to their own chunk's pass. Each cell is queued once per
		/// pass, guarded by mBrightnessCheck, even when it lies in a neighbour, so light can travel
		/// through those cells and back in.
		/// </summary>
		private void PropagateBrightnessToXYZ(int x, int y, int z, byte brightnesslevel)
		{
			if (y < 1 || y >= mChunkHeight + 1)
			{
				return;
			}

			int type = GetCubeType(x, y, z);
			bool hasTransparancy = Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(type);
            if (hasTransparancy)
			{
				byte brightness = (byte)GetCubeLight(x, y, z);
                 
				if (brightness <= brightnesslevel)
				{
					if (x >= 0 && x < mChunkSize && z >= 0 && z < mChunkSize)
					{
						SetCubeLight(x, y, z, brightnesslevel);
					}

					int indchunk = get1DIndexXL(x + mChunkSize, y, z + mChunkSize);
					bool result = mBrightnessCheck[indchunk];

					if (result == false)
					{
						Vector3 tmpv = new Vector3(x, y, z);
						mLightToPropagate[brightnesslevel].Add(tmpv);
						mBrightnessCheck[indchunk] = true;
					}
				}
			}
		}
		#endregion
       
        /// <summary>
        /// Sets the top border layer (y = mChunkHeight + 1) of every column, border columns
        /// included, to full sunlight 15. PropagateSunLight reads this layer as the light above the
        /// highest interior cell.
        /// </summary>
        private void InitSunLight()
        {
            int offset = 0;
            for (int z = 0; z < mChunkSize + 2; z++)
            {
                offset = z * Chunk.zoffset + mChunkHeight + 1;

                for (int x = 0; x < mChunkSize + 2; x++)
                {
                    mChunkLightArray_Sun[offset] = 15;
                    offset += Chunk.xoffset;
                }
            }
        }

		/// <summary>
		/// Fills sunlight down each interior column from y = mChunkHeight to 0. A cell whose block
		/// lets light through gets alpha * max(light above, side light - 3); a side counts only
		/// when that side cell's block value is 0 or less, and its light is read one cell higher.
		/// An opaque cell gets 0. Example: under an overhang with 0 above and an open side at 15,
		/// alpha 1 gives 12; alpha 0.5 under open sky gives (byte)7.5 = 7.
		/// </summary>
		private void PropagateSunLight()
		{
			int zSliceOffset = 0;
			int locoffset = 0;
			int tmpoffset = 0;


			// Columns at lower x and z have already been redone in this pass. Those at higher x
			// and z, and the border, still hold their earlier values when read as sides.
			for (int zoffset = 1; zoffset < mChunkSize + 1; zoffset++)
			{
				zSliceOffset = zoffset * Chunk.zoffset;
				for (int i = 1; i < mChunkSize + 1; i++)
				{
					locoffset = zSliceOffset + i * Chunk.xoffset;
					// Walking downwards means the cell above has always been computed already, or
					// is the top border layer.
					for (int j = mChunkHeight; j >= 0; j--)
					{
						tmpoffset = locoffset + j;
						int type = mChunkCubeArray[tmpoffset] & 1023;

						bool hasTransparancy = Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(type);
						if (hasTransparancy)
						{
                            Discovery.SpecialBlocks.BlockBase blockinfo = Game1.Instance.mBlockDefinitions.GetBlockInfo(type);

                            float avalue = blockinfo.AlphaValue;

							mChunkLightArray_Sun[tmpoffset] = 15;
							int upvalue = mChunkLightArray_Sun[tmpoffset + 1];

							int lsouthvalue = 0;
							if (mChunkCubeArray[tmpoffset - Chunk.xoffset] <= 0)
							{
								lsouthvalue = mChunkLightArray_Sun[tmpoffset - Chunk.xoffset + 1];
							}
							int lnorthvalue = 0;
							if (mChunkCubeArray[tmpoffset + Chunk.xoffset] <= 0)
							{
								lnorthvalue = mChunkLightArray_Sun[tmpoffset + Chunk.xoffset + 1];
							}
							int lwestvalue = 0;
							if (mChunkCubeArray[tmpoffset - Chunk.zoffset] <= 0)
							{
								lwestvalue = mChunkLightArray_Sun[tmpoffset - Chunk.zoffset + 1];
							}
							int leastvalue = 0;
							if (mChunkCubeArray[tmpoffset + Chunk.zoffset] <= 0)
							{
								leastvalue = mChunkLightArray_Sun[tmpoffset + Chunk.zoffset + 1];
							}

							int dimmfactor = 3;

							mChunkLightArray_Sun[tmpoffset] = (byte)(avalue * Math.Max(upvalue, Math.Max(lsouthvalue - dimmfactor, Math.Max(lnorthvalue - dimmfactor, Math.Max(lwestvalue - dimmfactor, leastvalue - dimmfactor)))));
						}
						else
						{
							mChunkLightArray_Sun[tmpoffset] = 0;
						}
					}
				}
			}
		}

        /// <summary>
        /// The border copy must come first, so that both light passes and the geometry pass that
        /// follows see the neighbour blocks.
        /// </summary>
        private void PreShade()
        {
            BlendInNeighbourChunks();
            PropagateSunLight();
            PropagateBlockLightsInitially(true);
        }

		#region SmoothLight
        
		/// <summary>
		/// Returns the bits above the low ten that the &amp; 1023 masks keep as the definition
		/// index; for example 3122 (3 &lt;&lt; 10 | 50) gives 3.
		/// </summary>
		private int GetBlockIntensity(int blockType)
		{
			return (blockType >> 10);
		}


		/// <summary>
		/// Uses the same routing as GetCubeType, on the block-light array. An out-of-range y or a
		/// missing neighbour reads as 0, which spreading treats as unlit.
		/// </summary>
		private int GetCubeLight(int x, int y, int z)
		{
			if (y < 0 || y > mChunkHeight - 1)
			{
				return 0;
			}

			if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
			{
				return mChunkLightArray_Lights[get1DIndex(x + 1, y + 1, z + 1)];
			}

			if (mSouthEast != null && x >= mChunkSize && z >= mChunkSize)
			{
				return mSouthEast.GetCubeLight(x - mChunkSize, y, z - mChunkSize);
			}

			if (mNorthEast != null && x >= mChunkSize && z < 0)
			{
				return mNorthEast.GetCubeLight(x - mChunkSize, y, z + mChunkSize);
			}

			if (mSouthWest != null && x < 0 && z >= mChunkSize)
			{
				return mSouthWest.GetCubeLight(x + mChunkSize, y, z - mChunkSize);
			}
			if (mNorthWest != null && x < 0 && z < 0)
			{
				return mNorthWest.GetCubeLight(x + mChunkSize, y, z + mChunkSize);
			}

			if (x >= 0 && x < mChunkSize)
			{
				if (mSouth != null && z >= mChunkSize)
				{
					return mSouth.GetCubeLight(x, y, z - mChunkSize);
				}
				else if (mNorth != null && z < 0)
				{
					return mNorth.GetCubeLight(x, y, z + mChunkSize);
				}
			}

			if (z >= 0 && z < mChunkSize)
			{
				if (mEast != null && x >= mChunkSize)
				{
					return mEast.GetCubeLight(x - mChunkSize, y, z);
				}
				else if (mWest != null && x < 0)
				{
					return mWest.GetCubeLight(x + mChunkSize, y, z);
				}
			}

			return 0;
		}

		/// <summary>
		/// Writes block light at unpadded coordinates, either here or in the linked neighbour that
		/// covers them. Negative y and missing neighbours are ignored.
		/// </summary>
		private void SetCubeLight(int x, int y, int z, byte brightness)
		{
			if (y < 0)
			{
				return;
			}

			if (x >= 0 && y >= 0 && z >= 0 && x < mChunkSize && y < mChunkHeight && z < mChunkSize)
			{
				mChunkLightArray_Lights[get1DIndex(x + 1, y + 1, z + 1)] = brightness;
				return;
			}

			if (mSouthEast != null && x >= mChunkSize && z >= mChunkSize)
			{
				mSouthEast.SetCubeLight(x - mChunkSize, y, z - mChunkSize, brightness);
				return;
			}

			if (mNorthEast != null && x >= mChunkSize && z < 0)
			{
				mNorthEast.SetCubeLight(x - mChunkSize, y, z + mChunkSize, brightness);
				return;
			}

			if (mSouthWest != null && x < 0 && z >= mChunkSize)
			{
				mSouthWest.SetCubeLight(x + mChunkSize, y, z - mChunkSize, brightness);
				return;
			}
			if (mNorthWest != null && x < 0 && z < 0)
			{
                mNorthWest.SetCubeLight(x + mChunkSize, y, z + mChunkSize, brightness);
				return;
			}

			if (mSouth != null && z >= mChunkSize)
			{
				mSouth.SetCubeLight(x, y, z - mChunkSize, brightness);
				return;
			}
			else if (mNorth != null && z < 0)
			{
				mNorth.SetCubeLight(x, y, z + mChunkSize, brightness);
				return;
			}

			if (mEast != null && x >= mChunkSize)
			{
				mEast.SetCubeLight(x - mChunkSize, y, z, brightness);
				return;
			}
			else if (mWest != null && x < 0)
			{
                mWest.SetCubeLight(x + mChunkSize, y, z, brightness);
			}
		}
		#endregion

		#region Debug
		/// <summary>
		/// Fills the debug list again with one particle per interior cell, placed at the cell's
		/// world centre (the + 0.5 offsets), with the cell's block-light level in ActiveX. Here k
		/// is y, i is z and j is x; with a size of 16 and a height of 64 that makes 16384
		/// particles.
		/// </summary>
		public void GenerateLightDebug()
		{
			mLightDebug.Clear();
			float ParticleMin = 0.5f;
			Vector3 particleTranslate = new Vector3((float)Terrain.ChunkSize * (float)mX + ParticleMin, ParticleMin, (float)Terrain.ChunkSize * (float)mZ + ParticleMin);
			for (int k = mChunkHeight - 1; k >= 0; k--)
			{
				for (int i = 0; i < mChunkSize; i++)
				{
					for (int j = 0; j < mChunkSize; j++)
					{
						var p = new Discovery.Objects.Particle();
						p.BillboardTexture = Game1.Instance.LightDebug;
						p.Init
						(
                            Discovery.Objects.Particle.ParticleType.LightDebug, 
							new Vector3(j, k, i) + particleTranslate,
							Vector3.Zero,
							1.0f,
							0.1f
                        );
						p.ActiveX = mChunkLightArray_Lights[get1DIndex(j + 1,k + 1,i + 1)];
						mLightDebug.Add(p);
					}
				}
			}
		}

		private List<Discovery.Objects.Particle> mLightDebug = new List<Discovery.Objects.Particle>();

		/// <summary>
		/// Draws only the particles within 10 units of the player, tested as a squared distance
		/// below 100.
		/// </summary>
		public void DrawLightDebug()
		{
			Vector3 CamPos = Game1.Instance.Player.mPosition;
			Vector3 Target = Game1.Instance.Player.mPosition;

            AlphaTestEffect ate = Game1.Instance.AlphaEffect;
                        

			foreach (Discovery.Objects.Particle p in mLightDebug)
			{
				if ((p.Position - CamPos).LengthSquared() < 100.0f)
				{
					p.Draw(Game1.Instance.GraphicsDevice, ate, Target);
				}
			}
		}
		#endregion

        /// <summary>
        /// Scratch arrays holding light scaled to 0..1, laid out like the chunk arrays and shared
        /// by every chunk's Relight.
        /// </summary>
        private static float[] LA_Sun_float = new float[xdim * ydim * zdim];
        private static float[] LA_Lights_float = new float[xdim * ydim * zdim];
        
        /// <summary>
        /// Recolours the existing vertices without rebuilding them. It scales both light arrays to
        /// 0..1 over the whole padded volume first, then lets each block write colours into
        /// BlockBase's static vertex arrays and uploads them again. It returns early only when
        /// there are no solid, transparent or water vertices.
        /// </summary>
        public void Relight()
        {
            // The sky time is recorded even when there is nothing to relight.
            mMSec = Game1.Instance.Sky.MSec;
            mLastShadeTime = mMSec;

            // With no vertices the method returns early, so mNeedsRelight keeps its current value.
            if (mVertCount == 0 && mVertTransCount == 0 && mVertWaterTransCount == 0)
            {
                return;
            }
            else
            {
                // The border is refreshed so that lighting at the edges uses current neighbour
                // values.
                BlendInNeighbourChunks();
                Vector3 LightColor = Game1.Instance.Sky.ColorLight.ToVector3();

                // BlockBase writes colours straight into the kept vertex arrays through these
                // static targets. Its cursors restart at 0, and the loop below visits blocks in
                // the same z, x, y order as RebuildIncremental.
                Discovery.SpecialBlocks.BlockBase.vertArrayToLight = mChunkVertices;
                Discovery.SpecialBlocks.BlockBase.vertTransArrayToLight = mChunkVerticesTransparent;
                Discovery.SpecialBlocks.BlockBase.vertWaterArrayToLight = mChunkWaterVerticesTransparent;
                Discovery.SpecialBlocks.BlockBase.lightVertIndex = 0;
                Discovery.SpecialBlocks.BlockBase.lightTransVertIndex = 0;
                Discovery.SpecialBlocks.BlockBase.lightWaterVertIndex = 0;

                for(int i=0;i<(mChunkSize+2);i++)
                {
                    int stripz = i * zoffset;

                    for (int j = 0; j < (mChunkSize + 2); j++)
                    {
                        int stripx = stripz + j * xoffset;
                        
                        for (int k = 0; k < (mChunkHeight + 2); k++)
                        {
                            int loc = stripx + k;                            
                            // Example: level 12 becomes 12 / 15 = 0.8. Border cells are included
                            // so that edge blocks can read their neighbours' light.
                            LA_Sun_float[loc] = ((float)mChunkLightArray_Sun[loc]) / 15.0f;
                            LA_Lights_float[loc] = ((float)mChunkLightArray_Lights[loc]) / 15.0f;
                        }
                    }
                }
                                
                try
                {
                    for (int zoffsetloc = 1; zoffsetloc < mChunkSize + 1; zoffsetloc++)
                    {
                        int locZOffset = zoffsetloc * Chunk.zoffset;

                        for (int xoffset = 1; xoffset < mChunkSize + 1; xoffset++)
                        {
                            int locXOffset = locZOffset + xoffset * Chunk.xoffset;
                            for (int yoffset = 1; yoffset < mChunkHeight + 1; yoffset++)
                            {
                                int chunkOffset = locXOffset + yoffset;

                                int cubeType = mChunkCubeArray[chunkOffset];
                                if (cubeType != 0)
                                {
                                    Discovery.SpecialBlocks.BlockBase blockbase = Game1.Instance.mBlockDefinitions.GetBlockInfo(cubeType);

                                    if (blockbase != null)
                                    {
                                        // Gets the same six neighbour values as
                                        // CreateCubeGeometry, in the same order, plus chunkOffset
                                        // to look up this cell's light in the scaled arrays.
                                        blockbase.LightCubeGeometry
                                        (
                                            ref LightColor,
                                            cubeType,
                                            mChunkCubeArray[chunkOffset - Chunk.xoffset],//southValue,
                                            mChunkCubeArray[chunkOffset + Chunk.xoffset],//northValue,
                                            mChunkCubeArray[chunkOffset - 1],//westValue,
                                            mChunkCubeArray[chunkOffset + 1],//eastValue,
                                            mChunkCubeArray[chunkOffset + Chunk.zoffset],//upValue,
                                            mChunkCubeArray[chunkOffset - Chunk.zoffset],//downValue,
                                            chunkOffset,
                                            LA_Sun_float,
                                            LA_Lights_float
                                        );
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure stops colouring at that block. The vertices are still uploaded
                    // below with whatever colours had been written.
                    Game1.Instance.DebugLog.Log(ex.Message);
                }
                
                // Only the vertices are uploaded again; the index buffers keep the triangles from
                // the last FinishRebuild.
                if (mVertCount > 0 && mChunkVB != null)
                {
                    mChunkVB.SetData(mChunkVertices, 0, mVertCount);
                }
                else
                {
                    mChunkVB = null;
                    mChunkVBTriangleCount = 0;
                }

                if (mVertTransCount > 0 && mChunkTransparentVB != null)
                {
                    mChunkTransparentVB.SetData(mChunkVerticesTransparent, 0, mVertTransCount);
                }
                else
                {
                    mChunkTransparentVB = null;
                    mChunkTransparentVBTriangleCount = 0;
                }

                if (mVertWaterTransCount > 0 && mChunkWaterTransparentVB != null)
                {
                    mChunkWaterTransparentVB.SetData(mChunkWaterVerticesTransparent, 0, mVertWaterTransCount);
                }
                else
                {
                    mChunkWaterTransparentVB = null;
                    mChunkWaterTransparentVBTriangleCount = 0;
                }
            }

            // Cleared only after a relight that had vertices to work on.
            mNeedsRelight = false;
        }
	}
}
