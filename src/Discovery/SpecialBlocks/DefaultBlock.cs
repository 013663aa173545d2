/*
 * Builds and lights the mesh for an ordinary cube-shaped block and reacts when a neighbouring cube
 * is removed. CreateCubeGeometry fills eight corner fields and twelve texture-coordinate fields,
 * then appends six faces into BlockBase's shared static opaque buffers. LightCubeGeometry walks
 * the same faces in the same order, through the shared lighting array and its index. PostDelete
 * inspects five neighbours of a deleted cell and resets or deletes some of them according to their
 * packed values, and DrawMaterialButton draws three quads from a prepared vertex array.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;



namespace Discovery.SpecialBlocks
{
    public class DefaultBlock : BlockBase
    {
        /// <summary>
        /// Corner scratch, rewritten on each CreateCubeGeometry call. Bit 0 of the digit selects x
        /// + 1, bit 1 selects y - 1 instead of y, and bit 2 selects z instead of z + 1; e.g. p5 is
        /// (x + 1, y, z).
        /// </summary>
        protected Vector3 p0 = Vector3.Zero;
        protected Vector3 p1 = Vector3.Zero;
        protected Vector3 p2 = Vector3.Zero;
        protected Vector3 p3 = Vector3.Zero;
        protected Vector3 p4 = Vector3.Zero;
        protected Vector3 p5 = Vector3.Zero;
        protected Vector3 p6 = Vector3.Zero;
        protected Vector3 p7 = Vector3.Zero;

        /// <summary>
        /// Texture coordinate pairs, one per face, written by GetTexCoordsForBlockType on each
        /// geometry call.
        /// </summary>
        protected float leftX;
        protected float leftY;
        protected float rightX;
        protected float rightY;
        protected float frontX;
        protected float frontY;
        protected float backX;
        protected float backY;
        protected float topX;
        protected float topY;
        protected float bottomX;
        protected float bottomY;
        
        public override void Init()
        {
        }

        internal override void PostDelete(Vector3 delCubePosInt)
        {
            // The position arrives as floats, and truncating to int gives the cell indices
            // GetCubeAt takes.
            int x = (int)delCubePosInt.X;
            int y = (int)delCubePosInt.Y;
            int z = (int)delCubePosInt.Z;

            Terrain terrain = Game1.Instance.Terrain;

            // One default Ray is passed to every SetTerrainType call below.
            Ray ray = new Ray();


            // Cube values are packed: the low ten bits (t & 1023) hold the type, and the bits
            // above hold a second value compared per direction. Above the deleted cell, type 50 is
            // reset to type 0 only when that value is 0, while type 64 is deleted whatever it is.
            int t = terrain.GetCubeAt(x, y + 1, z);  //up
            if ((t & 1023) == 50 && (t >> 10) == 0)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.Up, 0, Vector3.Zero, ray);
            }
            if ((t & 1023) == 64)
            {
                terrain.DeleteCube(delCubePosInt + Vector3.Up);
            }

            

            // Side neighbours are reset only for type 50 carrying that direction's own value: 2 to
            // the left, 1 to the right, 3 backward and 4 forward. For example, t = 2098 splits
            // into 50 and 2, so it matches only on the left. No cell below is checked.
            t = terrain.GetCubeAt(x - 1, y, z); //left
            if ((t & 1023) == 50 && (t >> 10) == 2)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.Left, 0, Vector3.Zero, ray);
            }

            t = terrain.GetCubeAt(x + 1, y, z); //right
            if ((t & 1023) == 50 && (t >> 10) == 1)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.Right, 0, Vector3.Zero, ray);
            }

            t = terrain.GetCubeAt(x, y, z + 1); //backward
            if ((t & 1023) == 50 && (t >> 10) == 3)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.Backward, 0, Vector3.Zero, ray);
            }

            t = terrain.GetCubeAt(x, y, z - 1); //forward
            if ((t & 1023) == 50 && (t >> 10) == 4)
            {
                terrain.SetTerrainType(delCubePosInt + Vector3.Forward, 0, Vector3.Zero, ray);
            }
        }

        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back
            
            )
        {
            int t = type;
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(t, out this.leftX, out this.leftY, out this.rightX, out this.rightY,
                            out this.frontX, out this.frontY, out this.backX, out this.backY, out this.topX, out this.topY, out this.bottomX, out this.bottomY
                            );

            // The cube spans x to x + 1, y - 1 to y and z to z + 1, so y names its top face.
            p0.X = xChunk; p0.Y = y; p0.Z = zChunk + 1;
            p1.X = xChunk + 1; p1.Y = y; p1.Z = zChunk + 1;
            p2.X = xChunk; p2.Y = (y - 1); p2.Z = zChunk + 1;
            p3.X = xChunk + 1; p3.Y = (y - 1); p3.Z = zChunk + 1;
            p4.X = xChunk; p4.Y = y; p4.Z = zChunk;
            p5.X = xChunk + 1; p5.Y = y; p5.Z = zChunk;
            p6.X = xChunk; p6.Y = (y - 1); p6.Z = zChunk;
            p7.X = xChunk + 1; p7.Y = (y - 1); p7.Z = zChunk;

            // Faces are added in the order left, right, bottom, top, front, back. Each face gets
            // its four corners, its texture pair, the type and its own neighbour argument. Each
            // call also gets the shared opaque vertex list, index array and running index, which
            // it can change, since all three are passed by ref.
            CreateCubeSide(ref p4, ref p0, ref p6, ref p2, leftX, leftY, t, left, ref BlockBase.vertListToAdd, ref BlockBase.indexArrayToAdd, ref BlockBase.currIndex); //left
            CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, t, right, ref BlockBase.vertListToAdd, ref BlockBase.indexArrayToAdd, ref BlockBase.currIndex);
            CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, t, bottom, ref BlockBase.vertListToAdd, ref BlockBase.indexArrayToAdd, ref BlockBase.currIndex);
            CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, t, top, ref BlockBase.vertListToAdd, ref BlockBase.indexArrayToAdd, ref BlockBase.currIndex);
            CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, t, front, ref BlockBase.vertListToAdd, ref BlockBase.indexArrayToAdd, ref BlockBase.currIndex);
            CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, t, back, ref BlockBase.vertListToAdd, ref BlockBase.indexArrayToAdd, ref BlockBase.currIndex);

        }

        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float
            
            )
        {

            //full
            LightCubeSide(ref baseCol, leftFactor, darkFactor, type, left, lightxyz, LA_Sun_float, LA_Lights_float, X0Y1Z1, X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0, X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0, ref BlockBase.vertArrayToLight, ref BlockBase.lightVertIndex);//left
            // Each face passes nine neighbour values whose names share that face's fixed digit: X0
            // left, X2 right, Y0 bottom, Y2 top, Z2 front and Z0 back. The first of the nine is
            // the one whose other two digits are 1, and faces run in CreateCubeGeometry's order.
            LightCubeSide(ref baseCol, rightFactor, darkFactor, type, right, lightxyz, LA_Sun_float, LA_Lights_float, X2Y1Z1, X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2, X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2, ref BlockBase.vertArrayToLight, ref BlockBase.lightVertIndex);
            LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, bottom, lightxyz, LA_Sun_float, LA_Lights_float, X1Y0Z1, X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1, X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0, ref BlockBase.vertArrayToLight, ref BlockBase.lightVertIndex);
            LightCubeSide(ref baseCol, topFactor, darkFactor, type, top, lightxyz, LA_Sun_float, LA_Lights_float, X1Y2Z1, X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1, X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2, ref BlockBase.vertArrayToLight, ref BlockBase.lightVertIndex);
            LightCubeSide(ref baseCol, frontFactor, darkFactor, type, front, lightxyz, LA_Sun_float, LA_Lights_float, X1Y1Z2, X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2, X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2, ref BlockBase.vertArrayToLight, ref BlockBase.lightVertIndex);
            LightCubeSide(ref baseCol, backFactor, darkFactor, type, back, lightxyz, LA_Sun_float, LA_Lights_float, X1Y1Z0, X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0, X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0, ref BlockBase.vertArrayToLight, ref BlockBase.lightVertIndex);

        }

        /// <summary>
        /// DrawUserPrimitives with TriangleStrip and two primitives reads four vertices from the
        /// start offset. The three calls therefore use vertices 0–3, 4–7 and 8–11, and vpc must
        /// hold at least twelve.
        /// </summary>
        internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc){
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 0, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 4, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 8, 2);


        }
    }
}
