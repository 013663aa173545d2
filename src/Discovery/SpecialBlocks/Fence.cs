/*
 * Builds and lights a fence block: a thin vertical post in the middle of the cell, plus two
 * horizontal planks toward each horizontal neighbour that is not transparent or has id 85.
 * CreateCubeGeometry appends the post and the planks to the inherited transparent vertex and index
 * buffers. It also stores the four connection flags above bit 10 of the ref type value, which
 * LightCubeGeometry and Pick later read back. Lighting must visit vertices in exactly the order
 * geometry emitted them, advancing the shared lightTransVertIndex under vertIndexLock. Init
 * prebuilds block-local collision triangles for Pick, and CreateItem with DrawMaterialButton
 * produce a 40-vertex inventory icon.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Ionic.Zlib;
using System.IO.IsolatedStorage;
using SollaRio;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Depends on buffers and counters inherited from BlockBase: vertTransListToAdd,
    /// indexTransArrayToAdd, currTransIndex, vertTransArrayToLight, lightTransVertIndex and
    /// vertIndexLock. Every method that appends or colours vertices advances those counters. For a
    /// given type value, the vertex count produced by CreateCubeGeometry must therefore equal the
    /// count coloured by LightCubeGeometry: 24 for the post plus 48 per connected side in both.
    /// </summary>
    public class Fence : BlockBase
    {
        /// <summary>
        /// Set only in Init, to the unit cell (0,0,0)-(1,1,1). Its centre (0.5,0.5,0.5) supplies
        /// the horizontal offset that moves the collision triangles into block-local cell space.
        /// </summary>
        BoundingBox collisionBB = new BoundingBox();
        /// <summary>
        /// Drives most dimensions: the post is 2*mainSize wide (0.2) and 1 tall, planks are
        /// mainSize tall and mainSize thick, and texture widths and icon sizes scale with it. The
        /// collision plank quads in Init use fixed numbers, so changing this value does not resize
        /// them.
        /// </summary>
        float mainSize = 0.1f;

        /// <summary>
        /// The post's twelve triangles, two per face, centred on the origin in X and Z with Y from
        /// 0 to 1. Init copies them into the Top slot; they are not tested directly.
        /// </summary>
        List<Triangle> mBoxTriangles;
        /// <summary>
        /// Six lists indexed by (int)Faces. Top holds the post. Bottom holds an untranslated
        /// template quad that only serves as the source for the other four. Left, Right, Front and
        /// Back hold one zero-thickness plank quad each, chosen by Pick from the connection bits.
        /// </summary>
        List<Triangle>[] mOrientTriangles;

        /// <summary>
        /// Sun samples, overwritten from LA_Sun_float at the start of every LightCubeGeometry call.
        /// They hold no meaning between calls.
        /// </summary>
        float fsunX0Y1Z0, fsunX0Y2Z0, fsunX0Y0Z0;
        float fsunX0Y1Z1, fsunX0Y2Z1, fsunX0Y0Z1;
        float fsunX0Y1Z2, fsunX0Y2Z2, fsunX0Y0Z2;
        float fsunX1Y1Z0, fsunX1Y2Z0, fsunX1Y0Z0;
        float fsunX1Y1Z1, fsunX1Y2Z1, fsunX1Y0Z1;
        float fsunX1Y1Z2, fsunX1Y2Z2, fsunX1Y0Z2;
        float fsunX2Y1Z0, fsunX2Y2Z0, fsunX2Y0Z0;
        float fsunX2Y1Z1, fsunX2Y2Z1, fsunX2Y0Z1;
        float fsunX2Y1Z2, fsunX2Y2Z2, fsunX2Y0Z2;

        /// <summary>
        /// Light samples read from LA_Lights_float, one per axis-neighbour offset. They are added
        /// unweighted to the sun-based colour, so a sample of 0.3 brightens every channel by 0.3
        /// before clamping to 1.
        /// </summary>
        float flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1,
              flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0;

        /// <summary>
        /// Builds the collision data. It must run before Pick or DrawCollTriangles, both of which
        /// index into mOrientTriangles and would fail on the null array otherwise.
        /// </summary>
        public override void Init()
        {
            mAlphaValue = 0.5f;

            mBoxTriangles = new List<Triangle>();
            mOrientTriangles = new List<Triangle>[6];
            mOrientTriangles[(int)Faces.Top] = new List<Triangle>();
            mOrientTriangles[(int)Faces.Left] = new List<Triangle>();
            mOrientTriangles[(int)Faces.Right] = new List<Triangle>();
            mOrientTriangles[(int)Faces.Front] = new List<Triangle>();
            mOrientTriangles[(int)Faces.Back] = new List<Triangle>();
            mOrientTriangles[(int)Faces.Bottom] = new List<Triangle>();

            // Eight corners of the post: the rot0 vertices have X = -mainSize and the rot1
            // vertices X = +mainSize. Those with b have Z = +mainSize and those with t have Z =
            // -mainSize. Those ending rn have Y = 1 and those ending ln have Y = 0.
            Vector3 rot0brn = Vector3.Zero;
            Vector3 rot1brn = Vector3.Zero;
            Vector3 rot0bln = Vector3.Zero;
            Vector3 rot1bln = Vector3.Zero;
            Vector3 rot0trn = Vector3.Zero;
            Vector3 rot1trn = Vector3.Zero;
            Vector3 rot0tln = Vector3.Zero;
            Vector3 rot1tln = Vector3.Zero;
            Vector3 up1 = Vector3.Zero;
            Vector3 up2 = Vector3.Zero;
            Vector3 down1 = Vector3.Zero;
            Vector3 down2 = Vector3.Zero;

            // The centre of this unit box is (0.5,0.5,0.5). Only its X and Z are kept below,
            // because the post already starts at Y = 0.
            collisionBB = new BoundingBox(Vector3.Zero, Vector3.One);
            Vector3 tempMiddle = collisionBB.Max * 0.5f + collisionBB.Min * 0.5f;

            rot0brn.X = -mainSize;
            rot0brn.Y = 1;
            rot0brn.Z = mainSize;
            rot1brn.X = mainSize;
            rot1brn.Y = 1;
            rot1brn.Z = mainSize;
            rot0bln.X = -mainSize;
            rot0bln.Y = 0;
            rot0bln.Z = mainSize;
            rot1bln.X = mainSize;
            rot1bln.Y = 0;
            rot1bln.Z = mainSize;
            rot0trn.X = -mainSize;
            rot0trn.Y = 1;
            rot0trn.Z = -mainSize;
            rot1trn.X = mainSize;
            rot1trn.Y = 1;
            rot1trn.Z = -mainSize;
            rot0tln.X = -mainSize;
            rot0tln.Y = 0;
            rot0tln.Z = -mainSize;
            rot1tln.X = mainSize;
            rot1tln.Y = 0;
            rot1tln.Z = -mainSize;

            // Corners of a single quad in the plane X = 0, spanning Y 0.5 to 0.95 and Z 0 to 0.5.
            // The planks drawn by CreateCubeGeometry sit at Y 0.5–0.6 and 0.8–0.9, so one flat
            // quad covers both planks of a side for picking.
            up1.X = 0;
            up1.Y = 0.95f;
            up1.Z = 0.5f;
            up2.X = 0;
            up2.Y = 0.95f;
            up2.Z = 0f;
            down1.X = 0;
            down1.Y = 0.5f;
            down1.Z = 0.5f;
            down2.X = 0;
            down2.Y = 0.5f;
            down2.Z = 0f;

            // Two triangles per post face, in this order: Y = 1 top, Z = +mainSize, X = -mainSize,
            // X = +mainSize, Z = -mainSize, and Y = 0 bottom.
            mBoxTriangles.Add(new Triangle(rot0trn, rot1trn, rot0brn));
            mBoxTriangles.Add(new Triangle(rot1trn, rot1brn, rot0brn));
            mBoxTriangles.Add(new Triangle(rot0brn, rot1brn, rot0bln));
            mBoxTriangles.Add(new Triangle(rot1brn, rot1bln, rot0bln));
            mBoxTriangles.Add(new Triangle(rot0trn, rot0brn, rot0tln));
            mBoxTriangles.Add(new Triangle(rot0brn, rot0bln, rot0tln));
            mBoxTriangles.Add(new Triangle(rot1brn, rot1trn, rot1bln));
            mBoxTriangles.Add(new Triangle(rot1trn, rot1tln, rot1bln));
            mBoxTriangles.Add(new Triangle(rot1trn, rot0trn, rot1tln));
            mBoxTriangles.Add(new Triangle(rot0trn, rot0tln, rot1tln));
            mBoxTriangles.Add(new Triangle(rot0bln, rot1bln, rot0tln));
            mBoxTriangles.Add(new Triangle(rot1bln, rot1tln, rot0tln));

            // With Y zeroed, the translation is (0.5, 0, 0.5). The post then spans X and Z 0.4 to
            // 0.6 and Y 0 to 1 in cell-local space.
            tempMiddle.Y = 0;
            Matrix trans = Matrix.CreateTranslation(tempMiddle);
            GetTranslatedCopy(mBoxTriangles, trans, mOrientTriangles[(int)Faces.Top]);

            // The template quad stays untransformed in the Bottom slot. Pick never tests this
            // slot, and DrawCollTriangles never draws it.
            mOrientTriangles[(int)Faces.Bottom].Add(new Triangle(up1, up2, down1));
            mOrientTriangles[(int)Faces.Bottom].Add(new Triangle(up2, down2, down1));
            // Translated by (0.5, 0, 0.5), the template lands at X = 0.5 with Z from 0.5 to 1.
            // This is the +Z half of the cell, where the rotation-0 planks for the front bit are
            // built.
            GetTranslatedCopy(mOrientTriangles[(int)Faces.Bottom], trans,
                    mOrientTriangles[(int)Faces.Left]);

            // Matrix.Multiply(rot90Y, trans) applies the rotation first and the translation
            // second, because XNA uses row vectors. Worked point: up1 (0, 0.95, 0.5) rotates to
            // (0.5, 0.95, 0) and then translates to (1, 0.95, 0.5). The Front quad therefore lies
            // at Z = 0.5 with X from 0.5 to 1, matching the rotation-1 planks for the right bit.
            Matrix rot90Y = Matrix.CreateRotationY(MathHelper.ToRadians(90f));
            Matrix rot90YTrans = Matrix.Multiply(rot90Y, trans);

            GetTranslatedCopy(mOrientTriangles[(int)Faces.Bottom], rot90YTrans,
                    mOrientTriangles[(int)Faces.Front]);

            // A half turn maps (0, 0.95, 0.5) to (0, 0.95, -0.5), and the translation moves it to
            // (0.5, 0.95, 0). The Back quad covers X = 0.5, Z 0 to 0.5, where the rotation-2
            // planks for the back bit lie.
            Matrix rot180Y = Matrix.CreateRotationY(MathHelper.ToRadians(180f));
            Matrix rot180YTrans = Matrix.Multiply(rot180Y, trans);

            GetTranslatedCopy(mOrientTriangles[(int)Faces.Bottom], rot180YTrans,
                    mOrientTriangles[(int)Faces.Back]);

            // A -90° turn maps (0, 0.95, 0.5) to (-0.5, 0.95, 0), which translates to (0, 0.95,
            // 0.5). The Right quad covers Z = 0.5, X 0 to 0.5, where the rotation-3 planks for the
            // left bit lie.
            Matrix rot270Y = Matrix.CreateRotationY(MathHelper.ToRadians(-90f));
            Matrix rot270YTrans = Matrix.Multiply(rot270Y, trans);

            GetTranslatedCopy(mOrientTriangles[(int)Faces.Bottom], rot270YTrans,
                    mOrientTriangles[(int)Faces.Right]);
        }

        /// <summary>
        /// Adds one rule on top of the base rules. The cell directly under the new block must
        /// report walkable. The float-to-int casts truncate toward zero, so a position of -0.5 maps
        /// to 0 rather than -1.
        /// </summary>
        public override bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
        {
            if (!base.IsValidPlacement(addCubePosInt, type, hitCubePosInt))
                return false;

            // Reads the terrain through the Game1 singleton, so Game1.Instance and its Terrain
            // must exist before placement is checked.
            Terrain terrain = Game1.Instance.Terrain;

            if (!terrain.IsWalkable((int)(addCubePosInt.X), (int)(addCubePosInt.Y - 1), (int)(addCubePosInt.Z)))
                return false;

            return true;
        }

        /// <summary>
        /// Appends the post (6 quads, 24 vertices, 36 indices) and then 48 vertices and 72 indices
        /// per connected side, starting at currTransIndex. The post's floor is y - 1 and its top is
        /// y, centred at xChunk + 0.5, zChunk + 0.5. Only the front, left, back and right
        /// neighbours change the result. The caller must keep the rewritten type, because
        /// LightCubeGeometry and Pick read the flags from it.
        /// </summary>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type,
                int left, int right, int bottom, int top, int front, int back)
        {
            Vector3 blockColor = new Vector3(1.0f, 1.0f, 1.0f);
            Color col = new Color(blockColor);
            Vector3 rot0brn = Vector3.Zero;
            Vector3 rot1brn = Vector3.Zero;
            Vector3 rot0bln = Vector3.Zero;
            Vector3 rot1bln = Vector3.Zero;
            Vector3 rot0trn = Vector3.Zero;
            Vector3 rot1trn = Vector3.Zero;
            Vector3 rot0tln = Vector3.Zero;
            Vector3 rot1tln = Vector3.Zero;

            // bounding box representing the boundaries of the cube
            BoundingBox cubeBB = new BoundingBox(new Vector3(xChunk, y - 1, zChunk),
                    new Vector3(xChunk + 1, y, zChunk + 1));

            // find the geometric center of the cube
            Vector3 cubeMiddle = (cubeBB.Max + cubeBB.Min) * 0.5f;

            // define initial vertex coordinates relative to the center
            rot0brn.X = -mainSize;
            // These are the same corner values Init uses. They are relative to the centre of the
            // cell's floor, so Y runs from 0 to 1 rather than being centred.
            rot0brn.Y = 1;
            rot0brn.Z = mainSize;
            rot1brn.X = mainSize;
            rot1brn.Y = 1;
            rot1brn.Z = mainSize;
            rot0bln.X = -mainSize;
            rot0bln.Y = 0;
            rot0bln.Z = mainSize;
            rot1bln.X = mainSize;
            rot1bln.Y = 0;
            rot1bln.Z = mainSize;
            rot0trn.X = -mainSize;
            rot0trn.Y = 1;
            rot0trn.Z = -mainSize;
            rot1trn.X = mainSize;
            rot1trn.Y = 1;
            rot1trn.Z = -mainSize;
            rot0tln.X = -mainSize;
            rot0tln.Y = 0;
            rot0tln.Z = -mainSize;
            rot1tln.X = mainSize;
            rot1tln.Y = 0;
            rot1tln.Z = -mainSize;

            // move the vertices so they are located at the cube's exact location.
            Matrix rotXAngleMatrix = Matrix.Identity;
            Matrix rotYAngleMatrix = Matrix.Identity;
            // The centre is dropped to the floor of the cell (y - 1), so the post rises from y - 1
            // to y. The plank centres are also derived from this value, so plank heights of +0.5
            // and +0.8 are measured from the floor. Example: xChunk 4, y 10, zChunk 7 gives (4.5,
            // 9, 7.5).
            cubeMiddle.Y = y - 1f;
            Matrix translateToPosMatrix = Matrix.CreateTranslation(cubeMiddle);
            // Both the X matrix and the Y matrix are identity here, so the product is a pure
            // translation and the corners keep their orientation.
            Matrix overallMatrix =
                    Matrix.Multiply(rotXAngleMatrix, translateToPosMatrix);
            Vector3.Transform(ref rot0brn, ref overallMatrix, out rot0brn);
            Vector3.Transform(ref rot1brn, ref overallMatrix, out rot1brn);
            Vector3.Transform(ref rot0bln, ref overallMatrix, out rot0bln);
            Vector3.Transform(ref rot1bln, ref overallMatrix, out rot1bln);
            Vector3.Transform(ref rot0trn, ref overallMatrix, out rot0trn);
            Vector3.Transform(ref rot1trn, ref overallMatrix, out rot1trn);
            Vector3.Transform(ref rot0tln, ref overallMatrix, out rot0tln);
            Vector3.Transform(ref rot1tln, ref overallMatrix, out rot1tln);

            #region Information harvesting (texture)
            // Atlas tile indices for each face of the block, filled by GetTexCoordsForBlockType.
            // They are tile numbers, not UVs; the texture calculations below convert them.
            float leftX = 0f, leftY = 0f, rightX = 0f, rightY = 0f;
            float frontX = 0f, frontY = 0f, backX = 0f, backY = 0f;
            float topX = 0f, topY = 0f, bottomX = 0f, bottomY = 0f;

            // The mask 0x03ff keeps the low ten bits as the block id and drops any connection
            // flags from a previous build that were stored above bit 10.
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType((type & 0x03ff),
                    out leftX, out leftY, out rightX, out rightY,
                    out frontX, out frontY, out backX, out backY,
                    out topX, out topY, out bottomX, out bottomY);
            #endregion

            #region texture calcs
            // The atlas is treated as 16 by 16 tiles, so a tile index times 1/16 gives its UV
            // origin. Example: frontX 3 and frontY 2 give plankRight 0.1875 and plankTop 0.125.
            // plankLeft becomes 0.1875 + 0.0625 * 0.2 = 0.2, a strip 0.2 of a tile wide, and
            // plankBottom becomes 0.1875, a full tile tall to match the one-unit post.
            float dTX = 1.0f / 16f;
            float dTY = 1.0f / 16f;
            float plankRight = frontX * dTX;
            float plankTop = frontY * dTY;
            float plankLeft = plankRight + dTX * mainSize * 2f;
            float plankBottom = plankTop + dTY;

            // The same narrow, full-height strip, taken from the left-face tile. It is used on the
            // post's two X-facing sides.
            float plankALeft = leftX * dTX;
            float plankABottom = leftY * dTY;
            float plankARight = plankALeft + dTX * mainSize * 2f;
            float plankATop = plankABottom + dTY;

            // A 0.2 by 0.2 tile square from the top tile, used on the post's upper cap.
            float leftRight = topX * dTX;
            float leftTop = topY * dTX;
            float leftLeft = leftRight + dTX * mainSize * 2f;
            float leftBottom = leftTop + dTY * mainSize * 2f;

            // A 0.2 by 0.2 tile square from the bottom tile, used on the post's lower cap.
            float bottomRight = bottomX * dTX;
            float bottomTop = bottomY * dTY;
            float bottomLeft = bottomRight + dTX * mainSize * 2f;
            float bottomBottom = bottomTop + dTY * mainSize * 2f;
            #endregion

            #region A
            // Each quad appends four vertices v0..v3 and six indices v0, v1, v2, v3, v2, v1,
            // forming the triangles (v0,v1,v2) and (v3,v2,v1). Example: with 100 vertices already
            // present, the indices written are 100, 101, 102, 103, 102, 101. The indices are
            // shorts, so they are correct only while the list holds at most 32767 vertices.
            // indexTransArrayToAdd must have room for six more entries per quad.
            short currInd = (short)vertTransListToAdd.Count;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0trn,
                    col, new Vector2(leftRight, leftTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1trn,
                    col, new Vector2(leftLeft, leftTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0brn,
                    col, new Vector2(leftRight, leftBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1brn,
                    col, new Vector2(leftLeft, leftBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Second quad: the post face at Z = +mainSize, textured with the narrow full-height
            // strip from the front tile.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0brn,
                    col, new Vector2(plankRight, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1brn,
                    col, new Vector2(plankLeft, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0bln,
                    col, new Vector2(plankRight, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1bln,
                    col, new Vector2(plankLeft, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Third quad: the post face at X = -mainSize, textured with the strip from the left
            // tile.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0trn,
                    col, new Vector2(plankALeft, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0brn,
                    col, new Vector2(plankARight, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0tln,
                    col, new Vector2(plankALeft, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0bln,
                    col, new Vector2(plankARight, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;
            #endregion

            #region B
            // Fourth quad: the post face at X = +mainSize, also textured from the left tile.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1brn,
                    col, new Vector2(plankALeft, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1trn,
                    col, new Vector2(plankARight, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1bln,
                    col, new Vector2(plankALeft, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1tln,
                    col, new Vector2(plankARight, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Fifth quad: the post face at Z = -mainSize, textured from the front tile like its
            // opposite face.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1trn,
                    col, new Vector2(plankLeft, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0trn,
                    col, new Vector2(plankRight, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1tln,
                    col, new Vector2(plankLeft, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0tln,
                    col, new Vector2(plankRight, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Sixth quad: the post's underside at Y = 0, textured with the square cut from the
            // bottom tile. This completes the 24 post vertices that LightCubeGeometry colours
            // first.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0bln,
                    col, new Vector2(bottomRight, bottomTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1bln,
                    col, new Vector2(bottomLeft, bottomTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0tln,
                    col, new Vector2(bottomRight, bottomBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1tln,
                    col, new Vector2(bottomLeft, bottomBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;
            #endregion


            #region Information harvesting (geometry, part 2)
            // Bits: 1 for front, 2 for left, 4 for back, 8 for right. A side counts as connected
            // when its neighbour has no transparency, or when the neighbour's id (low ten bits) is
            // 85.
            int blockInfo = 0;
            if (!Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(front) || ((front & 0x3ff) == 85))
                blockInfo += 1;
            if (!Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left) || ((left & 0x3ff) == 85))
                blockInfo += 2;
            if (!Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(back) || ((back & 0x3ff) == 85))
                blockInfo += 4;
            if (!Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right) || ((right & 0x3ff) == 85))
                blockInfo += 8;
            // Packs the flags above the ten id bits. Example: id 40 with front and right connected
            // gives blockInfo 9 and type 40 + (9 << 10) = 9256. Because type is passed by ref, the
            // caller receives the packed value.
            type = (type & 0x3ff) + (blockInfo << 10);
            #endregion

            // Planks are emitted in the order front (rotation 0), right (1), back (2), left (3),
            // two per side at floor + 0.5 and floor + 0.8. LightCubeGeometry colours them in this
            // same order. Reordering either method shifts every colour onto the wrong vertices.
            if ((blockInfo & 1) == 1)
            {
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.5f, 0f), 0);
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.8f, 0f), 0);
            }
            if ((blockInfo & 8) == 8)
            {
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.5f, 0f), 1);
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.8f, 0f), 1);
            }
            if ((blockInfo & 4) == 4)
            {
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.5f, 0f), 2);
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.8f, 0f), 2);
            }
            if ((blockInfo & 2) == 2)
            {
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.5f, 0f), 3);
                CreatePlankGeometry(cubeMiddle + new Vector3(0f, 0.8f, 0f), 3);
            }
        }

        /// <summary>
        /// Appends one box-shaped plank of six quads (24 vertices, 36 indices). The plank is
        /// mainSize tall and mainSize thick and runs 0.5 from center toward the side chosen by
        /// rotation. Rotation 0 runs toward +Z, 1 toward +X, 2 toward -Z and 3 toward -X.
        /// </summary>
        private void CreatePlankGeometry(Vector3 center, int rotation)
        {
            Vector3 blockColor = new Vector3(1.0f, 1.0f, 1.0f);
            Color col = new Color(blockColor);
            Vector3 rot0brn = Vector3.Zero;
            Vector3 rot1brn = Vector3.Zero;
            Vector3 rot0bln = Vector3.Zero;
            Vector3 rot1bln = Vector3.Zero;
            Vector3 rot0trn = Vector3.Zero;
            Vector3 rot1trn = Vector3.Zero;
            Vector3 rot0tln = Vector3.Zero;
            Vector3 rot1tln = Vector3.Zero;
            float halfSize = mainSize / 2f;

            // For rotations 0 and 2, the box is 0.1 wide in X (±halfSize) and 0.1 tall, and runs Z
            // 0 to 0.5 from the centre. Corners with rn have Z = 0, corners with ln have Z = 0.5,
            // corners with b sit at Y = 0 and corners with t sit at Y = mainSize.
            if (rotation == 0 || rotation == 2)
            {
                rot0brn.X = -halfSize;
                rot0brn.Y = 0;
                rot0brn.Z = 0;
                rot1brn.X = halfSize;
                rot1brn.Y = 0;
                rot1brn.Z = 0;
                rot0trn.X = -halfSize;
                rot0trn.Y = mainSize;
                rot0trn.Z = 0;
                rot1trn.X = halfSize;
                rot1trn.Y = mainSize;
                rot1trn.Z = 0;
                rot0bln.X = -halfSize;
                rot0bln.Y = 0;
                rot0bln.Z = 0.5f;
                rot1bln.X = halfSize;
                rot1bln.Y = 0;
                rot1bln.Z = 0.5f;
                rot0tln.X = -halfSize;
                rot0tln.Y = mainSize;
                rot0tln.Z = 0.5f;
                rot1tln.X = halfSize;
                rot1tln.Y = mainSize;
                rot1tln.Z = 0.5f;
            }
            else
            {
                // For rotations 1 and 3, the same box is turned to run X 0 to 0.5 and to be 0.1
                // thick in Z.
                rot0brn.X = 0;
                rot0brn.Y = 0;
                rot0brn.Z = -halfSize;
                rot1brn.X = 0.5f;
                rot1brn.Y = 0;
                rot1brn.Z = -halfSize;
                rot0trn.X = 0;
                rot0trn.Y = mainSize;
                rot0trn.Z = -halfSize;
                rot1trn.X = 0.5f;
                rot1trn.Y = mainSize;
                rot1trn.Z = -halfSize;
                rot0bln.X = 0;
                rot0bln.Y = 0;
                rot0bln.Z = halfSize;
                rot1bln.X = 0.5f;
                rot1bln.Y = 0;
                rot1bln.Z = halfSize;
                rot0tln.X = 0;
                rot0tln.Y = mainSize;
                rot0tln.Z = halfSize;
                rot1tln.X = 0.5f;
                rot1tln.Y = mainSize;
                rot1tln.Z = halfSize;
            }
            // Rotations 2 and 3 reuse the positive-direction boxes by moving the centre back half
            // a cell. Example: for centre (4.5, 9.5, 7.5), rotation 0 spans Z 7.5 to 8.0 and
            // rotation 2 spans Z 7.0 to 7.5.
            if (rotation == 2) center.Z -= 0.5f;
            if (rotation == 3) center.X -= 0.5f;
            Matrix rotYAngleMatrix = Matrix.Identity;
            Matrix rotXAngleMatrix = Matrix.Identity;
            // Only a translation is applied. The orientation comes entirely from the two corner
            // layouts above.
            Matrix translateToPosMatrix = Matrix.CreateTranslation(center);
            Vector3.Transform(ref rot0brn, ref translateToPosMatrix, out rot0brn);
            Vector3.Transform(ref rot1brn, ref translateToPosMatrix, out rot1brn);
            Vector3.Transform(ref rot0bln, ref translateToPosMatrix, out rot0bln);
            Vector3.Transform(ref rot1bln, ref translateToPosMatrix, out rot1bln);
            Vector3.Transform(ref rot0trn, ref translateToPosMatrix, out rot0trn);
            Vector3.Transform(ref rot1trn, ref translateToPosMatrix, out rot1trn);
            Vector3.Transform(ref rot0tln, ref translateToPosMatrix, out rot0tln);
            Vector3.Transform(ref rot1tln, ref translateToPosMatrix, out rot1tln);

            #region Information harvesting (texture)
            float leftX = 0f, leftY = 0f, rightX = 0f, rightY = 0f;
            float frontX = 0f, frontY = 0f, backX = 0f, backY = 0f;
            float topX = 0f, topY = 0f, bottomX = 0f, bottomY = 0f;

            // Planks always take their textures from block id 85, whatever the fence's own id is.
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(85,
                    out leftX, out leftY, out rightX, out rightY,
                    out frontX, out frontY, out backX, out backY,
                    out topX, out topY, out bottomX, out bottomY);
            #endregion

            #region texture calcs
            float dTX = 1.0f / 16f;
            float dTY = 1.0f / 16f;
            // For rotations 2 and 3, the side, top and bottom UVs start half a tile further along.
            // Example: leftX 2 gives plankALeft 0.125 to 0.15625 for rotation 0, but 0.15625 to
            // 0.1875 for rotation 2. Opposite planks therefore show the two halves of the tile.
            // The end-face UVs are not shifted.
            float even = dTX * 0.5f;
            if (rotation < 2) even = 0f;
            // Extents for planks running along Z. End faces get a mainSize by mainSize cut
            // (0.00625 UV each way). The long sides, top and bottom get half a tile along the
            // plank's 0.5 length. Example: frontX 3 gives plankRight 0.1875 and plankLeft 0.19375.
            float plankRight = frontX * dTX;
            float plankTop = frontY * dTY;
            float plankLeft = plankRight + dTX * mainSize;
            float plankBottom = plankTop + dTY * mainSize;

            float plankALeft = leftX * dTX + even;
            float plankABottom = leftY * dTY;
            float plankARight = plankALeft + dTX * 0.5f;
            float plankATop = plankABottom + dTY * mainSize;

            float leftRight = topX * dTX + even;
            float leftTop = topY * dTY;
            float leftLeft = leftRight + dTX * mainSize;
            float leftBottom = leftTop + dTY * 0.5f;

            float bottomRight = bottomX * dTX + even;
            float bottomTop = bottomY * dTY;
            float bottomLeft = bottomRight + dTX * mainSize;
            float bottomBottom = bottomTop + dTY * 0.5f;

            // Along X the long and short extents swap. The plank set now maps a 0.5-long face, so
            // its width becomes half a tile, while the plankA set maps the 0.1-wide ends. This
            // keeps the texel density equal to that of the Z-running planks.
            if (rotation == 1 || rotation == 3)
            {
                plankRight = frontX * dTX;
                plankTop = frontY * dTY;
                plankLeft = plankRight + dTX * 0.5f;
                plankBottom = plankTop + dTY * mainSize;

                plankALeft = leftX * dTX + even;
                plankABottom = leftY * dTY;
                plankARight = plankALeft + dTX * mainSize;
                plankATop = plankABottom + dTY * mainSize;

                leftRight = topX * dTX + even;
                leftTop = topY * dTY;
                leftLeft = leftRight + dTX * 0.5f;
                leftBottom = leftTop + dTY * mainSize;

                bottomRight = bottomX * dTX + even;
                bottomTop = bottomY * dTY;
                bottomLeft = bottomRight + dTX * 0.5f;
                bottomBottom = bottomTop + dTY * mainSize;
            }
            #endregion

            #region A
            // Six quads are emitted in a fixed order: underside, the face at the rn end, the rot0
            // side, the rot1 side, the face at the ln end, and the top. They use the same index
            // pattern as the post quads, so each plank adds exactly 24 vertices for
            // LightPlankGeometry to colour.
            short currInd = (short)vertTransListToAdd.Count;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0bln,
                    col, new Vector2(leftRight, leftTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1bln,
                    col, new Vector2(leftLeft, leftTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0brn,
                    col, new Vector2(leftRight, leftBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1brn,
                    col, new Vector2(leftLeft, leftBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Second quad: the face through the four rn corners. It is the end face for rotations
            // 0 and 2 and a long side for rotations 1 and 3.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0brn,
                    col, new Vector2(plankRight, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1brn,
                    col, new Vector2(plankLeft, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0trn,
                    col, new Vector2(plankRight, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1trn,
                    col, new Vector2(plankLeft, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Third quad: the face through the rot0 corners.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0bln,
                    col, new Vector2(plankALeft, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0brn,
                    col, new Vector2(plankARight, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0tln,
                    col, new Vector2(plankALeft, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0trn,
                    col, new Vector2(plankARight, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;
            #endregion

            #region B
            // Fourth quad: the face through the rot1 corners, using the same UVs as the rot0 side.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1brn,
                    col, new Vector2(plankALeft, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1bln,
                    col, new Vector2(plankARight, plankABottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1trn,
                    col, new Vector2(plankALeft, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1tln,
                    col, new Vector2(plankARight, plankATop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Fifth quad: the face through the four ln corners, opposite the second quad.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1bln,
                    col, new Vector2(plankLeft, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0bln,
                    col, new Vector2(plankRight, plankTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1tln,
                    col, new Vector2(plankLeft, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0tln,
                    col, new Vector2(plankRight, plankBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;

            // Sixth quad: the top at Y = mainSize, textured from the bottom-tile strip computed
            // above.
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0trn,
                    col, new Vector2(bottomRight, bottomTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1trn,
                    col, new Vector2(bottomLeft, bottomTop)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot0tln,
                    col, new Vector2(bottomRight, bottomBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            vertTransListToAdd.Add(new VertexPositionColorTexture(rot1tln,
                    col, new Vector2(bottomLeft, bottomBottom)));
            indexTransArrayToAdd[currTransIndex] = currInd;
            currTransIndex++;
            currInd++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 2);
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = (short)(currInd - 3);
            currTransIndex++;
            #endregion
        }

        /// <summary>
        /// Writes colours for the vertices CreateCubeGeometry appended for this block, in the same
        /// order. The post comes first (24 vertices), then 48 per connected side. Sample values are
        /// read at lightxyz plus each inherited offset constant, so lightxyz must leave every such
        /// index inside LA_Sun_float and LA_Lights_float. type must be the packed value
        /// CreateCubeGeometry returned, or the plank count will not match.
        /// </summary>
        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
        {
            // base values
            float 
                oneMinusFac = 1f - darkFactor,
                facMinOMF = 1f - oneMinusFac;
            
            Vector3 colend = baseCol * (fsunX1Y2Z1 * darkFactor + oneMinusFac) * topFactor, 
                    col2 = colend, 
                    col3 = colend, 
                    col4 = colend, 
                    flighttemp = Vector3.One;
            
            // set the sun positions from input
            fsunX0Y1Z0 = LA_Sun_float[lightxyz + X0Y1Z0];
            // Each sun sample is read at the base offset lightxyz plus the matching inherited
            // offset constant. All 27 samples are copied into the instance fields before the lock
            // is taken.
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

            // set the lightning positions from input
            flightX0Y1Z1 = LA_Lights_float[lightxyz + X0Y1Z1];
            // Six light samples use the same offsets as the six sun samples that the face blocks
            // below read.
            flightX2Y1Z1 = LA_Lights_float[lightxyz + X2Y1Z1];
            flightX1Y0Z1 = LA_Lights_float[lightxyz + X1Y0Z1];
            flightX1Y2Z1 = LA_Lights_float[lightxyz + X1Y2Z1];
            flightX1Y1Z2 = LA_Lights_float[lightxyz + X1Y1Z2];
            flightX1Y1Z0 = LA_Lights_float[lightxyz + X1Y1Z0];

            // entering locked area to prevent corruption of global values
            lock (vertIndexLock)
            {
                // Colour formula: baseCol × (sun × darkFactor + 1 − darkFactor) × face factor +
                // light. Example: baseCol (1,1,1), sun 0.5, darkFactor 0.8, backFactor 0.9 and
                // light 0.3 give 0.6 × 0.9 + 0.3 = 0.84 per channel. This first block colours the
                // post's top quad.
                colend = baseCol * (fsunX1Y2Z1 * darkFactor + oneMinusFac) * backFactor;
                col2 = colend;
                col3 = colend;
                col4 = colend;
                flighttemp = Vector3.One * flightX1Y2Z1;
                colend += flighttemp;
                col2 += flighttemp;
                col3 += flighttemp;
                col4 += flighttemp;
                #region coladj
                // Each channel is capped at 1 so the ×255 conversion stays within a byte. A
                // channel of 1.14 becomes 1 and is then written as 255.
                if (colend.X > 1)
                    colend.X = 1;
                if (colend.Y > 1)
                    colend.Y = 1;
                if (colend.Z > 1)
                    colend.Z = 1;
                if (col2.X > 1)
                    col2.X = 1;
                if (col2.Y > 1)
                    col2.Y = 1;
                if (col2.Z > 1)
                    col2.Z = 1;
                if (col3.X > 1)
                    col3.X = 1;
                if (col3.Y > 1)
                    col3.Y = 1;
                if (col3.Z > 1)
                    col3.Z = 1;
                if (col4.X > 1)
                    col4.X = 1;
                if (col4.Y > 1)
                    col4.Y = 1;
                if (col4.Z > 1)
                    col4.Z = 1;
                #endregion
                #region lightvert
                // The four colours go to the next four vertices, and lightTransVertIndex advances
                // past them. Alpha is forced to 255 here, regardless of the block's alpha value.
                // The cast truncates, so 0.84 × 255 = 214.2 becomes 214.
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                #endregion

                // Second block, for the post's Z = +mainSize face, uses the X1Y1Z2 samples with
                // backFactor.
                colend = baseCol * (fsunX1Y1Z2 * darkFactor + oneMinusFac) * backFactor;
                col2 = colend;
                col3 = colend;
                col4 = colend;
                flighttemp = Vector3.One * flightX1Y1Z2;
                colend += flighttemp;
                col2 += flighttemp;
                col3 += flighttemp;
                col4 += flighttemp;
                #region coladj
                if (colend.X > 1)
                    colend.X = 1;
                if (colend.Y > 1)
                    colend.Y = 1;
                if (colend.Z > 1)
                    colend.Z = 1;
                if (col2.X > 1)
                    col2.X = 1;
                if (col2.Y > 1)
                    col2.Y = 1;
                if (col2.Z > 1)
                    col2.Z = 1;
                if (col3.X > 1)
                    col3.X = 1;
                if (col3.Y > 1)
                    col3.Y = 1;
                if (col3.Z > 1)
                    col3.Z = 1;
                if (col4.X > 1)
                    col4.X = 1;
                if (col4.Y > 1)
                    col4.Y = 1;
                if (col4.Z > 1)
                    col4.Z = 1;
                #endregion
                #region lightvert
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                #endregion

                // Third block, for the X = -mainSize face, uses the X0Y1Z1 samples with
                // leftFactor.
                colend = baseCol * (fsunX0Y1Z1 * darkFactor + oneMinusFac) * leftFactor;
                col2 = colend;
                col3 = colend;
                col4 = colend;
                flighttemp = Vector3.One * flightX0Y1Z1;
                colend += flighttemp;
                col2 += flighttemp;
                col3 += flighttemp;
                col4 += flighttemp;
                #region coladj
                if (colend.X > 1)
                    colend.X = 1;
                if (colend.Y > 1)
                    colend.Y = 1;
                if (colend.Z > 1)
                    colend.Z = 1;
                if (col2.X > 1)
                    col2.X = 1;
                if (col2.Y > 1)
                    col2.Y = 1;
                if (col2.Z > 1)
                    col2.Z = 1;
                if (col3.X > 1)
                    col3.X = 1;
                if (col3.Y > 1)
                    col3.Y = 1;
                if (col3.Z > 1)
                    col3.Z = 1;
                if (col4.X > 1)
                    col4.X = 1;
                if (col4.Y > 1)
                    col4.Y = 1;
                if (col4.Z > 1)
                    col4.Z = 1;
                #endregion
                #region lightvert
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                #endregion

                // Fourth block, for the X = +mainSize face, uses the X2Y1Z1 samples with
                // rightFactor.
                colend = baseCol * (fsunX2Y1Z1 * darkFactor + oneMinusFac) * rightFactor;
                col2 = colend;
                col3 = colend;
                col4 = colend;
                flighttemp = Vector3.One * flightX2Y1Z1;
                colend += flighttemp;
                col2 += flighttemp;
                col3 += flighttemp;
                col4 += flighttemp;
                #region coladj
                if (colend.X > 1)
                    colend.X = 1;
                if (colend.Y > 1)
                    colend.Y = 1;
                if (colend.Z > 1)
                    colend.Z = 1;
                if (col2.X > 1)
                    col2.X = 1;
                if (col2.Y > 1)
                    col2.Y = 1;
                if (col2.Z > 1)
                    col2.Z = 1;
                if (col3.X > 1)
                    col3.X = 1;
                if (col3.Y > 1)
                    col3.Y = 1;
                if (col3.Z > 1)
                    col3.Z = 1;
                if (col4.X > 1)
                    col4.X = 1;
                if (col4.Y > 1)
                    col4.Y = 1;
                if (col4.Z > 1)
                    col4.Z = 1;
                #endregion
                #region lightvert
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                #endregion

                // Fifth block, for the Z = -mainSize face, uses the X1Y1Z0 samples with
                // backFactor.
                colend = baseCol * (fsunX1Y1Z0 * darkFactor + oneMinusFac) * backFactor;
                col2 = colend;
                col3 = colend;
                col4 = colend;
                flighttemp = Vector3.One * flightX1Y1Z0;
                colend += flighttemp;
                col2 += flighttemp;
                col3 += flighttemp;
                col4 += flighttemp;
                #region coladj
                if (colend.X > 1)
                    colend.X = 1;
                if (colend.Y > 1)
                    colend.Y = 1;
                if (colend.Z > 1)
                    colend.Z = 1;
                if (col2.X > 1)
                    col2.X = 1;
                if (col2.Y > 1)
                    col2.Y = 1;
                if (col2.Z > 1)
                    col2.Z = 1;
                if (col3.X > 1)
                    col3.X = 1;
                if (col3.Y > 1)
                    col3.Y = 1;
                if (col3.Z > 1)
                    col3.Z = 1;
                if (col4.X > 1)
                    col4.X = 1;
                if (col4.Y > 1)
                    col4.Y = 1;
                if (col4.Z > 1)
                    col4.Z = 1;
                #endregion
                #region lightvert
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                #endregion

                // Sixth block, for the post's underside, uses the X1Y0Z1 samples with backFactor.
                // This completes the post's 24 vertices.
                colend = baseCol * (fsunX1Y0Z1 * darkFactor + oneMinusFac) * backFactor;
                col2 = colend;
                col3 = colend;
                col4 = colend;
                flighttemp = Vector3.One * flightX1Y0Z1;
                colend += flighttemp;
                col2 += flighttemp;
                col3 += flighttemp;
                col4 += flighttemp;
                #region coladj
                if (colend.X > 1)
                    colend.X = 1;
                if (colend.Y > 1)
                    colend.Y = 1;
                if (colend.Z > 1)
                    colend.Z = 1;
                if (col2.X > 1)
                    col2.X = 1;
                if (col2.Y > 1)
                    col2.Y = 1;
                if (col2.Z > 1)
                    col2.Z = 1;
                if (col3.X > 1)
                    col3.X = 1;
                if (col3.Y > 1)
                    col3.Y = 1;
                if (col3.Z > 1)
                    col3.Z = 1;
                if (col4.X > 1)
                    col4.X = 1;
                if (col4.Y > 1)
                    col4.Y = 1;
                if (col4.Z > 1)
                    col4.Z = 1;
                #endregion
                #region lightvert
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                #endregion

                // Reads the connection flags CreateCubeGeometry stored above bit 10. Plank pairs
                // are coloured in the order front (1), right (8), back (4), left (2), matching the
                // order in which the planks were appended. Each LightPlankGeometry call consumes
                // exactly one plank's 24 vertices, and the calls stay inside the lock because they
                // advance the shared index.
                int info = (type >> 10);
                if ((info & 1) == 1)
                {
                    LightPlankGeometry(ref baseCol, 1, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                    LightPlankGeometry(ref baseCol, 1, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                }
                if ((info & 8) == 8)
                {
                    LightPlankGeometry(ref baseCol, 2, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                    LightPlankGeometry(ref baseCol, 2, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                }
                if ((info & 4) == 4)
                {
                    LightPlankGeometry(ref baseCol, 3, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                    LightPlankGeometry(ref baseCol, 3, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                }
                if ((info & 2) == 2)
                {
                    LightPlankGeometry(ref baseCol, 4, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                    LightPlankGeometry(ref baseCol, 4, left, right, bottom, top, front, back, fsunX0Y1Z1, fsunX2Y1Z1, fsunX1Y0Z1, fsunX1Y2Z1, fsunX1Y1Z2, fsunX1Y1Z0, flightX0Y1Z1, flightX2Y1Z1, flightX1Y0Z1, flightX1Y2Z1, flightX1Y1Z2, flightX1Y1Z0);
                }

            } // exiting locked area
            
        }

        /// <summary>
        /// Colours one plank's 24 vertices with a single colour. The colour is built from the
        /// fsunX1Y2Z1 and flightX1Y2Z1 values passed in, using darkFactor and backFactor, and
        /// clamped to 1. The parameters shadow the instance fields of the same names, so only the
        /// passed values are read. The method does not lock, so it must only be called inside
        /// LightCubeGeometry's vertIndexLock block.
        /// </summary>
        private void LightPlankGeometry(
            ref Vector3 baseCol, int combination, int left, int right, int bottom, int top, int front, int back, 
            float fsunX0Y1Z1, float fsunX2Y1Z1, float fsunX1Y0Z1, float fsunX1Y2Z1, float fsunX1Y1Z2, float fsunX1Y1Z0, 
            float flightX0Y1Z1, float flightX2Y1Z1, float flightX1Y0Z1, float flightX1Y2Z1, float flightX1Y1Z2, float flightX1Y1Z0)
        {
            
            // base values
            float
                oneMinusFac = 1f - darkFactor,
                facMinOMF = 1f - oneMinusFac;

            Vector3 colend = baseCol * (fsunX1Y2Z1 * darkFactor + oneMinusFac) * topFactor,
                    col2 = colend,
                    col3 = colend,
                    col4 = colend,
                    flighttemp = Vector3.One;

            // Uses the same formula as the post's top face. Example: a sun value of 0 with
            // darkFactor 0.8 leaves 0.2 × backFactor × baseCol, before any light is added.
            colend = baseCol * (fsunX1Y2Z1 * darkFactor + oneMinusFac) * backFactor;
            col2 = colend;
            col3 = colend;
            col4 = colend;
            flighttemp = Vector3.One * flightX1Y2Z1;
            colend += flighttemp;
            col2 += flighttemp;
            col3 += flighttemp;
            col4 += flighttemp;
            #region coladj
            if (colend.X > 1)
                colend.X = 1;
            if (colend.Y > 1)
                colend.Y = 1;
            if (colend.Z > 1)
                colend.Z = 1;
            if (col2.X > 1)
                col2.X = 1;
            if (col2.Y > 1)
                col2.Y = 1;
            if (col2.Z > 1)
                col2.Z = 1;
            if (col3.X > 1)
                col3.X = 1;
            if (col3.Y > 1)
                col3.Y = 1;
            if (col3.Z > 1)
                col3.Z = 1;
            if (col4.X > 1)
                col4.X = 1;
            if (col4.Y > 1)
                col4.Y = 1;
            if (col4.Z > 1)
                col4.Z = 1;
            #endregion

            // the same colours are applied to all six sides of the plank
            #region lightvert
            for (int side = 0; side < 6; side++)
            {
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(colend.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(colend.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(colend.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col3.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col3.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col3.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col4.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col4.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col4.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
            }
            #endregion

        }

        /// <summary>
        /// Tests a ray against the block's collision triangles in cell-local 0 to 1 space, so the
        /// ray must be given relative to the block's corner. The post is always tested. Planks are
        /// tested only for the bits set above bit 10 of blockinfo. rs returns the ray with its
        /// direction scaled to the nearest hit distance found, or to maxDistance when nothing is
        /// hit.
        /// </summary>
        public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            int info = blockinfo >> 10;
            List<Triangle> checkTriangles;
            float shortestDist = maxDistance;
            bool isHit = false;

            // The post is tested regardless of the flags, so an unconnected fence is still
            // pickable.
            checkTriangles = mOrientTriangles[(int)Faces.Top];
            PickLoop(checkTriangles, ray, ref shortestDist, ref isHit, out rs);

            // Each bit selects the list that covers the same half-cell as the planks built for it.
            // Front bit 1 uses Left (Z 0.5 to 1), left bit 2 uses Right (X 0 to 0.5), back bit 4
            // uses Back (Z 0 to 0.5) and right bit 8 uses Front (X 0.5 to 1).
            if ((info & 1) == 1)
            {
                checkTriangles = mOrientTriangles[(int)Faces.Left];
                PickLoop(checkTriangles, ray, ref shortestDist, ref isHit, out rs);

            }
            if ((info & 2) == 2)
            {
                checkTriangles = mOrientTriangles[(int)Faces.Right];
                PickLoop(checkTriangles, ray, ref shortestDist, ref isHit, out rs);

            }
            if ((info & 4) == 4)
            {
                checkTriangles = mOrientTriangles[(int)Faces.Back];
                PickLoop(checkTriangles, ray, ref shortestDist, ref isHit, out rs);

            }
            if ((info & 8) == 8)
            {
                checkTriangles = mOrientTriangles[(int)Faces.Front];
                PickLoop(checkTriangles, ray, ref shortestDist, ref isHit, out rs);

            }
            // The result is true if any triangle was hit in front of the ray origin and closer
            // than maxDistance.
            return isHit;

        }

        /// <summary>
        /// Keeps the smallest non-negative hit distance below shortestDist. Because shortestDist
        /// and isHit are carried across calls by ref, several lists can be scanned in sequence and
        /// only the overall nearest hit survives. A hit behind the origin (negative distance) is
        /// ignored.
        /// </summary>
        private void PickLoop(List<Triangle> checkTriangles, Ray ray, ref float shortestDist, ref bool isHit, out Ray rs)
        {
            foreach (Triangle triangle in checkTriangles)
            {
                float dist = 0.0f;
                bool intersectTri =
                        RayIntersectTriangle(ref ray, triangle, ref dist);
                if (intersectTri && dist >= 0 && dist < shortestDist)
                {
                    shortestDist = dist;
                    isHit = true;
                }
            }
            // rs is rebuilt on every call from the running shortestDist, so the value left by the
            // last call reflects the nearest hit across all lists scanned. The scaled direction
            // reaches the hit point only when the incoming direction has unit length.
            rs = ray;
            rs.Direction *= shortestDist;
        }

        /// <summary>
        /// Fills vpc[0..39] with ten four-vertex strips for an inventory icon. Vertices 0–11 form
        /// the near post (face, side, cap), 12–23 form the far post, and 24–39 form two planks
        /// between the posts. vpc must hold at least 40 elements. Colours col1, col2 and col3 shade
        /// the front, side and top faces.
        /// </summary>
        internal override void CreateItem(VertexPositionColorTexture[] vpc, 
            Color col1, Color col2, Color col3, 
            float frontX, float frontY, 
            float topX, float topY, float dTX, float dTY, 
            float zDepth, float iconWidth, float iconHeight, 
            float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            #region Front
            // Offset from a post's front face to its back edge in icon space, 2 × mainSize of the
            // icon width and of the perspective height. With iconWidth 1 and perspective height 1
            // it is (0.2, 0.2, 0).
            Vector3 halfIconStepUp = new Vector3(iconWidth * mainSize * 2f, iconHeightPerspectiveAmount * mainSize * 2f, 0f);
            vpc[0].Color = col1;
            vpc[0].TextureCoordinate.X = frontX * dTX;
            vpc[0].TextureCoordinate.Y = frontY * dTY;
            vpc[1].Color = col1;
            vpc[1].TextureCoordinate.X = frontX * dTX + dTX * mainSize;
            vpc[1].TextureCoordinate.Y = frontY * dTY;
            vpc[2].Color = col1;
            vpc[2].TextureCoordinate.X = frontX * dTX;
            vpc[2].TextureCoordinate.Y = frontY * dTY + dTY;
            vpc[3].Color = col1;
            vpc[3].TextureCoordinate.X = frontX * dTX + dTX * mainSize;
            vpc[3].TextureCoordinate.Y = frontY * dTY + dTY;

            // The near post's front face spans X from iconWidth × -0.6 to iconWidth × -0.4. The
            // top edge drops by 0.2 × the perspective amount from left to right, so the face
            // follows the icon's slant. The lower corners mirror the upper ones using
            // -iconHeightMinusPerspectiveAmount.
            vpc[0].Position.X = iconWidth * (-mainSize - 0.5f);
            vpc[0].Position.Y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount * (mainSize - 0.5f);
            vpc[0].Position.Z = zDepth;
            vpc[1].Position.X = iconWidth * (+mainSize - 0.5f);
            vpc[1].Position.Y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount * (-mainSize - 0.5f);
            vpc[1].Position.Z = zDepth;
            vpc[2].Position.X = iconWidth * (-mainSize - 0.5f);
            vpc[2].Position.Y = -iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount * (mainSize - 0.5f);
            vpc[2].Position.Z = zDepth;
            vpc[3].Position.X = iconWidth * (+mainSize - 0.5f);
            vpc[3].Position.Y = -iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount * (-mainSize - 0.5f);
            vpc[3].Position.Z = zDepth;

            // Side face of the post. Its front edge reuses the face's right-hand vertices 1 and 3,
            // and its back edge is pushed by halfIconStepUp. Its UVs take the second 0.1-wide
            // strip of the top tile.
            vpc[4].Color = col2;
            vpc[4].TextureCoordinate.X = topX * dTX + (1f) * dTX * mainSize;
            vpc[4].TextureCoordinate.Y = topY * dTY;
            vpc[5].Color = col2;
            vpc[5].TextureCoordinate.X = topX * dTX + (2f) * dTX * mainSize;
            vpc[5].TextureCoordinate.Y = topY * dTY;
            vpc[6].Color = col2;
            vpc[6].TextureCoordinate.X = topX * dTX + (1f) * dTX * mainSize;
            vpc[6].TextureCoordinate.Y = topY * dTY + dTY;
            vpc[7].Color = col2;
            vpc[7].TextureCoordinate.X = topX * dTX + (2f) * dTX * mainSize;
            vpc[7].TextureCoordinate.Y = topY * dTY + dTY;
            vpc[4].Position = vpc[1].Position;
            vpc[5].Position = vpc[4].Position + halfIconStepUp;
            vpc[6].Position = vpc[3].Position;
            vpc[7].Position = vpc[6].Position + halfIconStepUp;

            // Cap of the post. It is built from the top edge of the front face (vertices 0 and 1)
            // and the same edge pushed back by halfIconStepUp, with a 0.1 by 0.1 tile cut.
            vpc[8].Color = col3;
            vpc[8].TextureCoordinate.X = topX * dTX;
            vpc[8].TextureCoordinate.Y = topY * dTY;
            vpc[9].Color = col3;
            vpc[9].TextureCoordinate.X = topX * dTX + dTX * mainSize;
            vpc[9].TextureCoordinate.Y = topY * dTY;
            vpc[10].Color = col3;
            vpc[10].TextureCoordinate.X = topX * dTX;
            vpc[10].TextureCoordinate.Y = topY * dTY + dTY * mainSize;
            vpc[11].Color = col3;
            vpc[11].TextureCoordinate.X = topX * dTX + dTX * mainSize;
            vpc[11].TextureCoordinate.Y = topY * dTY + dTY * mainSize;
            vpc[8].Position = vpc[0].Position + halfIconStepUp;
            vpc[9].Position = vpc[1].Position + halfIconStepUp;
            vpc[10].Position = vpc[0].Position;
            vpc[11].Position = vpc[1].Position;
            #endregion

            #region Back
            // backVector = (iconWidth, perspective amount) minus halfIconStepUp, which equals 0.8
            // of each. Adding it to vertices 0–11 produces the far post at 12–23 with identical
            // colours and UVs.
            Vector3 totalBack = new Vector3(iconWidth, iconHeightPerspectiveAmount, 0f);
            Vector3 backVector = totalBack - halfIconStepUp;
            // back square
            vpc[12] = vpc[0];
            vpc[13] = vpc[1];
            vpc[14] = vpc[2];
            vpc[15] = vpc[3];
            vpc[12].Position = vpc[0].Position + backVector;
            vpc[13].Position = vpc[1].Position + backVector;
            vpc[14].Position = vpc[2].Position + backVector;
            vpc[15].Position = vpc[3].Position + backVector;

            vpc[16] = vpc[4];
            vpc[17] = vpc[5];
            vpc[18] = vpc[6];
            vpc[19] = vpc[7];
            vpc[16].Position = vpc[4].Position + backVector;
            vpc[17].Position = vpc[5].Position + backVector;
            vpc[18].Position = vpc[6].Position + backVector;
            vpc[19].Position = vpc[7].Position + backVector;

            vpc[20] = vpc[8];
            vpc[21] = vpc[9];
            vpc[22] = vpc[10];
            vpc[23] = vpc[11];
            vpc[20].Position = vpc[8].Position + backVector;
            vpc[21].Position = vpc[9].Position + backVector;
            vpc[22].Position = vpc[10].Position + backVector;
            vpc[23].Position = vpc[11].Position + backVector;

            // Vertices 24–27 start as copies of the far cap and then receive a full-tile-wide,
            // 0.1-tall UV strip for the plank's long face. Their positions are replaced in the
            // next section.
            vpc[24] = vpc[20];
            vpc[25] = vpc[21];
            vpc[26] = vpc[22];
            vpc[27] = vpc[23];
            vpc[24].Color = col3;
            vpc[24].TextureCoordinate.X = topX * dTX + dTX;
            vpc[24].TextureCoordinate.Y = topY * dTY;
            vpc[25].Color = col3;
            vpc[25].TextureCoordinate.X = topX * dTX + dTX;
            vpc[25].TextureCoordinate.Y = topY * dTY + dTY * mainSize;
            vpc[26].Color = col3;
            vpc[26].TextureCoordinate.X = topX * dTX;
            vpc[26].TextureCoordinate.Y = topY * dTY;
            vpc[27].Color = col3;
            vpc[27].TextureCoordinate.X = topX * dTX;
            vpc[27].TextureCoordinate.Y = topY * dTY + dTY * mainSize;
            #endregion

            #region left & right
            // planksGap (0.8 × backVector) sets the plank length between the posts.
            // planksHeightStep is one plank thickness along the slant, and baseStep lifts the
            // strip by 0.4 × the perspective amount. Worked with iconWidth w, vertex 24 ends at X
            // = (0.5 − 0.2 − 0.1) × w = 0.2w, and its Y reduces to
            // iconHeightMinusPerspectiveAmount.
            Vector3 planksGap = backVector * 0.8f;
            Vector3 planksHeightStep = new Vector3(iconWidth * mainSize, -iconHeightPerspectiveAmount * mainSize, 0f);
            Vector3 baseStep = new Vector3(0f, 4f * mainSize * iconHeightPerspectiveAmount, 0f);

            vpc[24].Position = new Vector3(iconWidth * 0.50f, iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount * 0.5f, 0f) - halfIconStepUp - planksHeightStep - baseStep;
            vpc[25].Position = vpc[24].Position + planksHeightStep;
            vpc[26].Position = vpc[24].Position - planksGap;
            vpc[27].Position = vpc[25].Position - planksGap;
            // Vertices 28–31 reuse the plank's UVs with col2 for its second face. They hang from
            // vertex 25's position down by baseStep and stretch back by planksGap.
            vpc[28] = vpc[24];
            vpc[29] = vpc[25];
            vpc[30] = vpc[26];
            vpc[31] = vpc[27];
            vpc[28].Color = col2;
            vpc[29].Color = col2;
            vpc[30].Color = col2;
            vpc[31].Color = col2;
            vpc[28].Position = vpc[25].Position;
            vpc[29].Position = vpc[28].Position - baseStep;
            vpc[30].Position = vpc[28].Position - planksGap;
            vpc[31].Position = vpc[29].Position - planksGap;
            vpc[32] = vpc[24];
            vpc[33] = vpc[25];
            vpc[34] = vpc[26];
            vpc[35] = vpc[27];
            // The second plank is the first plank moved down by 1.2 × the perspective amount,
            // copying vertices 24–31 into 32–39.
            Vector3 plank2Step = new Vector3(0f, 12f * -iconHeightPerspectiveAmount * mainSize, 0f);
            vpc[32].Position = vpc[24].Position + plank2Step;
            vpc[33].Position = vpc[25].Position + plank2Step;
            vpc[34].Position = vpc[26].Position + plank2Step;
            vpc[35].Position = vpc[27].Position + plank2Step;
            vpc[36] = vpc[28];
            vpc[37] = vpc[29];
            vpc[38] = vpc[30];
            vpc[39] = vpc[31];
            vpc[36].Position = vpc[28].Position + plank2Step;
            vpc[37].Position = vpc[29].Position + plank2Step;
            vpc[38].Position = vpc[30].Position + plank2Step;
            vpc[39].Position = vpc[31].Position + plank2Step;
            #endregion
        }

        /// <summary>
        /// Draws ten two-triangle strips of four vertices, each starting at the given offset. The
        /// far post and both planks are submitted first, and the near post (offsets 0, 4, 8) is
        /// drawn last. vpc must already have been filled by CreateItem.
        /// </summary>
        internal override void DrawMaterialButton(GraphicsDevice g, 
            VertexPositionColorTexture[] vpc)
        {
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 12, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 16, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 20, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 24, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 28, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 32, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 36, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 0, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 4, 2);
            g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 8, 2);
        }

        /// <summary>
        /// Debug drawing of the collision triangles, with each triangle moved by offset: the post
        /// in yellow, then the four plank quads, with Right also in yellow. All four plank quads
        /// are drawn regardless of which sides the block actually connects to. Init must have run
        /// first.
        /// </summary>
        public void DrawCollTriangles(Vector3 offset)
        {
            int faceIndex = (int)Faces.Top;

            List<Triangle> trias = mOrientTriangles[faceIndex];
            foreach (Triangle tri in trias)
            {
                DrawTriangle(tri, offset, Color.Yellow);
            }

            trias = mOrientTriangles[(int)Faces.Left];
            foreach (Triangle tri in trias)
            {
                DrawTriangle(tri, offset, Color.Red);
            }

            trias = mOrientTriangles[(int)Faces.Front];
            foreach (Triangle tri in trias)
            {
                DrawTriangle(tri, offset, Color.LightGreen);
            }

            trias = mOrientTriangles[(int)Faces.Back];
            foreach (Triangle tri in trias)
            {
                DrawTriangle(tri, offset, Color.Blue);
            }

            trias = mOrientTriangles[(int)Faces.Right];
            foreach (Triangle tri in trias)
            {
                DrawTriangle(tri, offset, Color.Yellow);
            }
        }

    }
}
