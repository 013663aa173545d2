/*
 * Builds, lights, places and picks a stair-shaped block that fills one cube cell, with a
 * half-height lower step on the local +Z half and a full-height upper step on the -Z half.
 * SetToChunk stores a turn value in bits 10 and up of the block value. CreateCubeGeometry,
 * LightCubeGeometry and Pick read those bits back to turn the render mesh, the light samples and
 * the collision triangles the same way. CreateCubeGeometry appends vertices and indices to the
 * inherited build buffers. LightCubeGeometry must then colour exactly those vertices in the same
 * order, so both methods run the same face tests in the same sequence. CreateItem and
 * DrawMaterialButton build and draw a flat stair icon from a 22-vertex array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace Discovery.SpecialBlocks
{
    // Block which stores block and light data, manages cube geometry and can Pick itself,
    public class Stair : BlockBase
    {

        /// <summary>
        /// Twenty triangles, two or more per surface, outlining the stair inside a cube from -0.5
        /// to 0.5 on every axis. The lower step is the +Z half, whose top is at y = 0, and the
        /// upper step is the -Z half, reaching y = 0.5. Init fills it and uses it only as the
        /// source for the four orientation lists.
        /// </summary>
        private List<SollaRio.Triangle> mBoxTriangles;

        /// <summary>
        /// Collision copies of mBoxTriangles, one per stored orientation value. Pick picks list 1
        /// for value 1 (a +90° turn about Y), list 2 for value 2 (-90°), list 3 for value 3 (no
        /// turn) and list 4 for value 4 (180°). Value 0 and any value above 4 also use list 3.
        /// </summary>
        private List<SollaRio.Triangle> mOrient1Triangles;
        private List<SollaRio.Triangle> mOrient2Triangles;
        private List<SollaRio.Triangle> mOrient3Triangles;
        private List<SollaRio.Triangle> mOrient4Triangles;

        private BoundingBox collisionBB = new BoundingBox();

        /// <summary>
        /// Scratch values for LightCubeGeometry: 27 sun samples for the three-by-three-by-three
        /// block of cells and six light samples, one per face neighbour. They are instance fields,
        /// so each call overwrites them in its orientation branch before the colour sums read them.
        /// An orientation outside 0 to 4 runs no branch and leaves whatever the previous call
        /// stored.
        /// </summary>
        private float fsunX0Y1Z0, fsunX0Y2Z0, fsunX0Y0Z0, fsunX0Y1Z1, fsunX0Y2Z1, fsunX0Y0Z1, fsunX0Y1Z2, fsunX0Y2Z2, fsunX0Y0Z2, fsunX1Y1Z0, fsunX1Y2Z0, fsunX1Y0Z0, fsunX1Y1Z1, fsunX1Y2Z1, fsunX1Y0Z1, fsunX1Y1Z2, fsunX1Y2Z2, fsunX1Y0Z2,
            fsunX2Y1Z0, fsunX2Y2Z0, fsunX2Y0Z0, fsunX2Y1Z1, fsunX2Y2Z1, fsunX2Y0Z1, fsunX2Y1Z2, fsunX2Y2Z2, fsunX2Y0Z2, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0;

        /// <summary>
        /// Copies of the arguments of the most recent CreateItem call; CreateItem stores them all
        /// first and then builds the icon from these copies.
        /// </summary>
        private Color mcol1;
        private Color mcol2;
        private Color mcol3;
        private float mfrontX;
        private float mfrontY;
        private float mtopX;
        private float mtopY;
        private float mdTX;
        private float mdTY;
        private float mzDepth;
        private float miconWidth;
        private float miconHeight;
        private float miconHeightMinusPerspectiveAmount;
        private float miconHeightPerspectiveAmount;

        /// <summary>
        /// Builds the stair mesh once, plus the four collision lists that Pick and
        /// DrawCollTriangles read. Those lists are null until this runs, so both methods need Init
        /// to have been called first. Because every list is created anew here, calling Init again
        /// rebuilds the lists instead of appending to them.
        /// </summary>
        public override void Init()
        {
            mBoxTriangles = new List<SollaRio.Triangle>();
            mOrient1Triangles = new List<SollaRio.Triangle>();
            mOrient2Triangles = new List<SollaRio.Triangle>();
            mOrient3Triangles = new List<SollaRio.Triangle>();
            mOrient4Triangles = new List<SollaRio.Triangle>();

            // Twelve corners of the stair outline. CreateCubeGeometry rebuilds the same twelve
            // points under the same names, so a change to the shape has to be made in both places
            // for the drawn stair and the picked stair to agree.
            Vector3 vec0 = Vector3.Zero;
            Vector3 vec1 = Vector3.Zero;
            Vector3 vec2 = Vector3.Zero;
            Vector3 vec3 = Vector3.Zero;
            Vector3 vec4 = Vector3.Zero;
            Vector3 vec5 = Vector3.Zero;
            Vector3 vec6 = Vector3.Zero;
            Vector3 vec7 = Vector3.Zero;
            Vector3 vec8 = Vector3.Zero;
            Vector3 vec9 = Vector3.Zero;
            Vector3 vec10 = Vector3.Zero;
            Vector3 vec11 = Vector3.Zero;

            // Half the cube edge. Every corner coordinate is -offset, 0 or +offset, so the mesh
            // spans one unit centred on the origin.
            float offset = 0.5f;

            // vec0 to vec3 are the lower front face at z = +0.5, running from y = -0.5 up to the
            // tread height y = 0.
            vec0.X = -offset;
            vec0.Y = 0;
            vec0.Z = offset;

            vec1.X = offset;
            vec1.Y = 0;
            vec1.Z = offset;

            vec2.X = -offset;
            vec2.Y = -offset;
            vec2.Z = offset;

            vec3.X = offset;
            vec3.Y = -offset;
            vec3.Z = offset;

            // vec4 and vec5 are where the tread meets the upper riser (z = 0, y = 0); vec6 and
            // vec7 lie straight above them at the top height y = 0.5.
            vec4.X = -offset;
            vec4.Y = 0;
            vec4.Z = 0;

            vec5.X = offset;
            vec5.Y = 0;
            vec5.Z = 0;

            vec6.X = -offset;
            vec6.Y = offset;
            vec6.Z = 0;

            vec7.X = offset;
            vec7.Y = offset;
            vec7.Z = 0;

            // vec8 and vec9 are the back top edge and vec10 and vec11 the back bottom edge, all at
            // z = -0.5.
            vec8.X = -offset;
            vec8.Y = offset;
            vec8.Z = -offset;

            vec9.X = offset;
            vec9.Y = offset;
            vec9.Z = -offset;

            vec10.X = -offset;
            vec10.Y = -offset;
            vec10.Z = -offset;

            vec11.X = offset;
            vec11.Y = -offset;
            vec11.Z = -offset;

            // In order, the triangle pairs cover the front riser, the tread (vec4, vec5, vec0,
            // vec1), the upper riser, the top, the back and the bottom. After them come the left
            // L-shaped side as four triangles at x = -0.5 and the right side as four at x = +0.5,
            // giving 20 in all.
            mBoxTriangles.Add(new SollaRio.Triangle(vec0, vec1, vec2));
            mBoxTriangles.Add(new SollaRio.Triangle(vec1, vec3, vec2));

            mBoxTriangles.Add(new SollaRio.Triangle(vec4, vec5, vec0));
            mBoxTriangles.Add(new SollaRio.Triangle(vec5, vec1, vec0));

            mBoxTriangles.Add(new SollaRio.Triangle(vec6, vec7, vec4));
            mBoxTriangles.Add(new SollaRio.Triangle(vec7, vec5, vec4));

            mBoxTriangles.Add(new SollaRio.Triangle(vec8, vec9, vec6));
            mBoxTriangles.Add(new SollaRio.Triangle(vec9, vec7, vec6));

            mBoxTriangles.Add(new SollaRio.Triangle(vec9, vec8, vec11));
            mBoxTriangles.Add(new SollaRio.Triangle(vec8, vec10, vec11));

            mBoxTriangles.Add(new SollaRio.Triangle(vec11, vec10, vec3));
            mBoxTriangles.Add(new SollaRio.Triangle(vec10, vec2, vec3));

            mBoxTriangles.Add(new SollaRio.Triangle(vec8, vec6, vec10));
            mBoxTriangles.Add(new SollaRio.Triangle(vec6, vec4, vec10));

            mBoxTriangles.Add(new SollaRio.Triangle(vec4, vec0, vec10));
            mBoxTriangles.Add(new SollaRio.Triangle(vec0, vec2, vec10));

            mBoxTriangles.Add(new SollaRio.Triangle(vec7, vec9, vec11));
            mBoxTriangles.Add(new SollaRio.Triangle(vec5, vec7, vec11));

            mBoxTriangles.Add(new SollaRio.Triangle(vec1, vec5, vec11));
            mBoxTriangles.Add(new SollaRio.Triangle(vec3, vec1, vec11));

            // Despite its name, this matrix only shifts by +0.5 on every axis, which moves the
            // mesh from -0.5..0.5 into the 0..1 cell that Pick tests against.
            Matrix rot = Matrix.CreateTranslation(0.5f * Vector3.One);

            // Orientation 3 gets the shifted mesh with no turn; Pick also uses this list for
            // orientation 0 and for unknown values.
            GetTranslatedCopy(mBoxTriangles, rot, mOrient3Triangles);

            Matrix rotY = Matrix.CreateRotationY((float)Math.PI * 0.5f);

            // XNA multiplies row vectors, so rotY * rot first turns a point about the cube centre
            // at the origin and then shifts it. The reverse order would turn the already shifted
            // mesh about the cell corner and move it out of 0..1. Example: vec1 (0.5, 0, 0.5)
            // turned +90° becomes (0.5, 0, -0.5), and after the shift it is (1, 0.5, 0).
            Matrix rotTot = Matrix.Multiply(rotY, rot);
            GetTranslatedCopy(mBoxTriangles, rotTot, mOrient1Triangles);

            // Orientation 2 uses the opposite quarter turn, matching the -90° turn that
            // CreateCubeGeometry applies for the same value.
            rotY = Matrix.CreateRotationY((float)-Math.PI * 0.5f);

            rotTot = Matrix.Multiply(rotY, rot);
            GetTranslatedCopy(mBoxTriangles, rotTot, mOrient2Triangles);

            // Orientation 4 is a half turn, which moves the lower step from +Z to -Z.
            rotY = Matrix.CreateRotationY((float)Math.PI);

            rotTot = Matrix.Multiply(rotY, rot);
            GetTranslatedCopy(mBoxTriangles, rotTot, mOrient4Triangles);
        }

        /// <summary>
        /// Appends the render mesh for one stair to the inherited vertListToAdd and
        /// indexArrayToAdd, advancing currIndex. xChunk and zChunk are the cell's minimum corner
        /// and y is its top, so the cell spans y - 1 to y. The low ten bits of type choose the
        /// textures and the bits above choose the turn, and the six neighbour values decide which
        /// optional faces are added. LightCubeGeometry colours these vertices purely by the order
        /// they were added, so the face order and face tests here must stay identical to its own.
        /// </summary>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type,
            int left, int right, int bottom, int top, int front, int back)
        {
            // Every vertex starts white; LightCubeGeometry later overwrites each vertex's colour.
            Vector3 col = Vector3.One;
            Color col2 = new Color(col);
            Vector3 vec0 = Vector3.Zero;
            Vector3 vec1 = Vector3.Zero;
            Vector3 vec2 = Vector3.Zero;
            Vector3 vec3 = Vector3.Zero;
            Vector3 vec4 = Vector3.Zero;
            Vector3 vec5 = Vector3.Zero;
            Vector3 vec6 = Vector3.Zero;
            Vector3 vec7 = Vector3.Zero;
            Vector3 vec8 = Vector3.Zero;
            Vector3 vec9 = Vector3.Zero;
            Vector3 vec10 = Vector3.Zero;
            Vector3 vec11 = Vector3.Zero;

            // Unit box of the cell from (x, y - 1, z) to (x + 1, y, z + 1); only its centre is
            // used. Example: xChunk 3, y 10, zChunk 5 gives the centre (3.5, 9.5, 5.5).
            BoundingBox bbcube = new BoundingBox(new Vector3((float)xChunk, (float)(y - 1), (float)zChunk), new Vector3((float)xChunk + 1, (float)y, (float)zChunk + 1));

            float offset = 0.5f;

            Vector3 centerPos = (bbcube.Max + bbcube.Min) * 0.5f;

            // The same twelve local corners as in Init, centred on the origin so that the turn
            // below happens about the cell centre.
            vec0.X = -offset;
            vec0.Y = 0;
            vec0.Z = offset;

            vec1.X = offset;
            vec1.Y = 0;
            vec1.Z = offset;

            vec2.X = -offset;
            vec2.Y = -offset;
            vec2.Z = offset;

            vec3.X = offset;
            vec3.Y = -offset;
            vec3.Z = offset;

            vec4.X = -offset;
            vec4.Y = 0;
            vec4.Z = 0;

            vec5.X = offset;
            vec5.Y = 0;
            vec5.Z = 0;

            vec6.X = -offset;
            vec6.Y = offset;
            vec6.Z = 0;

            vec7.X = offset;
            vec7.Y = offset;
            vec7.Z = 0;

            vec8.X = -offset;
            vec8.Y = offset;
            vec8.Z = -offset;

            vec9.X = offset;
            vec9.Y = offset;
            vec9.Z = -offset;

            vec10.X = -offset;
            vec10.Y = -offset;
            vec10.Z = -offset;

            vec11.X = offset;
            vec11.Y = -offset;
            vec11.Z = -offset;

            // Despite its name, rot stays the identity unless one of the orientation tests below
            // replaces it.
            Matrix rot = Matrix.Identity;

            Matrix transP = Matrix.Identity;

            // Bits 10 and up hold the orientation written by SetToChunk. Example: type 2053 is 2 *
            // 1024 + 5, which gives orientation 2 here and base type 2053 & 1023 = 5 for the
            // texture lookup.
            int rotationIntoType = type >> 10;

            // Orientations 1, 2 and 4 turn by +90°, -90° and 180° about Y, the same turns Init
            // gives the collision lists with those numbers. Orientation 3 turns a full circle,
            // which leaves every point where it was apart from float rounding. Orientation 0 and
            // any other value keep the identity, so both of those cases show the lower step toward
            // +Z.
            if (rotationIntoType == 1)
                rot = Matrix.CreateRotationY((float)Math.PI * 0.5f);

            if (rotationIntoType == 2)
                rot = Matrix.CreateRotationY((float)-Math.PI * 0.5f);

            if (rotationIntoType == 3)
                rot = Matrix.CreateRotationY((float)Math.PI * 2.0f);

            if (rotationIntoType == 4)
                rot = Matrix.CreateRotationY((float)Math.PI);

            // transP starts as the identity, so after this multiply it equals the chosen turn.
            Matrix.Multiply(ref transP, ref rot, out transP);

            // This is the value the centre already has, (y - 1 + y) / 2, so the placed mesh spans
            // y - 1 to y.
            centerPos.Y = y - 0.5f;

            Matrix translation = Matrix.CreateTranslation(centerPos);

            // Turn first, then move to the cell centre; with row vectors the left matrix acts
            // first. Example: with no turn and centre (3.5, 9.5, 5.5), vec6 (-0.5, 0.5, 0) lands
            // at (3, 10, 5.5), on the top of the cell halfway back.
            Matrix rotTot = Matrix.Multiply(transP, translation);

            // create tri's
            Vector3.Transform(ref vec0, ref rotTot, out vec0);
            Vector3.Transform(ref vec1, ref rotTot, out vec1);
            Vector3.Transform(ref vec2, ref rotTot, out vec2);
            Vector3.Transform(ref vec3, ref rotTot, out vec3);
            Vector3.Transform(ref vec4, ref rotTot, out vec4);
            Vector3.Transform(ref vec5, ref rotTot, out vec5);
            Vector3.Transform(ref vec6, ref rotTot, out vec6);
            Vector3.Transform(ref vec7, ref rotTot, out vec7);
            Vector3.Transform(ref vec8, ref rotTot, out vec8);
            Vector3.Transform(ref vec9, ref rotTot, out vec9);
            Vector3.Transform(ref vec10, ref rotTot, out vec10);
            Vector3.Transform(ref vec11, ref rotTot, out vec11);

            // Tile coordinates filled by GetTexCoordsForBlockType. The code below reads uvx and
            // uvy for the side faces, uvxt and uvyt for the two upward faces, and uvxb and uvyb
            // for the bottom.
            float uvx = 0f;
            float uvy = 0f;

            float uvxR = 0f;
            float uvyL = 0f;

            float uvxF = 0f;
            float uvyFR = 0f;

            float uvxB = 0f;
            float uvyBL = 0f;

            float uvxt = 0f;
            float uvyt = 0f;

            float uvxb = 0f;
            float uvyb = 0f;

            // type & 1023 strips the orientation bits, so the lookup only sees the base block
            // type.
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(type & 1023, out uvx, out uvy, out uvxR, out uvyL,
                out uvxF, out uvyFR, out uvxB, out uvyBL, out uvxt, out uvyt, out uvxb, out uvyb);

            // Each tile is 0.0625 of the texture in each direction. A tile coordinate times this
            // gives the tile's starting corner, and the far edge is one offset further. Example:
            // uvx 3 gives u from 0.1875 to 0.25.
            float offsetX = 0.0625f;
            float offsetY = 0.0625f;

            float texX = uvx * offsetX;
            float texY = uvy * offsetY;

            float texEx = texX + offsetX;
            float texEy = texY + offsetY;

            // texFR, texFL and their +offset partners bound the tile for the tread and the top;
            // texBR, texBL and theirs bound the bottom tile.
            float texFR = uvxt * offsetX;
            float texFL = uvyt * offsetY;

            float texFRx = texFR + offsetX;
            float texFLy = texFL + offsetY;

            float texBR = uvxb * offsetX;
            float texBL = uvyb * offsetY;

            float texBRx = texBR + offsetX;
            float texBLy = texBL + offsetY;

            // This call receives the orientation and all six neighbour values by reference, and
            // the face tests below use whatever values it leaves. LightCubeGeometry makes the same
            // call before its own tests, so both methods see the same values and take the same
            // branches.
            SwapTypeOrientation(rotationIntoType, ref left, ref right, ref bottom, ref top, ref front, ref back);

            // Half-height upward faces each use half of the top tile. texCoord0 to texCoord3 cover
            // the second half in v and go on the tread; texCoord4 and texCoord5 with texCoord0 and
            // texCoord1 cover the first half and go on the top. Together the two upward surfaces
            // show the tile once.
            Vector2 texCoord0 = new Vector2(texFR, texFL + offsetY * 0.5f);
            Vector2 texCoord1 = new Vector2(texFRx, texFL + offsetY * 0.5f);
            Vector2 texCoord2 = new Vector2(texFR, texFLy);
            Vector2 texCoord3 = new Vector2(texFRx, texFLy);
            Vector2 texCoord4 = new Vector2(texFR, texFL);
            Vector2 texCoord5 = new Vector2(texFRx, texFL);
            // These corners come from the side tile. texCoord7 to texCoord17 map the left L-shaped
            // side, and texCoord19 to texCoord27 plus texCoord31 map the right side. texCoord29 to
            // texCoord35 give the first half in v for the upper riser, and texCoord33 to
            // texCoord39 the second half for the front riser. The back uses the whole tile through
            // 29, 31, 41 and 43, and 45 to 51 come from the bottom tile.
            Vector2 texCoord7 = new Vector2(texX, texY);
            Vector2 texCoord9 = new Vector2(texX + offsetX * 0.5f, texY);
            Vector2 texCoord11 = new Vector2(texX, texEy);
            Vector2 texCoord13 = new Vector2(texX + offsetX * 0.5f, texY + offsetY * 0.5f);
            Vector2 texCoord15 = new Vector2(texEx, texEy);
            Vector2 texCoord17 = new Vector2(texEx, texY + offsetY * 0.5f);
            Vector2 texCoord19 = new Vector2(texX + offsetX * 0.5f, texY);
            Vector2 texCoord21 = new Vector2(texX + offsetX * 0.5f, texY + offsetY * 0.5f);
            Vector2 texCoord23 = new Vector2(texEx, texEy);
            Vector2 texCoord25 = new Vector2(texX, texY + offsetY * 0.5f);
            Vector2 texCoord27 = new Vector2(texX, texEy);
            Vector2 texCoord29 = new Vector2(texX, texY);
            Vector2 texCoord31 = new Vector2(texEx, texY);
            Vector2 texCoord33 = new Vector2(texX, texY + offsetY * 0.5f);
            Vector2 texCoord35 = new Vector2(texEx, texY + offsetY * 0.5f);
            Vector2 texCoord37 = new Vector2(texX, texEy);
            Vector2 texCoord39 = new Vector2(texEx, texEy);
            Vector2 texCoord41 = new Vector2(texX, texEy);
            Vector2 texCoord43 = new Vector2(texEx, texEy);
            Vector2 texCoord45 = new Vector2(texBR, texBL);
            Vector2 texCoord47 = new Vector2(texBRx, texBL);
            Vector2 texCoord49 = new Vector2(texBR, texBLy);
            Vector2 texCoord51 = new Vector2(texBRx, texBLy);

            // Index of the next vertex. Indices are written as short values, so the cast keeps the
            // count exact only while the list holds at most 32767 vertices.
            short indexCount = (Int16)vertListToAdd.Count;

            // The tread quad (vec4, vec5, vec0, vec1) is added for every stair. Each quad writes
            // its four new indices n to n+3 and then n+2 and n+1, which are indexCount - 2 and
            // indexCount - 3 after the four increments. That forms the triangles (n, n+1, n+2) and
            // (n+3, n+2, n+1). Example: with 40 vertices already in the list the six indices are
            // 40, 41, 42, 43, 42, 41.
            vertListToAdd.Add(new VertexPositionColorTexture(vec4, col2, texCoord0));
            indexArrayToAdd[currIndex] = indexCount;
            currIndex++;
            indexCount++;

            vertListToAdd.Add(new VertexPositionColorTexture(vec5, col2, texCoord1));
            indexArrayToAdd[currIndex] = indexCount;
            currIndex++;
            indexCount++;

            vertListToAdd.Add(new VertexPositionColorTexture(vec0, col2, texCoord2));
            indexArrayToAdd[currIndex] = indexCount;
            currIndex++;
            indexCount++;

            vertListToAdd.Add(new VertexPositionColorTexture(vec1, col2, texCoord3));
            indexArrayToAdd[currIndex] = indexCount;
            currIndex++;
            indexCount++;

            indexArrayToAdd[currIndex] = (short)(indexCount - 2);
            currIndex++;

            indexArrayToAdd[currIndex] = (short)(indexCount - 3);
            currIndex++;

            // The top face is added only when the neighbour value differs from this exact block
            // value, orientation bits included, and the block definitions call it transparent. A
            // stair with an identical stair above it therefore gets no top.
            if (top != type)
            {
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(top))
                {
                    // The top quad uses vec8, vec9, vec6 and vec7 at y = 0.5 over the -Z half.
                    vertListToAdd.Add(new VertexPositionColorTexture(vec8, col2, texCoord4));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec9, col2, texCoord5));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec6, col2, texCoord0));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec7, col2, texCoord1));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;
                }
            }

            // The left side is an L-shaped outline of six vertices and four triangles. After the
            // first quad (vec8, vec6, vec10, vec4), vec2 and then vec0 each add one triangle with
            // two earlier vertices. Example: n = 40 gives the indices 40, 41, 42, 43, 42, 41, 44,
            // 42, 43, 45, 44, 43.
            if (left != type)
            {
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left))
                {
                    vertListToAdd.Add(new VertexPositionColorTexture(vec8, col2, texCoord7));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec6, col2, texCoord9));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec10, col2, texCoord11));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec4, col2, texCoord13));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;

                    // vec2 joins n+2 (vec10) and n+3 (vec4) to close the lower back corner of the
                    // L.
                    vertListToAdd.Add(new VertexPositionColorTexture(vec2, col2, texCoord15));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;
                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;

                    // vec0 joins n+4 (vec2) and n+3 (vec4), covering the side of the lower step.
                    vertListToAdd.Add(new VertexPositionColorTexture(vec0, col2, texCoord17));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;
                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;
                }
            }

            // The right side mirrors the left. Its quad is vec7, vec9, vec5, vec11, then vec1 and
            // vec3 each add one triangle with the same index pattern, for six vertices and twelve
            // indices.
            if (right != type)
            {
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
                {
                    vertListToAdd.Add(new VertexPositionColorTexture(vec7, col2, texCoord19));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec9, col2, texCoord31));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec5, col2, texCoord21));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec11, col2, texCoord23));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec1, col2, texCoord25));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;
                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;

                    vertListToAdd.Add(new VertexPositionColorTexture(vec3, col2, texCoord27));
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;
                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;
                }
            }

            {
                // The upper riser at local z = 0, between the tread and the top, is added for
                // every stair because no neighbour can cover it. The scratch vertex keeps white as
                // its colour, and only its position and texture change before each Add; Add stores
                // a copy of the struct, so later changes do not touch vertices already in the
                // list.
                VertexPositionColorTexture vertexpcttemp = new VertexPositionColorTexture(vec6, col2, new Vector2(texX, texY));

                vertexpcttemp.Position = vec6;
                vertexpcttemp.TextureCoordinate = texCoord29;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec7;
                vertexpcttemp.TextureCoordinate = texCoord31;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec4;
                vertexpcttemp.TextureCoordinate = texCoord33;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec5;
                vertexpcttemp.TextureCoordinate = texCoord35;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                currIndex++;

                indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                currIndex++;
            }

            if (front != type)
            {
                // The front riser (vec0 to vec3, the second half of the side tile in v) uses the
                // same two tests as the top.
                VertexPositionColorTexture vertexpcttemp = new VertexPositionColorTexture(vec0, col2, new Vector2(texX, texY));
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(front))
                {
                    vertexpcttemp.Position = vec0;
                    vertexpcttemp.TextureCoordinate = texCoord33;
                    vertListToAdd.Add(vertexpcttemp);
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertexpcttemp.Position = vec1;
                    vertexpcttemp.TextureCoordinate = texCoord35;
                    vertListToAdd.Add(vertexpcttemp);
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertexpcttemp.Position = vec2;
                    vertexpcttemp.TextureCoordinate = texCoord37;
                    vertListToAdd.Add(vertexpcttemp);
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    vertexpcttemp.Position = vec3;
                    vertexpcttemp.TextureCoordinate = texCoord39;
                    vertListToAdd.Add(vertexpcttemp);
                    indexArrayToAdd[currIndex] = indexCount;
                    currIndex++;
                    indexCount++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                    currIndex++;

                    indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                    currIndex++;
                }
            }

            // always add back (used for transparant textures)
            if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(back))
            {
                // The back and bottom test only transparency, unlike the top, sides and front.
                // They are therefore also added next to an identical stair when that block type
                // counts as transparent. The back maps the whole side tile onto vec9, vec8, vec11,
                // vec10.
                VertexPositionColorTexture vertexpcttemp = new VertexPositionColorTexture(vec9, col2, new Vector2(texX, texY));
                vertexpcttemp.Position = vec9;
                vertexpcttemp.TextureCoordinate = texCoord29;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec8;
                vertexpcttemp.TextureCoordinate = texCoord31;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec11;
                vertexpcttemp.TextureCoordinate = texCoord41;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec10;
                vertexpcttemp.TextureCoordinate = texCoord43;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                currIndex++;

                indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                currIndex++;
            }

            // One stair adds at most 36 vertices and 60 indices. The tread and riser always give 8
            // vertices and 12 indices, and the optional faces add up to 28 vertices and 48
            // indices, so the index array needs that much room past currIndex.
            if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(bottom))
            {
                VertexPositionColorTexture vertexpcttemp = new VertexPositionColorTexture(vec2, col2, new Vector2(texX, texY));
                vertexpcttemp.TextureCoordinate = texCoord45;
                vertexpcttemp.Position = vec2;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec3;
                vertexpcttemp.TextureCoordinate = texCoord47;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec10;
                vertexpcttemp.TextureCoordinate = texCoord49;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                vertexpcttemp.Position = vec11;
                vertexpcttemp.TextureCoordinate = texCoord51;
                vertListToAdd.Add(vertexpcttemp);
                indexArrayToAdd[currIndex] = indexCount;
                currIndex++;
                indexCount++;

                indexArrayToAdd[currIndex] = (short)(indexCount - 2);
                currIndex++;

                indexArrayToAdd[currIndex] = (short)(indexCount - 3);
                currIndex++;
            }
        }

        /// <summary>
        /// Colours the vertices that CreateCubeGeometry added for this block, writing into the
        /// inherited vertArrayToLight from lightVertIndex on. lightxyz is the base index of this
        /// cell in both sample arrays. Each vertex colour is baseCol times a face factor times
        /// several sun terms of the form s * darkFactor + (1 - darkFactor). The face's point-light
        /// sample is then added to every channel and each channel is capped at 1. Faces are visited
        /// with exactly the order and tests CreateCubeGeometry used, and any mismatch would move
        /// every later colour onto the wrong vertex.
        /// </summary>
        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz,
                float[] LA_Sun_float, float[] LA_Lights_float)
        {
            // diffuse2 is the lower bound of each sun term: a sample s contributes s * darkFactor
            // + diffuse2, which is 1 when s = 1 and diffuse2 when s = 0. Example: darkFactor 0.6
            // and s = 0.5 give 0.3 + 0.4 = 0.7.
            float diffuse2 = 1.0f - darkFactor;

            float diffuse1 = 1.0f;

            diffuse1 = (diffuse1) * darkFactor + diffuse2;

            // Decoded the same way as in CreateCubeGeometry. The branches below load the fields
            // through turned offsets, so each field stays tied to the same corner of the stair
            // whatever its turn.
            int rotationIntoType = type >> 10;

            // For orientation 1, each field fsunXaYbZc reads the sample at offset X(c) Y(b) Z(2 -
            // a), and the light fields follow the same rule. This matches the +90° Y turn used for
            // the geometry, which sends local (x, z) to world (z, -x). Example: fsunX0Y1Z0 reads
            // X0Y1Z2, and fsunX2Y1Z0 reads X0Y1Z0.
            if (rotationIntoType == 1)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz + X0Y1Z2];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz + X0Y2Z2];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz + X0Y0Z2];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z2];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z2];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z2];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz + X2Y1Z2];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz + X2Y2Z2];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz + X2Y0Z2];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz + X0Y1Z1];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz + X0Y2Z1];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz + X0Y0Z1];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz + X2Y1Z1];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz + X2Y2Z1];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz + X2Y0Z1];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz + X0Y1Z0];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz + X0Y2Z0];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz + X0Y0Z0];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z0];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z0];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z0];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz + X2Y1Z0];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz + X2Y2Z0];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz + X2Y0Z0];
                flightX0Y1Z1 = LA_Lights_float[lightxyz + X1Y1Z2];
                flightX2Y1Z1 = LA_Lights_float[lightxyz + X1Y1Z0];
                flightX1Y0Z1 = LA_Lights_float[lightxyz + X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz + X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz + X2Y1Z1];
                flightX1Y1Z0 = LA_Lights_float[lightxyz + X0Y1Z1];
            }

            // For orientation 2, each field XaYbZc reads X(2 - c) Y(b) Z(a), matching the -90°
            // turn that sends local (x, z) to world (-z, x). Example: fsunX0Y1Z1 reads X1Y1Z0.
            if (rotationIntoType == 2)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz + X2Y1Z0];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz + X2Y2Z0];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz + X2Y0Z0];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z0];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z0];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z0];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz + X0Y1Z0];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz + X0Y2Z0];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz + X0Y0Z0];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz + X2Y1Z1];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz + X2Y2Z1];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz + X2Y0Z1];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz + X0Y1Z1];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz + X0Y2Z1];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz + X0Y0Z1];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz + X2Y1Z2];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz + X2Y2Z2];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz + X2Y0Z2];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z2];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z2];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z2];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz + X0Y1Z2];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz + X0Y2Z2];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz + X0Y0Z2];
                flightX0Y1Z1 = LA_Lights_float[lightxyz + X1Y1Z0];
                flightX2Y1Z1 = LA_Lights_float[lightxyz + X1Y1Z2];
                flightX1Y0Z1 = LA_Lights_float[lightxyz + X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz + X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz + X0Y1Z1];
                flightX1Y1Z0 = LA_Lights_float[lightxyz + X2Y1Z1];
            }

            // Orientations 0 and 3 read every sample at its own offset; the full-circle turn that
            // CreateCubeGeometry uses for 3 ends where it started.
            if (rotationIntoType == 3 || rotationIntoType == 0)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz + X0Y1Z0];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz + X0Y2Z0];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz + X0Y0Z0];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz + X0Y1Z1];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz + X0Y2Z1];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz + X0Y0Z1];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz + X0Y1Z2];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz + X0Y2Z2];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz + X0Y0Z2];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz + X1Y1Z0];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz + X1Y2Z0];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz + X1Y0Z0];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz + X1Y1Z2];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz + X1Y2Z2];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz + X1Y0Z2];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz + X2Y1Z0];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz + X2Y2Z0];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz + X2Y0Z0];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz + X2Y1Z1];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz + X2Y2Z1];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz + X2Y0Z1];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz + X2Y1Z2];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz + X2Y2Z2];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz + X2Y0Z2];
                flightX0Y1Z1 = LA_Lights_float[lightxyz + X0Y1Z1];
                flightX2Y1Z1 = LA_Lights_float[lightxyz + X2Y1Z1];
                flightX1Y0Z1 = LA_Lights_float[lightxyz + X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz + X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz + X1Y1Z2];
                flightX1Y1Z0 = LA_Lights_float[lightxyz + X1Y1Z0];
            }

            // For orientation 4, each field XaYbZc reads X(2 - a) Y(b) Z(2 - c), the half turn.
            // The assignments are listed in a shuffled order, but each of the 27 sun fields is set
            // exactly once.
            if (rotationIntoType == 4)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz + X2Y1Z2];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz + X0Y2Z2];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz + X0Y0Z2];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz + X2Y1Z1];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz + X0Y2Z1];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz + X0Y0Z1];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz + X2Y1Z0];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz + X0Y2Z0];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz + X0Y0Z0];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz + X1Y1Z2];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz + X1Y2Z2];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz + X1Y0Z2];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz + X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz + X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz + X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz + X1Y1Z0];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz + X1Y2Z0];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz + X1Y0Z0];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz + X0Y1Z2];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz + X2Y2Z2];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz + X2Y0Z2];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz + X0Y1Z1];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz + X2Y2Z1];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz + X2Y0Z1];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz + X0Y1Z0];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz + X2Y2Z0];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz + X2Y0Z0];
                flightX0Y1Z1 = LA_Lights_float[lightxyz + X2Y1Z1];
                flightX2Y1Z1 = LA_Lights_float[lightxyz + X0Y1Z1];
                flightX1Y0Z1 = LA_Lights_float[lightxyz + X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz + X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz + X1Y1Z0];
                flightX1Y1Z0 = LA_Lights_float[lightxyz + X1Y1Z2];
            }

            // Swapped the same way as in CreateCubeGeometry, so the face tests below see the same
            // neighbour values and take the same branches.
            SwapTypeOrientation(rotationIntoType, ref left, ref right, ref bottom, ref top, ref front, ref back);

            // The first group of four matches the tread, which CreateCubeGeometry always adds
            // first. colTop, colLeft, colRight and colFLight hold the colours of that face's first
            // to fourth vertices in the order they were added (vec4, vec5, vec0, vec1). All four
            // start from topFactor and the term of fsunX1Y2Z1, and each then takes its own further
            // sun terms.
            Vector3 colTop = baseCol * (fsunX1Y2Z1 * darkFactor + diffuse2) * topFactor;
            Vector3 colLeft = colTop;
            Vector3 colRight = colTop;
            Vector3 colFLight = colTop;
            Vector3 colBLight = colTop;
            Vector3 colForFLight = colTop;

            // fsunX0Y1Z1 scales the two corners on vec4 and vec0, and fsunX2Y1Z1 below scales the
            // two on vec5 and vec1.
            diffuse1 = (fsunX0Y1Z1 * darkFactor + diffuse2);
            colTop *= diffuse1;
            colRight *= diffuse1;

            diffuse1 = (fsunX2Y1Z1 * darkFactor + diffuse2);
            colLeft *= diffuse1;
            colFLight *= diffuse1;

            diffuse1 = (fsunX1Y1Z2 * darkFactor + diffuse2);
            colRight *= diffuse1;
            colFLight *= diffuse1;

            // The two back corners of the tread take the flat diffuse2 term. Example: with
            // darkFactor 0.5 and every sun sample at 1, every sample term is 1, so colRight and
            // colFLight end as baseCol * topFactor while colTop and colLeft end at half that.
            diffuse1 = diffuse2;
            colTop *= diffuse1;
            colLeft *= diffuse1;

            diffuse1 = (fsunX0Y1Z2 * darkFactor + diffuse2);
            colRight *= diffuse1;

            diffuse1 = (fsunX2Y1Z2 * darkFactor + diffuse2);
            colFLight *= diffuse1;

            // The point light is added equally to all three channels after the sun shading, so it
            // brightens without tinting. Example: a channel at 0.49 with a light sample of 0.2
            // becomes 0.69.
            Vector3 tempLight = Vector3.One * flightX1Y2Z1;

            colTop += tempLight;
            colLeft += tempLight;
            colRight += tempLight;
            colFLight += tempLight;


            // Only the upper limit is enforced, so a channel at 1 or above becomes byte 255 in the
            // writes below.
            if (colTop.X > 1.0f)
                colTop.X = 1.0f;

            if (colTop.Y > 1.0f)
                colTop.Y = 1.0f;

            if (colTop.Z > 1.0f)
                colTop.Z = 1.0f;

            if (colLeft.X > 1.0f)
                colLeft.X = 1.0f;

            if (colLeft.Y > 1.0f)
                colLeft.Y = 1.0f;

            if (colLeft.Z > 1.0f)
                colLeft.Z = 1.0f;

            if (colRight.X > 1.0f)
                colRight.X = 1.0f;

            if (colRight.Y > 1.0f)
                colRight.Y = 1.0f;

            if (colRight.Z > 1.0f)
                colRight.Z = 1.0f;

            if (colFLight.X > 1.0f)
                colFLight.X = 1.0f;

            if (colFLight.Y > 1.0f)
                colFLight.Y = 1.0f;

            if (colFLight.Z > 1.0f)
                colFLight.Z = 1.0f;

            // vertArrayToLight and lightVertIndex are shared, inherited state. Holding
            // vertIndexLock across every write in this block stops other holders of the lock from
            // moving lightVertIndex between this block's vertices. Each face advances the index by
            // exactly the number of vertices CreateCubeGeometry added for that face.
            lock (vertIndexLock)
            {
                // The cast to byte truncates rather than rounds, and alpha is always 255. Example:
                // a channel at 0.7 gives 178.5, stored as 178.
                vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colFLight.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colFLight.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colFLight.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                // Top face: it is coloured only when CreateCubeGeometry added it under the same
                // two tests. Its corners use the Y2 layer of samples.
                if (top != type)
                {
                    if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(top))
                    {
                        // The start term repeats the tread's fsunX1Y2Z1 and topFactor. The four
                        // colours then go to vec8, vec9, vec6 and vec7 in that order.
                        colTop = baseCol * (fsunX1Y2Z1 * darkFactor + diffuse2) * topFactor;
                        colLeft = colTop;
                        colRight = colTop;
                        colFLight = colTop;

                        diffuse1 = (fsunX0Y2Z1 * darkFactor + diffuse2);
                        colTop *= diffuse1;
                        colRight *= diffuse1;

                        diffuse1 = (fsunX2Y2Z1 * darkFactor + diffuse2);
                        colLeft *= diffuse1;
                        colFLight *= diffuse1;

                        // fsunX1Y2Z0 darkens the two back corners, and each of those also takes
                        // one corner sample (fsunX0Y2Z0 or fsunX2Y2Z0).
                        diffuse1 = (fsunX1Y2Z0 * darkFactor + diffuse2);
                        colTop *= diffuse1;
                        colLeft *= diffuse1;

                        diffuse1 = (fsunX0Y2Z0 * darkFactor + diffuse2);
                        colTop *= diffuse1;

                        diffuse1 = (fsunX2Y2Z0 * darkFactor + diffuse2);
                        colLeft *= diffuse1;

                        // The top uses the same point-light sample as the tread.
                        tempLight = Vector3.One * flightX1Y2Z1;

                        colTop += tempLight;
                        colLeft += tempLight;
                        colRight += tempLight;
                        colFLight += tempLight;


                        if (colTop.X > 1.0f)
                            colTop.X = 1.0f;

                        if (colTop.Y > 1.0f)
                            colTop.Y = 1.0f;

                        if (colTop.Z > 1.0f)
                            colTop.Z = 1.0f;

                        if (colLeft.X > 1.0f)
                            colLeft.X = 1.0f;

                        if (colLeft.Y > 1.0f)
                            colLeft.Y = 1.0f;

                        if (colLeft.Z > 1.0f)
                            colLeft.Z = 1.0f;

                        if (colRight.X > 1.0f)
                            colRight.X = 1.0f;

                        if (colRight.Y > 1.0f)
                            colRight.Y = 1.0f;

                        if (colRight.Z > 1.0f)
                            colRight.Z = 1.0f;

                        if (colFLight.X > 1.0f)
                            colFLight.X = 1.0f;

                        if (colFLight.Y > 1.0f)
                            colFLight.Y = 1.0f;

                        if (colFLight.Z > 1.0f)
                            colFLight.Z = 1.0f;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colFLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colFLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colFLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;
                    }
                }

                // while making walls, lighting was shit, so generate color per side
                if (left != type)
                {
                    if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left))
                    {
                        // The left side has six vertices, so colBLight and colForFLight cover the
                        // fifth and sixth ones (vec2 and vec0), which CreateCubeGeometry adds
                        // after the first quad. The first four colours go to vec8, vec6, vec10 and
                        // vec4. All six start from leftFactor and the term of fsunX0Y1Z1.
                        colTop = baseCol * (fsunX0Y1Z1 * darkFactor + diffuse2) * leftFactor;
                        colLeft = colTop;
                        colRight = colTop;
                        colFLight = colTop;
                        colBLight = colTop;
                        colForFLight = colTop;

                        // Each corner then takes the X0 samples next to it in Y and Z. Example:
                        // colRight for vec10 takes fsunX0Y1Z0, fsunX0Y0Z1 and fsunX0Y0Z0, the
                        // three samples with Y0 or Z0.
                        diffuse1 = (fsunX0Y1Z0 * darkFactor + diffuse2);
                        colTop *= diffuse1;
                        colRight *= diffuse1;

                        diffuse1 = (fsunX0Y1Z2 * darkFactor + diffuse2);
                        colBLight *= diffuse1;
                        colForFLight *= diffuse1;

                        diffuse1 = (fsunX0Y1Z1 * darkFactor + diffuse2);
                        colLeft *= diffuse1;
                        colFLight *= diffuse1;

                        diffuse1 = (fsunX0Y0Z1 * darkFactor + diffuse2);
                        colRight *= diffuse1;
                        colBLight *= diffuse1;

                        diffuse1 = (fsunX0Y0Z2 * darkFactor + diffuse2);
                        colBLight *= diffuse1;

                        diffuse1 = (fsunX0Y0Z0 * darkFactor + diffuse2);
                        colRight *= diffuse1;

                        diffuse1 = (fsunX0Y2Z1 * darkFactor + diffuse2);
                        colTop *= diffuse1;
                        colLeft *= diffuse1;

                        diffuse1 = (fsunX0Y2Z0 * darkFactor + diffuse2);
                        colTop *= diffuse1;

                        // The left side takes its point light from flightX0Y1Z1, which is loaded
                        // through the same turned offsets as the sun samples.
                        tempLight = Vector3.One * flightX0Y1Z1;

                        colTop += tempLight;
                        colLeft += tempLight;
                        colRight += tempLight;
                        colFLight += tempLight;
                        colBLight += tempLight;
                        colForFLight += tempLight;


                        if (colTop.X > 1.0f)
                            colTop.X = 1.0f;

                        if (colTop.Y > 1.0f)
                            colTop.Y = 1.0f;

                        if (colTop.Z > 1.0f)
                            colTop.Z = 1.0f;

                        if (colLeft.X > 1.0f)
                            colLeft.X = 1.0f;

                        if (colLeft.Y > 1.0f)
                            colLeft.Y = 1.0f;

                        if (colLeft.Z > 1.0f)
                            colLeft.Z = 1.0f;

                        if (colRight.X > 1.0f)
                            colRight.X = 1.0f;

                        if (colRight.Y > 1.0f)
                            colRight.Y = 1.0f;

                        if (colRight.Z > 1.0f)
                            colRight.Z = 1.0f;

                        if (colFLight.X > 1.0f)
                            colFLight.X = 1.0f;

                        if (colFLight.Y > 1.0f)
                            colFLight.Y = 1.0f;

                        if (colFLight.Z > 1.0f)
                            colFLight.Z = 1.0f;

                        if (colBLight.X > 1.0f)
                            colBLight.X = 1.0f;

                        if (colBLight.Y > 1.0f)
                            colBLight.Y = 1.0f;

                        if (colBLight.Z > 1.0f)
                            colBLight.Z = 1.0f;

                        if (colForFLight.X > 1.0f)
                            colForFLight.X = 1.0f;

                        if (colForFLight.Y > 1.0f)
                            colForFLight.Y = 1.0f;

                        if (colForFLight.Z > 1.0f)
                            colForFLight.Z = 1.0f;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colFLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colFLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colFLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colBLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colBLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colBLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colForFLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colForFLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colForFLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;
                    }
                }

                // while making walls, lighting was shit, so generate color per side
                if (right != type)
                {
                    if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
                    {

                        // The right side follows the left's pattern with the X2 samples,
                        // rightFactor and flightX2Y1Z1. Its six colours go to vec7, vec9, vec5,
                        // vec11, vec1 and vec3 in that order.
                        colTop = baseCol * (fsunX2Y1Z1 * darkFactor + diffuse2) * rightFactor;
                        colLeft = colTop;
                        colRight = colTop;
                        colFLight = colTop;
                        colBLight = colTop;
                        colForFLight = colTop;

                        // fsunX2Y1Z0 scales the vec9 and vec11 colours at the back edge, and
                        // fsunX2Y1Z2 scales the vec1 and vec3 colours at the front edge.
                        diffuse1 = (fsunX2Y1Z0 * darkFactor + diffuse2);
                        colLeft *= diffuse1;
                        colFLight *= diffuse1;

                        diffuse1 = (fsunX2Y1Z2 * darkFactor + diffuse2);
                        colForFLight *= diffuse1;
                        colBLight *= diffuse1;

                        diffuse1 = (fsunX2Y1Z1 * darkFactor + diffuse2);
                        colTop *= diffuse1;
                        colRight *= diffuse1;

                        diffuse1 = (fsunX2Y0Z1 * darkFactor + diffuse2);
                        colFLight *= diffuse1;
                        colForFLight *= diffuse1;

                        diffuse1 = (fsunX2Y0Z2 * darkFactor + diffuse2);
                        colForFLight *= diffuse1;

                        diffuse1 = (fsunX2Y0Z0 * darkFactor + diffuse2);
                        colFLight *= diffuse1;

                        diffuse1 = (fsunX2Y2Z1 * darkFactor + diffuse2);
                        colLeft *= diffuse1;
                        colTop *= diffuse1;

                        diffuse1 = (fsunX2Y2Z0 * darkFactor + diffuse2);
                        colLeft *= diffuse1;

                        tempLight = Vector3.One * flightX2Y1Z1;

                        colTop += tempLight;
                        colLeft += tempLight;
                        colRight += tempLight;
                        colFLight += tempLight;
                        colBLight += tempLight;
                        colForFLight += tempLight;


                        if (colTop.X > 1.0f)
                            colTop.X = 1.0f;

                        if (colTop.Y > 1.0f)
                            colTop.Y = 1.0f;

                        if (colTop.Z > 1.0f)
                            colTop.Z = 1.0f;

                        if (colLeft.X > 1.0f)
                            colLeft.X = 1.0f;

                        if (colLeft.Y > 1.0f)
                            colLeft.Y = 1.0f;

                        if (colLeft.Z > 1.0f)
                            colLeft.Z = 1.0f;

                        if (colRight.X > 1.0f)
                            colRight.X = 1.0f;

                        if (colRight.Y > 1.0f)
                            colRight.Y = 1.0f;

                        if (colRight.Z > 1.0f)
                            colRight.Z = 1.0f;

                        if (colFLight.X > 1.0f)
                            colFLight.X = 1.0f;

                        if (colFLight.Y > 1.0f)
                            colFLight.Y = 1.0f;

                        if (colFLight.Z > 1.0f)
                            colFLight.Z = 1.0f;

                        if (colBLight.X > 1.0f)
                            colBLight.X = 1.0f;

                        if (colBLight.Y > 1.0f)
                            colBLight.Y = 1.0f;

                        if (colBLight.Z > 1.0f)
                            colBLight.Z = 1.0f;

                        if (colForFLight.X > 1.0f)
                            colForFLight.X = 1.0f;

                        if (colForFLight.Y > 1.0f)
                            colForFLight.Y = 1.0f;

                        if (colForFLight.Z > 1.0f)
                            colForFLight.Z = 1.0f;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colFLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colFLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colFLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colBLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colBLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colBLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colForFLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colForFLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colForFLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;
                    }
                }

                // This second group of four is always present and matches the upper riser, which
                // CreateCubeGeometry adds after the right side whatever the neighbours are. It
                // starts from frontFactor and the term of fsunX1Y1Z2, and its colours go to vec6,
                // vec7, vec4 and vec5.
                colTop = baseCol * (fsunX1Y1Z2 * darkFactor + diffuse2) * frontFactor;
                colLeft = colTop;
                colRight = colTop;
                colFLight = colTop;

                diffuse1 = (fsunX0Y1Z1 * darkFactor + diffuse2);
                colTop *= diffuse1;
                colRight *= diffuse1;

                diffuse1 = (fsunX2Y1Z1 * darkFactor + diffuse2);
                colLeft *= diffuse1;
                colFLight *= diffuse1;

                // The two top corners (vec6 and vec7) also take the Y2 samples on their own side,
                // at Z1 and Z0.
                diffuse1 = (fsunX0Y2Z1 * darkFactor + diffuse2);
                colTop *= diffuse1;

                diffuse1 = (fsunX2Y2Z1 * darkFactor + diffuse2);
                colLeft *= diffuse1;

                // The two lower corners (vec4 and vec5) take the flat diffuse2 term instead of a
                // sample.
                diffuse1 = diffuse2;
                colRight *= diffuse1;
                colFLight *= diffuse1;

                diffuse1 = (fsunX0Y2Z0 * darkFactor + diffuse2);
                colTop *= diffuse1;

                diffuse1 = (fsunX2Y2Z0 * darkFactor + diffuse2);
                colLeft *= diffuse1;

                // The riser uses flightX1Y1Z2, the same point-light sample as the front face
                // below.
                tempLight = Vector3.One * flightX1Y1Z2;

                colTop += tempLight;
                colLeft += tempLight;
                colRight += tempLight;
                colFLight += tempLight;


                if (colTop.X > 1.0f)
                    colTop.X = 1.0f;

                if (colTop.Y > 1.0f)
                    colTop.Y = 1.0f;

                if (colTop.Z > 1.0f)
                    colTop.Z = 1.0f;

                if (colLeft.X > 1.0f)
                    colLeft.X = 1.0f;

                if (colLeft.Y > 1.0f)
                    colLeft.Y = 1.0f;

                if (colLeft.Z > 1.0f)
                    colLeft.Z = 1.0f;

                if (colRight.X > 1.0f)
                    colRight.X = 1.0f;

                if (colRight.Y > 1.0f)
                    colRight.Y = 1.0f;

                if (colRight.Z > 1.0f)
                    colRight.Z = 1.0f;

                if (colFLight.X > 1.0f)
                    colFLight.X = 1.0f;

                if (colFLight.Y > 1.0f)
                    colFLight.Y = 1.0f;

                if (colFLight.Z > 1.0f)
                    colFLight.Z = 1.0f;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                vertArrayToLight[lightVertIndex].Color.R = (byte)(colFLight.X * 255);
                vertArrayToLight[lightVertIndex].Color.G = (byte)(colFLight.Y * 255);
                vertArrayToLight[lightVertIndex].Color.B = (byte)(colFLight.Z * 255);

                vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                lightVertIndex++;

                // Front riser: it is coloured under the same two tests CreateCubeGeometry used.
                // Its colours go to vec0, vec1, vec2 and vec3, and its corners use the Z2 layer of
                // samples.
                if (front != type)
                {
                    if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(front))
                    {

                        colTop = baseCol * (fsunX1Y1Z2 * darkFactor + diffuse2) * frontFactor;
                        colLeft = colTop;
                        colRight = colTop;
                        colFLight = colTop;

                        diffuse1 = (fsunX0Y1Z2 * darkFactor + diffuse2);
                        colTop *= diffuse1;
                        colRight *= diffuse1;

                        diffuse1 = (fsunX2Y1Z2 * darkFactor + diffuse2);
                        colLeft *= diffuse1;
                        colFLight *= diffuse1;

                        // fsunX1Y0Z2 darkens the two lower corners, and each of those also takes
                        // its own side's Y0 sample.
                        diffuse1 = (fsunX1Y0Z2 * darkFactor + diffuse2);
                        colRight *= diffuse1;
                        colFLight *= diffuse1;

                        diffuse1 = (fsunX0Y0Z2 * darkFactor + diffuse2);
                        colRight *= diffuse1;

                        diffuse1 = (fsunX2Y0Z2 * darkFactor + diffuse2);
                        colFLight *= diffuse1;

                        tempLight = Vector3.One * flightX1Y1Z2;

                        colTop += tempLight;
                        colLeft += tempLight;
                        colRight += tempLight;
                        colFLight += tempLight;


                        if (colTop.X > 1.0f)
                            colTop.X = 1.0f;

                        if (colTop.Y > 1.0f)
                            colTop.Y = 1.0f;

                        if (colTop.Z > 1.0f)
                            colTop.Z = 1.0f;

                        if (colLeft.X > 1.0f)
                            colLeft.X = 1.0f;

                        if (colLeft.Y > 1.0f)
                            colLeft.Y = 1.0f;

                        if (colLeft.Z > 1.0f)
                            colLeft.Z = 1.0f;

                        if (colRight.X > 1.0f)
                            colRight.X = 1.0f;

                        if (colRight.Y > 1.0f)
                            colRight.Y = 1.0f;

                        if (colRight.Z > 1.0f)
                            colRight.Z = 1.0f;

                        if (colFLight.X > 1.0f)
                            colFLight.X = 1.0f;

                        if (colFLight.Y > 1.0f)
                            colFLight.Y = 1.0f;

                        if (colFLight.Z > 1.0f)
                            colFLight.Z = 1.0f;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;

                        vertArrayToLight[lightVertIndex].Color.R = (byte)(colFLight.X * 255);
                        vertArrayToLight[lightVertIndex].Color.G = (byte)(colFLight.Y * 255);
                        vertArrayToLight[lightVertIndex].Color.B = (byte)(colFLight.Z * 255);

                        vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                        lightVertIndex++;
                    }
                }

                // always add back (for transparant textures)
                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(back))
                {
                    // base vert
                    colTop = baseCol * (fsunX1Y1Z0 * darkFactor + diffuse2) * backFactor;
                    // The back face colours go to vec9, vec8, vec11 and vec10 under the same
                    // transparency-only test CreateCubeGeometry uses for the back. Its terms come
                    // from the Z0 layer, with backFactor and the point light flightX1Y1Z0.
                    colLeft = colTop;
                    colRight = colTop;
                    colBLight = colTop;

                    diffuse1 = (fsunX1Y2Z0 * darkFactor + diffuse2);
                    colTop *= diffuse1;
                    colLeft *= diffuse1;

                    diffuse1 = (fsunX1Y0Z0 * darkFactor + diffuse2);
                    colRight *= diffuse1;
                    colBLight *= diffuse1;

                    // fsunX0Y1Z0 scales the vec8 and vec10 colours and fsunX2Y1Z0 scales the vec9
                    // and vec11 colours; after that each corner takes one diagonal sample.
                    diffuse1 = (fsunX0Y1Z0 * darkFactor + diffuse2);
                    colLeft *= diffuse1;
                    colBLight *= diffuse1;

                    diffuse1 = (fsunX2Y1Z0 * darkFactor + diffuse2);
                    colTop *= diffuse1;
                    colRight *= diffuse1;

                    diffuse1 = (fsunX2Y2Z0 * darkFactor + diffuse2);
                    colTop *= diffuse1;

                    diffuse1 = (fsunX0Y2Z0 * darkFactor + diffuse2);
                    colLeft *= diffuse1;

                    diffuse1 = (fsunX2Y0Z0 * darkFactor + diffuse2);
                    colRight *= diffuse1;

                    diffuse1 = (fsunX0Y0Z0 * darkFactor + diffuse2);
                    colBLight *= diffuse1;

                    tempLight = Vector3.One * flightX1Y1Z0;

                    colTop += tempLight;
                    colLeft += tempLight;
                    colRight += tempLight;
                    colBLight += tempLight;


                    if (colTop.X > 1.0f)
                        colTop.X = 1.0f;

                    if (colTop.Y > 1.0f)
                        colTop.Y = 1.0f;

                    if (colTop.Z > 1.0f)
                        colTop.Z = 1.0f;

                    if (colLeft.X > 1.0f)
                        colLeft.X = 1.0f;

                    if (colLeft.Y > 1.0f)
                        colLeft.Y = 1.0f;

                    if (colLeft.Z > 1.0f)
                        colLeft.Z = 1.0f;

                    if (colRight.X > 1.0f)
                        colRight.X = 1.0f;

                    if (colRight.Y > 1.0f)
                        colRight.Y = 1.0f;

                    if (colRight.Z > 1.0f)
                        colRight.Z = 1.0f;

                    if (colBLight.X > 1.0f)
                        colBLight.X = 1.0f;

                    if (colBLight.Y > 1.0f)
                        colBLight.Y = 1.0f;

                    if (colBLight.Z > 1.0f)
                        colBLight.Z = 1.0f;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colBLight.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colBLight.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colBLight.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;
                }

                if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(bottom))
                {

                    // The bottom face uses bottomFactor and, like the back, flightX1Y1Z0. Its
                    // colours go to vec2, vec3, vec10 and vec11, the order CreateCubeGeometry
                    // used, and its corners draw on the Y0 layer.
                    colTop = baseCol * (fsunX1Y1Z0 * darkFactor + diffuse2) * bottomFactor;
                    colLeft = colTop;
                    colRight = colTop;
                    colBLight = colTop;

                    // fsunX1Y0Z2 scales the front corners vec2 and vec3, and fsunX1Y0Z0 scales the
                    // back corners vec10 and vec11.
                    diffuse1 = (fsunX1Y0Z2 * darkFactor + diffuse2);
                    colTop *= diffuse1;
                    colLeft *= diffuse1;

                    diffuse1 = (fsunX1Y0Z0 * darkFactor + diffuse2);
                    colRight *= diffuse1;
                    colBLight *= diffuse1;

                    diffuse1 = (fsunX2Y0Z1 * darkFactor + diffuse2);
                    colLeft *= diffuse1;
                    colBLight *= diffuse1;

                    diffuse1 = (fsunX0Y0Z1 * darkFactor + diffuse2);
                    colTop *= diffuse1;
                    colRight *= diffuse1;

                    diffuse1 = (fsunX0Y0Z2 * darkFactor + diffuse2);
                    colTop *= diffuse1;

                    diffuse1 = (fsunX2Y0Z2 * darkFactor + diffuse2);
                    colLeft *= diffuse1;

                    diffuse1 = (fsunX0Y0Z0 * darkFactor + diffuse2);
                    colRight *= diffuse1;

                    diffuse1 = (fsunX2Y0Z0 * darkFactor + diffuse2);
                    colBLight *= diffuse1;

                    tempLight = Vector3.One * flightX1Y1Z0;

                    colTop += tempLight;
                    colLeft += tempLight;
                    colRight += tempLight;
                    colBLight += tempLight;

                    if (colTop.X > 1.0f)
                        colTop.X = 1.0f;

                    if (colTop.Y > 1.0f)
                        colTop.Y = 1.0f;

                    if (colTop.Z > 1.0f)
                        colTop.Z = 1.0f;

                    if (colLeft.X > 1.0f)
                        colLeft.X = 1.0f;

                    if (colLeft.Y > 1.0f)
                        colLeft.Y = 1.0f;

                    if (colLeft.Z > 1.0f)
                        colLeft.Z = 1.0f;

                    if (colRight.X > 1.0f)
                        colRight.X = 1.0f;

                    if (colRight.Y > 1.0f)
                        colRight.Y = 1.0f;

                    if (colRight.Z > 1.0f)
                        colRight.Z = 1.0f;

                    if (colBLight.X > 1.0f)
                        colBLight.X = 1.0f;

                    if (colBLight.Y > 1.0f)
                        colBLight.Y = 1.0f;

                    if (colBLight.Z > 1.0f)
                        colBLight.Z = 1.0f;



                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colTop.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colTop.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colTop.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colLeft.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colLeft.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colLeft.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colRight.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colRight.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colRight.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;

                    vertArrayToLight[lightVertIndex].Color.R = (byte)(colBLight.X * 255);
                    vertArrayToLight[lightVertIndex].Color.G = (byte)(colBLight.Y * 255);
                    vertArrayToLight[lightVertIndex].Color.B = (byte)(colBLight.Z * 255);

                    vertArrayToLight[lightVertIndex].Color.A = (byte)(255);

                    lightVertIndex++;
                }
            }
        }

        /// <summary>
        /// Writes this stair into targetChunk at posInChunk and marks the chunk dirty. It packs an
        /// orientation into bits 10 and up of the stored value, so geometry, lighting and picking
        /// can later turn the stair. It always returns true.
        /// </summary>
        public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
        {
            // The position is truncated to whole cells, and the chunk array is addressed with each
            // coordinate increased by one, for both the read and the write.
            int x = (int)posInChunk.X;
            int y = (int)posInChunk.Y;
            int z = (int)posInChunk.Z;

            int bt = targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)];
            targetChunk.mDirty = true;

            int orientation = 0;
            // Only the signs of diff matter: a nonzero Y sends the choice to the ray direction,
            // and otherwise the signs of X and Z choose the orientation.
            Vector3 diff = hitpos - addpos;


            if (diff.Y != 0)
            {            
                // With a nonzero Y difference, the turn comes from the ray's horizontal direction.
                // The larger of |X| and |Z| decides, and a tie goes to Z. Example: direction
                // (-0.8, -0.5, 0.3) has |X| > |Z| and X < 0, giving 1, while (0.1, -0.9, -0.4) has
                // Z not above 0, giving 0.
                float x2 = pickRay.Direction.X;
                float z2 = pickRay.Direction.Z;
                if (Math.Abs(x2) > Math.Abs(z2))
                {                    
                    if (x2 < 0)
                        orientation = 1;
                    else
                        orientation = 2;
                }
                else
                {
                    if (z2 > 0)
                        orientation = 4;
                    else
                        orientation = 0;
                }
            }
            else
            {
                // Each later test overrides an earlier one, so when X and Z both differ from zero
                // the sign of Z decides. When both are zero the orientation stays 0.
                if (diff.X < 0)
                    orientation = 1;

                if (diff.X > 0)
                    orientation = 2;

                if (diff.Z < 0)
                    orientation = 3;

                if (diff.Z > 0)
                    orientation = 4;
            }

            // Shifts the orientation into bits 10 and up, the layout the >> 10 and & 1023 in the
            // other methods read back. Example: orientation 4 becomes 4096.
            orientation = orientation << 10;

            // The orientation is added rather than or-ed, so type must have no bits at 10 or above
            // for the pair to decode back. Example: type 5 with orientation 4 stores 4101, which
            // decodes to orientation 4 and type 5.
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(x + 1, y + 1, z + 1)] = type + orientation;

            return true;
        }

        /// <summary>
        /// Tests the ray against the collision triangles for this block's orientation and reports
        /// the nearest hit at a distance from 0 up to, but not including, maxDistance. The stored
        /// triangles lie in the cell from 0 to 1 on each axis, so the ray is tested in that frame.
        /// rs receives the ray with its direction scaled by the hit distance, or by maxDistance
        /// when nothing was hit.
        /// </summary>
        public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            // Orientation 0 and any value above 4 keep the default list 3, the unturned mesh,
            // which matches how CreateCubeGeometry draws those values.
            int blockOrientation = blockinfo >> 10;
            List<SollaRio.Triangle> cTris = mOrient3Triangles;

            if (blockOrientation == 1)
                cTris = mOrient1Triangles;

            if (blockOrientation == 2)
                cTris = mOrient2Triangles;

            if (blockOrientation == 3)
                cTris = mOrient3Triangles;

            if (blockOrientation == 4)
                cTris = mOrient4Triangles;

            // minDist starts at maxDistance, so it also acts as the cut-off. A hit counts only
            // when it is closer than every earlier hit and closer than maxDistance. Example: hits
            // at 2.5 and then 1.2 with maxDistance 10 leave minDist at 1.2.
            float minDist = maxDistance;
            bool didHit = false;
            // Every triangle is tested with no early exit, because a later triangle in the list
            // may be nearer than one already hit.
            foreach (var cTri in cTris)
            {
                float dist = 0;
                bool hit = RayIntersectTriangle(ref ray, cTri, ref dist);

                if (hit == true)
                {
                    // hit will be -1.0 stepping backwards            
                    // only count hits that are real
                    if (dist >= 0 && dist < minDist)
                    {
                        minDist = dist;
                        didHit = true;
                    }
                }
            }

            // resulting ray will be unit ray * distance of hit
            rs = ray;
            // Example: a direction of (0, 0, 1) and a hit at 1.2 give rs.Direction (0, 0, 1.2).
            // With no hit and maxDistance 10 it becomes (0, 0, 10) and the method returns false.
            rs.Direction = rs.Direction * minDist;
            return didHit;
        }

        /// <summary>
        /// Fills the first 22 entries of vpc with a flat stair icon in the layout
        /// DrawMaterialButton draws. Entries 0 to 15 are four four-vertex strips for the stacked
        /// front and upward surfaces, and entries 16 to 21 are one six-vertex strip for the
        /// L-shaped side. col1 colours the front pieces, col3 the upward pieces and col2 the side.
        /// Texture coordinates are tile positions times the tile size dTX or dTY, using half tiles
        /// for the half-height pieces.
        /// </summary>
        internal override void CreateItem(VertexPositionColorTexture[] vpc, Color col1, Color col2, Color col3,
            float frontX, float frontY, float topX, float topY, float dTX, float dTY, float zDepth,
            float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            mcol1 = col1;
            mcol2 = col2;
            mcol3 = col3;
            mfrontX = frontX;
            mfrontY = frontY;
            mtopX = topX;
            mtopY = topY;
            mdTX = dTX;
            mdTY = dTY;
            mzDepth = zDepth;
            miconWidth = iconWidth;
            miconHeight = iconHeight;
            miconHeightMinusPerspectiveAmount = iconHeightMinusPerspectiveAmount;
            miconHeightPerspectiveAmount = iconHeightPerspectiveAmount;

            // Strip 0 to 3 is the lower front riser, textured with the second half in v of the
            // front tile. Example: frontX 2, frontY 1 and dTX = dTY = 0.0625 give u from 0.125 to
            // 0.1875 and v from 0.09375 to 0.125.
            vpc[0].Color = mcol1;
            vpc[0].TextureCoordinate.X = mfrontX * mdTX;
            vpc[0].TextureCoordinate.Y = mfrontY * mdTY + mdTY * 0.5f;

            vpc[1].Color = mcol1;
            vpc[1].TextureCoordinate.X = mfrontX * mdTX + mdTX;
            vpc[1].TextureCoordinate.Y = mfrontY * mdTY + mdTY * 0.5f;

            vpc[2].Color = mcol1;
            vpc[2].TextureCoordinate.X = mfrontX * mdTX;
            vpc[2].TextureCoordinate.Y = mfrontY * mdTY + mdTY;

            vpc[3].Color = mcol1;
            vpc[3].TextureCoordinate.X = mfrontX * mdTX + mdTX;
            vpc[3].TextureCoordinate.Y = mfrontY * mdTY + mdTY;

            // The positions form a slanted quad whose left edge is at x = -iconWidth. The right
            // edge at x = 0 is lower by iconHeightPerspectiveAmount, and the quad is
            // iconHeightMinusPerspectiveAmount tall. Every icon vertex shares the depth zDepth.
            vpc[0].Position.X = -miconWidth;
            vpc[0].Position.Y = 0;
            vpc[0].Position.Z = mzDepth;

            vpc[1].Position.X = 0;
            vpc[1].Position.Y = -miconHeightPerspectiveAmount;
            vpc[1].Position.Z = mzDepth;


            vpc[2].Position.X = -miconWidth;
            vpc[2].Position.Y = -miconHeightMinusPerspectiveAmount;
            vpc[2].Position.Z = mzDepth;

            vpc[3].Position.X = 0;
            vpc[3].Position.Y = -miconHeightMinusPerspectiveAmount - miconHeightPerspectiveAmount;
            vpc[3].Position.Z = mzDepth;

            // Strip 4 to 7 is the tread, textured with the second half of the top tile. vpc[6] and
            // vpc[7] reuse the riser's top edge, so the two pieces meet without a gap.
            vpc[4].Color = mcol3;
            vpc[4].TextureCoordinate.X = mtopX * mdTX;
            vpc[4].TextureCoordinate.Y = mtopY * mdTY + mdTY * 0.5f;

            vpc[5].Color = mcol3;
            vpc[5].TextureCoordinate.X = mtopX * mdTX + mdTX;
            vpc[5].TextureCoordinate.Y = mtopY * mdTY + mdTY * 0.5f;

            vpc[6].Color = mcol3;
            vpc[6].TextureCoordinate.X = mtopX * mdTX;
            vpc[6].TextureCoordinate.Y = mtopY * mdTY + mdTY;

            vpc[7].Color = mcol3;
            vpc[7].TextureCoordinate.X = mtopX * mdTX + mdTX;
            vpc[7].TextureCoordinate.Y = mtopY * mdTY + mdTY;

            vpc[4].Position.X = -miconWidth * 0.5f;
            vpc[4].Position.Y = miconHeightPerspectiveAmount * 0.5f;
            vpc[4].Position.Z = mzDepth;

            vpc[5].Position.X = miconWidth * 0.5f;
            vpc[5].Position.Y = -miconHeightPerspectiveAmount * 0.5f;
            vpc[5].Position.Z = mzDepth;

            vpc[6].Position = vpc[0].Position;
            vpc[7].Position = vpc[1].Position;

            // Strip 8 to 11 is the upper riser, textured with the first half of the front tile.
            // Its lower edge reuses the tread's back edge, vpc[4] and vpc[5].
            vpc[8].Color = mcol1;
            vpc[8].TextureCoordinate.X = mfrontX * mdTX;
            vpc[8].TextureCoordinate.Y = mfrontY * mdTY;

            vpc[9].Color = mcol1;
            vpc[9].TextureCoordinate.X = mfrontX * mdTX + mdTX;
            vpc[9].TextureCoordinate.Y = mfrontY * mdTY;

            vpc[10].Color = mcol1;
            vpc[10].TextureCoordinate.X = mfrontX * mdTX;
            vpc[10].TextureCoordinate.Y = mfrontY * mdTY + mdTY * 0.5f;

            vpc[11].Color = mcol1;
            vpc[11].TextureCoordinate.X = mfrontX * mdTX + mdTX;
            vpc[11].TextureCoordinate.Y = mfrontY * mdTY + mdTY * 0.5f;

            vpc[8].Position.X = -miconWidth * 0.5f;
            vpc[8].Position.Y = miconHeightMinusPerspectiveAmount + miconHeightPerspectiveAmount * 0.5f;
            vpc[8].Position.Z = mzDepth;

            vpc[9].Position.X = miconWidth * 0.5f;
            vpc[9].Position.Y = miconHeightMinusPerspectiveAmount - miconHeightPerspectiveAmount * 0.5f;
            vpc[9].Position.Z = mzDepth;

            vpc[10].Position = vpc[4].Position;
            vpc[11].Position = vpc[5].Position;

            // Strip 12 to 15 is the top, textured with the first half of the top tile. Its lower
            // edge reuses the upper riser's top edge (vpc[8], vpc[9]), and vpc[12] at (0,
            // iconHeight) is the highest point of the icon.
            vpc[12].Color = mcol3;
            vpc[12].TextureCoordinate.X = mtopX * mdTX;
            vpc[12].TextureCoordinate.Y = mtopY * mdTY;

            vpc[13].Color = mcol3;
            vpc[13].TextureCoordinate.X = mtopX * mdTX + mdTX;
            vpc[13].TextureCoordinate.Y = mtopY * mdTY;

            vpc[14].Color = mcol3;
            vpc[14].TextureCoordinate.X = mtopX * mdTX;
            vpc[14].TextureCoordinate.Y = mtopY * mdTY + mdTY * 0.5f;

            vpc[15].Color = mcol3;
            vpc[15].TextureCoordinate.X = mtopX * mdTX + mdTX;
            vpc[15].TextureCoordinate.Y = mtopY * mdTY + mdTY * 0.5f;

            vpc[12].Position.X = 0;
            vpc[12].Position.Y = miconHeight;
            vpc[12].Position.Z = mzDepth;

            vpc[13].Position.X = miconWidth;
            vpc[13].Position.Y = miconHeightMinusPerspectiveAmount;
            vpc[13].Position.Z = mzDepth;

            vpc[14].Position = vpc[8].Position;
            vpc[15].Position = vpc[9].Position;

            // Entries 16 to 21 are the side, drawn as a six-vertex strip of four triangles over
            // the L-shaped outline in col2, with u starting halfway across the front tile for the
            // upper part. The positions are copied from the front and top strips wherever they
            // share a corner, so these copies must come after those strips are set.
            vpc[16].Color = mcol2;
            vpc[16].TextureCoordinate.X = mfrontX * mdTX + mdTX * 0.5f;
            vpc[16].TextureCoordinate.Y = mfrontY * mdTY;

            vpc[17].Color = mcol2;
            vpc[17].TextureCoordinate.X = mfrontX * mdTX + mdTX;
            vpc[17].TextureCoordinate.Y = mfrontY * mdTY;

            vpc[18].Color = mcol2;
            vpc[18].TextureCoordinate.X = mfrontX * mdTX + mdTX * 0.5f;
            vpc[18].TextureCoordinate.Y = mfrontY * mdTY + mdTY * 0.5f;

            vpc[19].Color = mcol2;
            vpc[19].TextureCoordinate.X = mfrontX * mdTX + mdTX;
            vpc[19].TextureCoordinate.Y = mfrontY * mdTY + mdTY;

            vpc[20].Color = mcol2;
            vpc[20].TextureCoordinate.X = mfrontX * mdTX ;
            vpc[20].TextureCoordinate.Y = mfrontY * mdTY + mdTY * 0.5f;

            vpc[21].Color = mcol2;
            vpc[21].TextureCoordinate.X = mfrontX * mdTX ;
            vpc[21].TextureCoordinate.Y = mfrontY * mdTY + mdTY;


            // In strip order the side runs upper-step top, back top, tread back edge, bottom
            // right, tread front edge and front bottom. This makes each triangle use the next
            // three vertices.
            vpc[16].Position = vpc[9].Position;

            vpc[17].Position = vpc[13].Position;

            vpc[18].Position = vpc[5].Position;

            vpc[19].Position.X = miconWidth;
            vpc[19].Position.Y = -miconHeightMinusPerspectiveAmount;
            vpc[19].Position.Z = mzDepth;

            vpc[20].Position = vpc[1].Position;

            vpc[21].Position = vpc[3].Position;            
        }

        /// <summary>
        /// Draws the array laid out by CreateItem, so CreateItem must have filled it first and it
        /// needs at least 22 entries. A four-vertex triangle strip gives two triangles, so the
        /// calls at 0, 4, 8 and 12 each draw one quad. The last call draws four triangles from
        /// vertices 16 to 21.
        /// </summary>
        internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
        {
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 0, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 4, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 8, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 12, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 16, 4);
        }

        /// <summary>
        /// Hands each collision triangle to DrawTriangle together with offset and a colour.
        /// blockOrientation is a local set to 0, so the first branch runs and draws
        /// mOrient3Triangles in yellow. Init must have run first, since the lists are null until
        /// then.
        /// </summary>
        public void DrawCollTriangles(Vector3 offset)
        {
            // this method can be used to visualize the collision triangles in the world            
            int blockOrientation = 0;
            if (blockOrientation == 0)
            {
                foreach (var cTri in mOrient3Triangles)
                {
                    DrawTriangle(cTri, offset, Color.Yellow);
                }
            }

            if (blockOrientation == 1)
            {
                foreach (var cTri in mOrient1Triangles)
                {
                    DrawTriangle(cTri, offset, Color.YellowGreen);
                }
            }

            if (blockOrientation == 2)
            {
                foreach (var cTri in mOrient2Triangles)
                {
                    DrawTriangle(cTri, offset, Color.Blue);
                }
            }

            if (blockOrientation == 3)
            {
                foreach (var cTri in mOrient3Triangles)
                {
                    DrawTriangle(cTri, offset, Color.Blue);
                }
            }

            if (blockOrientation == 4)
            {
                foreach (var cTri in mOrient4Triangles)
                {
                    DrawTriangle(cTri, offset, Color.Blue);
                }
            }
        }

    }
}
