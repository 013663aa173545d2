/*
 * Defines a block made of two stacked cells, each drawn as a thin slab pressed against one side
 * face of its cell. SetToChunk writes both cells with the type in the low 10 bits, orientation in
 * bits 10-11, a mirror flag in bit 12, an upper-cell flag in bit 14 and a neighbour flag in bit
 * 15. When something is added against an existing panel, PreAdd flips the mirror flag on both
 * cells instead of adding a block. CreateCubeGeometry, LightCubeGeometry and Pick decode those
 * bits through the same mirror table, so the drawn, lit and picked shapes agree. The first two
 * walk the same 24 vertices in the same face order, and Init must run before Pick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Init must run before Pick or DrawCollTriangles, because the constructor leaves
    /// mOrientTriangles null and only Init fills it.
    /// </summary>
    public class Door : BlockBase
    {
        /// <summary>
        /// Twelve triangles, two per face, of the slab in a local frame centred on the origin. Init
        /// fills it and afterwards only reads it to derive the rotated copies.
        /// </summary>
        List<Triangle> mBoxTriangles;
        /// <summary>
        /// Indexed by orientation code. Entries 0 to 3 are distinct lists, while 4 to 7 reuse 2, 0,
        /// 3 and 1. That is the same mapping the mirror remap with bit 15 clear gives for
        /// orientations 0 to 3.
        /// </summary>
        List<Triangle>[] mOrientTriangles;
        /// <summary>
        /// Sun samples of the 3x3x3 neighbourhood, named by position in the panel's own rotated
        /// frame: 0, 1 or 2 per axis, with 1 being the cell itself. LightCubeGeometry refills all
        /// 27 from LA_Sun_float for the current orientation before reading any of them.
        /// </summary>
        float fsunX0Y1Z0;
        float fsunX0Y2Z0;
        float fsunX0Y0Z0;
        float fsunX0Y1Z1;
        float fsunX0Y2Z1;
        float fsunX0Y0Z1;
        float fsunX0Y1Z2;
        float fsunX0Y2Z2;
        float fsunX0Y0Z2;
        float fsunX1Y1Z0;
        float fsunX1Y2Z0;
        float fsunX1Y0Z0;
        float fsunX1Y1Z1;
        float fsunX1Y2Z1;
        float fsunX1Y0Z1;
        float fsunX1Y1Z2;
        float fsunX1Y2Z2;
        float fsunX1Y0Z2;
        float fsunX2Y1Z0;
        float fsunX2Y2Z0;
        float fsunX2Y0Z0;
        float fsunX2Y1Z1;
        float fsunX2Y2Z1;
        float fsunX2Y0Z1;
        float fsunX2Y1Z2;
        float fsunX2Y2Z2;
        float fsunX2Y0Z2;
        /// <summary>
        /// Point-light samples of the six face neighbours in the same rotated frame, refilled
        /// together with the sun fields.
        /// </summary>
        float flightX0Y1Z1;
        float flightX2Y1Z1;
        float flightX1Y0Z1;
        float flightX1Y2Z1;
        float flightX1Y1Z2;
        float flightX1Y1Z0;
        /// <summary>
        /// Replaced in Init by the unit cell from 0 to 1. Init uses it only to derive the centre
        /// that moves the triangle sets into that cell.
        /// </summary>
        BoundingBox collisionBB = new BoundingBox();
        /// <summary>
        /// Depth of the slab along local Z. Init and CreateCubeGeometry both read it, so the picked
        /// shape and the drawn shape keep the same thickness.
        /// </summary>
        float doorThickness = 0.1f;

        /// <summary>
        /// Does no setup; the triangle sets come from Init.
        /// </summary>
        public Door()
        {
        }

        /// <summary>
        /// Builds the collision shapes once: a slab one unit wide and tall and doorThickness deep
        /// against the +Z face, then four copies turned about Y and moved into the unit cell.
        /// </summary>
        public override void Init()
        {
            mBoxTriangles = new List<Triangle>();
            mOrientTriangles = new List<Triangle>[8];
            mOrientTriangles[0] = new List<Triangle>();
            mOrientTriangles[1] = new List<Triangle>();
            mOrientTriangles[2] = new List<Triangle>();
            mOrientTriangles[3] = new List<Triangle>();
            mOrientTriangles[4] = mOrientTriangles[2];
            mOrientTriangles[5] = mOrientTriangles[0];
            mOrientTriangles[6] = mOrientTriangles[3];
            mOrientTriangles[7] = mOrientTriangles[1];

            Vector3 p1 = Vector3.Zero;
            Vector3 p2 = Vector3.Zero;
            Vector3 p3 = Vector3.Zero;
            Vector3 p4 = Vector3.Zero;
            Vector3 p5 = Vector3.Zero;
            Vector3 p6 = Vector3.Zero;
            Vector3 p7 = Vector3.Zero;
            Vector3 p8 = Vector3.Zero;

            collisionBB = new BoundingBox(Vector3.Zero, Vector3.One);

            float h = 0.5f;
            // Centre of the unit box, (0.5, 0.5, 0.5), used as the translation for every
            // orientation.
            Vector3 middle = collisionBB.Max * 0.5f + collisionBB.Min * 0.5f;

            // Scales the Y coordinates, so with 1 the slab spans -0.5 to 0.5 vertically, a full
            // cell.
            float height = 1f;

            // p1 to p4 are the corners of the face at local z = 0.5, the cell boundary: top-left,
            // top-right, bottom-left, bottom-right.
            p1.X = -h;
            p1.Y = h * height;
            p1.Z = h;
            p2.X = h;
            p2.Y = h * height;
            p2.Z = h;
            p3.X = -h;
            p3.Y = -h * height;
            p3.Z = h;
            p4.X = h;
            p4.Y = -h * height;
            p4.Z = h;

            // p5 to p8 repeat those corners pushed in by doorThickness, giving the opposite face
            // at z = 0.4.
            p5.X = -h;
            p5.Y = h * height;
            p5.Z = h - doorThickness;
            p6.X = h;
            p6.Y = h * height;
            p6.Z = h - doorThickness;
            p7.X = -h;
            p7.Y = -h * height;
            p7.Z = h - doorThickness;
            p8.X = h;
            p8.Y = -h * height;
            p8.Z = h - doorThickness;

            // Two triangles per face in the order top, front, left, right, back, bottom, twelve in
            // all.
            mBoxTriangles.Add(new Triangle(p5, p6, p1));
            mBoxTriangles.Add(new Triangle(p6, p2, p1));

            mBoxTriangles.Add(new Triangle(p1, p2, p3));
            mBoxTriangles.Add(new Triangle(p2, p4, p3));

            mBoxTriangles.Add(new Triangle(p5, p1, p8));
            mBoxTriangles.Add(new Triangle(p1, p3, p8));

            mBoxTriangles.Add(new Triangle(p2, p6, p4));
            mBoxTriangles.Add(new Triangle(p6, p8, p4));

            mBoxTriangles.Add(new Triangle(p6, p5, p8));
            mBoxTriangles.Add(new Triangle(p5, p7, p8));

            mBoxTriangles.Add(new Triangle(p3, p4, p7));
            mBoxTriangles.Add(new Triangle(p4, p8, p7));


            // Y is already 0.5 here; this pins the vertical centre regardless of collisionBB.
            middle.Y = 0.5f;

            // Orientation 0 gets no rotation, only the move from the origin-centred slab into the
            // 0..1 cell, so the slab sits at z from 0.9 to 1.0.
            Matrix M1 = Matrix.CreateTranslation(middle);
            GetTranslatedCopy(mBoxTriangles, M1, mOrientTriangles[0]);

            // Multiply(M2, M1) applies the rotation first and the translation second under XNA's
            // row-vector convention, so each copy turns about the cell centre rather than a
            // corner. Orientation 1 is +90 degrees about Y.
            Matrix M2 = Matrix.CreateRotationY(MathHelper.PiOver2);
            Matrix M3 = Matrix.Multiply(M2, M1);
            GetTranslatedCopy(mBoxTriangles, M3, mOrientTriangles[1]);

            // Orientation 2 is -90 degrees, which puts the slab on the face opposite orientation
            // 1.
            M2 = Matrix.CreateRotationY(-MathHelper.PiOver2);
            M3 = Matrix.Multiply(M2, M1);
            GetTranslatedCopy(mBoxTriangles, M3, mOrientTriangles[2]);

            // Orientation 3 is 180 degrees, moving the slab to z from 0.0 to 0.1.
            M2 = Matrix.CreateRotationY(MathHelper.Pi);
            M3 = Matrix.Multiply(M2, M1);
            GetTranslatedCopy(mBoxTriangles, M3, mOrientTriangles[3]);
        }

        /// <summary>
        /// Accepts a placement only when the base rules pass, the cell above the add position does
        /// not report walkable, the cell below does, and the add cell's terrain type is not 9.
        /// </summary>
        public override bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
        {
            if (!base.IsValidPlacement(addCubePosInt, type, hitCubePosInt))
                return false;

            Terrain t = Game1.Instance.Terrain;


            // Checked at Y + 1 because SetToChunk also fills that cell with the upper part; a true
            // result here rejects.
            if (t.IsWalkable((int)addCubePosInt.X, (int)(addCubePosInt.Y + 1), (int)addCubePosInt.Z))
                return false;

            // The cell under the lower part must report walkable, otherwise placement fails.
            if (!t.IsWalkable((int)addCubePosInt.X, (int)(addCubePosInt.Y - 1), (int)addCubePosInt.Z))
                return false;

            // Reads the add position itself: a type of 9 there is refused, and any other value
            // passes.
            int neighbourType = t.GetTerrainType((int)addCubePosInt.X, (int)addCubePosInt.Y, (int)addCubePosInt.Z);

            if (neighbourType == 9)
                return false;

            return true;
        }

        /// <summary>
        /// Runs when the player adds against an existing cell. Instead of adding, it flips the
        /// mirror bit on both cells of the panel found at hitCubePosInt and rebuilds the chunk. It
        /// refuses when the hit cell is the player's feet cell under certain conditions, or the
        /// player's head cell.
        /// </summary>
        internal override bool PreAdd(Vector3 addCubePosInt, int matType, Vector3 hitCubePosInt)
        {
            // Integer cell position of the player, compared exactly with the hit cell through a
            // squared length of zero.
            Vector3 playerPos = Game1.Instance.Player.GetPositionInt();
            Terrain t = Game1.Instance.Terrain;

            // When the player stands in the hit cell, fly mode refuses outright. Otherwise the
            // flip is refused if either of the two cells above the player is non-zero.
            if ((playerPos - hitCubePosInt).LengthSquared() == 0)
            {
                if (Game1.Instance.FlyMode)
                    return false;

                if (t.GetTerrainType((int)playerPos.X, (int)(playerPos.Y + 1), (int)playerPos.Z) > 0 ||
                    t.GetTerrainType((int)playerPos.X, (int)(playerPos.Y + 2), (int)playerPos.Z) > 0)
                    return false;

            }
            // Moves the comparison to the cell one above the feet, so a flip of that cell is
            // refused as well.
            playerPos.Y += 1;


            if ((playerPos - hitCubePosInt).LengthSquared() == 0)
                return false;

            int xChunk = (int)hitCubePosInt.X;
            int zChunk = (int)hitCubePosInt.Z;

            // Integer division truncates toward zero, so negative coordinates need one step down
            // to floor. With a chunk size of 16, x = -1 gives 0 with remainder -1, which is
            // corrected to chunk -1 with origin -16 and local x 15. x = -16 gives -1 with
            // remainder 0 and is left alone.
            int chunkPosX = xChunk / Terrain.ChunkSize;
            int chunkPosZ = zChunk / Terrain.ChunkSize;

            if (xChunk < 0 && xChunk % Terrain.ChunkSize != 0)
                chunkPosX--;

            if (zChunk < 0 && zChunk % Terrain.ChunkSize != 0)
                chunkPosZ--;


            // Chunk origin in world units. Y stays 0 because only X and Z are split into chunks
            // here, so local Y equals world Y.
            Vector3 chunkPos = new Vector3(chunkPosX * Terrain.ChunkSize, 0, chunkPosZ * Terrain.ChunkSize);

            Vector3 hitCubePosIntChunk = hitCubePosInt - chunkPos;

            int existingBlockInfo = t.GetCubeAt(hitCubePosInt);

            // Unpacks the cell: low 10 bits are the type, bits 10-11 orientation and bit 12
            // mirror. From bit 14 up, bit 14 becomes existingHalfHeight and the bits above it
            // become existingIsTop.
            int existingOrient = (existingBlockInfo >> 10) & 3;
            bool existingMirror = ((existingBlockInfo >> 10) & 4) == 4;
            int existingHalfHeight = existingBlockInfo >> 14;
            int existingIsTop = existingHalfHeight >> 1;
            existingHalfHeight = existingHalfHeight & 1;

            // Only X and Z choose the chunk, so the Y step below cannot move the writes into
            // another chunk.
            Chunk c = t.GetChunkByPosition(hitCubePosInt);

            // Flips the mirror flag and keeps bit 15. A mirrored panel gets orientation + (isTop
            // << 5) with no 4, and an unmirrored one gets the extra 4 that lands on bit 12. For
            // example, orientation 2, unmirrored, isTop 0 gives (2 + 4) << 10, setting bits 11 and
            // 12.
            int tickAdd = existingMirror ? existingIsTop << 5 : 4 + (existingIsTop << 5);

            if (existingHalfHeight == 1) // We hit the top part of the cube
            {
                // Moves to the lower cell so the lower and upper writes cover the pair, whichever
                // cell was hit.
                hitCubePosIntChunk.Y -= 1;
            }

            // This is the chunk index in which we know there is a block, we fill the space above it with the same height type and also mirror if it was mirrored
            int posInChunkIndexBelow = 0;
            // Lower cell: type bits from the existing value, the same orientation, bit 14 clear
            // (adds 0) and the flipped mirror bit. The indices carry +1 on every axis, the same
            // offset SetToChunk uses.
            c.mChunkCubeArray[Chunk.get1DIndex((int)hitCubePosIntChunk.X + 1, (int)hitCubePosIntChunk.Y + 1, (int)hitCubePosIntChunk.Z + 1)] = (existingBlockInfo & 1023) + ((existingOrient + posInChunkIndexBelow + tickAdd) << 10);

            int posInChunkIndexAbove = 16;
            // Upper cell: as above plus 16, which lands on bit 14 after the shift and marks this
            // cell as the upper part. Y + 2 is one above the lower cell's Y + 1.
            c.mChunkCubeArray[Chunk.get1DIndex((int)hitCubePosIntChunk.X + 1, (int)hitCubePosIntChunk.Y + 2, (int)hitCubePosIntChunk.Z + 1)] = (existingBlockInfo & 1023) + ((existingOrient + posInChunkIndexAbove + tickAdd) << 10);

            // Called once, after both cells have changed.
            c.Rebuild(true);

            Game1.Instance.DoorSound.Play();
            return false; // dont let the calling method do any adding
        }

        /// <summary>
        /// After a cell is deleted, clears the cells directly above and below when their type bits
        /// are 64 or 71. Both neighbours are checked, so the cell on either side is handled.
        /// </summary>
        internal override void PostDelete(Vector3 delCubePosInt)
        {
            int xChunk = (int)delCubePosInt.X;
            int yChunk = (int)delCubePosInt.Y;
            int zChunk = (int)delCubePosInt.Z;

            Terrain t = Game1.Instance.Terrain;
            Ray nullRay = new Ray();
            // The mask keeps only the low 10 type bits, so orientation, mirror and half flags do
            // not affect the match.
            int cubeAbove = t.GetCubeAt(xChunk, yChunk + 1, zChunk);
            int typeAbove = cubeAbove & 1023;

            if (typeAbove == 64 || typeAbove == 71) // if it is our part
            {
                t.SetTerrainType(delCubePosInt + Vector3.Up, 0, Vector3.Zero, nullRay);
            }

            // Same test one cell below.
            int cubeBelow = t.GetCubeAt(xChunk, yChunk - 1, zChunk);
            int typeBelow = cubeBelow & 1023;

            if (typeBelow == 64 || typeBelow == 71) // if it is our part
            {
                t.SetTerrainType(delCubePosInt + Vector3.Down, 0, Vector3.Zero, nullRay);
            }
        }


        /// <summary>
        /// Emits one thin slab as six quads (24 vertices, 36 indices) into the translucent lists.
        /// The slab is turned to the effective orientation and placed in the cell whose floor is at
        /// y - 1 and top at y.
        /// </summary>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            Vector3 col = Vector3.One;
            Color vColor = new Color(col);

            Vector3 vo1 = Vector3.Zero;
            Vector3 vo2 = Vector3.Zero;
            Vector3 vo3 = Vector3.Zero;
            Vector3 vo4 = Vector3.Zero;
            Vector3 p1 = Vector3.Zero;
            Vector3 p2 = Vector3.Zero;
            Vector3 p3 = Vector3.Zero;
            Vector3 p4 = Vector3.Zero;

            // Spans y - 1 to y; its centre supplies the cell's X and Z centre, and Y is set
            // separately below.
            BoundingBox meshCubeBB = new BoundingBox(new Vector3(xChunk, y - 1, zChunk), new Vector3(xChunk + 1, y, zChunk + 1));


            float h = 0.5f;
            // Pulls both faces 0.001 in from the cell boundary: the front face sits at z = 0.499
            // and the back face at z = 0.399 before rotation.
            float distFromOtherSide = 0.001f;
            Vector3 middle = (meshCubeBB.Max + meshCubeBB.Min) * 0.5f;


            p1.X = -h;
            p1.Y = h;
            p1.Z = h - distFromOtherSide;
            p2.X = h;
            p2.Y = h;
            p2.Z = h - distFromOtherSide;
            p3.X = -h;
            p3.Y = -h;
            p3.Z = h - distFromOtherSide;
            p4.X = h;
            p4.Y = -h;
            p4.Z = h - distFromOtherSide;

            vo1.X = -h;
            vo1.Y = h;
            vo1.Z = h - doorThickness - distFromOtherSide;
            vo2.X = h;
            vo2.Y = h;
            vo2.Z = h - doorThickness - distFromOtherSide;
            vo3.X = -h;
            vo3.Y = -h;
            vo3.Z = h - doorThickness - distFromOtherSide;
            vo4.X = h;
            vo4.Y = -h;
            vo4.Z = h - doorThickness - distFromOtherSide;

            Matrix yRotation = Matrix.Identity;
            Matrix rotation = Matrix.Identity;

            // Same bit decode as PreAdd: orientation in bits 10-11, mirror in bit 12 and half
            // flags from bit 14 up.
            int isRotated = (type >> 10) & 3;
            bool isMirror = ((type >> 10) & 4) == 4;
            int halfSize = (type >> 14);
            int isTop = halfSize >> 1;
            // Mirrored panels draw with a remapped orientation, and bit 15 selects which table
            // applies. This table must stay identical to the ones in LightCubeGeometry and Pick.
            // For example, with bit 15 clear and the mirror set, orientation 1 draws as 0.
            if (isMirror)
            {
                if (isTop == 1)
                {
                    if (isRotated == 2)
                        isRotated = 0;
                    else if (isRotated == 0)
                        isRotated = 1;
                    else if (isRotated == 3)
                        isRotated = 2;

                    else if (isRotated == 1)
                        isRotated = 3;
                }
                else
                {
                    if (isRotated == 0)
                        isRotated = 2;
                    else if (isRotated == 1)
                        isRotated = 0;
                    else if (isRotated == 2)
                        isRotated = 3;

                    else if (isRotated == 3)
                        isRotated = 1;
                }
            }

            // Facing 0 keeps the identity matrix.
            if (isRotated == 1)
            {
                // Same rotations as Init: +90, -90 and 180 degrees for codes 1, 2 and 3.
                yRotation = Matrix.CreateRotationY(MathHelper.PiOver2);
            }
            if (isRotated == 2)
            {
                yRotation = Matrix.CreateRotationY(-MathHelper.PiOver2);
            }
            if (isRotated == 3)
            {
                yRotation = Matrix.CreateRotationY(MathHelper.Pi);
            }

            // Identity times yRotation, so rotation ends up equal to yRotation.
            Matrix.Multiply(ref rotation, ref yRotation, out rotation);

            // Vertical centre of the cell spanning y - 1 to y.
            middle.Y = y - 0.5f;
            Matrix middleTranslation = Matrix.CreateTranslation(middle);

            // Rotates about the origin first, then moves to the cell centre, as in Init.
            Matrix newPosition = Matrix.Multiply(rotation, middleTranslation);

            Vector3.Transform(ref p1, ref newPosition, out p1);
            Vector3.Transform(ref p2, ref newPosition, out p2);
            Vector3.Transform(ref p3, ref newPosition, out p3);
            Vector3.Transform(ref p4, ref newPosition, out p4);

            Vector3.Transform(ref vo1, ref newPosition, out vo1);
            Vector3.Transform(ref vo2, ref newPosition, out vo2);
            Vector3.Transform(ref vo3, ref newPosition, out vo3);
            Vector3.Transform(ref vo4, ref newPosition, out vo4);

            float leftX = 0f;
            float leftY = 0f;
            float rightX = 0f;
            float rightY = 0f;
            float frontX = 0f;
            float frontY = 0f;
            float backX = 0f;
            float backY = 0f;
            float topX = 0f;
            float topY = 0f;
            float bottomX = 0f;
            float bottomY = 0f;
            // Fills atlas tile coordinates for each face from the block type in the low 10 bits.
            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(type & 1023, out leftX, out leftY, out rightX, out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY, out bottomX, out bottomY);
            // Each tile is 1/16 of the atlas, so tile column 3 starts at 0.1875.
            float dU = 0.0625f;
            float dV = 0.0625f;

            // With bit 14 set (the upper cell), the front tile moves one row up, so the two cells
            // show neighbouring atlas rows.
            if ((halfSize & 1) == 1)
                frontY--;
	
            // Front texture rectangle: V1 to V2 across and U1 to U2 down. These feed the front and
            // back quads.
            float V1 = frontX * dU;
            float U1 = frontY * dV;

            float V2 = V1 + dU;
            float U2 = U1 + dV;


            // Side rectangle from the left tile, used for both narrow side faces.
            float V3 = leftX * dU;
            float U3 = leftY * dV;

            float V4 = V3 + dU;
            float U4 = U3 + dV;

            // Top rectangle. TT scales topY by dU, which equals dV here.
            float TL = topX * dU;
            float TT = topY * dU;

            float TR = TL + dU;
            float TU = TT + dV;

            float bo1 = bottomX * dU;
            float bo2 = bottomY * dV;

            float bo3 = bo1 + dU;
            float bo4 = bo2 + dV;

            // Bit 15 swaps the front rectangle's horizontal ends, and a set mirror bit swaps them
            // again. With both set, the texture keeps its unswapped direction.
            if (isTop == 1)
            {
                float tempV1U1 = V1;
                V1 = V2;
                V2 = tempV1U1;
            }

            if (isMirror)
            {
                float tempV3U3 = V1;
                V1 = V2;
                V2 = tempV3U3;
            }

            // Turns the neighbour face values to match the effective orientation.
            BlockBase.SwapTypeOrientation(isRotated, ref left, ref right, ref bottom, ref top, ref front, ref back);

            // Index of the first new vertex. Each quad adds four vertices and six indices: the
            // four in order, then start-2 and start-3, giving triangles (0,1,2) and (3,2,1). With
            // 100 vertices already in the list, the first quad's indices are 100, 101, 102, 103,
            // 102, 101.
            short startingIndex = (short)vertTransListToAdd.Count;
            // Top face, joining the back top edge vo1-vo2 to the front top edge p1-p2.
            vertTransListToAdd.Add(new VertexPositionColorTexture(vo1, vColor, new Vector2(TL, TT)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo2, vColor, new Vector2(TR, TT)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p1, vColor, new Vector2(TL, TU)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p2, vColor, new Vector2(TR, TU)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 2);
            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 3);

            //----
            vertTransListToAdd.Add(new VertexPositionColorTexture(p1, vColor, new Vector2(V1, U1)));
            // Front face p1 to p4 with the front tile, horizontally flipped by the swaps above
            // when they apply.
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p2, vColor, new Vector2(V2, U1)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p3, vColor, new Vector2(V1, U2)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p4, vColor, new Vector2(V2, U2)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 2);
            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 3);

            //----
            vertTransListToAdd.Add(new VertexPositionColorTexture(vo1, vColor, new Vector2(V3, U3)));
            // Left side face between the back and front left edges, using the side tile.
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p1, vColor, new Vector2(V4, U3)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo3, vColor, new Vector2(V3, U4)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p3, vColor, new Vector2(V4, U4)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 2);
            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 3);

            //---
            vertTransListToAdd.Add(new VertexPositionColorTexture(p2, vColor, new Vector2(V3, U3)));
            // Right side face between the front and back right edges, using the same side tile.
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo2, vColor, new Vector2(V4, U3)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p4, vColor, new Vector2(V3, U4)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo4, vColor, new Vector2(V4, U4)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 2);
            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 3);

            //----
            vertTransListToAdd.Add(new VertexPositionColorTexture(vo2, vColor, new Vector2(V2, U1)));
            // Back face. Each corner gets the same U as the front corner ahead of it, and the
            // reversed corner order makes its triangles face the other way.
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo1, vColor, new Vector2(V1, U1)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo4, vColor, new Vector2(V2, U2)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo3, vColor, new Vector2(V1, U2)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 2);
            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 3);
            //---
            vertTransListToAdd.Add(new VertexPositionColorTexture(p3, vColor, new Vector2(bo1, bo2)));
            // Bottom face joining the front and back bottom edges with the bottom tile. It is the
            // last of the six quads, whose order LightCubeGeometry follows.
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(p4, vColor, new Vector2(bo3, bo2)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo3, vColor, new Vector2(bo1, bo4)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            vertTransListToAdd.Add(new VertexPositionColorTexture(vo4, vColor, new Vector2(bo3, bo4)));
            indexTransArrayToAdd[currTransIndex++] = startingIndex;
            startingIndex++;

            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 2);
            indexTransArrayToAdd[currTransIndex++] = (short)(startingIndex - 3);
        }


        /// <summary>
        /// Colours the 24 vertices CreateCubeGeometry emitted, in the same face order, writing into
        /// vertTransArrayToLight from lightTransVertIndex. The samples are first copied into the
        /// fsun and flight fields rotated into the panel's frame, so the face code reads fixed
        /// names for any orientation.
        /// </summary>
        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
        {
            // dark is the floor brightness kept even with no sun, and each face's sun term is
            // sample * darkFactor + dark. With darkFactor 0.8, a sample of 0.5 gives 0.4 + 0.2 =
            // 0.6, and a sample of 0 still gives 0.2.
            float dark = 1 - darkFactor;
            float sunFactor = 1;

            sunFactor = sunFactor * darkFactor + dark;

            // Decoded and mirror-remapped exactly as in CreateCubeGeometry, so the lighting
            // follows the drawn orientation.
            int isRotated = (type >> 10) & 3;
            bool isMirror = ((type >> 10) & 4) == 4;
            int halfSize = (type >> 14);
            int isTop = halfSize >> 1;
            if (isMirror)
            {
                if (isTop == 1)
                {
                    if (isRotated == 2)
                        isRotated = 0;
                    else if (isRotated == 0)
                        isRotated = 1;
                    else if (isRotated == 3)
                        isRotated = 2;

                    else if (isRotated == 1)
                        isRotated = 3;
                }
                else
                {
                    if (isRotated == 0)
                        isRotated = 2;
                    else if (isRotated == 1)
                        isRotated = 0;
                    else if (isRotated == 2)
                        isRotated = 3;

                    else if (isRotated == 3)
                        isRotated = 1;
                }
            }

            // Orientation 1 is a quarter turn: local X0 reads world Z2 and local Z0 reads world
            // X0, applied to all 27 sun cells and the six light faces. Y is never remapped,
            // because every rotation is about Y.
            if (isRotated == 1)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz +  X0Y1Z2];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz  +  X0Y2Z2];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz  +  X0Y0Z2];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z2];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z2];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z2];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz  +  X2Y1Z2];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz  +  X2Y2Z2];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz  +  X2Y0Z2];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz  +  X0Y1Z1];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz  +  X0Y2Z1];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz  +  X0Y0Z1];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz  +  X2Y1Z1];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz  +  X2Y2Z1];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz  +  X2Y0Z1];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz  +  X0Y1Z0];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz  +  X0Y2Z0];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz  +  X0Y0Z0];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z0];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z0];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z0];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz  +  X2Y1Z0];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz  +  X2Y2Z0];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz  +  X2Y0Z0];
                flightX0Y1Z1 = LA_Lights_float[lightxyz  +  X1Y1Z2];
                flightX2Y1Z1 = LA_Lights_float[lightxyz  +  X1Y1Z0];
                flightX1Y0Z1 = LA_Lights_float[lightxyz  +  X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz  +  X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz  +  X2Y1Z1];
                flightX1Y1Z0 = LA_Lights_float[lightxyz  +  X0Y1Z1];
            }
            // Orientation 2 is the opposite quarter turn: local X0 reads world Z0 and local Z0
            // reads world X2.
            if (isRotated == 2)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz  +  X2Y1Z0];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz  +  X2Y2Z0];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz  +  X2Y0Z0];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z0];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z0];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z0];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz  +  X0Y1Z0];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz  +  X0Y2Z0];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz  +  X0Y0Z0];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz  +  X2Y1Z1];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz  +  X2Y2Z1];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz  +  X2Y0Z1];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz  +  X0Y1Z1];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz  +  X0Y2Z1];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz  +  X0Y0Z1];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz  +  X2Y1Z2];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz  +  X2Y2Z2];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz  +  X2Y0Z2];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z2];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z2];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z2];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz  +  X0Y1Z2];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz  +  X0Y2Z2];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz  +  X0Y0Z2];
                flightX0Y1Z1 = LA_Lights_float[lightxyz  +  X1Y1Z0];
                flightX2Y1Z1 = LA_Lights_float[lightxyz  +  X1Y1Z2];
                flightX1Y0Z1 = LA_Lights_float[lightxyz  +  X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz  +  X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz  +  X0Y1Z1];
                flightX1Y1Z0 = LA_Lights_float[lightxyz  +  X2Y1Z1];
            }
            // Orientation 0 copies every sample straight across.
            if (isRotated == 0)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz  +  X0Y1Z0];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz  +  X0Y2Z0];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz  +  X0Y0Z0];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz  +  X0Y1Z1];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz  +  X0Y2Z1];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz  +  X0Y0Z1];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz  +  X0Y1Z2];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz  +  X0Y2Z2];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz  +  X0Y0Z2];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz  +  X1Y1Z0];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz  +  X1Y2Z0];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz  +  X1Y0Z0];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz  +  X1Y1Z2];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz  +  X1Y2Z2];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz  +  X1Y0Z2];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz  +  X2Y1Z0];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz  +  X2Y2Z0];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz  +  X2Y0Z0];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz  +  X2Y1Z1];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz  +  X2Y2Z1];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz  +  X2Y0Z1];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz  +  X2Y1Z2];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz  +  X2Y2Z2];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz  +  X2Y0Z2];
                flightX0Y1Z1 = LA_Lights_float[lightxyz  +  X0Y1Z1];
                flightX2Y1Z1 = LA_Lights_float[lightxyz  +  X2Y1Z1];
                flightX1Y0Z1 = LA_Lights_float[lightxyz  +  X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz  +  X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz  +  X1Y1Z2];
                flightX1Y1Z0 = LA_Lights_float[lightxyz  +  X1Y1Z0];
            }
            // Orientation 3 flips both horizontal axes: local X0 reads world X2 and local Z0 reads
            // world Z2. The assignments appear in a different order, but each local cell still
            // gets its flipped partner.
            if (isRotated == 3)
            {
                fsunX0Y1Z0 = LA_Sun_float[lightxyz  +  X2Y1Z2];
                fsunX2Y2Z0 = LA_Sun_float[lightxyz  +  X0Y2Z2];
                fsunX2Y0Z0 = LA_Sun_float[lightxyz  +  X0Y0Z2];
                fsunX0Y1Z1 = LA_Sun_float[lightxyz  +  X2Y1Z1];
                fsunX2Y2Z1 = LA_Sun_float[lightxyz  +  X0Y2Z1];
                fsunX2Y0Z1 = LA_Sun_float[lightxyz  +  X0Y0Z1];
                fsunX0Y1Z2 = LA_Sun_float[lightxyz  +  X2Y1Z0];
                fsunX2Y2Z2 = LA_Sun_float[lightxyz  +  X0Y2Z0];
                fsunX2Y0Z2 = LA_Sun_float[lightxyz  +  X0Y0Z0];
                fsunX1Y1Z0 = LA_Sun_float[lightxyz  +  X1Y1Z2];
                fsunX1Y2Z0 = LA_Sun_float[lightxyz  +  X1Y2Z2];
                fsunX1Y0Z0 = LA_Sun_float[lightxyz  +  X1Y0Z2];
                fsunX1Y1Z1 = LA_Sun_float[lightxyz  +  X1Y1Z1];
                fsunX1Y2Z1 = LA_Sun_float[lightxyz  +  X1Y2Z1];
                fsunX1Y0Z1 = LA_Sun_float[lightxyz  +  X1Y0Z1];
                fsunX1Y1Z2 = LA_Sun_float[lightxyz  +  X1Y1Z0];
                fsunX1Y2Z2 = LA_Sun_float[lightxyz  +  X1Y2Z0];
                fsunX1Y0Z2 = LA_Sun_float[lightxyz  +  X1Y0Z0];
                fsunX2Y1Z0 = LA_Sun_float[lightxyz  +  X0Y1Z2];
                fsunX0Y2Z0 = LA_Sun_float[lightxyz  +  X2Y2Z2];
                fsunX0Y0Z0 = LA_Sun_float[lightxyz  +  X2Y0Z2];
                fsunX2Y1Z1 = LA_Sun_float[lightxyz  +  X0Y1Z1];
                fsunX0Y2Z1 = LA_Sun_float[lightxyz  +  X2Y2Z1];
                fsunX0Y0Z1 = LA_Sun_float[lightxyz  +  X2Y0Z1];
                fsunX2Y1Z2 = LA_Sun_float[lightxyz  +  X0Y1Z0];
                fsunX0Y2Z2 = LA_Sun_float[lightxyz  +  X2Y2Z0];
                fsunX0Y0Z2 = LA_Sun_float[lightxyz  +  X2Y0Z0];
                flightX0Y1Z1 = LA_Lights_float[lightxyz  +  X2Y1Z1];
                flightX2Y1Z1 = LA_Lights_float[lightxyz  +  X0Y1Z1];
                flightX1Y0Z1 = LA_Lights_float[lightxyz  +  X1Y0Z1];
                flightX1Y2Z1 = LA_Lights_float[lightxyz  +  X1Y2Z1];
                flightX1Y1Z2 = LA_Lights_float[lightxyz  +  X1Y1Z0];
                flightX1Y1Z0 = LA_Lights_float[lightxyz  +  X1Y1Z2];
            }

            BlockBase.SwapTypeOrientation(isRotated, ref left, ref right, ref bottom, ref top, ref front, ref back);

            
            // Top
            Vector3 col = baseCol * (fsunX1Y2Z1 * darkFactor + dark) * topFactor;
            Vector3 v0 = col;
            Vector3 v1 = col;
            Vector3 v2 = col;
            Vector3 v3 = Vector3.One;
            // All 24 colour writes and index increments happen while vertIndexLock is held.
            lock (vertIndexLock)
            {
                // Back
                col = baseCol * (fsunX1Y2Z1 * darkFactor + dark) * backFactor;
                // This first group uses the sample above the cell (Y2) with backFactor and colours
                // the four top-face vertices. Every group follows the same recipe: base colour
                // times sun term times face factor, plus the point-light sample added equally to
                // R, G and B.
                v0 = col;
                v1 = col;
                v2 = col;
                // Light is added after shading. For example, base 1, sun term 0.6 and factor 0.8
                // give 0.48; a light sample of 0.7 makes 1.18, which is clamped to 1 and stored as
                // 255.
                v3 = Vector3.One * flightX1Y2Z1;

                col += v3;
                v0 += v3;
                v1 += v3;
                v2 += v3;
                // Only the upper end is clamped. The four copies are identical, so all four
                // vertices of a face get one colour.
                if (col.X > 1)
                    col.X = 1;
                if (col.Y > 1)
                    col.Y = 1;
                if (col.Z > 1)
                    col.Z = 1;
                if (v0.X > 1)
                    v0.X = 1;
                if (v0.Y > 1)
                    v0.Y = 1;
                if (v0.Z > 1)
                    v0.Z = 1;
                if (v1.X > 1)
                    v1.X = 1;
                if (v1.Y > 1)
                    v1.Y = 1;
                if (v1.Z > 1)
                    v1.Z = 1;
                if (v2.X > 1)
                    v2.X = 1;
                if (v2.Y > 1)
                    v2.Y = 1;
                if (v2.Z > 1)
                    v2.Z = 1;

                // The byte conversion truncates, so 0.5 becomes 127. Alpha is always 255.
                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v0.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v0.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v0.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v1.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v1.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v1.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;
                
                // Back
                col = baseCol * (fsunX1Y1Z2 * darkFactor + dark) * backFactor;
                // Second group: the Z2 neighbour, matching the front face at local +Z.
                v0 = col;
                v1 = col;
                v2 = col;
                v3 = Vector3.One * flightX1Y1Z2;

                col += v3;
                v0 += v3;
                v1 += v3;
                v2 += v3;
                if (col.X > 1)
                    col.X = 1;
                if (col.Y > 1)
                    col.Y = 1;
                if (col.Z > 1)
                    col.Z = 1;
                if (v0.X > 1)
                    v0.X = 1;
                if (v0.Y > 1)
                    v0.Y = 1;
                if (v0.Z > 1)
                    v0.Z = 1;
                if (v1.X > 1)
                    v1.X = 1;
                if (v1.Y > 1)
                    v1.Y = 1;
                if (v1.Z > 1)
                    v1.Z = 1;
                if (v2.X > 1)
                    v2.X = 1;
                if (v2.Y > 1)
                    v2.Y = 1;
                if (v2.Z > 1)
                    v2.Z = 1;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v0.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v0.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v0.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v1.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v1.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v1.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;


                // Left
                col = baseCol * (fsunX0Y1Z1 * darkFactor + dark) * leftFactor;
                // Third group: the X0 neighbour with leftFactor, for the left side quad.
                v0 = col;
                v1 = col;
                v2 = col;
                v3 = Vector3.One * flightX0Y1Z1;

                col += v3;
                v0 += v3;
                v1 += v3;
                v2 += v3;
                if (col.X > 1)
                    col.X = 1;
                if (col.Y > 1)
                    col.Y = 1;
                if (col.Z > 1)
                    col.Z = 1;
                if (v0.X > 1)
                    v0.X = 1;
                if (v0.Y > 1)
                    v0.Y = 1;
                if (v0.Z > 1)
                    v0.Z = 1;
                if (v1.X > 1)
                    v1.X = 1;
                if (v1.Y > 1)
                    v1.Y = 1;
                if (v1.Z > 1)
                    v1.Z = 1;
                if (v2.X > 1)
                    v2.X = 1;
                if (v2.Y > 1)
                    v2.Y = 1;
                if (v2.Z > 1)
                    v2.Z = 1;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v0.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v0.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v0.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v1.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v1.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v1.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                // Right
                col = baseCol * (fsunX2Y1Z1 * darkFactor + dark) * rightFactor;
                // Fourth group: the X2 neighbour with rightFactor, for the right side quad.
                v0 = col;
                v1 = col;
                v2 = col;
                v3 = Vector3.One * flightX2Y1Z1;

                col += v3;
                v0 += v3;
                v1 += v3;
                v2 += v3;
                if (col.X > 1)
                    col.X = 1;
                if (col.Y > 1)
                    col.Y = 1;
                if (col.Z > 1)
                    col.Z = 1;
                if (v0.X > 1)
                    v0.X = 1;
                if (v0.Y > 1)
                    v0.Y = 1;
                if (v0.Z > 1)
                    v0.Z = 1;
                if (v1.X > 1)
                    v1.X = 1;
                if (v1.Y > 1)
                    v1.Y = 1;
                if (v1.Z > 1)
                    v1.Z = 1;
                if (v2.X > 1)
                    v2.X = 1;
                if (v2.Y > 1)
                    v2.Y = 1;
                if (v2.Z > 1)
                    v2.Z = 1;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v0.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v0.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v0.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v1.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v1.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v1.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                // Back
                col = baseCol * (fsunX1Y1Z0 * darkFactor + dark) * backFactor;
                // Fifth group: the Z0 neighbour, for the back face.
                v0 = col;
                v1 = col;
                v2 = col;
                v3 = Vector3.One * flightX1Y1Z0;

                col += v3;
                v0 += v3;
                v1 += v3;
                v2 += v3;
                if (col.X > 1)
                    col.X = 1;
                if (col.Y > 1)
                    col.Y = 1;
                if (col.Z > 1)
                    col.Z = 1;
                if (v0.X > 1)
                    v0.X = 1;
                if (v0.Y > 1)
                    v0.Y = 1;
                if (v0.Z > 1)
                    v0.Z = 1;
                if (v1.X > 1)
                    v1.X = 1;
                if (v1.Y > 1)
                    v1.Y = 1;
                if (v1.Z > 1)
                    v1.Z = 1;
                if (v2.X > 1)
                    v2.X = 1;
                if (v2.Y > 1)
                    v2.Y = 1;
                if (v2.Z > 1)
                    v2.Z = 1;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v0.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v0.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v0.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v1.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v1.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v1.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                // Back
                col = baseCol * (fsunX1Y0Z1 * darkFactor + dark) * backFactor;
                // Last group: the Y0 neighbour below, for the bottom quad. After it,
                // lightTransVertIndex has moved 24 places, the same count CreateCubeGeometry
                // added.
                v0 = col;
                v1 = col;
                v2 = col;
                v3 = Vector3.One * flightX1Y0Z1;

                col += v3;
                v0 += v3;
                v1 += v3;
                v2 += v3;
                if (col.X > 1)
                    col.X = 1;
                if (col.Y > 1)
                    col.Y = 1;
                if (col.Z > 1)
                    col.Z = 1;
                if (v0.X > 1)
                    v0.X = 1;
                if (v0.Y > 1)
                    v0.Y = 1;
                if (v0.Z > 1)
                    v0.Z = 1;
                if (v1.X > 1)
                    v1.X = 1;
                if (v1.Y > 1)
                    v1.Y = 1;
                if (v1.Z > 1)
                    v1.Z = 1;
                if (v2.X > 1)
                    v2.X = 1;
                if (v2.Y > 1)
                    v2.Y = 1;
                if (v2.Z > 1)
                    v2.Z = 1;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(col.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(col.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(col.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v0.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v0.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v0.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v1.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v1.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v1.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;

                vertTransArrayToLight[lightTransVertIndex].Color.R = (byte)(v2.X * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.G = (byte)(v2.Y * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.B = (byte)(v2.Z * 255);
                vertTransArrayToLight[lightTransVertIndex].Color.A = 255;
                lightTransVertIndex++;


            };
        }

        /// <summary>
        /// Writes both cells of a new panel and returns true. Orientation comes from how the block
        /// was aimed. Bit 15 is set on both cells when the cell one step along the chosen
        /// orientation already holds the same type.
        /// </summary>
        public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
        {
            // posInChunk is chunk-local. Every index below adds 1 per axis, and the neighbour
            // checks use offsets 0 and 2, one cell to either side.
            int xPos = (int)posInChunk.X;
            int yPos = (int)posInChunk.Y;
            int zPos = (int)posInChunk.Z;

            int existingBlock = targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos + 1, yPos + 1, zPos + 1)];

            targetChunk.mDirty = true;

            int rotated = 0;

            // A non-zero Y means the add cell lies above or below the hit cell rather than beside
            // it.
            Vector3 largestDir = hitpos - addpos;


            // Vertical placement: the dominant horizontal axis of the view ray decides. A
            // direction of (-0.8, -0.5, 0.3) has |x| > |z| and x < 0, so rotated = 1; (0.2, -0.9,
            // 0.7) has z > 0, so rotated = 3.
            if (largestDir.Y != 0)
            {
                float x = pickRay.Direction.X;
                float z = pickRay.Direction.Z;

                if (Math.Abs(x) > Math.Abs(z))
                {
                    if (x < 0)
                        rotated = 1;
                    else
                        rotated = 2;
                }
                else
                {
                    if (z > 0)
                        rotated = 3;
                    else
                        rotated = 0;
                }
            }
            else
            {
                // Side placement: the side the add cell lies on picks the code. The Z tests run
                // last, so if both X and Z differ, Z wins; zero on both leaves 0.
                if (largestDir.X < 0)
                    rotated = 1;
                if (largestDir.X > 0)
                    rotated = 2;

                if (largestDir.Z < 0)
                    rotated = 0;
                if (largestDir.Z > 0)
                    rotated = 3;
            }
            

            // The neighbour checked is one cell along the facing axis: -X for 0, +X for 3, +Z for
            // 1 and -Z for 2.
            bool moreDoors = false;

            if (rotated == 0)
            {
                int front = targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos, yPos + 1, zPos + 1)] & 1023;
                moreDoors = front == type;
            }

            if (rotated == 3)
            {
                int front = targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos + 2, yPos + 1, zPos + 1)] & 1023;
                moreDoors = front == type;
            }

            if (rotated == 1)
            {
                int front = targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos + 1, yPos + 1, zPos + 2)] & 1023;
                moreDoors = front == type;
            }

            if (rotated == 2)
            {
                int front = targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos + 1, yPos + 1, zPos)] & 1023;
                moreDoors = front == type;
            }
            int more = moreDoors ? 1 : 0;
            // more << 5 lands on bit 15 once shifted by 10.
            int tickAdd = more << 5;
            
            // Set our lower bottom to the type and rotation only
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos + 1, yPos + 1, zPos + 1)] = type + ((rotated + tickAdd) << 10);


            // Adds 16 (bit 14) for the upper cell. With rotated 2 and more 1, the lower cell is
            // type + (34 << 10) = type + 34816 and the upper is type + (50 << 10) = type + 51200.
            // The mirror bit starts clear on both.
            tickAdd = 16 + (more << 5);

            // Set the top half to be half size and the proper rotation
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(xPos + 1, yPos + 2, zPos + 1)] = type + ((rotated + tickAdd) << 10);

            return true;
        }

        /// <summary>
        /// Builds three four-vertex groups for the button DrawMaterialButton draws: a tall front
        /// face, a strip off its right edge and a strip off its top edge. Each group is ordered for
        /// a two-triangle strip.
        /// </summary>
        internal override void CreateItem(VertexPositionColorTexture[] vpc, Color col1, Color col2, Color col3, float frontX, float frontY, float topX, float topY, float dTX, float dTY, 
            float zDepth, float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            // extrusion starts as (iconWidth, iconHeightPerspectiveAmount, 0), and the next line
            // multiplies it component-wise by twice itself. With iconWidth 0.5 and a perspective
            // amount of 0.2 it becomes (0.5, 0.08, 0).
            Vector3 extrusion = new Vector3(iconWidth, iconHeightPerspectiveAmount, 0);
            extrusion *= extrusion * 2;
            // Front
            vpc[0].Color = col1;
            // The front texture runs from one tile above frontY to one below, two tiles tall. For
            // example, frontY 5 with dTY 0.0625 covers 0.25 to 0.375.
            vpc[0].TextureCoordinate.X = frontX * dTX;
            vpc[0].TextureCoordinate.Y = frontY * dTY - dTY;

            vpc[1].Color = col1;
            vpc[1].TextureCoordinate.X = frontX * dTX + dTX;
            vpc[1].TextureCoordinate.Y = frontY * dTY - dTY;

            vpc[2].Color = col1;
            vpc[2].TextureCoordinate.X = frontX * dTX;
            vpc[2].TextureCoordinate.Y = frontY * dTY + dTY;

            vpc[3].Color = col1;
            vpc[3].TextureCoordinate.X = frontX * dTX + dTX;
            vpc[3].TextureCoordinate.Y = frontY * dTY + dTY;


            // The front face is 0.6 of the icon width wide. The top-left is raised by half the
            // perspective amount, and the bottom corners drop by half and by the full amount,
            // giving a slanted outline.
            vpc[0].Position.X = -iconWidth * 0.3f;
            vpc[0].Position.Y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount * 0.5f;
            vpc[0].Position.Z = zDepth;

            vpc[1].Position.X = iconWidth * 0.3f;
            vpc[1].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[1].Position.Z = zDepth;

            vpc[2].Position.X = -iconWidth * 0.3f;
            vpc[2].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount * 0.5f;
            vpc[2].Position.Z = zDepth;

            vpc[3].Position.X = iconWidth * 0.3f;
            vpc[3].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[3].Position.Z = zDepth;

            // Top
            vpc[4].Color = col2;
            vpc[4].TextureCoordinate.X = topX * dTX;
            vpc[4].TextureCoordinate.Y = topY * dTY;

            vpc[5].Color = col2;
            vpc[5].TextureCoordinate.X = topX * dTX + dTX;
            vpc[5].TextureCoordinate.Y = topY * dTY;

            vpc[6].Color = col2;
            vpc[6].TextureCoordinate.X = topX * dTX ;
            vpc[6].TextureCoordinate.Y = topY * dTY + dTY;

            vpc[7].Color = col2;
            vpc[7].TextureCoordinate.X = topX * dTX + dTX;
            vpc[7].TextureCoordinate.Y = topY * dTY + dTY;


            // The second group reuses the front's right edge (vertices 1 and 3) and adds a copy of
            // it shifted by extrusion.
            vpc[4].Position = vpc[1].Position;
            vpc[5].Position = vpc[4].Position + extrusion;

            vpc[6].Position = vpc[3].Position;
            vpc[7].Position = vpc[6].Position + extrusion;

            // Top Top
            vpc[8].Color = col3;
            vpc[8].TextureCoordinate.X = topX * dTX;
            vpc[8].TextureCoordinate.Y = topY * dTY;

            vpc[9].Color = col3;
            vpc[9].TextureCoordinate.X = topX * dTX + dTX;
            vpc[9].TextureCoordinate.Y = topY * dTY;

            vpc[10].Color = col3;
            vpc[10].TextureCoordinate.X = topX * dTX;
            vpc[10].TextureCoordinate.Y = topY * dTY + dTY;

            vpc[11].Color = col3;
            vpc[11].TextureCoordinate.X = topX * dTX + dTX;
            vpc[11].TextureCoordinate.Y = topY * dTY + dTY;


            // The third group takes the front's top edge (vertices 0 and 1) and its shifted copy,
            // drawn with the top tile and col3.
            vpc[8].Position = vpc[0].Position + extrusion;
            vpc[9].Position = vpc[1].Position + extrusion;

            vpc[10].Position = vpc[0].Position;
            vpc[11].Position = vpc[1].Position;

        }

        /// <summary>
        /// Draws the three groups built by CreateItem, two strip triangles each, starting at
        /// vertices 0, 4 and 8. The array needs at least 12 vertices.
        /// </summary>
        internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
        {
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 0, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 4, 2);
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, vpc, 8, 2);
        }

        /// <summary>
        /// Tests the ray against the 12 triangles for the effective orientation and reports the
        /// nearest hit at a non-negative distance below maxDistance. The triangles lie in the unit
        /// cell from 0 to 1, so the ray is compared in that cell's local frame.
        /// </summary>
        public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            int orient = (blockinfo >> 10) & 3;
            bool mirrored = ((blockinfo >> 10) & 4) == 4;
            int halfHeight = blockinfo >> 14;
            int isTop = halfHeight >> 1;

            // Same mirror remap as the drawing and lighting code, keeping the pick shape on the
            // drawn slab.
            if (mirrored)
            {
                if (isTop == 1)
                {
                    if (orient == 2)
                        orient = 0;
                    else if (orient == 0)
                        orient = 1;
                    else if (orient == 3)
                        orient = 2;

                    else if (orient == 1)
                        orient = 3;
                }
                else
                {
                    if (orient == 0)
                        orient = 2;
                    else if (orient == 1)
                        orient = 0;
                    else if (orient == 2)
                        orient = 3;

                    else if (orient == 3)
                        orient = 1;
                }
            }


            // Requires Init to have run. orient is 0 to 3 here, so only the distinct lists are
            // used.
            List<Triangle> shapeTriangles = mOrientTriangles[orient];
            // Starting at maxDistance means a hit at or beyond it is ignored.
            float minDist = maxDistance;
            bool hit = false;

            foreach (Triangle t1 in shapeTriangles)
            {
                float tempDist = 0;
                bool result = RayIntersectTriangle(ref ray, t1, ref tempDist);
                if (result && tempDist >= 0 && tempDist < minDist)
                {
                    minDist = tempDist;
                    hit = true;
                }
            }

            // rs keeps the ray's origin, and its direction becomes the original direction times
            // the nearest distance, or times maxDistance when hit is false.
            rs = ray;
            rs.Direction = rs.Direction * minDist;
            return hit;
        }

        /// <summary>
        /// Draws the collision triangles in yellow at offset. It always uses entry 5, which shares
        /// its list with orientation 0.
        /// </summary>
        public void DrawCollTriangles(Vector3 offset)
        {
            int rot = 5;
            List<Triangle> shapeTriangles = mOrientTriangles[rot];

            foreach (Triangle t in shapeTriangles)
            {
                BlockBase.DrawTriangle(t, offset, Color.Yellow);
            }
        }
    }
}
