/*
 * Defines a block type that builds all six faces of its unit cube, colours its lit vertices white
 * whatever light data it is given, and adds a light when placed into a chunk. CreateCubeGeometry
 * fills the shared vertex and index lists through CreateCubeSide. LightCubeGeometry advances the
 * shared lightVertIndex across 24 entries of the array being lit. SetToChunk writes the block into
 * the chunk's cell array, marks the chunk for a geometry rebuild and then updates its lights.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Discovery.SpecialBlocks
{
    public class GlowStone : BlockBase
    {
        public override void Init()
        {
            
        }

        #region Geometry Methods
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, 
            int bottom, int top, int front, int back)
        {
            mAlphaValue = 0.75f;

            int currType = type;
            Vector3 vecWhite = Vector3.One;
            Color colorWhite = new Color(vecWhite);

            float texLeftX = 0;
            float texLeftY = 0;

            float texRightX = 0;
            float texRightY = 0;

            float texFrontX = 0;
            float texFrontY = 0;

            float texBackX = 0;
            float texBackY = 0;

            float texTopX = 0;
            float texTopY = 0;

            float texBottomX = 0;
            float texBottomY = 0;

            // Fetches the texture coordinates of all six faces for this block type in a single
            // call.
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(currType, out texLeftX, out texLeftY, out texRightX,
                out texRightY, out texFrontX, out texFrontY, out texBackX, out texBackY, out 
                texTopX,
                out texTopY, out texBottomX, out texBottomY);

            Vector3 topLeftFront = Vector3.Zero;
            Vector3 topRightFront = Vector3.Zero;
            Vector3 bottomLeftFront = Vector3.Zero;
            Vector3 bottomRightFront = Vector3.Zero;
            Vector3 topLeftBack = Vector3.Zero;
            Vector3 topRightBack = Vector3.Zero;
            Vector3 bottomLeftBack = Vector3.Zero;
            Vector3 bottomRightBack = Vector3.Zero;

            // The cell spans x to x+1, y-1 to y and z to z+1, so y is its top and the front face
            // lies at z+1. For a block at (2,5,3) the top-left-front corner is (2,5,4).
            topLeftFront.X = xChunk;
            topLeftFront.Y = y;
            topLeftFront.Z = zChunk + 1;
            topRightFront.X = xChunk + 1;
            topRightFront.Y = y;
            topRightFront.Z = zChunk + 1;
            bottomLeftFront.X = xChunk;
            bottomLeftFront.Y = y - 1;
            bottomLeftFront.Z = zChunk + 1;
            bottomRightFront.X = xChunk + 1;
            bottomRightFront.Y = y - 1;
            bottomRightFront.Z = zChunk + 1;
            topLeftBack.X = xChunk;
            topLeftBack.Y = y;
            topLeftBack.Z = zChunk;
            topRightBack.X = xChunk + 1;
            topRightBack.Y = y;
            topRightBack.Z = zChunk;
            bottomLeftBack.X = xChunk;
            bottomLeftBack.Y = y - 1;
            bottomLeftBack.Z = zChunk;
            bottomRightBack.X = xChunk + 1;
            bottomRightBack.Y = y - 1;
            bottomRightBack.Z = zChunk;

            // Faces are emitted left, right, bottom, top, front, back, each with its four corners,
            // its own texture coordinates and the same type.
            CreateCubeSide(ref topLeftBack, ref topLeftFront, ref bottomLeftBack, ref bottomLeftFront, texLeftX, texLeftY,
                type, 0, ref vertListToAdd, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref topRightFront, ref topRightBack, ref bottomRightFront, ref bottomRightBack, texRightX,
                texRightY,
                type, 0, ref vertListToAdd, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref bottomLeftFront, ref bottomRightFront, ref bottomLeftBack, ref bottomRightBack, texBottomX,
                texBottomY,
                type, 0, ref vertListToAdd, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref topLeftBack, ref topRightBack, ref topLeftFront, ref topRightFront, texTopX, texTopY,
                type, 0, ref vertListToAdd, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref topLeftFront, ref topRightFront, ref bottomLeftFront, ref bottomRightFront, texFrontX,
                texFrontY,
                type, 0, ref vertListToAdd, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref topRightBack, ref topLeftBack, ref bottomRightBack, ref bottomLeftBack, texBackX, texBackY,
                type, 0, ref vertListToAdd, ref indexArrayToAdd, ref currIndex);
        }
        #endregion

        #region Lighting Methods
        /// <summary>
        /// Each vertex colour is set to white whatever baseCol, the neighbour arguments and the
        /// light arrays hold, so surrounding light does not shade this block.
        /// </summary>
        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back,
            int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
        {
            Vector3 vecWhite = Vector3.One;
            Color colorWhite = new Color(vecWhite);

            VertexPositionColorTexture[] currVertArray = vertArrayToLight;

            // The lock covers the whole run of increments, so lightVertIndex advances by exactly
            // 24 in one step relative to any other code holding vertIndexLock.
            lock (vertIndexLock)
            {
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;

            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;

            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;

            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            currVertArray[lightVertIndex].Color = colorWhite;
            lightVertIndex++;
            }
        }
        #endregion

        public override bool SetToChunk(Chunk targetChunk, int type, 
            Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
        {
            // Position components are truncated to ints, so (2.9, 0.5, 1.0) selects cell (2,0,1)
            // before the one-cell shift below.
            int xChunk = (int)posInChunk.X;
            int yChunk = (int)posInChunk.Y;
            int zChunk = (int)posInChunk.Z;

            // Cell indices are shifted by one on each axis before get1DIndex, so posInChunk
            // (0,0,0) writes cell (1,1,1) of the array.
            int oldChunkVal = targetChunk.mChunkCubeArray[Chunk.get1DIndex(xChunk + 1, yChunk + 1, zChunk + 1)];
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(xChunk + 1, yChunk + 1, zChunk + 1)] = type;
            targetChunk.mDirty = true;//we need to update geometry

            // The old value is read before it is overwritten because RemoveLight is called only
            // when the cell previously held 89. AddLight then runs on every placement.
            if (oldChunkVal == 89)
                targetChunk.RemoveLight(xChunk, yChunk, zChunk);
            // RemoveLight and AddLight take the unshifted coordinates, unlike the array index
            // above.
            targetChunk.AddLight(xChunk, yChunk, zChunk);//always check if we need to add the light
            // Returns true on every call.
            return true;
        }

        internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
        {
            // Draws three two-triangle strips starting at vertices 0, 4 and 8, each using four
            // vertices, so vpc needs at least 12 entries.
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip,
                 vpc, 0, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip,
                 vpc, 4, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip,
                 vpc, 8, 2);
        }
    }
}
