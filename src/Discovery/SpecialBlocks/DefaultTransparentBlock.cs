/*
 * Builds and lights cubes as DefaultBlock does, with the same corners, texture lookup, face order
 * and neighbour samples. Every face goes into BlockBase's separate transparent vertex list, index
 * array and running index instead of the opaque ones. Lighting uses the transparent lighting array
 * and its index. The other difference is an alpha value fixed per instance by the constructor.
 * DefaultBlock's methods are overridden rather than called, so a change to geometry or face order
 * in one class must also be made in the other.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery.SpecialBlocks
{
    public class DefaultTransparentBlock : DefaultBlock
    {
        public DefaultTransparentBlock(float alpha)
        {
            // Stores alpha in the inherited mAlphaValue, so each instance keeps one value for all
            // its cubes.
            this.mAlphaValue = alpha;
        }

        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back
            )
        {
            int t = type;
            // The texture pairs land in the inherited fields, the same scratch fields DefaultBlock
            // uses.
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(t, out this.leftX, out this.leftY, out this.rightX, out this.rightY,
                            out this.frontX, out this.frontY, out this.backX, out this.backY, out this.topX, out this.topY, out this.bottomX, out this.bottomY
                            );

            
            // Same unit cell as DefaultBlock: x to x + 1, y - 1 to y and z to z + 1.
            p0.X = xChunk; p0.Y = y; p0.Z = zChunk + 1;
            p1.X = xChunk + 1; p1.Y = y; p1.Z = zChunk + 1;
            p2.X = xChunk; p2.Y = (y - 1); p2.Z = zChunk + 1;
            p3.X = xChunk + 1; p3.Y = (y - 1); p3.Z = zChunk + 1;
            p4.X = xChunk; p4.Y = y; p4.Z = zChunk;
            p5.X = xChunk + 1; p5.Y = y; p5.Z = zChunk;
            p6.X = xChunk; p6.Y = (y - 1); p6.Z = zChunk;
            p7.X = xChunk + 1; p7.Y = (y - 1); p7.Z = zChunk;

            // Faces are added in the order left, right, bottom, top, front, back. Each call
            // receives currTransIndex by ref, not the opaque currIndex.
            CreateCubeSide(ref p4, ref p0, ref p6, ref p2, leftX, leftY, t, left, ref BlockBase.vertTransListToAdd, ref BlockBase.indexTransArrayToAdd, ref BlockBase.currTransIndex); //left
            CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, t, right, ref BlockBase.vertTransListToAdd, ref BlockBase.indexTransArrayToAdd, ref BlockBase.currTransIndex);
            CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, t, bottom, ref BlockBase.vertTransListToAdd, ref BlockBase.indexTransArrayToAdd, ref BlockBase.currTransIndex);
            CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, t, top, ref BlockBase.vertTransListToAdd, ref BlockBase.indexTransArrayToAdd, ref BlockBase.currTransIndex);
            CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, t, front, ref BlockBase.vertTransListToAdd, ref BlockBase.indexTransArrayToAdd, ref BlockBase.currTransIndex);
            CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, t, back, ref BlockBase.vertTransListToAdd, ref BlockBase.indexTransArrayToAdd, ref BlockBase.currTransIndex);

        }


        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float
            )
        {
            // Nine neighbour samples per face as in DefaultBlock, in the same face order. They are
            // written through vertTransArrayToLight and lightTransVertIndex, the transparent
            // counterparts of the buffers the geometry went into.
            LightCubeSide(ref baseCol, leftFactor, darkFactor, type, left, lightxyz, LA_Sun_float, LA_Lights_float, X0Y1Z1, X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0, X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0, ref BlockBase.vertTransArrayToLight, ref BlockBase.lightTransVertIndex);//left
            LightCubeSide(ref baseCol, rightFactor, darkFactor, type, right, lightxyz, LA_Sun_float, LA_Lights_float, X2Y1Z1, X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2, X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2, ref BlockBase.vertTransArrayToLight, ref BlockBase.lightTransVertIndex);
            LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, bottom, lightxyz, LA_Sun_float, LA_Lights_float, X1Y0Z1, X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1, X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0, ref BlockBase.vertTransArrayToLight, ref BlockBase.lightTransVertIndex);
            LightCubeSide(ref baseCol, topFactor, darkFactor, type, top, lightxyz, LA_Sun_float, LA_Lights_float, X1Y2Z1, X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1, X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2, ref BlockBase.vertTransArrayToLight, ref BlockBase.lightTransVertIndex);
            LightCubeSide(ref baseCol, frontFactor, darkFactor, type, front, lightxyz, LA_Sun_float, LA_Lights_float, X1Y1Z2, X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2, X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2, ref BlockBase.vertTransArrayToLight, ref BlockBase.lightTransVertIndex);
            LightCubeSide(ref baseCol, backFactor, darkFactor, type, back, lightxyz, LA_Sun_float, LA_Lights_float, X1Y1Z0, X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0, X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0, ref BlockBase.vertTransArrayToLight, ref BlockBase.lightTransVertIndex);
        }
    }
}
