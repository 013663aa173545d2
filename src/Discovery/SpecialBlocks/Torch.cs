/*
 * Defines a torch block that either stands upright on a cell floor or leans 45 degrees against one
 * of four walls. It keeps a thin mesh for drawing and a wider triangle set for ray picking.
 * SetToChunk stores the block with an orientation code from 0 to 4 in the bits above the low ten
 * type bits, chosen by which side the hit cube lies on. CreateCubeGeometry reads that code to
 * tilt, shift and turn an eight-corner prism, then appends 24 vertices and 36 indices to
 * BlockBase's shared static buffers. LightCubeGeometry must then walk the same 24 vertices under
 * vertIndexLock. Init prebuilds five pick meshes in unit-cell space, and Pick selects one by the
 * same code and returns the nearest hit.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace Discovery.SpecialBlocks
{
    public class Torch : BlockBase
    {
        /// <summary>
        /// Pick mesh for orientation 0, the upright torch. All five lists are null until Init runs,
        /// and they hold twelve triangles each, two per prism face, in the unit cell's own frame
        /// from 0 to 1.
        /// </summary>
        private List<Triangle> mBoxTriangles;
        /// <summary>
        /// Orientation 1 leans from the cell's -X face; 2 from +X, 3 from -Z and 4 from +Z. The
        /// Y-turn that produces each one in Init must match the turn CreateCubeGeometry picks for
        /// the same code, or picking and drawing will disagree.
        /// </summary>
        private List<Triangle> mOrient1Triangles;
        private List<Triangle> mOrient2Triangles;
        private List<Triangle> mOrient3Triangles;
        private List<Triangle> mOrient4Triangles;

        /// <summary>
        /// Builds the five pick meshes once from the same eight prism corners, resetting the
        /// corners before each set because every Transform call overwrites them in place.
        /// </summary>
        public override void Init()
        {
            this.mAlphaValue = 0.75f;
            this.mBoxTriangles = new List<Triangle>();
            this.mOrient1Triangles = new List<Triangle>();
            this.mOrient2Triangles = new List<Triangle>();
            this.mOrient3Triangles = new List<Triangle>();
            this.mOrient4Triangles = new List<Triangle>();

            Vector3 v0 = Vector3.Zero;
            Vector3 v1 = Vector3.Zero;
            Vector3 v2 = Vector3.Zero;
            Vector3 v3 = Vector3.Zero;
            Vector3 v4 = Vector3.Zero;
            Vector3 v5 = Vector3.Zero;
            Vector3 v6 = Vector3.Zero;
            Vector3 v7 = Vector3.Zero;

            // This unit box sets the field, and its only use here is to find the cell centre (0.5,
            // 0.5, 0.5).
            this.collisionBB = new BoundingBox(Vector3.Zero, Vector3.One);

            // The half-width 0.15 gives a prism 0.3 wide, and 0.15 * height gives 0.75 tall. That
            // is twice the width of the drawn mesh in CreateCubeGeometry (half-width 0.075) at the
            // same height.
            float dist1 = 0.15f;
            Vector3 center = (this.collisionBB.Max * 0.5f + this.collisionBB.Min * 0.5f);
            float height = 5f;

            v0.X = -dist1;
            v0.Y = dist1 * height;
            v0.Z = dist1;

            v1.X = dist1;
            v1.Y = dist1 * height;
            v1.Z = dist1;

            v2.X = -dist1; ;
            v2.Y = 0;
            v2.Z = dist1;

            v3.X = dist1;
            v3.Y = 0;
            v3.Z = dist1;

            v4.X = -dist1; ;
            v4.Y = dist1 * height;
            v4.Z = -dist1;

            v5.X = dist1;
            v5.Y = dist1 * height;
            v5.Z = -dist1;

            v6.X = -dist1; ;
            v6.Y = 0;
            v6.Z = -dist1;

            v7.X = dist1;
            v7.Y = 0;
            v7.Z = -dist1;

            // Dropping Y to 0 makes the translation (0.5, 0, 0.5), so the prism stands on the cell
            // floor centred in X and Z instead of hanging at mid-height.
            center.Y = 0;

            Matrix transMat = Matrix.CreateTranslation(center);
            Vector3.Transform(ref v0, ref transMat, out v0);
            Vector3.Transform(ref v1, ref transMat, out v1);
            Vector3.Transform(ref v2, ref transMat, out v2);
            Vector3.Transform(ref v3, ref transMat, out v3);
            Vector3.Transform(ref v4, ref transMat, out v4);
            Vector3.Transform(ref v5, ref transMat, out v5);
            Vector3.Transform(ref v6, ref transMat, out v6);
            Vector3.Transform(ref v7, ref transMat, out v7);

            // Corner pairs per face: v0..v3 lie at +Z, v4..v7 at -Z, v0/v1/v4/v5 on top and
            // v2/v3/v6/v7 at the bottom. The twelve triangles run front, left, right, back, top,
            // bottom, two each.
            this.mBoxTriangles.Add(new Triangle(v0, v1, v2));
            this.mBoxTriangles.Add(new Triangle(v1, v3, v2));
            this.mBoxTriangles.Add(new Triangle(v4, v0, v6));
            this.mBoxTriangles.Add(new Triangle(v0, v2, v6));
            this.mBoxTriangles.Add(new Triangle(v1, v5, v3));
            this.mBoxTriangles.Add(new Triangle(v5, v7, v3));
            this.mBoxTriangles.Add(new Triangle(v5, v4, v7));
            this.mBoxTriangles.Add(new Triangle(v4, v6, v7));
            this.mBoxTriangles.Add(new Triangle(v4, v5, v0));
            this.mBoxTriangles.Add(new Triangle(v5, v1, v0));
            this.mBoxTriangles.Add(new Triangle(v2, v3, v6));
            this.mBoxTriangles.Add(new Triangle(v3, v7, v6));

            // The corners must be reset here because the transform above replaced them. Without
            // the reset, the tilt would be applied on top of the upright translation.
            v0.X = -dist1;
            v0.Y = dist1 * height;
            v0.Z = dist1;

            v1.X = dist1;
            v1.Y = dist1 * height;
            v1.Z = dist1;

            v2.X = -dist1; ;
            v2.Y = 0;
            v2.Z = dist1;

            v3.X = dist1;
            v3.Y = 0;
            v3.Z = dist1;

            v4.X = -dist1; ;
            v4.Y = dist1 * height;
            v4.Z = -dist1;

            v5.X = dist1;
            v5.Y = dist1 * height;
            v5.Z = -dist1;

            v6.X = -dist1; ;
            v6.Y = 0;
            v6.Z = -dist1;

            v7.X = dist1;
            v7.Y = 0;
            v7.Z = -dist1;

            // XNA multiplies row vectors, so Multiply(A, B) applies A first. The order is: tilt 45
            // degrees about X, so the top leans toward +Z; shift -0.5 in Z, so the base sits on
            // the -Z edge; turn about Y; then move by (0.5, 0, 0.5). Bottom centre (0,0,0) becomes
            // (0,0,-0.5), the quarter turn makes it (-0.5,0,0), and the final move gives
            // (0,0,0.5), the middle of the cell's -X face.
            Matrix rotXMat = Matrix.CreateRotationX(MathHelper.Pi * 0.25f);
            Matrix transMat2 = Matrix.CreateTranslation(new Vector3(0, 0, -0.5f));
            Matrix.Multiply(ref rotXMat, ref transMat2, out transMat2);
            // A positive quarter turn maps the -Z base to -X, which gives orientation 1.
            Matrix rotYMat = Matrix.CreateRotationY(MathHelper.PiOver2);
            Matrix.Multiply(ref transMat2, ref rotYMat, out transMat2);
            Matrix computedMat = Matrix.Multiply(transMat2, transMat);

            Vector3.Transform(ref v0, ref computedMat, out v0);
            Vector3.Transform(ref v1, ref computedMat, out v1);
            Vector3.Transform(ref v2, ref computedMat, out v2);
            Vector3.Transform(ref v3, ref computedMat, out v3);
            Vector3.Transform(ref v4, ref computedMat, out v4);
            Vector3.Transform(ref v5, ref computedMat, out v5);
            Vector3.Transform(ref v6, ref computedMat, out v6);
            Vector3.Transform(ref v7, ref computedMat, out v7);

            this.mOrient1Triangles.Add(new Triangle(v0, v1, v2));
            this.mOrient1Triangles.Add(new Triangle(v1, v3, v2));
            this.mOrient1Triangles.Add(new Triangle(v4, v0, v6));
            this.mOrient1Triangles.Add(new Triangle(v0, v2, v6));
            this.mOrient1Triangles.Add(new Triangle(v1, v5, v3));
            this.mOrient1Triangles.Add(new Triangle(v5, v7, v3));
            this.mOrient1Triangles.Add(new Triangle(v5, v4, v7));
            this.mOrient1Triangles.Add(new Triangle(v4, v6, v7));
            this.mOrient1Triangles.Add(new Triangle(v4, v5, v0));
            this.mOrient1Triangles.Add(new Triangle(v5, v1, v0));
            this.mOrient1Triangles.Add(new Triangle(v2, v3, v6));
            this.mOrient1Triangles.Add(new Triangle(v3, v7, v6));

            v0.X = -dist1;
            v0.Y = dist1 * height;
            v0.Z = dist1;

            v1.X = dist1;
            v1.Y = dist1 * height;
            v1.Z = dist1;

            v2.X = -dist1; ;
            v2.Y = 0;
            v2.Z = dist1;

            v3.X = dist1;
            v3.Y = 0;
            v3.Z = dist1;

            v4.X = -dist1; ;
            v4.Y = dist1 * height;
            v4.Z = -dist1;

            v5.X = dist1;
            v5.Y = dist1 * height;
            v5.Z = -dist1;

            v6.X = -dist1; ;
            v6.Y = 0;
            v6.Z = -dist1;

            v7.X = dist1;
            v7.Y = 0;
            v7.Z = -dist1;

            // Same tilt and shift as orientation 1, but with the opposite quarter turn.
            rotXMat = Matrix.CreateRotationX(MathHelper.Pi * 0.25f);
            transMat2 = Matrix.CreateTranslation(new Vector3(0, 0, -0.5f));
            Matrix.Multiply(ref rotXMat, ref transMat2, out transMat2);
            // With -PiOver2, the base point (0,0,-0.5) turns to (0.5,0,0) and ends at (1,0,0.5),
            // the cell's +X face.
            rotYMat = Matrix.CreateRotationY(-MathHelper.PiOver2);
            Matrix.Multiply(ref transMat2, ref rotYMat, out transMat2);
            computedMat = Matrix.Multiply(transMat2, transMat);

            Vector3.Transform(ref v0, ref computedMat, out v0);
            Vector3.Transform(ref v1, ref computedMat, out v1);
            Vector3.Transform(ref v2, ref computedMat, out v2);
            Vector3.Transform(ref v3, ref computedMat, out v3);
            Vector3.Transform(ref v4, ref computedMat, out v4);
            Vector3.Transform(ref v5, ref computedMat, out v5);
            Vector3.Transform(ref v6, ref computedMat, out v6);
            Vector3.Transform(ref v7, ref computedMat, out v7);

            this.mOrient2Triangles.Add(new Triangle(v0, v1, v2));
            this.mOrient2Triangles.Add(new Triangle(v1, v3, v2));
            this.mOrient2Triangles.Add(new Triangle(v4, v0, v6));
            this.mOrient2Triangles.Add(new Triangle(v0, v2, v6));
            this.mOrient2Triangles.Add(new Triangle(v1, v5, v3));
            this.mOrient2Triangles.Add(new Triangle(v5, v7, v3));
            this.mOrient2Triangles.Add(new Triangle(v5, v4, v7));
            this.mOrient2Triangles.Add(new Triangle(v4, v6, v7));
            this.mOrient2Triangles.Add(new Triangle(v4, v5, v0));
            this.mOrient2Triangles.Add(new Triangle(v5, v1, v0));
            this.mOrient2Triangles.Add(new Triangle(v2, v3, v6));
            this.mOrient2Triangles.Add(new Triangle(v3, v7, v6));

            v0.X = -dist1;
            v0.Y = dist1 * height;
            v0.Z = dist1;

            v1.X = dist1;
            v1.Y = dist1 * height;
            v1.Z = dist1;

            v2.X = -dist1; ;
            v2.Y = 0;
            v2.Z = dist1;

            v3.X = dist1;
            v3.Y = 0;
            v3.Z = dist1;

            v4.X = -dist1; ;
            v4.Y = dist1 * height;
            v4.Z = -dist1;

            v5.X = dist1;
            v5.Y = dist1 * height;
            v5.Z = -dist1;

            v6.X = -dist1; ;
            v6.Y = 0;
            v6.Z = -dist1;

            v7.X = dist1;
            v7.Y = 0;
            v7.Z = -dist1;

            rotXMat = Matrix.CreateRotationX(MathHelper.Pi * 0.25f);
            transMat2 = Matrix.CreateTranslation(new Vector3(0, 0, -0.5f));
            Matrix.Multiply(ref rotXMat, ref transMat2, out transMat2);
            // A full turn leaves points where they were apart from rounding, so the base stays on
            // the -Z face: (0,0,-0.5) plus the centre gives (0.5,0,0).
            rotYMat = Matrix.CreateRotationY(MathHelper.TwoPi);
            Matrix.Multiply(ref transMat2, ref rotYMat, out transMat2);
            computedMat = Matrix.Multiply(transMat2, transMat);

            Vector3.Transform(ref v0, ref computedMat, out v0);
            Vector3.Transform(ref v1, ref computedMat, out v1);
            Vector3.Transform(ref v2, ref computedMat, out v2);
            Vector3.Transform(ref v3, ref computedMat, out v3);
            Vector3.Transform(ref v4, ref computedMat, out v4);
            Vector3.Transform(ref v5, ref computedMat, out v5);
            Vector3.Transform(ref v6, ref computedMat, out v6);
            Vector3.Transform(ref v7, ref computedMat, out v7);

            this.mOrient3Triangles.Add(new Triangle(v0, v1, v2));
            this.mOrient3Triangles.Add(new Triangle(v1, v3, v2));
            this.mOrient3Triangles.Add(new Triangle(v4, v0, v6));
            this.mOrient3Triangles.Add(new Triangle(v0, v2, v6));
            this.mOrient3Triangles.Add(new Triangle(v1, v5, v3));
            this.mOrient3Triangles.Add(new Triangle(v5, v7, v3));
            this.mOrient3Triangles.Add(new Triangle(v5, v4, v7));
            this.mOrient3Triangles.Add(new Triangle(v4, v6, v7));
            this.mOrient3Triangles.Add(new Triangle(v4, v5, v0));
            this.mOrient3Triangles.Add(new Triangle(v5, v1, v0));
            this.mOrient3Triangles.Add(new Triangle(v2, v3, v6));
            this.mOrient3Triangles.Add(new Triangle(v3, v7, v6));

            v0.X = -dist1;
            v0.Y = dist1 * height;
            v0.Z = dist1;

            v1.X = dist1;
            v1.Y = dist1 * height;
            v1.Z = dist1;

            v2.X = -dist1; ;
            v2.Y = 0;
            v2.Z = dist1;

            v3.X = dist1;
            v3.Y = 0;
            v3.Z = dist1;

            v4.X = -dist1; ;
            v4.Y = dist1 * height;
            v4.Z = -dist1;

            v5.X = dist1;
            v5.Y = dist1 * height;
            v5.Z = -dist1;

            v6.X = -dist1; ;
            v6.Y = 0;
            v6.Z = -dist1;

            v7.X = dist1;
            v7.Y = 0;
            v7.Z = -dist1;

            rotXMat = Matrix.CreateRotationX(MathHelper.Pi * 0.25f);
            transMat2 = Matrix.CreateTranslation(new Vector3(0, 0, -0.5f));
            Matrix.Multiply(ref rotXMat, ref transMat2, out transMat2);
            // A half turn flips X and Z, so the base moves to (0,0,0.5) and ends at (0.5,0,1), the
            // cell's +Z face.
            rotYMat = Matrix.CreateRotationY(MathHelper.Pi);
            Matrix.Multiply(ref transMat2, ref rotYMat, out transMat2);
            computedMat = Matrix.Multiply(transMat2, transMat);

            Vector3.Transform(ref v0, ref computedMat, out v0);
            Vector3.Transform(ref v1, ref computedMat, out v1);
            Vector3.Transform(ref v2, ref computedMat, out v2);
            Vector3.Transform(ref v3, ref computedMat, out v3);
            Vector3.Transform(ref v4, ref computedMat, out v4);
            Vector3.Transform(ref v5, ref computedMat, out v5);
            Vector3.Transform(ref v6, ref computedMat, out v6);
            Vector3.Transform(ref v7, ref computedMat, out v7);

            this.mOrient4Triangles.Add(new Triangle(v0, v1, v2));
            this.mOrient4Triangles.Add(new Triangle(v1, v3, v2));
            this.mOrient4Triangles.Add(new Triangle(v4, v0, v6));
            this.mOrient4Triangles.Add(new Triangle(v0, v2, v6));
            this.mOrient4Triangles.Add(new Triangle(v1, v5, v3));
            this.mOrient4Triangles.Add(new Triangle(v5, v7, v3));
            this.mOrient4Triangles.Add(new Triangle(v5, v4, v7));
            this.mOrient4Triangles.Add(new Triangle(v4, v6, v7));
            this.mOrient4Triangles.Add(new Triangle(v4, v5, v0));
            this.mOrient4Triangles.Add(new Triangle(v5, v1, v0));
            this.mOrient4Triangles.Add(new Triangle(v2, v3, v6));
            this.mOrient4Triangles.Add(new Triangle(v3, v7, v6));
        }

        /// <summary>
        /// Appends one torch's 24 vertices and 36 indices to the shared static buffers, using the
        /// cell given by xChunk, y and zChunk. All six faces are emitted every call, with a fixed
        /// white colour and fixed texture rectangles; orientation comes from the bits of type above
        /// the low ten.
        /// </summary>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            Vector3 cubecol = Vector3.One;
            Color color = new Color(cubecol);

            Vector3 v0 = Vector3.Zero;
            Vector3 v1 = Vector3.Zero;
            Vector3 v2 = Vector3.Zero;
            Vector3 v3 = Vector3.Zero;
            Vector3 v4 = Vector3.Zero;
            Vector3 v5 = Vector3.Zero;
            Vector3 v6 = Vector3.Zero;
            Vector3 v7 = Vector3.Zero;

            // This local shadows the field. The cell spans y-1 to y, so for xChunk 3, y 10 and
            // zChunk 7 the centre is (3.5, 9.5, 7.5), and Y is later dropped to 9.
            BoundingBox collisionBB = new BoundingBox(new Vector3(xChunk, y - 1, zChunk), new Vector3(xChunk + 1, y, zChunk + 1));
            // Half-width 0.075 with a height of 0.75 gives a 0.15-wide stick, half as wide as the
            // pick meshes built in Init.
            float dist1 = 0.075f;
            Vector3 center = (collisionBB.Max * 0.5f + collisionBB.Min * 0.5f);

            v0.X = -dist1;
            v0.Y = 0.75f;
            v0.Z = dist1;

            v1.X = dist1;
            v1.Y = 0.75f;
            v1.Z = dist1;

            v2.X = -dist1;
            v2.Y = 0;
            v2.Z = dist1;

            v3.X = dist1;
            v3.Y = 0;
            v3.Z = dist1;

            v4.X = -dist1;
            v4.Y = 0.75f;
            v4.Z = -dist1;

            v5.X = dist1;
            v5.Y = 0.75f;
            v5.Z = -dist1;

            v6.X = -dist1;
            v6.Y = 0;
            v6.Z = -dist1;

            v7.X = dist1;
            v7.Y = 0;
            v7.Z = -dist1;

            // Identity defaults make orientation 0 reduce to the plain translation below, which
            // gives an upright stick on the cell floor.
            Matrix rotXMat = Matrix.Identity;
            Matrix transMat = Matrix.Identity;

            // Reads the code SetToChunk stored as type + (orient << 10). Codes 1 to 4 pick one of
            // the four wall turns.
            int orientation = type >> 10;

            // Tilt then shift, in the same order as Init: the rotation is the left operand, so it
            // is applied first.
            if (orientation > 0)
            {
                transMat = Matrix.CreateTranslation(new Vector3(0, 0, -0.5f));
                rotXMat = Matrix.CreateRotationX(MathHelper.Pi * 0.25f);
                Matrix.Multiply(ref rotXMat, ref transMat, out transMat);
            }

            // rotXMat is reused to hold the Y turn. The angle for each code equals the one Init
            // used for the matching pick list.
            if (orientation == 1) rotXMat = Matrix.CreateRotationY(MathHelper.PiOver2);
            if (orientation == 2) rotXMat = Matrix.CreateRotationY(-MathHelper.PiOver2);
            if (orientation == 3) rotXMat = Matrix.CreateRotationY(MathHelper.TwoPi);
            if (orientation == 4) rotXMat = Matrix.CreateRotationY(MathHelper.Pi);

            // Tilt and shift first, then the turn. After that, transMat2 below moves the mesh to
            // the cell centre at floor height.
            Matrix.Multiply(ref transMat, ref rotXMat, out transMat);

            // Setting Y to y - 1 puts the base on the cell floor. For the example cell the
            // translation is (3.5, 9, 7.5).
            center.Y = y - 1;
            Matrix transMat2 = Matrix.CreateTranslation(center);
            Matrix composedMat = Matrix.Multiply(transMat, transMat2);

            Vector3.Transform(ref v0, ref composedMat, out v0);
            Vector3.Transform(ref v1, ref composedMat, out v1);
            Vector3.Transform(ref v2, ref composedMat, out v2);
            Vector3.Transform(ref v3, ref composedMat, out v3);
            Vector3.Transform(ref v4, ref composedMat, out v4);
            Vector3.Transform(ref v5, ref composedMat, out v5);
            Vector3.Transform(ref v6, ref composedMat, out v6);
            Vector3.Transform(ref v7, ref composedMat, out v7);

            // The four side faces share the rectangle from (tcx1, tcy1) to (tcx2, tcy2). The top
            // uses the "m" set and the bottom the "b" set, so changing one face's rectangle leaves
            // the others untouched.
            float XCompressUnit = 0.02734375f;
            float YCompressUnit = 0.33203125f;

            float miniXUnit = 0.03515625f;
            float miniYUnit = 0.375f;

            float tcx1 = XCompressUnit;
            float tcy1 = YCompressUnit;
            float tcx2 = miniXUnit;
            float tcy2 = miniYUnit;

            float tcx1m = 0.02734375f;
            float tcy1m = 0.33203125f;

            float tcx2m = 0.03515625f;
            float tcy2m = 0.33984375f;

            float tcx1b = 0.02734375f;
            float tcy1b = 0.3671875f;

            float tcx2b = 0.03515625f;
            float tcy2b = 0.375f;

            //Front
            short vertindex = (short)BlockBase.vertListToAdd.Count;

            // vertindex starts at the current vertex count and is a short, so the buffer must stay
            // within 32767 vertices. indexArrayToAdd must also have room for 36 more entries from
            // currIndex. Faces are written in the order front, left, right, back, top, bottom,
            // four vertices each, and LightCubeGeometry relies on that count.
            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v0, color, new Vector2(tcx1, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v1, color, new Vector2(tcx2, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v2, color, new Vector2(tcx1, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v3, color, new Vector2(tcx2, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            // After four increments vertindex is n+4, so these two push n+2 and n+1. That closes
            // triangles (n, n+1, n+2) and (n+3, n+2, n+1); for n = 100 the six indices are 100,
            // 101, 102, 103, 102, 101.
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 2); BlockBase.currIndex++;
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 3); BlockBase.currIndex++;

            //Left
            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v4, color, new Vector2(tcx1, tcy1)));
            // The side faces reuse the prism corners in the same pairs as Init's triangles: v4,
            // v0, v6, v2 form the -X face.
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v0, color, new Vector2(tcx2, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v6, color, new Vector2(tcx1, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v2, color, new Vector2(tcx2, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 2); BlockBase.currIndex++;
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 3); BlockBase.currIndex++;

            //Right
            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v1, color, new Vector2(tcx1, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v5, color, new Vector2(tcx2, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v3, color, new Vector2(tcx1, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v7, color, new Vector2(tcx2, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 2); BlockBase.currIndex++;
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 3); BlockBase.currIndex++;

            //Back
            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v5, color, new Vector2(tcx1, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v4, color, new Vector2(tcx2, tcy1)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v7, color, new Vector2(tcx1, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v6, color, new Vector2(tcx2, tcy2)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 2); BlockBase.currIndex++;
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 3); BlockBase.currIndex++;

            //Top
            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v4, color, new Vector2(tcx1m, tcy1m)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v5, color, new Vector2(tcx2m, tcy1m)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v0, color, new Vector2(tcx1m, tcy2m)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v1, color, new Vector2(tcx2m, tcy2m)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 2); BlockBase.currIndex++;
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 3); BlockBase.currIndex++;

            //Bottom
            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v2, color, new Vector2(tcx1b, tcy1b)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v3, color, new Vector2(tcx2b, tcy1b)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v6, color, new Vector2(tcx1b, tcy2b)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(v7, color, new Vector2(tcx2b, tcy2b)));
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertindex; BlockBase.currIndex++;
            vertindex++;

            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 2); BlockBase.currIndex++;
            BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertindex - 3); BlockBase.currIndex++;
        }

        /// <summary>
        /// Recolours this torch's 24 vertices with full white, so the torch draws at full
        /// brightness whatever the sun or light arrays hold.
        /// </summary>
        public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz,
            float[] LA_Sun_float, float[] LA_Lights_float)
        {
            Vector3 cubecol = Vector3.One;
            Color color = new Color(cubecol);
            // lightVertIndex is a shared static cursor. Holding the lock keeps all 24 advances
            // together, and the count must equal the 24 vertices CreateCubeGeometry emitted, or
            // every later block's colours shift onto the wrong vertices.
            lock (BlockBase.vertIndexLock)
            {
                //Front
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                // Each face is four writes, matching the front, left, right, back, top, bottom
                // order of creation.
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                //Left
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                //Right
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                //Back
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                //Top
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                //Bottom
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
                BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color = color; BlockBase.lightVertIndex++;
            }
        }

        /// <summary>
        /// Accepts a placement only when the base rules pass, the hit cube is walkable, and the
        /// target cell's terrain type is not 9.
        /// </summary>
        public override bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
        {
            // The base check runs first, so its rejections short-circuit the terrain lookups
            // below.
            if (!base.IsValidPlacement(addCubePosInt, type, hitCubePosInt)) return false;

            Terrain ter = Game1.Instance.Terrain;

            // Uses the cube that was clicked, not the one being added, so the torch must be
            // attached to a walkable cube.
            if (!ter.IsWalkable((int)hitCubePosInt.X, (int)hitCubePosInt.Y, (int)hitCubePosInt.Z)) return false;

            int terType = ter.GetTerrainType((int)addCubePosInt.X, (int)addCubePosInt.Y, (int)addCubePosInt.Z);
            // Uses the target cell, addCubePosInt, unlike the walkability test above.
            if (terType == 9) return false;

            return true;
        }

        /// <summary>
        /// Writes the torch into the chunk's cube array with an orientation code, marks the chunk
        /// dirty and adds a light at the cell. It returns true on every path.
        /// </summary>
        public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
        {
            int ux = (int)posInChunk.X;
            int uy = (int)posInChunk.Y;
            int uz = (int)posInChunk.Z;

            // The +1 on each axis skips the border layer of the chunk's cube array. This offset
            // must match the write at the end of this method.
            int curCube = targetChunk.mChunkCubeArray[Chunk.get1DIndex(ux + 1, uy + 1, uz + 1)];

            // The low ten bits hold the block type; the bits above them hold the orientation, as
            // written at the end of this method.
            int curCubeType = curCube & 1023;

            targetChunk.mDirty = true;
            // A cell that already holds type 50 has RemoveLight called on it before the AddLight
            // below.
            if (curCubeType == 50)
            {
                targetChunk.RemoveLight(ux, uy, uz);
            }
            targetChunk.AddLight(ux, uy, uz);
            // hitpos - addpos points from the new cell toward the clicked cube, and the torch
            // leans from that side. Later tests overwrite earlier ones, so a Z difference beats an
            // X difference. A vector that differs only in Y, or not at all, leaves code 0, which
            // is upright. Example: hit (4,5,6) and add (5,5,6) give X = -1, so the code is 1, the
            // -X wall.
            Vector3 orientVector = hitpos - addpos;
            int orientInt = 0;
            if (orientVector.X < 0) orientInt = 1;
            if (orientVector.X > 0) orientInt = 2;
            if (orientVector.Z < 0) orientInt = 3;
            if (orientVector.Z > 0) orientInt = 4;
            // Shifting by 10 places codes 1 to 4 at 1024, 2048, 3072 and 4096, above the type mask
            // 1023.
            orientInt = orientInt << 10;

            // The type must fit in the low ten bits and carry no orientation bits of its own, or
            // the addition would spill into the orientation field.
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(ux + 1, uy + 1, uz + 1)] = type + orientInt;
            return true;
        }

        /// <summary>
        /// Tests the ray against the pick mesh for the stored orientation and reports the nearest
        /// hit closer than maxDistance. The triangles lie in the unit cell from 0 to 1, so the ray
        /// is expected in that same local frame.
        /// </summary>
        public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            int orientation = blockinfo >> 10;
            // Code 0 and any code outside 1 to 4 fall back to the upright mesh.
            List<Triangle> boundingTriangles = mBoxTriangles;

            if (orientation == 1) boundingTriangles = mOrient1Triangles;
            if (orientation == 2) boundingTriangles = mOrient2Triangles;
            if (orientation == 3) boundingTriangles = mOrient3Triangles;
            if (orientation == 4) boundingTriangles = mOrient4Triangles;

            float distance = maxDistance;
            bool hasIntersection = false;

            // Every triangle is tested and the smallest distance is kept, so when the ray crosses
            // the front and back faces, the nearer face wins.
            foreach (Triangle t in boundingTriangles)
            {
                float tmpResult = 0;

                bool rayInteresects = RayIntersectTriangle(ref ray, t, ref tmpResult);
                if (rayInteresects && tmpResult < distance)
                {
                    distance = tmpResult;
                    hasIntersection = true;
                }
            }

            // Direction is scaled by the hit distance, or by maxDistance when nothing hits. When
            // the incoming direction has unit length, Position + Direction is the hit point.
            rs = ray;
            rs.Direction = rs.Direction * distance;
            return hasIntersection;
        }

        /// <summary>
        /// Set to the unit box in Init, where it only supplies the cell centre. CreateCubeGeometry
        /// uses a local of the same name instead.
        /// </summary>
        private BoundingBox collisionBB = new BoundingBox();

        /// <summary>
        /// Builds the inventory icon as a flat item through CreateStandardFlatItem, from col3, the
        /// front corner, the texture step, the depth and the icon size.
        /// </summary>
        internal override void CreateItem(VertexPositionColorTexture[] vpc, Color col1, Color col2, Color col3, float frontX, float frontY, float topX,
            float topY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount,
            float iconHeightPerspectiveAmount)
        {
            MaterialButton2D.CreateStandardFlatItem(vpc, col3,
                frontX, frontY,
                dTX, dTY,
                zDepth,
                iconWidth, iconHeight);
        }

        /// <summary>
        /// Draws every stored pick mesh at once, shifted by offset: red for upright, yellow-green
        /// for code 1, blue for 2, yellow for 3 and violet for 4. Init must run first, or the null
        /// lists throw.
        /// </summary>
        public void DrawCollTriangles(Vector3 offset)
        {
            foreach (Triangle t in this.mBoxTriangles)
            {
                DrawTriangle(t, offset, Color.Red);
            }

            foreach (Triangle t in this.mOrient1Triangles)
            {
                DrawTriangle(t, offset, Color.YellowGreen);
            }

            foreach (Triangle t in this.mOrient2Triangles)
            {
                DrawTriangle(t, offset, Color.Blue);
            }

            foreach (Triangle t in this.mOrient3Triangles)
            {
                DrawTriangle(t, offset, Color.Yellow);
            }

            foreach (Triangle t in this.mOrient4Triangles)
            {
                DrawTriangle(t, offset, Color.Violet);
            }
        }
    }
}
