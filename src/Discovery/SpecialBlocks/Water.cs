/*
 * Defines a transparent water block that pushes upward, cannot be deleted, and writes its cube
 * geometry and lighting into BlockBase's water-specific lists. CreateCubeGeometry briefly sets the
 * shared static tile step to the whole texture, so each face samples one full image. It then emits
 * six faces from the eight corners of the cell and restores the step. LightCubeGeometry lights the
 * same six faces, in the same order, into the water light array.
 */
namespace Discovery.SpecialBlocks
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using SollaRio;

    public class Water : DefaultTransparentBlock
    {
        public override Vector3 Force
        {
            get
            {
                // A constant upward push of 3 on Y, the same value the constructor stores in
                // mGravity; +Y is up, since the top face sits at y and the bottom face at y − 1.
                return new Vector3(0,3,0); 
            }
        }

        public Water(float alpha)
            : base(alpha)
        {
            mGravity = new Vector3(0, 3, 0);
        }

        // Water can't be deleted
        internal override bool PreDelete(Vector3 hitCubePosInt)
        {
            return false;
        }

        internal override void PostDelete(Vector3 hitCubePosInt)
        {
        }


        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type,
            int left, int right, int bottom, int top, int front, int back)
        {
            // Every face uses tile (0, 0), which together with the step of 1 set below spans the
            // whole texture.
            leftX = 0;
            leftY = 0;
            rightX = 0;
            rightY = 0;
            frontX = 0;
            frontY = 0;
            backX = 0;
            backY = 0;
            topX = 0;
            topY = 0;
            bottomX = 0;
            bottomY = 0;

            // Number of blocks on texture
            BlockBase.mDTX = 1;
            // mDTX and mDTY are static and shared with every other block, so they are restored
            // below to 0.0625 (a sixteenth of the texture per tile) once the faces are emitted.
            BlockBase.mDTY = 1;

            // The corners span (xChunk, y − 1, zChunk) to (xChunk + 1, y, zChunk + 1): p0–p3 lie
            // at z + 1 and p4–p7 at z, odd indices at x + 1, and p2, p3, p6 and p7 at the lower y
            // − 1.
            p0.X = xChunk; p0.Y = y; p0.Z = zChunk + 1;
            p1.X = xChunk + 1; p1.Y = y; p1.Z = zChunk + 1;
            p2.X = xChunk; p2.Y = y - 1; p2.Z = zChunk + 1;
            p3.X = xChunk + 1; p3.Y = y - 1; p3.Z = zChunk + 1;
            p4.X = xChunk; p4.Y = y; p4.Z = zChunk;
            p5.X = xChunk + 1; p5.Y = y; p5.Z = zChunk;
            p6.X = xChunk; p6.Y = y - 1; p6.Z = zChunk;
            p7.X = xChunk + 1; p7.Y = y - 1; p7.Z = zChunk;



            // Faces are appended to the water vertex and index lists and advance currWaterIndex;
            // left, right, bottom, top, front and back are passed through unchanged to their
            // faces.
            BlockBase.CreateCubeSide(ref p4, ref p0, ref p6, ref p2, leftX, leftY, type, left,
                            ref BlockBase.vertWaterListToAdd, ref BlockBase.indexWaterArrayToAdd, ref BlockBase.currWaterIndex);
            BlockBase.CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, type, right,
                                        ref BlockBase.vertWaterListToAdd, ref BlockBase.indexWaterArrayToAdd, ref BlockBase.currWaterIndex);
            BlockBase.CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, type, bottom,
                                        ref BlockBase.vertWaterListToAdd, ref BlockBase.indexWaterArrayToAdd, ref BlockBase.currWaterIndex);
            BlockBase.CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, type, top,
                                        ref BlockBase.vertWaterListToAdd, ref BlockBase.indexWaterArrayToAdd, ref BlockBase.currWaterIndex);
            BlockBase.CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, front,
                                        ref BlockBase.vertWaterListToAdd, ref BlockBase.indexWaterArrayToAdd, ref BlockBase.currWaterIndex);
            BlockBase.CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, back,
                                        ref BlockBase.vertWaterListToAdd, ref BlockBase.indexWaterArrayToAdd, ref BlockBase.currWaterIndex);

            // Done...
            BlockBase.mDTX = 0.0625F;
            BlockBase.mDTY = 0.0625F;

        }

        #region Light Cube Geometr

        // X1 -> Y1 -> Z1 first
        // then 0 (-1) then 1 (+1)
        // X - Y - Z sequence... !

        public override void LightCubeGeometry(ref Vector3 baseCol, int type,
            int left, int right, int bottom, int top, int front, int back,
            int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
        {
            // Faces are lit in the same order CreateCubeGeometry emits them (left, right, bottom,
            // top, front, back), using vertWaterArrayToLight and lightWaterVertIndex. Each face's
            // nine constants share one coordinate in their names: X0 for left, X2 for right, Y0
            // and Y2 for bottom and top, and Z2 and Z0 for front and back, matching the front face
            // at z + 1.
            BlockBase.LightCubeSide(ref baseCol, leftFactor, darkFactor, type, left,
                lightxyz, LA_Sun_float, LA_Lights_float,
                BlockBase.X0Y1Z1, BlockBase.X0Y2Z1, BlockBase.X0Y0Z1,
                BlockBase.X0Y1Z2, BlockBase.X0Y1Z0, BlockBase.X0Y2Z2,
                BlockBase.X0Y2Z0, BlockBase.X0Y0Z2, BlockBase.X0Y0Z0,
                ref BlockBase.vertWaterArrayToLight, ref BlockBase.lightWaterVertIndex);

            BlockBase.LightCubeSide(ref baseCol, rightFactor, darkFactor, type, right,
                lightxyz, LA_Sun_float, LA_Lights_float,
                BlockBase.X2Y1Z1, BlockBase.X2Y2Z1, BlockBase.X2Y0Z1,
                BlockBase.X2Y1Z0, BlockBase.X2Y1Z2, BlockBase.X2Y2Z0,
                BlockBase.X2Y2Z2, BlockBase.X2Y0Z0, BlockBase.X2Y0Z2,
                ref BlockBase.vertWaterArrayToLight, ref BlockBase.lightWaterVertIndex);

            BlockBase.LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, bottom,
                lightxyz, LA_Sun_float, LA_Lights_float,
                BlockBase.X1Y0Z1, BlockBase.X1Y0Z2, BlockBase.X1Y0Z0,
                BlockBase.X2Y0Z1, BlockBase.X0Y0Z1, BlockBase.X2Y0Z2,
                BlockBase.X0Y0Z2, BlockBase.X2Y0Z0, BlockBase.X0Y0Z0,
                ref BlockBase.vertWaterArrayToLight, ref BlockBase.lightWaterVertIndex);

            BlockBase.LightCubeSide(ref baseCol, topFactor, darkFactor, type, top,
                lightxyz, LA_Sun_float, LA_Lights_float,
                BlockBase.X1Y2Z1, BlockBase.X1Y2Z0, BlockBase.X1Y2Z2,
                BlockBase.X2Y2Z1, BlockBase.X0Y2Z1, BlockBase.X2Y2Z0,
                BlockBase.X0Y2Z0, BlockBase.X2Y2Z2, BlockBase.X0Y2Z2,
                ref BlockBase.vertWaterArrayToLight, ref BlockBase.lightWaterVertIndex);

            BlockBase.LightCubeSide(ref baseCol, frontFactor, darkFactor, type, front,
                lightxyz, LA_Sun_float, LA_Lights_float,
                BlockBase.X1Y1Z2, BlockBase.X1Y2Z2, BlockBase.X1Y0Z2,
                BlockBase.X2Y1Z2, BlockBase.X0Y1Z2, BlockBase.X2Y2Z2,
                BlockBase.X0Y2Z2, BlockBase.X2Y0Z2, BlockBase.X0Y0Z2,
                ref BlockBase.vertWaterArrayToLight, ref BlockBase.lightWaterVertIndex);

            BlockBase.LightCubeSide(ref baseCol, backFactor, darkFactor, type, back,
                lightxyz, LA_Sun_float, LA_Lights_float,
                BlockBase.X1Y1Z0, BlockBase.X1Y2Z0, BlockBase.X1Y0Z0,
                BlockBase.X0Y1Z0, BlockBase.X2Y1Z0, BlockBase.X0Y2Z0,
                BlockBase.X2Y2Z0, BlockBase.X0Y0Z0, BlockBase.X2Y0Z0,
                ref BlockBase.vertWaterArrayToLight, ref BlockBase.lightWaterVertIndex);
        }

        #endregion

    }
}
