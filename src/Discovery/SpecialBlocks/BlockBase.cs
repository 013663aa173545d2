using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Discovery;
using SollaRio;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Shared base for special block types. Geometry and lighting go through static buffers and
    /// counters, so every block type writes into the same vertex and index lists for the chunk
    /// being built.
    /// </summary>
    public abstract class BlockBase
    {
        /// <summary>
        /// Opaque pass buffers. The index array is filled by position through currIndex, and the
        /// vertex list grows by Add, so the two stay in step only if every writer advances both
        /// together.
        /// </summary>
        internal static List<VertexPositionColorTexture> vertListToAdd;
        internal static int lightVertIndex;
        internal static short[] indexArrayToAdd;
        internal static int currIndex;

        internal static List<VertexPositionColorTexture> vertTransListToAdd;
        internal static int lightTransVertIndex;
        internal static short[] indexTransArrayToAdd;
        internal static int currTransIndex;

        internal static List<VertexPositionColorTexture> vertWaterListToAdd;
        internal static int lightWaterVertIndex;
        internal static short[] indexWaterArrayToAdd;
        internal static int currWaterIndex;

        /// <summary>
        /// Arrays that the lighting pass walks in the same order the geometry pass built them. One
        /// light index step matches one vertex, so lighting must skip exactly the faces that
        /// geometry skipped.
        /// </summary>
        internal static VertexPositionColorTexture[] vertArrayToLight;
        internal static VertexPositionColorTexture[] vertTransArrayToLight;
        internal static VertexPositionColorTexture[] vertWaterArrayToLight;

        /// <summary>
        /// Texture atlas tile size in UV units, set to 1/16 in every constructor, which means a 16
        /// by 16 tile grid. For example, tile column 3 covers u from 0.1875 to 0.25.
        /// </summary>
        protected static float mDTX;
        protected static float mDTY;
        protected float mAlphaValue;

        protected Vector3 mGravity;

        public float AlphaValue
        {
            get
            {
                return mAlphaValue;
            }
            set
            {
                mAlphaValue = value;
            }
        }

        /// <summary>
        /// Per-face brightness multipliers. Top is full brightness and bottom is darkest.
        /// </summary>
        protected float darkFactor = 0.35f;
        protected float leftFactor = 0.7f;
        protected float rightFactor = 0.9f;
        protected float frontFactor = 0.8f;
        protected float backFactor = 0.8f;
        protected float topFactor = 1f;
        protected float bottomFactor = 0.5f;

        /// <summary>
        /// Init is called from the base constructor, so it runs before the fields of any derived
        /// class are initialised by that class's own constructor body.
        /// </summary>
        public BlockBase()
        {
            mDTX = (float)1 / (float)16;
            mDTY = (float)1 / (float)16;
            mGravity = new Vector3(0.0f, -20.0f, 0.0f);
            Init();
        }

      public abstract void Init();

      public abstract void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back);

      public abstract void LightCubeGeometry(ref Vector3 baseCol, int type, 
          int left, int right, int bottom, int top, int front, int back, int lightxyz, 
          float[] LA_Sun_float, float[] LA_Lights_float);


        #region addblock
      /// <summary>
      /// Rotates the side values of a block around the vertical axis. Orientation 1 turns them one
      /// way, 2 turns them the other way, and 4 turns them half way round. Any other value, 0 or 3
      /// included, leaves them as they are. Top and bottom never change.
      /// </summary>
      internal static void SwapTypeOrientation(int orientation, ref int left,  ref int right, ref int bottom,  ref int top,  ref int front,  ref int back)
        {
                int temp = 0;
                if (orientation == 1) 
                {
                    temp = left;
                    left = front;
                    front = right;
                    right = back;
                    back = temp;
                }
                if (orientation == 2)
                {
                    temp = left;
                    left = back;
                    back = right;
                    right = front;
                    front = temp;
                }
                if (orientation == 4) 
                {
                    temp = left;
                    left = right;
                    right = temp;

                    temp = front;
                    front = back;
                    back = temp;
                }
        }
        /// <summary>
        /// Appends to dstTriangles and never clears it, so a caller reusing a list must empty it
        /// first.
        /// </summary>
        internal static void GetTranslatedCopy(List<Triangle> srcTriangles, Matrix translationMatrix, List<Triangle> dstTriangles)
        {
            Vector3 a, b, c;
            foreach (Triangle tri in srcTriangles)
            {
                a = tri.mA;
                b = tri.mB;
                c = tri.mC;
                Vector3.Transform(ref a, ref translationMatrix, out a);
                Vector3.Transform(ref b, ref translationMatrix, out b);
                Vector3.Transform(ref c, ref translationMatrix, out c);
                dstTriangles.Add(new Triangle(a, b, c));
            }
        }
        




        #endregion addblock


        public virtual Vector3 Force
        {
            get
            {
                return mGravity;
            }
        }
        /// <summary>
        /// Writes a block into the chunk's padded cube array, which is why every coordinate is
        /// shifted by +1. Returns true in all cases.
        /// </summary>
        public virtual bool SetToChunk(Chunk targetChunk, int type, 
            Vector3 posInChunk, Vector3 addpos, Vector3 hitpos,
            Ray pickRay)
        {
            int x = (int)addpos.X;
            int y = (int)addpos.Y;
            int z = (int)addpos.Z;

            // The cell comes from posInChunk, and the values just read from addpos are replaced
            // here.
            x = (int)(posInChunk.X + 0f);
            y = (int)(posInChunk.Y + 0f);
            z = (int)(posInChunk.Z + 0f);

            // The low 10 bits hold the block type. Higher bits carry extra data such as torch
            // facing, so they are masked off before the light-emitting types are compared.
            int oldType = (targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] & 1023);
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type;
            targetChunk.mDirty = true;

            //need to update light matrix
            if (oldType == 50 || oldType == 89)
            {
                targetChunk.RemoveLight(x, y, z);
            }
            if (type == 50 || type == 89)
            {
                targetChunk.AddLight(x, y, z);
                //torches
                Vector3 torchDir = hitpos - addpos;
                int val = 0;
                if (torchDir.X < 0)
                {
                    val = 1;
                }
                if (torchDir.X > 0)
                {
                    val = 2;
                }
                if (torchDir.Z < 0)
                {
                    val = 3;
                }
                if (torchDir.Z > 0)
                {
                    val = 4;
                }
                // The facing is packed above the 10 type bits. For example, val 3 shifted left by
                // 10 is 3072, so type 50 is stored as 3122. Type 89 is stored without any facing
                // bits.
                val = val << 10;
                if (type == 50)
                {
                    targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type + val;
                }
                else
                {
                    targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type;
                }
            }
            return true;
       }



        internal static object vertIndexLock = new object();

        #region optimizeparams
        protected static int X0Y1Z0 = -Chunk.xoffset - Chunk.zoffset;
        protected static int X0Y2Z0 = -Chunk.xoffset - Chunk.zoffset + 1;
        protected static int X0Y0Z0 = -Chunk.xoffset - Chunk.zoffset - 1;

        protected static int X0Y1Z1 = -Chunk.xoffset;
        protected static int X0Y2Z1 = -Chunk.xoffset + 1;
        protected static int X0Y0Z1 = -Chunk.xoffset - 1;

        protected static int X0Y1Z2 = -Chunk.xoffset + Chunk.zoffset;
        protected static int X0Y2Z2 = -Chunk.xoffset + Chunk.zoffset + 1;
        protected static int X0Y0Z2 = -Chunk.xoffset + Chunk.zoffset - 1;

        protected static int X1Y1Z0 = -Chunk.zoffset;
        /// <summary>
        /// The doubled plus is a unary plus, so this value is -zoffset + 1, matching the other Y2
        /// entries.
        /// </summary>
        protected static int X1Y2Z0 = -Chunk.zoffset+ + 1;
        protected static int X1Y0Z0 = -Chunk.zoffset - 1;

        protected static int X1Y1Z1 =  0;
        protected static int X1Y2Z1 =  1;
        protected static int X1Y0Z1 = -1;

        protected static int X1Y1Z2 =  Chunk.zoffset;
        protected static int X1Y2Z2 =  Chunk.zoffset + 1;
        protected static int X1Y0Z2 =  Chunk.zoffset - 1;

        protected static int X2Y1Z0 = Chunk.xoffset - Chunk.zoffset;
        protected static int X2Y2Z0 = Chunk.xoffset - Chunk.zoffset + 1;
        protected static int X2Y0Z0 = Chunk.xoffset - Chunk.zoffset - 1;

        protected static int X2Y1Z1 = Chunk.xoffset;
        protected static int X2Y2Z1 = Chunk.xoffset + 1;
        protected static int X2Y0Z1 = Chunk.xoffset - 1;

        protected static int X2Y1Z2 = Chunk.xoffset + Chunk.zoffset;
        protected static int X2Y2Z2 = Chunk.xoffset + Chunk.zoffset + 1;
        protected static int X2Y0Z2 = Chunk.xoffset + Chunk.zoffset - 1;
        #endregion optimizeparams

        /// <summary>
        /// A single reused vertex. Its colour is set to white before the first Add, and each later
        /// vertex only changes position and UV.
        /// </summary>
        private static VertexPositionColorTexture vpc = default(VertexPositionColorTexture);

      /// <summary>
      /// Emits one quad face. It does so only when the neighbour is a different type and that type
      /// is transparent, so hidden faces and faces between equal blocks produce nothing. Each face
      /// adds 4 vertices and 6 indices. Indices are shorts, so a list must stay under 32768
      /// vertices.
      /// </summary>
      internal static void CreateCubeSide(ref Vector3 a,ref Vector3 b,ref Vector3 c,ref Vector3 d, 
           float texX, float texY, int selfType, int adjacentType,
          ref List<VertexPositionColorTexture> activeVertListToAdd,
          ref short[] activeIndexArrayToAdd,
          ref int activeIndex)
        {
            if (adjacentType != selfType)
            {
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(adjacentType))
                {
                    float XW0 = texX * mDTX;
                    float YH0 = texY * mDTY;
                    float XW1 = XW0 + mDTX;
                    float YH1 = YH0 + mDTY;
                        // The first vertex index of this quad is taken from the list count before
                        // any Add call.
                        short indIndex0 = (short)activeVertListToAdd.Count;
                        vpc.Position = a;
                        vpc.Color = new Color(255, 255, 255, 255);
                        vpc.TextureCoordinate.X = XW0;
                        vpc.TextureCoordinate.Y = YH0;
                        activeVertListToAdd.Add(vpc);
                        activeIndexArrayToAdd[activeIndex] = indIndex0;
                        activeIndex++;
                        indIndex0++;

                        vpc.Position = b;
                        vpc.TextureCoordinate.X = XW1;
                        vpc.TextureCoordinate.Y = YH0;
                        activeVertListToAdd.Add(vpc);
                        activeIndexArrayToAdd[activeIndex] = indIndex0;
                        activeIndex++;
                        indIndex0++;

                        vpc.Position = c;
                        vpc.TextureCoordinate.X = XW0;
                        vpc.TextureCoordinate.Y = YH1;
                        activeVertListToAdd.Add(vpc);
                        activeIndexArrayToAdd[activeIndex] = indIndex0;
                        activeIndex++;
                        indIndex0++;

                        vpc.Position = d;
                        vpc.TextureCoordinate.X = XW1;
                        vpc.TextureCoordinate.Y = YH1;
                        activeVertListToAdd.Add(vpc);
                        activeIndexArrayToAdd[activeIndex] = indIndex0;
                        activeIndex++;
                        indIndex0++;


                        activeIndexArrayToAdd[activeIndex] = (short)(indIndex0 - 2);
                        activeIndex++;
                        activeIndexArrayToAdd[activeIndex] = (short)(indIndex0 - 3);
                        activeIndex++;

                }
            }
        }

        /// <summary>
        /// Two crossing quads for plant sprites, always written into the transparent buffers with
        /// no neighbour test. Each sprite adds 8 vertices and 12 indices, and LightCrossBillboard
        /// colours exactly 8.
        /// </summary>
        internal static void CreateCrossBillboard(ref Vector3 p0, ref Vector3 p1, ref Vector3 p2, ref Vector3 p3,
           ref Vector3 p4, ref Vector3 p5, ref Vector3 p6, ref Vector3 p7, float texX, float texY)
        {

               
                    Color col = new Color(255, 255, 255, 255);
                    float XW0 = texX * mDTX;
                    float YH0 = texY * mDTY;
                    float XW1 = XW0 + mDTX;
                    float YH1 = YH0 + mDTY;

           
                    short indIndex0 = (short)vertTransListToAdd.Count;
                    //front
                    vertTransListToAdd.Add(new VertexPositionColorTexture(p4, col, new Vector2(XW0, YH0)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;


                    vertTransListToAdd.Add(new VertexPositionColorTexture(p1, col, new Vector2(XW1, YH0)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;


                    vertTransListToAdd.Add(new VertexPositionColorTexture(p6, col, new Vector2(XW0, YH1)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;


                    // Reuses p1 to make the first quad's second triangle. The index pattern is
                    // 0,1,2,1,3,2 relative to the base.
                    indexTransArrayToAdd[currTransIndex] = (short)(indIndex0 - 2);
                    currTransIndex++;


                    vertTransListToAdd.Add(new VertexPositionColorTexture(p3, col, new Vector2(XW1, YH1)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;


                    indexTransArrayToAdd[currTransIndex] = (short)(indIndex0 - 2);
                    currTransIndex++;



                    // Second quad, with the same pattern shifted by 4: 4,5,6,5,7,6.
                    vertTransListToAdd.Add(new VertexPositionColorTexture(p0, col, new Vector2(XW0, YH0)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;
                    vertTransListToAdd.Add(new VertexPositionColorTexture(p5, col, new Vector2(XW1, YH0)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;
                    vertTransListToAdd.Add(new VertexPositionColorTexture(p2, col, new Vector2(XW0, YH1)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;

                    indexTransArrayToAdd[currTransIndex] = (short)(indIndex0 - 2);
                    currTransIndex++;

                    vertTransListToAdd.Add(new VertexPositionColorTexture(p7, col, new Vector2(XW1, YH1)));
                    indexTransArrayToAdd[currTransIndex] = indIndex0;
                    currTransIndex++;
                    indIndex0++;
                    indexTransArrayToAdd[currTransIndex] = (short)(indIndex0 - 2);
                    currTransIndex++;
           

        }


        #region lightblocks

        
        /// <summary>
        /// Colours the four vertices of one face. It has to be called with the same face order and
        /// the same skip conditions as CreateCubeSide, otherwise the colours shift onto the wrong
        /// vertices. Each adjX argument is a neighbour offset added to lightxyz.
        /// </summary>
        internal static void LightCubeSide(
            ref Vector3 baseCol, 
            float lightFactor, float darkFactor,
            int selfType, int adjacentType, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float, int adjacentLight,
            int adjN, int adjS, int adjE, int adjW, int adjNE, int adjNW, int adjSE, int adjSW,
            ref VertexPositionColorTexture[] activeVertArrayToLight,
            ref int activeVertIndex
            )
            {
            if (adjacentType != selfType) {
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(adjacentType))
                {
                    // The darkFactor argument is overwritten here, so the caller's value has no
                    // effect.
                    darkFactor = 0.35f;

                    // sunFloor maps sunlight 0..1 onto 0.65..1, so full shadow still keeps 65
                    // percent brightness. For example, sun 0.5 gives 0.825.
                    float sunFloor = 1f - darkFactor;
                    float sunLight = (LA_Sun_float[lightxyz + adjacentLight]);
                    sunLight = sunLight * darkFactor + sunFloor;

                    Vector3 sourceColour1 = Vector3.One;
                    Vector3 destColour1 = baseCol;
                    Vector3.Multiply(ref baseCol, ref sourceColour1, out destColour1);
                    Vector3.Multiply(ref destColour1, lightFactor * sunLight, out destColour1);

                    // Four vertex colours start from the face light. Each is then darkened by the
                    // three neighbours around its corner: the first vertex by N, W and NW, the
                    // second by N, E and NE, the third by S, W and SW, and the fourth by S, E and
                    // SE.
                    Vector3 destLeft = destColour1;
                    Vector3 destRight = destColour1;
                    Vector3 destBottom = destColour1;

                    sunLight = (LA_Sun_float[lightxyz + adjN]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destColour1, sunLight, out destColour1);
                    Vector3.Multiply(ref destLeft, sunLight, out destLeft);

                    sunLight = (LA_Sun_float[lightxyz + adjS]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destRight, sunLight, out destRight);
                    Vector3.Multiply(ref destBottom, sunLight, out destBottom);


                    sunLight = (LA_Sun_float[lightxyz + adjE]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destLeft, sunLight, out destLeft);
                    Vector3.Multiply(ref destBottom, sunLight, out destBottom);


                    sunLight = (LA_Sun_float[lightxyz + adjW]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destColour1, sunLight, out destColour1);
                    Vector3.Multiply(ref destRight, sunLight, out destRight);


                    sunLight = (LA_Sun_float[lightxyz + adjNW]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destColour1, sunLight, out destColour1);

                    sunLight = (LA_Sun_float[lightxyz + adjNE]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destLeft, sunLight, out destLeft);
                    
                    sunLight = (LA_Sun_float[lightxyz + adjSW]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destRight, sunLight, out destRight);
                
                    sunLight = (LA_Sun_float[lightxyz + adjSE]);
                    sunLight = sunLight * darkFactor + sunFloor;
                    Vector3.Multiply(ref destBottom, sunLight, out destBottom);



                    Vector3 blockLightLeft = Vector3.Zero;
                    Vector3 blockLightRight = Vector3.Zero;
                    Vector3 blockLightBottom = Vector3.Zero;
                    Vector3 blockLightTop = Vector3.Zero;


                    // Block light for each corner is the mean of its three corner neighbours
                    // weighted 0.75, plus the face cell weighted 0.25. If all four are 1, the
                    // result is about 0.9999.
                    float blockLightCenter = (LA_Lights_float[lightxyz + adjN] + LA_Lights_float[lightxyz + adjW] + LA_Lights_float[lightxyz + adjNW]) * 0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    float blockLightRightf = (LA_Lights_float[lightxyz + adjN] + LA_Lights_float[lightxyz + adjE] + LA_Lights_float[lightxyz + adjNE]) * 0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    float blockLightLeftf = (LA_Lights_float[lightxyz + adjS] + LA_Lights_float[lightxyz + adjW] + LA_Lights_float[lightxyz + adjSW]) * 0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    float blockLightBottomf = (LA_Lights_float[lightxyz + adjS] + LA_Lights_float[lightxyz + adjE] + LA_Lights_float[lightxyz + adjSE]) * 0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;

                    blockLightLeft.X = blockLightLeftf;
                    blockLightLeft.Y = blockLightLeftf;
                    blockLightLeft.Z = blockLightLeftf;

                    blockLightRight.X = blockLightRightf;
                    blockLightRight.Y = blockLightRightf;
                    blockLightRight.Z = blockLightRightf;

                    blockLightBottom.X = blockLightBottomf;
                    blockLightBottom.Y = blockLightBottomf;
                    blockLightBottom.Z = blockLightBottomf;

                    blockLightTop.X = blockLightCenter;
                    blockLightTop.Y = blockLightCenter;
                    blockLightTop.Z = blockLightCenter;

                    // Block light is added after the sun shading, so torches brighten shadowed
                    // corners instead of being scaled down by them.
                    Vector3.Add(ref destColour1, ref blockLightTop, out destColour1);
                    Vector3.Add(ref destLeft, ref blockLightRight, out destLeft);
                    Vector3.Add(ref destRight, ref blockLightLeft, out destRight);
                    Vector3.Add(ref destBottom, ref blockLightBottom, out destBottom);

                    // Clamped to 1 so that the later multiplication by 255 stays within a byte.
                    if (destColour1.X > 1)
                        destColour1.X = 1;
                    if (destColour1.Y > 1)
                        destColour1.Y = 1;
                    if (destColour1.Z > 1)
                        destColour1.Z = 1;

                    if (destLeft.X > 1)
                        destLeft.X = 1;
                    if (destLeft.Y > 1)
                        destLeft.Y = 1;
                    if (destLeft.Z > 1)
                        destLeft.Z = 1;

                    if (destRight.X > 1)
                        destRight.X = 1;
                    if (destRight.Y > 1)
                        destRight.Y = 1;
                    if (destRight.Z > 1)
                        destRight.Z = 1;

                    if (destBottom.X > 1)
                        destBottom.X = 1;
                    if (destBottom.Y > 1)
                        destBottom.Y = 1;
                    if (destBottom.Z > 1)
                        destBottom.Z = 1;
                    //These values will be send to gpu -----
                    lock (vertIndexLock)
                    {
                        activeVertArrayToLight[activeVertIndex].Color.R = (byte)(destColour1.X * 255);
                        activeVertArrayToLight[activeVertIndex].Color.G = (byte)(destColour1.Y * 255);
                        activeVertArrayToLight[activeVertIndex].Color.B = (byte)(destColour1.Z * 255);
                        activeVertArrayToLight[activeVertIndex].Color.A = 255;
                        activeVertIndex++;

                        activeVertArrayToLight[activeVertIndex].Color.R = (byte)(destLeft.X * 255);
                        activeVertArrayToLight[activeVertIndex].Color.G = (byte)(destLeft.Y * 255);
                        activeVertArrayToLight[activeVertIndex].Color.B = (byte)(destLeft.Z * 255);
                        activeVertArrayToLight[activeVertIndex].Color.A = 255;
                        activeVertIndex++;


                        activeVertArrayToLight[activeVertIndex].Color.R = (byte)(destRight.X * 255);
                        activeVertArrayToLight[activeVertIndex].Color.G = (byte)(destRight.Y * 255);
                        activeVertArrayToLight[activeVertIndex].Color.B = (byte)(destRight.Z * 255);
                        activeVertArrayToLight[activeVertIndex].Color.A = 255;
                        activeVertIndex++;


                        activeVertArrayToLight[activeVertIndex].Color.R = (byte)(destBottom.X * 255);
                        activeVertArrayToLight[activeVertIndex].Color.G = (byte)(destBottom.Y * 255);
                        activeVertArrayToLight[activeVertIndex].Color.B = (byte)(destBottom.Z * 255);
                        activeVertArrayToLight[activeVertIndex].Color.A = 255;
                        activeVertIndex++;
                    }
                }//end has transparancy
            }//end not same type
        }



        #endregion lightblocks

        #region lightbillboards
        /// <summary>
        /// One uniform colour for all 8 sprite vertices: sunlight scales the base colour and block
        /// light is added equally to each channel.
        /// </summary>
        internal static void LightCrossBillboard(ref Vector3 baseCol, 
            float sunLight, float blockLight)
        {
            Vector3 destLeft = baseCol * (sunLight);
            
            float blockLightCenter = (blockLight); 
            Vector3 blockLightTop = Vector3.One * blockLightCenter;


            destLeft += blockLightTop;

            if (destLeft.X > 1)
                destLeft.X = 1;
            if (destLeft.Y > 1)
                destLeft.Y = 1;
            if (destLeft.Z > 1)
                destLeft.Z = 1;

            // Building a Color from a Vector3 gives alpha 255.
            Color col = new Color(destLeft);
            lock (vertIndexLock)
            {
                for (int i = 0; i < 8; i++)
                {
                    vertTransArrayToLight[lightTransVertIndex].Color = col;
                    lightTransVertIndex++;
                }
            }
        }

        #endregion lightbillboards







        #region debugItems
        /// <summary>
        /// Queues the three triangle edges as debug lines, shifted by offset.
        /// </summary>
        public static void DrawTriangle(Triangle tri, Vector3 offset, Color col)
        {
            Game1.Instance.mDebugLines.Add(new DebugCode.DebugLine(tri.mA + offset,tri.mB + offset, col));
            Game1.Instance.mDebugLines.Add(new DebugCode.DebugLine(tri.mB + offset, tri.mC + offset, col));
            Game1.Instance.mDebugLines.Add(new DebugCode.DebugLine(tri.mC + offset, tri.mA + offset, col));
        }
        #endregion debugItems
        #region itemprop
        internal virtual void CreateItem(VertexPositionColorTexture[] vpc, Color col1, Color col2, Color col3,
           float frontX, float frontY, 
                float topX, float topY, 
                float dTX, float dTY,  
                float zDepth,
            float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            MaterialButton2D.CreateStandardBlockItem(vpc, col1, col2, col3,
                frontX, frontY,
                topX, topY,
                dTX, dTY,
                zDepth,
                iconWidth, iconHeightMinusPerspectiveAmount, iconHeightPerspectiveAmount);
        }

        /// <summary>
        /// Draws two triangles from the strip, so vpc must hold at least 4 vertices.
        /// </summary>
        internal virtual void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc) 
        {
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 0, 2);
        }

        /// <summary>
        /// Default pick always reports a hit and returns the input ray with a zero direction.
        /// </summary>
        public virtual bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {//hitray always contains the xyz for the block
            rs = ray;
            rs.Direction = Vector3.Zero;
            return true;
        }

        /// <summary>
        /// Rejects a placement in the player's own cell when flying, or when either of the two
        /// cells above the player is solid. It also rejects the cell directly above the player.
        /// Types 1 to 255 additionally need either a walkable hit block or a walkable cell below
        /// the new one.
        /// </summary>
        public virtual bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
        {

            Vector3 playerPos = Game1.Instance.Player.GetPositionInt();
            Terrain t = Game1.Instance.Terrain;

            //cant build on yourself
            Vector3 dif = playerPos - addCubePosInt;
            if (dif.LengthSquared() == 0f)
            {
                if (Game1.Instance.FlyMode)
                {
                    return false;
                }
                //cannot build on x,y being solid
                if (t.GetTerrainType((int)playerPos.X, 
                    (int)(playerPos.Y + 1), (int)playerPos.Z) > 0)
                {
                    return false;
                }
                if(t.GetTerrainType((int)playerPos.X, 
                    (int)(playerPos.Y +2), (int)playerPos.Z) > 0)
                {
                    return false;
                }
            }            

            //cant build on your head
            playerPos.Y += 1 ;
            dif = playerPos - addCubePosInt;
            if (dif.LengthSquared() == 0f)
            {
                return false;
            }
            if (type > 0 && type <256) {
                if (!t.IsWalkable((int)hitCubePosInt.X,(int)hitCubePosInt.Y,
                    (int)hitCubePosInt.Z) && !t.IsWalkable((int)addCubePosInt.X,
                   (int)(addCubePosInt.Y-1),(int)addCubePosInt.Z))
                {
                    return false;//base on block
                }
            }
            return true;
        }


        #region addblock

        //some blocks are not places if above existing blocks such as doors
        internal virtual bool PreAdd(Vector3 addCubePosInt, int matType, Vector3 hitCubePosInt)
        {
            return true;
        }


        #endregion
        #endregion itemprop
        #region removeblock
        internal virtual bool PreDelete(Vector3 hitCubePosInt)
        {
            return true;
        }

        internal virtual void PostDelete(Vector3 hitCubePosInt)
        {
        }



        #endregion removeblock

        /// <summary>
        /// 1 ray triangle intersection test returns true if has hit a triangle and distance
        /// </summary>
        /// <param name="ray">the ray to test against</param>
        /// <param name="tri">the triangle</param>
        /// <returns></returns>
        protected bool RayIntersectTriangle(ref Ray ray, Triangle tri, ref float pickDistance)
        {
            float bary_u = 0f, bary_v = 0f;
            return RayIntersectTriangle(ray.Position, ray.Direction, tri.mA, tri.mB, tri.mC, ref pickDistance, ref bary_u, ref bary_v);
        }


        /// <summary>
        /// 1 ray triangle intersection test returns true if has hit a triangle and distance
        /// Implementation of the Moller-Trumbore intersection algorithm for less memory
        /// http://en.wikipedia.org/wiki/Moller-Trumbore_intersection_algorithm
        /// </summary>
        /// <param name="rayPosition">ray start position</param>
        /// <param name="rayDirection">ray direction</param>
        /// <param name="tri0">triangle point</param>
        /// <param name="tri1">triangle point</param>
        /// <param name="tri2">triangle point</param>
        /// <param name="pickDistance">the distance from ray start to intersection</param>
        /// <param name="barycentricU">intersection point within triangle as barycentric U coordinate (0-1)</param>
        /// <param name="barycentricV">intersection point within triangle as barycentric V coordinate (0-1)</param>
        /// <returns>true if hit, false if not</returns>
        protected bool RayIntersectTriangle(Vector3 rayPosition, Vector3 rayDirection,
            Vector3 tri0, Vector3 tri1, Vector3 tri2, ref float pickDistance,
            ref float barycentricU, ref float barycentricV)
        {

            // Determinants closer to zero than this are treated as a ray parallel to the triangle
            // plane and count as a miss.
            const float epsilon = 0.0001f; // ray parallel to triangle plane
            //find vectors for two edges sharing point 0
            Vector3 edge1 = tri1 - tri0;
            Vector3 edge2 = tri2 - tri0;
            //begin calcluating the determinate - also used to calculate U calculation
            Vector3 pvec = Vector3.Cross(rayDirection, edge2); // det, 1

            //if determinate is near zero then there is no intersection
            float det = Vector3.Dot(edge1, pvec);
            if (det > -epsilon && det < epsilon)
            {
                return false;
            }
            //calc distance from vert0(triangle) to ray origin
            float invDet = 1.0f / det; // inversion for divsion in subsequent calc
            Vector3 ray0Vert0 = rayPosition - tri0; // segment S

            // U and V are scaled by 1/det. A hit requires U >= 0, V >= 0 and U + V <= 1.
            barycentricU = Vector3.Dot(ray0Vert0, pvec) * invDet; // barycentric U param, 4 + 1 to divide
            if (barycentricU < 0 || barycentricU > 1) // bounds check
            {
                return false;
            }

            Vector3 qvec = Vector3.Cross(ray0Vert0, edge1); // segment S X edge 1

            barycentricV = Vector3.Dot(rayDirection, qvec) * invDet; // barycentric V param + 1
            if (barycentricV < 0 || barycentricU + barycentricV > 1) // bounds check
            {
                return false;
            }
            // return intersection distance - 4 + 1
            pickDistance = Vector3.Dot(edge2, qvec); // 4
            pickDistance = pickDistance * invDet; // 1 to divide

            return true;
        }


        /// <summary>
        /// 1 ray triangle intersection test returns true if has hit a triangle and distance and
        /// some barycentric coordinates.
        /// Implementation of the Moller-Trumbore intersection algorithm
        /// </summary>
        /// <param name="rayPosition">ray start position</param>
        /// <param name="rayDirection">ray direction</param>
        /// <param name="tri0">triangle point</param>
        /// <param name="tri1">triangle point</param>
        /// <param name="tri2">triangle point</param>
        /// <param name="pickDistance">the distance from ray start to intersection</param>
        /// <param name="barycentricU">intersection point within triangle as barycentric U coordinate (0-1)</param>
        /// <param name="barycentricV">intersection point within triangle as barycentric V coordinate (0-1)</param>
        /// <returns>true if hit, false if not</returns>
        protected bool RayIntersectTriangle2(Vector3 rayPosition, Vector3 rayDirection,
            Vector3 tri0, Vector3 tri1, Vector3 tri2, ref float pickDistance,
            ref float barycentricU, ref float barycentricV)
        {

            // Same test, but the division is delayed until after the bounds checks. U and V are
            // compared against det instead of 1, so rays that miss cost no division.
            const float epsilon = 0.0001f;
            Vector3 edge1 = tri1 - tri0;
            Vector3 edge2 = tri2 - tri0;
            Vector3 pvec = Vector3.Cross(rayDirection, edge2);
            float det = Vector3.Dot(edge1, pvec);
            if (det > -epsilon && det < epsilon)
            {
                return false;
            }
            Vector3 ray0Vert0 = rayPosition - tri0;
            barycentricU = Vector3.Dot(ray0Vert0, pvec);
            if (barycentricU < 0 || barycentricU > det)
            {
                return false;
            }

            Vector3 qvec = Vector3.Cross(ray0Vert0, edge1);
            barycentricV = Vector3.Dot(rayDirection, qvec);
            if (barycentricV < 0 || barycentricU + barycentricV > det)
            {
                return false;
            }
            pickDistance = Vector3.Dot(edge2, qvec);
            float invDet = 1.0f / det;
            pickDistance = pickDistance * invDet;
            // Only a hit rescales U and V to the 0..1 range, so after a miss they hold unscaled
            // partial values.
            barycentricU = barycentricU * invDet;
            barycentricV = barycentricV * invDet;
            return true;



        }

       

    }
}
