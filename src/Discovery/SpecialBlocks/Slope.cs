/*
 * Models a wedge-shaped voxel block that can face one of four horizontal directions, covering its
 * rendering, lighting, picking, placement and inventory icon. The direction is kept in the bits
 * above the low ten of the stored cell value: SetToChunk writes it, and CreateCubeGeometry,
 * LightCubeGeometry and Pick read it back with a shift by ten. CreateCubeGeometry appends vertices
 * and indices to the shared BlockBase buffers, and LightCubeGeometry writes one colour per emitted
 * vertex in the same order through BlockBase.lightVertIndex, so both must take the same face
 * branches for a cell. Init must run before Pick, since it builds the rotated collision triangle
 * lists that Pick chooses between. CreateItem fills a vertex array that DrawMaterialButton then
 * draws as two strips.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;
namespace Discovery.SpecialBlocks
{
	/// <summary>
	/// Orientation values 0 and 3 both give the unturned wedge, whose high edge lies on the -Z
	/// side; 1 puts the high edge on -X, 2 on +X and 4 on +Z, following XNA's Y rotations of +90,
	/// -90 and 180 degrees.
	/// </summary>
	public class Slope : BlockBase
	{
		/// <summary>
		/// Builds the wedge once as eight triangles centred on the origin, then stores four
		/// translated copies in the 0..1 cube, one per orientation, for Pick. Its corners reach y =
		/// +0.5 only along z = -0.5, so the slope falls from the back edge down to the front edge
		/// at z = +0.5.
		/// </summary>
		public override void Init()
		{
			mBoxTriangles = new System.Collections.Generic.List<Triangle>();
			mOrient1Triangles = new System.Collections.Generic.List<Triangle>();
			mOrient2Triangles = new System.Collections.Generic.List<Triangle>();
			mOrient3Triangles = new System.Collections.Generic.List<Triangle>();
			mOrient4Triangles = new System.Collections.Generic.List<Triangle>();
			// zero and zero2 become the low front edge, zero3 and zero4 the high back edge, and
			// zero5 and zero6 the low back edge.
			Vector3 zero = Vector3.Zero;
			Vector3 zero2 = Vector3.Zero;
			Vector3 zero3 = Vector3.Zero;
			Vector3 zero4 = Vector3.Zero;
			Vector3 zero5 = Vector3.Zero;
			Vector3 zero6 = Vector3.Zero;
			this.collisionBB = new BoundingBox(Vector3.Zero, Vector3.One);
			float halfSize = 0.5f;
			// With collisionBB spanning 0..1 on each axis, center is (0.5, 0.5, 0.5), the offset
			// that moves the origin-centred wedge into the unit cell.
			Vector3 center = this.collisionBB.Max * 0.5f + this.collisionBB.Min * 0.5f;
			// heightScale multiplies every Y below, so at 1 the wedge keeps the full cell height.
			float heightScale = 1f;
			zero.X = -halfSize;
			zero.Y = (-halfSize) * heightScale;
			zero.Z = halfSize;
			zero2.X = halfSize;
			zero2.Y = (-halfSize) * heightScale;
			zero2.Z = halfSize;
			zero3.X = -halfSize;
			zero3.Y = halfSize * heightScale;
			zero3.Z = -halfSize;
			zero4.X = halfSize;
			zero4.Y = halfSize * heightScale;
			zero4.Z = -halfSize;
			zero5.X = -halfSize;
			zero5.Y = (-halfSize) * heightScale;
			zero5.Z = -halfSize;
			zero6.X = halfSize;
			zero6.Y = (-halfSize) * heightScale;
			zero6.Z = -halfSize;
			// The eight triangles are, in order: two for the slope, one side each at x = -0.5 and
			// x = +0.5, two for the back at z = -0.5 and two for the bottom at y = -0.5.
			this.mBoxTriangles.Add(new Triangle(zero3, zero4, zero));
			this.mBoxTriangles.Add(new Triangle(zero4, zero2, zero));
			this.mBoxTriangles.Add(new Triangle(zero3, zero, zero5));
			this.mBoxTriangles.Add(new Triangle(zero4, zero6, zero2));
			this.mBoxTriangles.Add(new Triangle(zero4, zero3, zero6));
			this.mBoxTriangles.Add(new Triangle(zero3, zero5, zero6));
			this.mBoxTriangles.Add(new Triangle(zero, zero2, zero5));
			this.mBoxTriangles.Add(new Triangle(zero2, zero6, zero5));
			center.Y = 0.5f;
			Matrix translation = Matrix.CreateTranslation(center);
			// Orientation 3 needs no turn, so its list is the box triangles moved by center alone.
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, translation, this.mOrient3Triangles);
			Matrix rotation = Matrix.CreateRotationY(MathHelper.PiOver2);
			// XNA uses row vectors, so rotation times translation turns the wedge about its own
			// centre first and then moves it into the cell; the reverse order would swing it
			// around the cell corner instead.
			Matrix transform = Matrix.Multiply(rotation, translation);
			// A +90 degree turn maps (x, z) to (z, -x), so the high edge at z = -0.5 ends up at x
			// = -0.5 for orientation 1.
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, transform, this.mOrient1Triangles);
			rotation = Matrix.CreateRotationY(-MathHelper.PiOver2);
			transform = Matrix.Multiply(rotation, translation);
			// A -90 degree turn maps (x, z) to (-z, x), putting the high edge at x = +0.5 for
			// orientation 2.
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, transform, this.mOrient2Triangles);
			rotation = Matrix.CreateRotationY(MathHelper.Pi);
			transform = Matrix.Multiply(rotation, translation);
			// A half turn negates both x and z, so orientation 4 has its high edge at z = +0.5.
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, transform, this.mOrient4Triangles);
		}
		/// <summary>
		/// Appends the wedge's faces for one cell to BlockBase.vertListToAdd and
		/// BlockBase.indexArrayToAdd, advancing BlockBase.currIndex by one per index written. The
		/// slope quad is always emitted; the side triangles and the back and bottom quads are
		/// emitted only when the matching neighbour value passes its test. At most 18 vertices (4 +
		/// 3 + 3 + 4 + 4) and 24 indices (6 + 3 + 3 + 6 + 6) are added per call.
		/// </summary>
		public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
		{
			// Every vertex here gets the same white colour; per-vertex shading values come from
			// LightCubeGeometry, which writes them into BlockBase.vertArrayToLight.
			Vector3 vector = Vector3.One;
			Color color = new Color(vector);
			// The faces below are built from vector4 to vector9: vector6 and vector7 form the high
			// back edge, vector4 and vector5 the low front edge, and vector8 and vector9 the low
			// back edge.
			Vector3 vector2 = Vector3.Zero;
			Vector3 vector3 = Vector3.Zero;
			Vector3 vector4 = Vector3.Zero;
			Vector3 vector5 = Vector3.Zero;
			Vector3 vector6 = Vector3.Zero;
			Vector3 vector7 = Vector3.Zero;
			Vector3 vector8 = Vector3.Zero;
			Vector3 vector9 = Vector3.Zero;
			// The block's cell runs from y-1 to y, so its centre height is y - 0.5. vector10.Y is
			// set to that same value again below.
			BoundingBox box = new BoundingBox(new Vector3((float)xChunk, (float)(y - 1), (float)zChunk), new Vector3((float)(xChunk + 1), (float)y, (float)(zChunk + 1)));
			float halfSize = 0.5f;
			Vector3 vector10 = (box.Max + box.Min) * 0.5f;
			vector2.X = -halfSize;
			vector2.Y = halfSize;
			vector2.Z = halfSize;
			vector3.X = halfSize;
			vector3.Y = halfSize;
			vector3.Z = halfSize;
			vector4.X = -halfSize;
			vector4.Y = -halfSize;
			vector4.Z = halfSize;
			vector5.X = halfSize;
			vector5.Y = -halfSize;
			vector5.Z = halfSize;
			vector6.X = -halfSize;
			vector6.Y = halfSize;
			vector6.Z = -halfSize;
			vector7.X = halfSize;
			vector7.Y = halfSize;
			vector7.Z = -halfSize;
			vector8.X = -halfSize;
			vector8.Y = -halfSize;
			vector8.Z = -halfSize;
			vector9.X = halfSize;
			vector9.Y = -halfSize;
			vector9.Z = -halfSize;
			Matrix matrix = Matrix.Identity;
			Matrix matrix2 = Matrix.Identity;
			// The low ten bits hold the block type and the bits above them hold the orientation;
			// for example, a stored 4133 gives orientation 4133 >> 10 = 4 and type 4133 & 1023 =
			// 37.
			int orientation = type >> 10;
			// Orientation 0, or any value without a branch, keeps the identity. Orientation 3
			// turns by a full circle, which places the corners as the identity does up to
			// rounding, so 0 and 3 are drawn alike.
			if (orientation == 1)
			{
				matrix = Matrix.CreateRotationY(MathHelper.PiOver2);
			}
			if (orientation == 2)
			{
				matrix = Matrix.CreateRotationY(-MathHelper.PiOver2);
			}
			if (orientation == 3)
			{
				matrix = Matrix.CreateRotationY(MathHelper.TwoPi);
			}
			if (orientation == 4)
			{
				matrix = Matrix.CreateRotationY(MathHelper.Pi);
			}
			// matrix2 starts as the identity, so after this multiply it equals the chosen
			// rotation.
			Matrix.Multiply(ref matrix2, ref matrix, out matrix2);
			vector10.Y = (float)y - 0.5f;
			Matrix matrix3 = Matrix.CreateTranslation(vector10);
			// Rotation is applied before the move to the cell centre, the same order Init uses, so
			// each orientation points the same way here as in the list that Pick tests.
			Matrix matrix4 = Matrix.Multiply(matrix2, matrix3);
			Vector3.Transform(ref vector2, ref matrix4, out vector2);
			Vector3.Transform(ref vector3, ref matrix4, out vector3);
			Vector3.Transform(ref vector4, ref matrix4, out vector4);
			Vector3.Transform(ref vector5, ref matrix4, out vector5);
			Vector3.Transform(ref vector6, ref matrix4, out vector6);
			Vector3.Transform(ref vector7, ref matrix4, out vector7);
			Vector3.Transform(ref vector8, ref matrix4, out vector8);
			Vector3.Transform(ref vector9, ref matrix4, out vector9);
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
			// Masking with 1023 strips the orientation bits, so the lookup sees the plain block
			// type. The values returned are multiplied by 1/16 below, which turns them into
			// texture coordinates for tiles one sixteenth of the texture wide.
			Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(type & 1023, out leftX, out leftY, out rightX, out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY, out bottomX, out bottomY);
			float dU = 0.0625f;
			float dV = 0.0625f;
			// The slope, both side triangles and the back quad all sample the left-face tile. For
			// example, leftX 3 and leftY 2 give u from 0.1875 to 0.25 and v from 0.125 to 0.1875.
			float num17 = leftX * dU;
			float num18 = leftY * dV;
			float num19 = num17 + dU;
			float num20 = num18 + dV;
			float num21 = topX * dU;
			float num22 = topY * dU;
			// The bottom quad uses the bottom-face tile, with the same 1/16 tile size.
			float num23 = bottomX * dU;
			float num24 = bottomY * dV;
			float num25 = num23 + dU;
			float num26 = num24 + dV;
			// vertIndex starts at the current vertex count, so the 16-bit indices written refer to
			// positions in the shared vertListToAdd.
			short vertIndex = (short)BlockBase.vertListToAdd.Count;
			// The slope quad runs from the high back edge (vector6, vector7) down to the low front
			// edge (vector4, vector5) and is added whatever the neighbours are.
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector6, color, new Vector2(num17, num18)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
			BlockBase.currIndex++;
			vertIndex += 1;
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector7, color, new Vector2(num19, num18)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
			BlockBase.currIndex++;
			vertIndex += 1;
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector4, color, new Vector2(num17, num20)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
			BlockBase.currIndex++;
			vertIndex += 1;
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector5, color, new Vector2(num19, num20)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
			BlockBase.currIndex++;
			vertIndex += 1;
			// The quad is split into triangles (base, base+1, base+2) and (base+3, base+2,
			// base+1). At this point vertIndex is base+4, so vertIndex-2 is base+2 and vertIndex-3 is base+1.
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertIndex - 2);
			BlockBase.currIndex++;
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertIndex - 3);
			BlockBase.currIndex++;
			// SwapTypeOrientation receives the orientation and the six neighbour values by
			// reference, and the tests below use the values as it leaves them; LightCubeGeometry
			// makes the same call before running the same tests.
			BlockBase.SwapTypeOrientation(orientation, ref left, ref right, ref bottom, ref top, ref front, ref back);
			// Each side is a single triangle with its own three vertices and indices, running from
			// the high back corner to the low front and low back corners. It is skipped when the
			// neighbour value equals this block's full value, orientation bits included, or is not
			// transparent.
			if (left != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector6, color, new Vector2(num17, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector4, color, new Vector2(num19, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector8, color, new Vector2(num17, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
			}
			// The right triangle uses the matching corners at x = +0.5, listed in the opposite
			// order to the left triangle's, so the two windings mirror each other.
			if (right != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector7, color, new Vector2(num19, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector9, color, new Vector2(num19, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector5, color, new Vector2(num17, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
			}
			// Unlike the sides, the back quad at z = -0.5 has no same-value check, so it is added
			// next to any transparent neighbour. It uses the same six-index split as the slope
			// quad.
			if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(back))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector7, color, new Vector2(num17, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector6, color, new Vector2(num19, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector9, color, new Vector2(num17, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector8, color, new Vector2(num19, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertIndex - 2);
				BlockBase.currIndex++;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertIndex - 3);
				BlockBase.currIndex++;
			}
			// The bottom quad at y = -0.5 is likewise added whenever the value below, after the
			// swap, is transparent. The slope quad takes the place of a full cube's top and front.
			if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(bottom))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector4, color, new Vector2(num23, num24)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector5, color, new Vector2(num25, num24)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector8, color, new Vector2(num23, num26)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector9, color, new Vector2(num25, num26)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = vertIndex;
				BlockBase.currIndex++;
				vertIndex += 1;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertIndex - 2);
				BlockBase.currIndex++;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(vertIndex - 3);
				BlockBase.currIndex++;
			}
		}
		/// <summary>
		/// Computes a colour for each vertex that CreateCubeGeometry emits for this cell and writes
		/// it into BlockBase.vertArrayToLight from lightVertIndex onward, advancing by one per
		/// vertex. It reads 27 sunlight samples and six lamp samples at lightxyz plus BlockBase
		/// offsets and stores them in fields under names turned to the orientation. Each face is
		/// then shaded as base colour times face factor times per-corner sample terms, plus that
		/// side's lamp sample, capped at 1 per channel.
		/// </summary>
		public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
		{
			// num, and num2 below, map a sample s to s * darkFactor + (1 - darkFactor), a blend
			// from 1 - darkFactor at s = 0 up to 1 at s = 1. For example, darkFactor 0.6 and s 0.5
			// give 0.3 + 0.4 = 0.7. The first num2 is exactly 1.
			float num = 1f - darkFactor;
			float num2 = 1f;
			num2 = num2 * darkFactor + num;
			// The remapping below renames the samples so the shading code can always read X0 as
			// the wedge's unturned -X side, X2 as +X, Z0 as the back, Y0 as below and Y2 as above,
			// whatever the orientation.
			int orientation = type >> 10;
			// Orientation 1 fills field XaYbZc from sample XcYbZ(2-a). For example, fsunX0Y1Z0
			// reads X0Y1Z2 and fsunX2Y1Z0 reads X0Y1Z0, which is the quarter turn that Init and
			// CreateCubeGeometry apply for this orientation.
			if (orientation == 1)
			{
				this.fsunX0Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z2];
				this.fsunX0Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z2];
				this.fsunX0Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z2];
				this.fsunX0Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z2];
				this.fsunX0Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z2];
				this.fsunX0Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z2];
				this.fsunX0Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z2];
				this.fsunX0Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z2];
				this.fsunX0Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z2];
				this.fsunX1Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z1];
				this.fsunX1Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z1];
				this.fsunX1Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z1];
				this.fsunX1Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z1];
				this.fsunX1Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z1];
				this.fsunX1Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z1];
				this.fsunX1Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z1];
				this.fsunX1Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z1];
				this.fsunX1Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z1];
				this.fsunX2Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z0];
				this.fsunX2Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z0];
				this.fsunX2Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z0];
				this.fsunX2Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z0];
				this.fsunX2Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z0];
				this.fsunX2Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z0];
				this.fsunX2Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z0];
				this.fsunX2Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z0];
				this.fsunX2Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z0];
				this.flightX0Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z2];
				this.flightX2Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z0];
				this.flightX1Y0Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y0Z1];
				this.flightX1Y2Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y2Z1];
				this.flightX1Y1Z2 = LA_Lights_float[lightxyz + BlockBase.X2Y1Z1];
				this.flightX1Y1Z0 = LA_Lights_float[lightxyz + BlockBase.X0Y1Z1];
			}
			// Orientation 2 is the opposite quarter turn: field XaYbZc reads X(2-c)YbZa, so for
			// example fsunX0Y1Z1 reads X1Y1Z0.
			if (orientation == 2)
			{
				this.fsunX0Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z0];
				this.fsunX0Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z0];
				this.fsunX0Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z0];
				this.fsunX0Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z0];
				this.fsunX0Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z0];
				this.fsunX0Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z0];
				this.fsunX0Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z0];
				this.fsunX0Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z0];
				this.fsunX0Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z0];
				this.fsunX1Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z1];
				this.fsunX1Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z1];
				this.fsunX1Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z1];
				this.fsunX1Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z1];
				this.fsunX1Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z1];
				this.fsunX1Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z1];
				this.fsunX1Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z1];
				this.fsunX1Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z1];
				this.fsunX1Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z1];
				this.fsunX2Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z2];
				this.fsunX2Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z2];
				this.fsunX2Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z2];
				this.fsunX2Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z2];
				this.fsunX2Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z2];
				this.fsunX2Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z2];
				this.fsunX2Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z2];
				this.fsunX2Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z2];
				this.fsunX2Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z2];
				this.flightX0Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z0];
				this.flightX2Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z2];
				this.flightX1Y0Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y0Z1];
				this.flightX1Y2Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y2Z1];
				this.flightX1Y1Z2 = LA_Lights_float[lightxyz + BlockBase.X0Y1Z1];
				this.flightX1Y1Z0 = LA_Lights_float[lightxyz + BlockBase.X2Y1Z1];
			}
			// Orientation 0 shares the unturned mapping with 3, matching how both are drawn and
			// picked. For any other value no branch runs, and the fields keep the values from the
			// previous call on this instance.
			if (orientation == 3 || orientation == 0)
			{
				this.fsunX0Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z0];
				this.fsunX0Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z0];
				this.fsunX0Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z0];
				this.fsunX0Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z1];
				this.fsunX0Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z1];
				this.fsunX0Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z1];
				this.fsunX0Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z2];
				this.fsunX0Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z2];
				this.fsunX0Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z2];
				this.fsunX1Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z0];
				this.fsunX1Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z0];
				this.fsunX1Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z0];
				this.fsunX1Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z1];
				this.fsunX1Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z1];
				this.fsunX1Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z1];
				this.fsunX1Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z2];
				this.fsunX1Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z2];
				this.fsunX1Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z2];
				this.fsunX2Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z0];
				this.fsunX2Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z0];
				this.fsunX2Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z0];
				this.fsunX2Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z1];
				this.fsunX2Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z1];
				this.fsunX2Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z1];
				this.fsunX2Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z2];
				this.fsunX2Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z2];
				this.fsunX2Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z2];
				this.flightX0Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X0Y1Z1];
				this.flightX2Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X2Y1Z1];
				this.flightX1Y0Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y0Z1];
				this.flightX1Y2Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y2Z1];
				this.flightX1Y1Z2 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z2];
				this.flightX1Y1Z0 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z0];
			}
			// The half turn swaps 0 and 2 on both X and Z and leaves Y as is. The assignments come
			// in a different order from the other branches but still set each of the 27 sun fields
			// once.
			if (orientation == 4)
			{
				this.fsunX0Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z2];
				this.fsunX2Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z2];
				this.fsunX2Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z2];
				this.fsunX0Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z1];
				this.fsunX2Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z1];
				this.fsunX2Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z1];
				this.fsunX0Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y1Z0];
				this.fsunX2Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y2Z0];
				this.fsunX2Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y0Z0];
				this.fsunX1Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z2];
				this.fsunX1Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z2];
				this.fsunX1Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z2];
				this.fsunX1Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z1];
				this.fsunX1Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z1];
				this.fsunX1Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z1];
				this.fsunX1Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X1Y1Z0];
				this.fsunX1Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X1Y2Z0];
				this.fsunX1Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X1Y0Z0];
				this.fsunX2Y1Z0 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z2];
				this.fsunX0Y2Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z2];
				this.fsunX0Y0Z0 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z2];
				this.fsunX2Y1Z1 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z1];
				this.fsunX0Y2Z1 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z1];
				this.fsunX0Y0Z1 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z1];
				this.fsunX2Y1Z2 = LA_Sun_float[lightxyz + BlockBase.X0Y1Z0];
				this.fsunX0Y2Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y2Z0];
				this.fsunX0Y0Z2 = LA_Sun_float[lightxyz + BlockBase.X2Y0Z0];
				this.flightX0Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X2Y1Z1];
				this.flightX2Y1Z1 = LA_Lights_float[lightxyz + BlockBase.X0Y1Z1];
				this.flightX1Y0Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y0Z1];
				this.flightX1Y2Z1 = LA_Lights_float[lightxyz + BlockBase.X1Y2Z1];
				this.flightX1Y1Z2 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z0];
				this.flightX1Y1Z0 = LA_Lights_float[lightxyz + BlockBase.X1Y1Z2];
			}
			// This is the same swap as in CreateCubeGeometry, so the face tests below take the
			// same branches and write the same number of colours as vertices were emitted.
			BlockBase.SwapTypeOrientation(orientation, ref left, ref right, ref bottom, ref top, ref front, ref back);
			// The slope colours start from the sample above, fsunX1Y2Z1, times topFactor. vector,
			// vector2, vector3 and vector4 belong to the emitted corners vector6, vector7, vector4
			// and vector5: high -X, high +X, low -X and low +X.
			Vector3 vector = baseCol * (this.fsunX1Y2Z1 * darkFactor + num) * topFactor;
			Vector3 vector2 = vector;
			Vector3 vector3 = vector;
			Vector3 vector4 = vector;
			// These side tests are the inverse of the face tests: a different, opaque neighbour
			// darkens the two slope corners on its side instead of adding a face. For example,
			// with darkFactor 0.5 and fsunX0Y1Z1 at 0, the -X corners are halved.
			if (left != type && !Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left))
			{
				num2 = this.fsunX0Y1Z1 * darkFactor + num;
				vector *= num2;
				vector3 *= num2;
			}
			if (right != type && !Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
			{
				num2 = this.fsunX2Y1Z1 * darkFactor + num;
				vector2 *= num2;
				vector4 *= num2;
			}
			// Each corner then takes one more sample toward its own edge: Z2 for the low front
			// corners and Y2 for the high back corners.
			num2 = this.fsunX0Y1Z2 * darkFactor + num;
			vector3 *= num2;
			num2 = this.fsunX2Y1Z2 * darkFactor + num;
			vector4 *= num2;
			num2 = this.fsunX0Y2Z1 * darkFactor + num;
			vector *= num2;
			num2 = this.fsunX2Y2Z1 * darkFactor + num;
			vector2 *= num2;
			// The lamp term is added after all the multiplications, so it brightens every corner
			// by the same amount and is not dimmed by the sun samples.
			Vector3 vector5 = Vector3.One * this.flightX1Y2Z1;
			vector += vector5;
			vector2 += vector5;
			vector3 += vector5;
			vector4 += vector5;
			// Only the upper bound is clamped; for example, 0.9 + 0.3 = 1.2 becomes 1, which the
			// 255 scale below turns into 255.
			if (vector.X > 1f)
			{
				vector.X = 1f;
			}
			if (vector.Y > 1f)
			{
				vector.Y = 1f;
			}
			if (vector.Z > 1f)
			{
				vector.Z = 1f;
			}
			if (vector2.X > 1f)
			{
				vector2.X = 1f;
			}
			if (vector2.Y > 1f)
			{
				vector2.Y = 1f;
			}
			if (vector2.Z > 1f)
			{
				vector2.Z = 1f;
			}
			if (vector3.X > 1f)
			{
				vector3.X = 1f;
			}
			if (vector3.Y > 1f)
			{
				vector3.Y = 1f;
			}
			if (vector3.Z > 1f)
			{
				vector3.Z = 1f;
			}
			if (vector4.X > 1f)
			{
				vector4.X = 1f;
			}
			if (vector4.Y > 1f)
			{
				vector4.Y = 1f;
			}
			if (vector4.Z > 1f)
			{
				vector4.Z = 1f;
			}
			// Every access to BlockBase.vertArrayToLight and every advance of
			// BlockBase.lightVertIndex happens under BlockBase.vertIndexLock.
			lock (BlockBase.vertIndexLock)
			{
				// The cast to byte truncates, so 0.7 * 255 = 178.5 is stored as 178. Alpha is
				// always 255.
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector.X * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector.Y * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector.Z * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
				BlockBase.lightVertIndex++;
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector2.X * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector2.Y * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector2.Z * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
				BlockBase.lightVertIndex++;
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector3.X * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector3.Y * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector3.Z * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
				BlockBase.lightVertIndex++;
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector4.X * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector4.Y * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector4.Z * 255f);
				BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
				BlockBase.lightVertIndex++;
				// The left triangle's three colours follow its emitted order: high back, low
				// front, low back. Each starts from the side sample times leftFactor and
				// multiplies in the three X0 samples touching that corner; for example, the low
				// back corner takes X0Y1Z0, X0Y0Z1 and X0Y0Z0.
				if (left != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left))
				{
					vector = baseCol * (this.fsunX0Y1Z1 * darkFactor + num) * leftFactor;
					vector2 = vector;
					vector3 = vector;
					num2 = this.fsunX0Y1Z0 * darkFactor + num;
					vector *= num2;
					vector3 *= num2;
					num2 = this.fsunX0Y1Z2 * darkFactor + num;
					vector2 *= num2;
					num2 = this.fsunX0Y0Z1 * darkFactor + num;
					vector2 *= num2;
					vector3 *= num2;
					num2 = this.fsunX0Y0Z2 * darkFactor + num;
					vector2 *= num2;
					num2 = this.fsunX0Y0Z0 * darkFactor + num;
					vector3 *= num2;
					num2 = this.fsunX0Y2Z1 * darkFactor + num;
					vector *= num2;
					num2 = this.fsunX0Y2Z0 * darkFactor + num;
					vector *= num2;
					vector5 = Vector3.One * this.flightX0Y1Z1;
					vector += vector5;
					vector2 += vector5;
					vector3 += vector5;
					vector4 += vector5;
					if (vector.X > 1f)
					{
						vector.X = 1f;
					}
					if (vector.Y > 1f)
					{
						vector.Y = 1f;
					}
					if (vector.Z > 1f)
					{
						vector.Z = 1f;
					}
					if (vector2.X > 1f)
					{
						vector2.X = 1f;
					}
					if (vector2.Y > 1f)
					{
						vector2.Y = 1f;
					}
					if (vector2.Z > 1f)
					{
						vector2.Z = 1f;
					}
					if (vector3.X > 1f)
					{
						vector3.X = 1f;
					}
					if (vector3.Y > 1f)
					{
						vector3.Y = 1f;
					}
					if (vector3.Z > 1f)
					{
						vector3.Z = 1f;
					}
					if (vector4.X > 1f)
					{
						vector4.X = 1f;
					}
					if (vector4.Y > 1f)
					{
						vector4.Y = 1f;
					}
					if (vector4.Z > 1f)
					{
						vector4.Z = 1f;
					}
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector2.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector2.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector2.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector3.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector3.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector3.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
				}
				// The right triangle was emitted as high back, low back, low front, so here
				// vector2 is the low back corner and vector3 the low front, the reverse of the
				// left side's order.
				if (right != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
				{
					vector = baseCol * (this.fsunX2Y1Z1 * darkFactor + num) * rightFactor;
					vector2 = vector;
					vector3 = vector;
					num2 = this.fsunX2Y1Z0 * darkFactor + num;
					vector *= num2;
					vector2 *= num2;
					num2 = this.fsunX2Y1Z2 * darkFactor + num;
					vector3 *= num2;
					num2 = this.fsunX2Y0Z1 * darkFactor + num;
					vector3 *= num2;
					vector2 *= num2;
					num2 = this.fsunX2Y0Z2 * darkFactor + num;
					vector3 *= num2;
					num2 = this.fsunX2Y0Z0 * darkFactor + num;
					vector2 *= num2;
					num2 = this.fsunX2Y2Z1 * darkFactor + num;
					vector *= num2;
					num2 = this.fsunX2Y2Z0 * darkFactor + num;
					vector *= num2;
					vector5 = Vector3.One * this.flightX2Y1Z1;
					vector += vector5;
					vector2 += vector5;
					vector3 += vector5;
					vector4 += vector5;
					if (vector.X > 1f)
					{
						vector.X = 1f;
					}
					if (vector.Y > 1f)
					{
						vector.Y = 1f;
					}
					if (vector.Z > 1f)
					{
						vector.Z = 1f;
					}
					if (vector2.X > 1f)
					{
						vector2.X = 1f;
					}
					if (vector2.Y > 1f)
					{
						vector2.Y = 1f;
					}
					if (vector2.Z > 1f)
					{
						vector2.Z = 1f;
					}
					if (vector3.X > 1f)
					{
						vector3.X = 1f;
					}
					if (vector3.Y > 1f)
					{
						vector3.Y = 1f;
					}
					if (vector3.Z > 1f)
					{
						vector3.Z = 1f;
					}
					if (vector4.X > 1f)
					{
						vector4.X = 1f;
					}
					if (vector4.Y > 1f)
					{
						vector4.Y = 1f;
					}
					if (vector4.Z > 1f)
					{
						vector4.Z = 1f;
					}
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector2.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector2.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector2.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector3.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector3.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector3.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
				}
				// The back quad's four colours follow its emitted order vector7, vector6, vector9,
				// vector8: high +X, high -X, low +X and low -X. Each takes the Z0 edge and corner
				// samples on its own side.
				if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(back))
				{
					vector = baseCol * (this.fsunX1Y1Z0 * darkFactor + num) * backFactor;
					vector2 = vector;
					vector3 = vector;
					vector4 = vector;
					num2 = this.fsunX1Y2Z0 * darkFactor + num;
					vector *= num2;
					vector2 *= num2;
					num2 = this.fsunX1Y0Z0 * darkFactor + num;
					vector3 *= num2;
					vector4 *= num2;
					num2 = this.fsunX0Y1Z0 * darkFactor + num;
					vector2 *= num2;
					vector4 *= num2;
					num2 = this.fsunX2Y1Z0 * darkFactor + num;
					vector *= num2;
					vector3 *= num2;
					num2 = this.fsunX2Y2Z0 * darkFactor + num;
					vector *= num2;
					num2 = this.fsunX0Y2Z0 * darkFactor + num;
					vector2 *= num2;
					num2 = this.fsunX2Y0Z0 * darkFactor + num;
					vector3 *= num2;
					num2 = this.fsunX0Y0Z0 * darkFactor + num;
					vector4 *= num2;
					vector5 = Vector3.One * this.flightX1Y1Z0;
					vector += vector5;
					vector2 += vector5;
					vector3 += vector5;
					vector4 += vector5;
					if (vector.X > 1f)
					{
						vector.X = 1f;
					}
					if (vector.Y > 1f)
					{
						vector.Y = 1f;
					}
					if (vector.Z > 1f)
					{
						vector.Z = 1f;
					}
					if (vector2.X > 1f)
					{
						vector2.X = 1f;
					}
					if (vector2.Y > 1f)
					{
						vector2.Y = 1f;
					}
					if (vector2.Z > 1f)
					{
						vector2.Z = 1f;
					}
					if (vector3.X > 1f)
					{
						vector3.X = 1f;
					}
					if (vector3.Y > 1f)
					{
						vector3.Y = 1f;
					}
					if (vector3.Z > 1f)
					{
						vector3.Z = 1f;
					}
					if (vector4.X > 1f)
					{
						vector4.X = 1f;
					}
					if (vector4.Y > 1f)
					{
						vector4.Y = 1f;
					}
					if (vector4.Z > 1f)
					{
						vector4.Z = 1f;
					}
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector2.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector2.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector2.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector3.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector3.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector3.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector4.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector4.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector4.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
				}
				if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(bottom))
				{
					// The bottom face uses the back face's starting sample and factor, and the
					// back face's lamp sample, flightX1Y1Z0.
					vector = baseCol * (this.fsunX1Y1Z0 * darkFactor + num) * backFactor;
					vector2 = vector;
					vector3 = vector;
					vector4 = vector;
					// The corners follow the bottom quad's order vector4, vector5, vector8,
					// vector9: front -X, front +X, back -X and back +X. Each takes the Y0 samples
					// around it.
					num2 = this.fsunX1Y0Z2 * darkFactor + num;
					vector *= num2;
					vector2 *= num2;
					num2 = this.fsunX1Y0Z0 * darkFactor + num;
					vector3 *= num2;
					vector4 *= num2;
					num2 = this.fsunX2Y0Z1 * darkFactor + num;
					vector2 *= num2;
					vector4 *= num2;
					num2 = this.fsunX0Y0Z1 * darkFactor + num;
					vector *= num2;
					vector3 *= num2;
					num2 = this.fsunX0Y0Z2 * darkFactor + num;
					vector *= num2;
					num2 = this.fsunX2Y0Z2 * darkFactor + num;
					vector2 *= num2;
					num2 = this.fsunX0Y0Z0 * darkFactor + num;
					vector3 *= num2;
					num2 = this.fsunX2Y0Z0 * darkFactor + num;
					vector4 *= num2;
					vector5 = Vector3.One * this.flightX1Y1Z0;
					vector += vector5;
					vector2 += vector5;
					vector3 += vector5;
					vector4 += vector5;
					if (vector.X > 1f)
					{
						vector.X = 1f;
					}
					if (vector.Y > 1f)
					{
						vector.Y = 1f;
					}
					if (vector.Z > 1f)
					{
						vector.Z = 1f;
					}
					if (vector2.X > 1f)
					{
						vector2.X = 1f;
					}
					if (vector2.Y > 1f)
					{
						vector2.Y = 1f;
					}
					if (vector2.Z > 1f)
					{
						vector2.Z = 1f;
					}
					if (vector3.X > 1f)
					{
						vector3.X = 1f;
					}
					if (vector3.Y > 1f)
					{
						vector3.Y = 1f;
					}
					if (vector3.Z > 1f)
					{
						vector3.Z = 1f;
					}
					if (vector4.X > 1f)
					{
						vector4.X = 1f;
					}
					if (vector4.Y > 1f)
					{
						vector4.Y = 1f;
					}
					if (vector4.Z > 1f)
					{
						vector4.Z = 1f;
					}
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector2.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector2.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector2.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector3.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector3.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector3.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.R = (byte)(vector4.X * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.G = (byte)(vector4.Y * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.B = (byte)(vector4.Z * 255f);
					BlockBase.vertArrayToLight[BlockBase.lightVertIndex].Color.A = 255;
					BlockBase.lightVertIndex++;
				}
			}
		}
		/// <summary>
		/// Writes type plus an orientation shifted left by ten into the cell at posInChunk and
		/// marks the chunk dirty; it always returns true. The array index adds one to each
		/// coordinate before calling Chunk.get1DIndex.
		/// </summary>
		public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
		{
			int cellX = (int)posInChunk.X;
			int cellY = (int)posInChunk.Y;
			int cellZ = (int)posInChunk.Z;
			int type2 = targetChunk.mChunkCubeArray[Chunk.get1DIndex(cellX + 1, cellY + 1, cellZ + 1)];
			targetChunk.mDirty = true;
			int orientation = 0;
			// When hitpos and addpos differ in Y, the orientation comes from the ray's larger
			// horizontal component, putting the high edge in the direction the ray travels. For
			// example, direction (-0.8, -0.5, 0.3) has |x| > |z| and x < 0, which gives 1, with
			// the high edge at -X. A tie between |x| and |z| falls to the Z branch, and z exactly
			// 0 gives 0.
			Vector3 vector = hitpos - addpos;
			if (vector.Y != 0f)
			{
				float x = pickRay.Direction.X;
				float z = pickRay.Direction.Z;
				if (System.Math.Abs(x) > System.Math.Abs(z))
				{
					if (x < 0f)
					{
						orientation = 1;
					}
					else
					{
						orientation = 2;
					}
				}
				else if (z <= 0f)
				{
					orientation = 0;
				}
				else
				{
					orientation = 4;
				}
			}
			else
			{
				// Here the later tests override the earlier ones, so a Z difference wins over an X
				// difference; if both are 0, the orientation stays 0.
				if (vector.X < 0f)
				{
					orientation = 1;
				}
				if (vector.X > 0f)
				{
					orientation = 2;
				}
				if (vector.Z < 0f)
				{
					orientation = 3;
				}
				if (vector.Z > 0f)
				{
					orientation = 4;
				}
			}
			// For example, type 37 with orientation 2 stores 37 + 2048 = 2085, which the readers
			// split back with >> 10 and & 1023.
			orientation <<= 10;
			targetChunk.mChunkCubeArray[Chunk.get1DIndex(cellX + 1, cellY + 1, cellZ + 1)] = type + orientation;
			return true;
		}
		/// <summary>
		/// Tests the ray against the collision triangles for the orientation in blockinfo &gt;&gt;
		/// 10 and reports whether any is hit at a distance from 0 up to, but not including,
		/// maxDistance. The triangles lie in the 0..1 cube, and the ray is compared in that frame
		/// as given.
		/// </summary>
		public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
		{
			int orientation = blockinfo >> 10;
			// mOrient3Triangles is the default, so orientation 0 and any value without a branch
			// test the unturned wedge, as the drawing code does.
			System.Collections.Generic.List<Triangle> triangles = this.mOrient3Triangles;
			if (orientation == 1)
			{
				triangles = this.mOrient1Triangles;
			}
			if (orientation == 2)
			{
				triangles = this.mOrient2Triangles;
			}
			if (orientation == 3)
			{
				triangles = this.mOrient3Triangles;
			}
			if (orientation == 4)
			{
				triangles = this.mOrient4Triangles;
			}
			float minDist = maxDistance;
			bool result = false;
			using (System.Collections.Generic.List<Triangle>.Enumerator enumerator = triangles.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Triangle current = enumerator.Current;
					float dist = 0f;
					bool hit = RayIntersectTriangle(ref ray, current, ref dist);
					// Keeping the smallest distance finds the nearest hit whatever order the
					// triangles come in; a hit exactly at maxDistance is rejected.
					if (hit && dist >= 0f && dist < minDist)
					{
						minDist = dist;
						result = true;
					}
				}
			}
			// rs keeps the ray's position and has its direction scaled by the nearest hit
			// distance, or by maxDistance when nothing is hit.
			rs = ray;
			rs.Direction = rs.Direction * minDist;
			return result;
		}
		/// <summary>
		/// Fills vpc[0] to vpc[6] with the icon shape that DrawMaterialButton draws: a four-vertex
		/// slanted quad for the slope in col1 and a three-vertex side triangle in col2. Both are
		/// textured with the front tile scaled by dTX and dTY, and all positions lie at zDepth.
		/// </summary>
		internal override void CreateItem(VertexPositionColorTexture[] vpc, Color col1, Color col2, Color col3, float frontX, float frontY, float topX, float topY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
		{
			vpc[0].Color = col1;
			vpc[0].TextureCoordinate.X = frontX * dTX;
			vpc[0].TextureCoordinate.Y = frontY * dTY;
			vpc[1].Color = col1;
			vpc[1].TextureCoordinate.X = frontX * dTX + dTX;
			vpc[1].TextureCoordinate.Y = frontY * dTY;
			vpc[2].Color = col1;
			vpc[2].TextureCoordinate.X = frontX * dTX;
			vpc[2].TextureCoordinate.Y = frontY * dTY + dTY;
			vpc[3].Color = col1;
			vpc[3].TextureCoordinate.X = frontX * dTX + dTX;
			vpc[3].TextureCoordinate.Y = frontY * dTY + dTY;
			// The quad's corners are top centre at iconHeightMinusPerspectiveAmount +
			// iconHeightPerspectiveAmount, right at iconWidth, left at -iconWidth, and bottom
			// centre, so the first and last points sit highest and lowest.
			vpc[0].Position.X = 0f;
			vpc[0].Position.Y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount;
			vpc[0].Position.Z = zDepth;
			vpc[1].Position.X = iconWidth;
			vpc[1].Position.Y = iconHeightMinusPerspectiveAmount;
			vpc[1].Position.Z = zDepth;
			vpc[2].Position.X = -iconWidth;
			vpc[2].Position.Y = -iconHeightMinusPerspectiveAmount;
			vpc[2].Position.Z = zDepth;
			vpc[3].Position.X = 0f;
			vpc[3].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			vpc[3].Position.Z = zDepth;
			// The side triangle shares the quad's right corner and bottom point and adds a point
			// straight below the right corner. Entries 4, 5 and 6 copy the texture coordinates of
			// vertices 1, 3 and 2, which are set above, so these lines must stay after them.
			vpc[4].Color = col2;
			vpc[4].TextureCoordinate = vpc[1].TextureCoordinate;
			vpc[6].Color = col2;
			vpc[6].TextureCoordinate = vpc[2].TextureCoordinate;
			vpc[5].Color = col2;
			vpc[5].TextureCoordinate = vpc[3].TextureCoordinate;
			vpc[4].Position.X = iconWidth;
			vpc[4].Position.Y = iconHeightMinusPerspectiveAmount;
			vpc[4].Position.Z = zDepth;
			vpc[5].Position.X = iconWidth;
			vpc[5].Position.Y = -iconHeightMinusPerspectiveAmount;
			vpc[5].Position.Z = zDepth;
			vpc[6].Position.X = 0f;
			vpc[6].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
			vpc[6].Position.Z = zDepth;
		}
		/// <summary>
		/// Draws vpc[0..3] as a two-triangle strip and then vpc[4..6] as one triangle, so the array
		/// needs at least seven entries laid out as CreateItem fills them.
		/// </summary>
		internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
		{
			g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 0, 2);
			g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 4, 1);
		}
		/// <summary>
		/// Draws the orientation-3 collision triangles in yellow at offset through
		/// BlockBase.DrawTriangle; with num set to 0, the first branch is the one that runs.
		/// </summary>
		public void DrawCollTriangles(Vector3 offset)
		{
			int num = 0;
			if (num == 0)
			{
				foreach (Triangle current in this.mOrient3Triangles)
				{
					BlockBase.DrawTriangle(current, offset, Color.Yellow);
				}
			}
			if (num == 1)
			{
				foreach (Triangle current2 in this.mOrient1Triangles)
				{
					BlockBase.DrawTriangle(current2, offset, Color.YellowGreen);
				}
			}
			if (num == 2)
			{
				foreach (Triangle current3 in this.mOrient2Triangles)
				{
					BlockBase.DrawTriangle(current3, offset, Color.Blue);
				}
			}
			if (num == 3)
			{
				foreach (Triangle current4 in this.mOrient3Triangles)
				{
					BlockBase.DrawTriangle(current4, offset, Color.Blue);
				}
			}
			if (num == 4)
			{
				foreach (Triangle current5 in this.mOrient4Triangles)
				{
					BlockBase.DrawTriangle(current5, offset, Color.Blue);
				}
			}
		}
		/// <summary>
		/// The wedge's eight triangles centred on the origin; Init builds the four orientation
		/// lists from them, and they are never moved into the cell themselves.
		/// </summary>
		private System.Collections.Generic.List<Triangle> mBoxTriangles;
		/// <summary>
		/// Collision triangles in the 0..1 cell for orientations 1, 2, 3 and 4; Pick uses the
		/// orientation-3 list for orientation 0 as well.
		/// </summary>
		private System.Collections.Generic.List<Triangle> mOrient1Triangles;
		private System.Collections.Generic.List<Triangle> mOrient2Triangles;
		private System.Collections.Generic.List<Triangle> mOrient3Triangles;
		private System.Collections.Generic.List<Triangle> mOrient4Triangles;
		/// <summary>
		/// Sunlight samples for the 3x3x3 cells around the block, filled by LightCubeGeometry after
		/// the orientation remap. The digits 0, 1 and 2 give the position along each axis, and
		/// X1Y1Z1 is the middle sample, which every orientation maps to itself. These fields are
		/// instance state and are overwritten on each call.
		/// </summary>
		private float fsunX0Y1Z0;
		private float fsunX0Y2Z0;
		private float fsunX0Y0Z0;
		private float fsunX0Y1Z1;
		private float fsunX0Y2Z1;
		private float fsunX0Y0Z1;
		private float fsunX0Y1Z2;
		private float fsunX0Y2Z2;
		private float fsunX0Y0Z2;
		private float fsunX1Y1Z0;
		private float fsunX1Y2Z0;
		private float fsunX1Y0Z0;
		private float fsunX1Y1Z1;
		private float fsunX1Y2Z1;
		private float fsunX1Y0Z1;
		private float fsunX1Y1Z2;
		private float fsunX1Y2Z2;
		private float fsunX1Y0Z2;
		private float fsunX2Y1Z0;
		private float fsunX2Y2Z0;
		private float fsunX2Y0Z0;
		private float fsunX2Y1Z1;
		private float fsunX2Y2Z1;
		private float fsunX2Y0Z1;
		private float fsunX2Y1Z2;
		private float fsunX2Y2Z2;
		private float fsunX2Y0Z2;
		/// <summary>
		/// Lamp samples for the six face neighbours, remapped the same way. The slope uses the one
		/// above, the sides use X0 and X2, and the back and bottom faces both use Z0.
		/// </summary>
		private float flightX0Y1Z1;
		private float flightX2Y1Z1;
		private float flightX1Y0Z1;
		private float flightX1Y2Z1;
		private float flightX1Y1Z2;
		private float flightX1Y1Z0;
		/// <summary>
		/// Set in Init to the box from (0, 0, 0) to (1, 1, 1); its centre gives the offset for the
		/// collision lists.
		/// </summary>
		private BoundingBox collisionBB = default(BoundingBox);
	}
}
