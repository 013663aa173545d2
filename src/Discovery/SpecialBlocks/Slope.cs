using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;
namespace Discovery.SpecialBlocks
{
	public class Slope : BlockBase
	{
		/// <summary>
		/// This method builds the ramp's collision triangles once, in local coordinates centred on
		/// the origin. It then keeps a copy for each facing, moved into the 0 to 1 cube.
		/// </summary>
		public override void Init()
		{
			mBoxTriangles = new System.Collections.Generic.List<Triangle>();
			mOrient1Triangles = new System.Collections.Generic.List<Triangle>();
			mOrient2Triangles = new System.Collections.Generic.List<Triangle>();
			mOrient3Triangles = new System.Collections.Generic.List<Triangle>();
			mOrient4Triangles = new System.Collections.Generic.List<Triangle>();
			Vector3 zero = Vector3.Zero;
			Vector3 zero2 = Vector3.Zero;
			Vector3 zero3 = Vector3.Zero;
			Vector3 zero4 = Vector3.Zero;
			Vector3 zero5 = Vector3.Zero;
			Vector3 zero6 = Vector3.Zero;
			this.collisionBB = new BoundingBox(Vector3.Zero, Vector3.One);
			float num = 0.5f;
			Vector3 vector = this.collisionBB.Max * 0.5f + this.collisionBB.Min * 0.5f;
			float num2 = 1f;
			zero.X = -num;
			zero.Y = (-num) * num2;
			zero.Z = num;
			zero2.X = num;
			zero2.Y = (-num) * num2;
			zero2.Z = num;
			zero3.X = -num;
			zero3.Y = num * num2;
			zero3.Z = -num;
			zero4.X = num;
			zero4.Y = num * num2;
			zero4.Z = -num;
			zero5.X = -num;
			zero5.Y = (-num) * num2;
			zero5.Z = -num;
			zero6.X = num;
			zero6.Y = (-num) * num2;
			zero6.Z = -num;
			// There are eight triangles: two for the slope, one for each triangular side, two for
			// the back wall at -Z, and two for the floor. The top edge is at z = -0.5, so the ramp
			// rises toward -Z.
			this.mBoxTriangles.Add(new Triangle(zero3, zero4, zero));
			this.mBoxTriangles.Add(new Triangle(zero4, zero2, zero));
			this.mBoxTriangles.Add(new Triangle(zero3, zero, zero5));
			this.mBoxTriangles.Add(new Triangle(zero4, zero6, zero2));
			this.mBoxTriangles.Add(new Triangle(zero4, zero3, zero6));
			this.mBoxTriangles.Add(new Triangle(zero3, zero5, zero6));
			this.mBoxTriangles.Add(new Triangle(zero, zero2, zero5));
			this.mBoxTriangles.Add(new Triangle(zero2, zero6, zero5));
			// The centre of the collision box is (0.5, 0.5, 0.5). Y is set again to the same 0.5
			// value.
			vector.Y = 0.5f;
			Matrix identity = Matrix.CreateTranslation(vector);
			// Facing 3 is the unrotated ramp.
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, identity, this.mOrient3Triangles);
			Matrix identity2 = Matrix.CreateRotationY(1.57079637f);
			// XNA uses row vectors, so Multiply(rotation, translation) turns the ramp about its
			// own centre first and then moves it into the cell. Swapping the order would turn it
			// about the cell corner instead.
			Matrix identity3 = Matrix.Multiply(identity2, identity);
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, identity3, this.mOrient1Triangles);
			identity2 = Matrix.CreateRotationY(-1.57079637f);
			identity3 = Matrix.Multiply(identity2, identity);
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, identity3, this.mOrient2Triangles);
			identity2 = Matrix.CreateRotationY(3.14159274f);
			identity3 = Matrix.Multiply(identity2, identity);
			BlockBase.GetTranslatedCopy(this.mBoxTriangles, identity3, this.mOrient4Triangles);
		}
		public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
		{
			Vector3 vector = Vector3.One;
			Color color = new Color(vector);
			Vector3 vector2 = Vector3.Zero;
			Vector3 vector3 = Vector3.Zero;
			Vector3 vector4 = Vector3.Zero;
			Vector3 vector5 = Vector3.Zero;
			Vector3 vector6 = Vector3.Zero;
			Vector3 vector7 = Vector3.Zero;
			Vector3 vector8 = Vector3.Zero;
			Vector3 vector9 = Vector3.Zero;
			// The block's cell runs from y-1 to y, so its centre height is y - 0.5. Line 128 sets
			// that same value again.
			BoundingBox box = new BoundingBox(new Vector3((float)xChunk, (float)(y - 1), (float)zChunk), new Vector3((float)(xChunk + 1), (float)y, (float)(zChunk + 1)));
			float num = 0.5f;
			Vector3 vector10 = (box.Max + box.Min) * 0.5f;
			vector2.X = -num;
			vector2.Y = num;
			vector2.Z = num;
			vector3.X = num;
			vector3.Y = num;
			vector3.Z = num;
			vector4.X = -num;
			vector4.Y = -num;
			vector4.Z = num;
			vector5.X = num;
			vector5.Y = -num;
			vector5.Z = num;
			vector6.X = -num;
			vector6.Y = num;
			vector6.Z = -num;
			vector7.X = num;
			vector7.Y = num;
			vector7.Z = -num;
			vector8.X = -num;
			vector8.Y = -num;
			vector8.Z = -num;
			vector9.X = num;
			vector9.Y = -num;
			vector9.Z = -num;
			Matrix matrix = Matrix.Identity;
			Matrix matrix2 = Matrix.Identity;
			// Bits 10 and up of type hold the facing (0 to 4) and the low 10 bits hold the block
			// id, as written by SetToChunk. For example, id 37 facing 2 is stored as 37 + (2 <<
			// 10) = 2085, and 2085 >> 10 = 2.
			int num2 = type >> 10;
			if (num2 == 1)
			{
				matrix = Matrix.CreateRotationY(1.57079637f);
			}
			if (num2 == 2)
			{
				matrix = Matrix.CreateRotationY(-1.57079637f);
			}
			if (num2 == 3)
			{
				// A rotation of 2π leaves the vertices where they are, so facing 3 matches the
				// unrotated facing 0 up to float rounding.
				matrix = Matrix.CreateRotationY(6.28318548f);
			}
			if (num2 == 4)
			{
				matrix = Matrix.CreateRotationY(3.14159274f);
			}
			// matrix2 starts as the identity, so after this step it equals the rotation. That
			// rotation is then applied before the move to the cell centre.
			Matrix.Multiply(ref matrix2, ref matrix, out matrix2);
			vector10.Y = (float)y - 0.5f;
			Matrix matrix3 = Matrix.CreateTranslation(vector10);
			Matrix matrix4 = Matrix.Multiply(matrix2, matrix3);
			Vector3.Transform(ref vector2, ref matrix4, out vector2);
			Vector3.Transform(ref vector3, ref matrix4, out vector3);
			Vector3.Transform(ref vector4, ref matrix4, out vector4);
			Vector3.Transform(ref vector5, ref matrix4, out vector5);
			Vector3.Transform(ref vector6, ref matrix4, out vector6);
			Vector3.Transform(ref vector7, ref matrix4, out vector7);
			Vector3.Transform(ref vector8, ref matrix4, out vector8);
			Vector3.Transform(ref vector9, ref matrix4, out vector9);
			float num3 = 0f;
			float num4 = 0f;
			float num5 = 0f;
			float num6 = 0f;
			float num7 = 0f;
			float num8 = 0f;
			float num9 = 0f;
			float num10 = 0f;
			float num11 = 0f;
			float num12 = 0f;
			float num13 = 0f;
			float num14 = 0f;
			Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(type & 1023, out num3, out num4, out num5, out num6, out num7, out num8, out num9, out num10, out num11, out num12, out num13, out num14);
			// The texture atlas is a 16 by 16 grid of tiles. A tile index times 1/16 gives the
			// tile's corner. For example, tile (3, 4) covers u from 0.1875 to 0.25 and v from 0.25
			// to 0.3125.
			float num15 = 0.0625f;
			float num16 = 0.0625f;
			float num17 = num3 * num15;
			float num18 = num4 * num16;
			float num19 = num17 + num15;
			float num20 = num18 + num16;
			// The bottom face takes its UVs from the last pair of tile indices. All the other
			// faces use the first pair.
			float num21 = num11 * num15;
			float num22 = num12 * num15;
			float num23 = num13 * num15;
			float num24 = num14 * num16;
			float num25 = num23 + num15;
			float num26 = num24 + num16;
			// Vertex indices are shorts, so the running vertex count of the buffer being built has
			// to stay within the short range for these indices to be right.
			short num27 = (short)BlockBase.vertListToAdd.Count;
			// The first four vertices are the sloped face: the top edge (vector6, vector7 at local
			// -Z) and the bottom edge (vector4, vector5 at local +Z). This face is always emitted,
			// whatever the neighbours are.
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector6, color, new Vector2(num17, num18)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
			BlockBase.currIndex++;
			num27 += 1;
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector7, color, new Vector2(num19, num18)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
			BlockBase.currIndex++;
			num27 += 1;
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector4, color, new Vector2(num17, num20)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
			BlockBase.currIndex++;
			num27 += 1;
			BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector5, color, new Vector2(num19, num20)));
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
			BlockBase.currIndex++;
			num27 += 1;
			// The quad is split into triangles (base, base+1, base+2) and (base+3, base+2,
			// base+1). At this point num27 is base+4, so num27-2 is base+2 and num27-3 is base+1.
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(num27 - 2);
			BlockBase.currIndex++;
			BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(num27 - 3);
			BlockBase.currIndex++;
			// Neighbours are remapped into the block's own frame before the face tests, so "left",
			// "back" and so on below refer to the unrotated ramp and not to world axes.
			BlockBase.SwapTypeOrientation(num2, ref left, ref right, ref bottom, ref top, ref front, ref back);
			// The left and right sides are triangles, because the ramp's side profile is a right
			// triangle. Each side is emitted only when the neighbour is a different block type and
			// has transparency, so two touching ramps of the same type hide their shared sides.
			if (left != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(left))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector6, color, new Vector2(num17, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector4, color, new Vector2(num19, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector8, color, new Vector2(num17, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
			}
			if (right != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector7, color, new Vector2(num19, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector9, color, new Vector2(num19, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector5, color, new Vector2(num17, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
			}
			// The back and bottom faces are full quads. They test only the neighbour's
			// transparency and not its type.
			if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(back))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector7, color, new Vector2(num17, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector6, color, new Vector2(num19, num18)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector9, color, new Vector2(num17, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector8, color, new Vector2(num19, num20)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(num27 - 2);
				BlockBase.currIndex++;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(num27 - 3);
				BlockBase.currIndex++;
			}
			if (Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(bottom))
			{
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector4, color, new Vector2(num23, num24)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector5, color, new Vector2(num25, num24)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector8, color, new Vector2(num23, num26)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.vertListToAdd.Add(new VertexPositionColorTexture(vector9, color, new Vector2(num25, num26)));
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = num27;
				BlockBase.currIndex++;
				num27 += 1;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(num27 - 2);
				BlockBase.currIndex++;
				BlockBase.indexArrayToAdd[BlockBase.currIndex] = (short)(num27 - 3);
				BlockBase.currIndex++;
			}
		}
		/// <summary>
		/// This method writes vertex colours in the same order and under the same face conditions
		/// that CreateCubeGeometry used to add vertices: 4 for the slope, 3 for the left side, 3
		/// for the right side, 4 for the back and 4 for the bottom. If either method changes a
		/// condition or an order, lightVertIndex no longer lines up with the vertices it colours.
		/// </summary>
		public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
		{
			// Sun samples are mixed as sun * darkFactor + (1 - darkFactor). With darkFactor 0.6, a
			// sun value of 0 gives 0.4 and a sun value of 1 gives 1.0, so unlit areas never go
			// fully black.
			float num = 1f - darkFactor;
			float num2 = 1f;
			num2 = num2 * darkFactor + num;
			// Each orientation branch copies the 3x3x3 sun neighbourhood and the six face lamp
			// samples into fields named in the block's local frame. This lets the shading code
			// below stay the same for every facing.
			int num3 = type >> 10;
			if (num3 == 1)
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
			if (num3 == 2)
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
			// Facing 0 (the default for blocks with no facing bits) is shaded the same way as
			// facing 3, with no remapping.
			if (num3 == 3 || num3 == 0)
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
			if (num3 == 4)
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
			// The neighbour ids are swapped into the same local frame as the light samples, so the
			// face tests below match the ones made in CreateCubeGeometry.
			BlockBase.SwapTypeOrientation(num3, ref left, ref right, ref bottom, ref top, ref front, ref back);
			// These four colours are the slope's corner colours. Each starts from the sun sample
			// above the block, is darkened by the neighbouring samples, and then has the lamp
			// light added.
			Vector3 vector = baseCol * (this.fsunX1Y2Z1 * darkFactor + num) * topFactor;
			Vector3 vector2 = vector;
			Vector3 vector3 = vector;
			Vector3 vector4 = vector;
			// Corner darkening from the left side applies only when the left neighbour is opaque.
			// When it is transparent, that side is emitted as its own face and is shaded
			// separately below.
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
			num2 = this.fsunX0Y1Z2 * darkFactor + num;
			vector3 *= num2;
			num2 = this.fsunX2Y1Z2 * darkFactor + num;
			vector4 *= num2;
			num2 = this.fsunX0Y2Z1 * darkFactor + num;
			vector *= num2;
			num2 = this.fsunX2Y2Z1 * darkFactor + num;
			vector2 *= num2;
			Vector3 vector5 = Vector3.One * this.flightX1Y2Z1;
			vector += vector5;
			vector2 += vector5;
			vector3 += vector5;
			vector4 += vector5;
			// Each channel is clamped to 1 before the byte cast. Once lamp light is added, a
			// channel can go above 1, and for example 1.3 * 255 would not fit in a byte.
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
			// lightVertIndex and vertArrayToLight are shared statics, so the whole run of writes
			// for this block is made under one lock. This keeps the block's vertices contiguous.
			lock (BlockBase.vertIndexLock)
			{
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
				// Only three colours are written for a side face, to match its three vertices.
				// vector4 is still brightened and clamped here, but it is not stored.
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
				if (right != type && Game1.Instance.mBlockDefinitions.HasBlockTypeTransparancy(right))
				{
					vector = baseCol * (this.fsunX0Y1Z1 * darkFactor + num) * rightFactor;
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
					// back face's lamp sample at line 819.
					vector = baseCol * (this.fsunX1Y1Z0 * darkFactor + num) * backFactor;
					vector2 = vector;
					vector3 = vector;
					vector4 = vector;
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
		/// This method stores the block with a facing chosen from how it was placed. It always
		/// returns true and marks the chunk dirty so that its mesh is rebuilt.
		/// </summary>
		public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Ray pickRay)
		{
			int num = (int)posInChunk.X;
			int num2 = (int)posInChunk.Y;
			int num3 = (int)posInChunk.Z;
			// The chunk cube array is indexed with a +1 offset on each axis, so position (0,0,0)
			// in the chunk maps to cell (1,1,1).
			int type2 = targetChunk.mChunkCubeArray[Chunk.get1DIndex(num + 1, num2 + 1, num3 + 1)];
			targetChunk.mDirty = true;
			int num4 = 0;
			// hitpos - addpos tells which face of the target block was clicked. A non-zero Y means
			// a top or bottom face, and in that case the facing comes from the view direction.
			Vector3 vector = hitpos - addpos;
			if (vector.Y != 0f)
			{
				float x = pickRay.Direction.X;
				float z = pickRay.Direction.Z;
				// The dominant horizontal axis of the pick ray picks the facing. For example, a
				// direction of (-0.8, -0.3, 0.2) gives |x| > |z| and x < 0, so the facing is 1.
				if (System.Math.Abs(x) > System.Math.Abs(z))
				{
					if (x < 0f)
					{
						num4 = 1;
					}
					else
					{
						num4 = 2;
					}
				}
				else if (z <= 0f)
				{
					// Here the facing is 0 and not 3. Both are drawn, shaded and picked the same
					// way.
					num4 = 0;
				}
				else
				{
					num4 = 4;
				}
			}
			else
			{
				// When a side face is hit, the facing follows that face's offset. The Z tests come
				// last, so if both X and Z are non-zero, Z wins.
				if (vector.X < 0f)
				{
					num4 = 1;
				}
				if (vector.X > 0f)
				{
					num4 = 2;
				}
				if (vector.Z < 0f)
				{
					num4 = 3;
				}
				if (vector.Z > 0f)
				{
					num4 = 4;
				}
			}
			// The facing goes into bits 10 and up. type is expected to hold only the block id
			// here, because the facing is added and not OR-ed in.
			num4 <<= 10;
			targetChunk.mChunkCubeArray[Chunk.get1DIndex(num + 1, num2 + 1, num3 + 1)] = type + num4;
			return true;
		}
		public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
		{
			// The triangles are stored in the unit cube from 0 to 1, so the ray must already be in
			// the block's local coordinates. Facing 0, and any value outside 1 to 4, uses the
			// facing 3 set.
			int num = blockinfo >> 10;
			System.Collections.Generic.List<Triangle> list = this.mOrient3Triangles;
			if (num == 1)
			{
				list = this.mOrient1Triangles;
			}
			if (num == 2)
			{
				list = this.mOrient2Triangles;
			}
			if (num == 3)
			{
				list = this.mOrient3Triangles;
			}
			if (num == 4)
			{
				list = this.mOrient4Triangles;
			}
			float num2 = maxDistance;
			bool result = false;
			using (System.Collections.Generic.List<Triangle>.Enumerator enumerator = list.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					Triangle current = enumerator.Current;
					float num3 = 0f;
					bool flag = RayIntersectTriangle(ref ray, current, ref num3);
					// Only hits in front of the ray origin count, and each hit must be closer than
					// the best so far. The result is the nearest triangle within maxDistance.
					if (flag && num3 >= 0f && num3 < num2)
					{
						num2 = num3;
						result = true;
					}
				}
			}
			rs = ray;
			// rs.Direction is scaled by the hit distance. For a unit direction, its length is then
			// the distance to the hit. When nothing is hit, the scale is maxDistance and the
			// method returns false.
			rs.Direction = rs.Direction * num2;
			return result;
		}
		/// <summary>
		/// The icon needs at least 7 vertices. Entries 0 to 3 form a two-triangle strip for the
		/// front face in col1. Entries 4 to 6 form a single triangle for the side in col2, which
		/// gives the ramp's profile.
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
			vpc[4].Color = col2;
			// The side triangle reuses the front face's UVs, so both faces show the same texture
			// tile.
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
		internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
		{
			// The draw counts must match CreateItem: 2 strip triangles from vertex 0, and 1
			// triangle from vertex 4.
			g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 0, 2);
			g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, vpc, 4, 1);
		}
		public void DrawCollTriangles(Vector3 offset)
		{
			// num is fixed at 0, so only the facing 3 set is drawn, in yellow.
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
		private System.Collections.Generic.List<Triangle> mBoxTriangles;
		private System.Collections.Generic.List<Triangle> mOrient1Triangles;
		private System.Collections.Generic.List<Triangle> mOrient2Triangles;
		private System.Collections.Generic.List<Triangle> mOrient3Triangles;
		private System.Collections.Generic.List<Triangle> mOrient4Triangles;
		/// <summary>
		/// Per-call scratch values for the sun samples, filled by LightCubeGeometry in the block's
		/// local frame. In each name, 0, 1 and 2 on an axis mean below, at and above the block on
		/// that axis.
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
		/// Lamp light samples for the six face neighbours, in the block's local frame.
		/// </summary>
		private float flightX0Y1Z1;
		private float flightX2Y1Z1;
		private float flightX1Y0Z1;
		private float flightX1Y2Z1;
		private float flightX1Y1Z2;
		private float flightX1Y1Z0;
		private BoundingBox collisionBB = default(BoundingBox);
	}
}
