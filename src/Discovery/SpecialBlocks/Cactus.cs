using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// A cactus is a transparent block whose column is narrower than the cell, so neighbours can
    /// show through around it and its sides are drawn even when the neighbouring cell is occupied.
    /// </summary>
    public class Cactus : DefaultTransparentBlock
    {
        /// <summary>
        /// Corners p8 to p15 extend the base class's p0 to p7 so the inset left and right faces can
        /// differ from the front and back ones.
        /// </summary>
        protected Vector3 p8 = Vector3.Zero;
        protected Vector3 p9 = Vector3.Zero;
        protected Vector3 p10 = Vector3.Zero;
        protected Vector3 p11 = Vector3.Zero;
        protected Vector3 p12 = Vector3.Zero;
        protected Vector3 p13 = Vector3.Zero;
        protected Vector3 p14 = Vector3.Zero;
        protected Vector3 p15 = Vector3.Zero;

        /// <summary>
        /// The constructor passes 0 to the base class.
        /// </summary>
        public Cactus()
            : base(0)
        {
        }

        /// <summary>
        /// Creates the cube geometry for a cactus.
        /// </summary>
        /// <param name="xChunk">The chunk's x coordinate.</param>
        /// <param name="y">The chunk's y coordinate.</param>
        /// <param name="zChunk">The chunk's z coordinate.</param>
        /// <param name="type">The block type.</param>
        /// <param name="left">Flag to check if the left side of the cube should be created.</param>
        /// <param name="right">Flag to check if the right side of the cube should be created.</param>
        /// <param name="bottom">Flag to check if the bottom side of the cube should be created.</param>
        /// <param name="top">Flag to check if the top side of the cube should be created.</param>
        /// <param name="front">Flag to check if the front side of the cube should be created.</param>
        /// <param name="back">Flag to check if the back side of the cube should be created.</param>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(type, out leftX, out leftY,
                out rightX, out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY,
                out bottomX, out bottomY);

            // Defines how thick the cactus is. .8f is 80% thick
            const float cubeThickness = 0.8f;
            // spaceThickness is the inset on each side of the column: (1 - 0.8) / 2 = 0.1, so the
            // cactus spans 0.1 to 0.9 of the block on X and Z.
            const float spaceThickness = (1f - cubeThickness) / 2f;
            // topSpaceThickness is the far edge of the column, 1 - 0.1 = 0.9, not a vertical
            // measure.
            const float topSpaceThickness = 1f - spaceThickness;

            #region Cactus geometry
            // front
            p0.X = xChunk; p0.Y = y; p0.Z = zChunk + topSpaceThickness;
            // Front and back quads span the full block width in X but sit inset in Z at 0.9 and
            // 0.1, so they cut across the column instead of lying on the block boundary.
            p1.X = xChunk + 1; p1.Y = y; p1.Z = zChunk + topSpaceThickness;
            p2.X = xChunk; p2.Y = y - 1; p2.Z = zChunk + topSpaceThickness;
            p3.X = xChunk + 1; p3.Y = y - 1; p3.Z = zChunk + topSpaceThickness;

            // back
            p4.X = xChunk; p4.Y = y; p4.Z = zChunk + spaceThickness;
            p5.X = xChunk + 1; p5.Y = y; p5.Z = zChunk + spaceThickness;
            p6.X = xChunk; p6.Y = y - 1; p6.Z = zChunk + spaceThickness;
            p7.X = xChunk + 1; p7.Y = y - 1; p7.Z = zChunk + spaceThickness;


            // p8 to p15 are the side-face corners: inset in X at 0.1 and 0.9 but reaching the full
            // block depth in Z, mirroring p0 to p7 with the axes swapped.
            p8.X = xChunk + spaceThickness; p8.Y = y; p8.Z = zChunk + 1;
            p9.X = xChunk + topSpaceThickness; p9.Y = y; p9.Z = zChunk + 1;
            p10.X = xChunk + spaceThickness; p10.Y = y - 1; p10.Z = zChunk + 1;
            p11.X = xChunk + topSpaceThickness; p11.Y = y - 1; p11.Z = zChunk + 1;

            p12.X = xChunk + spaceThickness; p12.Y = y; p12.Z = zChunk;
            p13.X = xChunk + topSpaceThickness; p13.Y = y; p13.Z = zChunk;
            p14.X = xChunk + spaceThickness; p14.Y = y - 1; p14.Z = zChunk;
            p15.X = xChunk + topSpaceThickness; p15.Y = y - 1; p15.Z = zChunk;

            // left
            CreateCubeSide(ref p12, ref p8, ref p14, ref p10, leftX, leftY, type, 0, ref vertTransListToAdd, ref indexTransArrayToAdd, ref currTransIndex);

            // right
            CreateCubeSide(ref p9, ref p13, ref p11, ref p15, rightX, rightY, type, 0, ref vertTransListToAdd, ref indexTransArrayToAdd, ref currTransIndex);

            // bottom
            CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, type, bottom, ref vertTransListToAdd, ref indexTransArrayToAdd, ref currTransIndex);

            // top
            CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, type, top, ref vertTransListToAdd, ref indexTransArrayToAdd, ref currTransIndex);

            // front
            CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, 0, ref vertTransListToAdd, ref indexTransArrayToAdd, ref currTransIndex);

            // back
            CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, 0, ref vertTransListToAdd, ref indexTransArrayToAdd, ref currTransIndex);
            #endregion
        }

        /// <summary>
        /// Lights the cube geometry for the cactus
        /// </summary>
        /// <param name="baseCol">The main colour that tints the geometry.</param>
        /// <param name="type">The block type.</param>
        /// <param name="left">Flag to check if the left side of the cube should be lit.</param>
        /// <param name="right">Flag to check if the right side of the cube should be lit.</param>
        /// <param name="bottom">Flag to check if the bottom side of the cube should be lit.</param>
        /// <param name="top">Flag to check if the top side of the cube should be lit.</param>
        /// <param name="front">Flag to check if the front side of the cube should be lit.</param>
        /// <param name="back">Flag to check if the back side of the cube should be lit.</param>
        public override void LightCubeGeometry(ref Vector3 baseCol, int type,
            int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
        {
            // Left, right, front and back are lit with 0 for the same reason they are built with
            // 0: the inset faces stay visible next to solid neighbours. Only bottom and top use
            // the caller's flags, because those faces lie on the block boundary.
            LightCubeSide(ref baseCol, leftFactor, darkFactor, type, 0, lightxyz, LA_Sun_float, LA_Lights_float,
                X0Y1Z1, X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0, X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0,
                ref vertTransArrayToLight, ref lightTransVertIndex);

            // Each side samples a 3x3x3 neighbourhood (X/Y/Z index 0, 1, 2) around the block; the
            // first sample is that face's centre, followed by its edge and corner neighbours.
            LightCubeSide(ref baseCol, rightFactor, darkFactor, type, 0, lightxyz, LA_Sun_float, LA_Lights_float,
                X2Y1Z1, X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2, X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2,
                ref vertTransArrayToLight, ref lightTransVertIndex);

            // Lighting calls must run in the same left, right, bottom, top, front, back order as
            // CreateCubeSide, because lightTransVertIndex walks the vertices in the order they
            // were added.
            LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, bottom, lightxyz, LA_Sun_float, LA_Lights_float,
                X1Y0Z1, X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1, X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0,
                ref vertTransArrayToLight, ref lightTransVertIndex);

            LightCubeSide(ref baseCol, topFactor, darkFactor, type, top, lightxyz, LA_Sun_float, LA_Lights_float,
                X1Y2Z1, X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1, X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2,
                ref vertTransArrayToLight, ref lightTransVertIndex);

            LightCubeSide(ref baseCol, frontFactor, darkFactor, type, 0, lightxyz, LA_Sun_float, LA_Lights_float,
                X1Y1Z2, X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2, X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2,
                ref vertTransArrayToLight, ref lightTransVertIndex);

            LightCubeSide(ref baseCol, backFactor, darkFactor, type, 0, lightxyz, LA_Sun_float, LA_Lights_float,
                X1Y1Z0, X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0, X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0,
                ref vertTransArrayToLight, ref lightTransVertIndex);
        }

        #region VertexPositionColorTexture functions
        /// <summary>
        /// Fills 12 vertices as three 4-vertex strips: 0-3 on the left half, 4-7 on the right half
        /// and 8-11 as the top diamond. vpc must therefore hold at least 12 entries.
        /// </summary>
        internal override void CreateItem(VertexPositionColorTexture[] vpc,
            Color col1, Color col2, Color col3, float frontX, float frontY, float topX, float topY,
            float dTX, float dTY, float zDepth, float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            // The texture coordinates are pulled in by a tenth of a tile on the sides, so the icon
            // shows the narrower cactus body and not the transparent margin around it.
            float pixelOffset = 0.1f * dTX;

            #region Front
            vpc[0].Color = col1;
            vpc[0].TextureCoordinate.X = frontX * dTX + pixelOffset;
            // V is not inset on the sides, so the full tile height is used because the column runs
            // the full block height.
            vpc[0].TextureCoordinate.Y = frontY * dTY;

            vpc[1].Color = col1;
            vpc[1].TextureCoordinate.X = frontX * dTX + dTX - pixelOffset;
            vpc[1].TextureCoordinate.Y = frontY * dTY;

            vpc[2].Color = col1;
            vpc[2].TextureCoordinate.X = frontX * dTX + pixelOffset;
            vpc[2].TextureCoordinate.Y = frontY * dTY + dTY;

            vpc[3].Color = col1;
            vpc[3].TextureCoordinate.X = frontX * dTX + dTX - pixelOffset;
            vpc[3].TextureCoordinate.Y = frontY * dTY + dTY;

            // On the left face the outer edge sits at iconHeightMinusPerspectiveAmount and the
            // inner edge is lowered by iconHeightPerspectiveAmount, which gives the isometric
            // slope.
            vpc[0].Position.X = -iconWidth;
            vpc[0].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[0].Position.Z = zDepth;

            vpc[1].Position.X = 0;
            vpc[1].Position.Y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[1].Position.Z = zDepth;

            vpc[2].Position.X = -iconWidth;
            vpc[2].Position.Y = -iconHeightMinusPerspectiveAmount;
            vpc[2].Position.Z = zDepth;

            vpc[3].Position.X = 0;
            vpc[3].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[3].Position.Z = zDepth;
            #endregion

            #region Back
            vpc[4].Color = col2;
            // The right face reuses the front texture coordinates and differs only by its colour,
            // col2.
            vpc[4].TextureCoordinate = vpc[0].TextureCoordinate;

            vpc[5].Color = col2;
            vpc[5].TextureCoordinate = vpc[1].TextureCoordinate;

            vpc[6].Color = col2;
            vpc[6].TextureCoordinate = vpc[2].TextureCoordinate;

            vpc[7].Color = col2;
            vpc[7].TextureCoordinate = vpc[3].TextureCoordinate;

            vpc[4].Position.X = 0;
            vpc[4].Position.Y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[4].Position.Z = zDepth;

            vpc[5].Position.X = iconWidth;
            vpc[5].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[5].Position.Z = zDepth;

            vpc[6].Position.X = 0;
            vpc[6].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[6].Position.Z = zDepth;

            vpc[7].Position.X = iconWidth;
            vpc[7].Position.Y = -iconHeightMinusPerspectiveAmount;
            vpc[7].Position.Z = zDepth;
            #endregion

            #region Top
            vpc[8].Color = col3;
            vpc[8].TextureCoordinate.X = topX * dTX + pixelOffset;
            // The top inset is applied on both U and V; pixelOffset is derived from dTX, so it
            // matches the side insets only when the tiles are square.
            vpc[8].TextureCoordinate.Y = topY * dTY + pixelOffset;

            vpc[9].Color = col3;
            vpc[9].TextureCoordinate.X = topX * dTX + dTX - pixelOffset;
            vpc[9].TextureCoordinate.Y = topY * dTY + pixelOffset;

            vpc[10].Color = col3;
            vpc[10].TextureCoordinate.X = topX * dTX + pixelOffset;
            vpc[10].TextureCoordinate.Y = topY * dTY + dTY - pixelOffset;

            vpc[11].Color = col3;
            vpc[11].TextureCoordinate.X = topX * dTX + dTX - pixelOffset;
            vpc[11].TextureCoordinate.Y = topY * dTY + dTY - pixelOffset;

            // The top is a diamond: apex at +iconHeightPerspectiveAmount above the shared edge,
            // the sides at iconHeightMinusPerspectiveAmount, and the bottom meeting the top of the
            // two side faces.
            vpc[8].Position.X = 0;
            vpc[8].Position.Y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount;
            vpc[8].Position.Z = zDepth;

            vpc[9].Position.X = iconWidth;
            vpc[9].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[9].Position.Z = zDepth;

            vpc[10].Position.X = -iconWidth;
            vpc[10].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[10].Position.Z = zDepth;

            vpc[11].Position.X = 0;
            vpc[11].Position.Y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[11].Position.Z = zDepth;
            #endregion
        }

        internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
        {
            // Each call draws one face from 4 vertices as a 2-triangle strip, starting at offsets
            // 0, 4 and 8 as laid out by CreateItem.
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 0, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 4, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 8, 2);
        }
        #endregion
    }
}
