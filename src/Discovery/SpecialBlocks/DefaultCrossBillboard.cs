/*
 * Defines a block drawn as two crossed vertical quads, which form an X seen from above, instead of
 * a cube. Init builds the matching collision shape once: four triangles forming the two diagonal
 * planes of the cell, sized by the collision width and height given to the constructor.
 * CreateCubeGeometry and LightCubeGeometry pass the cell's corners and light samples to BlockBase
 * helpers for rendering. Pick ray-tests the collision triangles, and IsValidPlacement limits where
 * the block may go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery.SpecialBlocks
{
	public class DefaultCrossBillboard : BlockBase
	{
		/// <summary>
		/// Scratch corner points, overwritten by each CreateCubeGeometry call.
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
		/// Texture coordinates filled on each call by GetTexCoordsForBlockType; only the front pair
		/// is used for drawing.
		/// </summary>
		protected float leftX = 0f;
		protected float leftY = 0f;
		protected float rightX = 0f;
		protected float rightY = 0f;
		protected float frontX = 0f;
		protected float frontY = 0f;
		protected float backX = 0f;
		protected float backY = 0f;
		protected float topX = 0f;
		protected float topY = 0f;
		protected float bottomX = 0f;
		protected float bottomY = 0f;
		
		const float CROSS_COLL_OFFSET = 0.5f;
		private List<SollaRio.Triangle> mCrossTriangles;

		/// <summary>
		/// Half-width of the collision planes and their height. Init reads these, so the
		/// constructor sets them before calling it.
		/// </summary>
		private float mCollWidth = CROSS_COLL_OFFSET;
		private float mCollHeight = CROSS_COLL_OFFSET;

		public DefaultCrossBillboard(float alpha, float collWidth, float collHeight)
		{
			mAlphaValue = alpha;
			mCollWidth = collWidth;
			mCollHeight = collHeight;
			Init();
		}

		public override void Init()
		{
			mAlphaValue = 0.5f;
			mCrossTriangles = new List<SollaRio.Triangle>();

			Vector3 v0 = Vector3.Zero;
			Vector3 v1 = Vector3.Zero;
			Vector3 v2 = Vector3.Zero;
			Vector3 v3 = Vector3.Zero;
			Vector3 v4 = Vector3.Zero;
			Vector3 v5 = Vector3.Zero;
			Vector3 v6 = Vector3.Zero;
			Vector3 v7 = Vector3.Zero;

			// The corners of a box with half-width w, centred on the origin in X and Z, running
			// from y = 0 up to mCollHeight.
			v0.X = -mCollWidth;
			v0.Y = mCollHeight;
			v0.Z = mCollWidth;

			v1.X = mCollWidth;
			v1.Y = mCollHeight;
			v1.Z = mCollWidth;

			v2.X = -mCollWidth;
			v2.Y = 0f;
			v2.Z = mCollWidth;

			v3.X = mCollWidth;
			v3.Y = 0f;
			v3.Z = mCollWidth;

			v4.X = -mCollWidth;
			v4.Y = mCollHeight;
			v4.Z = -mCollWidth;

			v5.X = mCollWidth;
			v5.Y = mCollHeight;
			v5.Z = -mCollWidth;

			v6.X = -mCollWidth;
			v6.Y = 0f;
			v6.Z = -mCollWidth;

			v7.X = mCollWidth;
			v7.Y = 0f;
			v7.Z = -mCollWidth;

			// v4-v1-v6 and v1-v3-v6 span the diagonal from (-w,-w) to (w,w) in X and Z; v0-v5-v2
			// and v5-v7-v2 span the other diagonal. With w = 0.5 the planes reach the cell's
			// corners.
			mCrossTriangles.Add(new SollaRio.Triangle(v4, v1, v6));
			mCrossTriangles.Add(new SollaRio.Triangle(v1, v3, v6));
			mCrossTriangles.Add(new SollaRio.Triangle(v0, v5, v2));
			mCrossTriangles.Add(new SollaRio.Triangle(v5, v7, v2));

			// Shifting by 0.5 in X and Z moves the centre of the cross from the origin to the
			// middle of a unit cell whose corner is at the origin, so (-0.5, y, -0.5) becomes (0,
			// y, 0).
			Vector3 translation = new Vector3(0.5f, 0f, 0.5f);
			Matrix m = Matrix.CreateTranslation(translation);

			// The list is copied first because it is cleared and then refilled with the translated
			// triangles.
			List<SollaRio.Triangle> copyTri = new List<SollaRio.Triangle>(mCrossTriangles);
			mCrossTriangles.Clear();

			BlockBase.GetTranslatedCopy(copyTri, m, mCrossTriangles);
		}

		public override bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
		{
			if (!base.IsValidPlacement(addCubePosInt, type, hitCubePosInt))
			{
				return false;
			}

			Terrain terrain = Game1.Instance.Terrain;
			// The cell below must be walkable, so the block needs ground under it.
			if (!terrain.IsWalkable((int)addCubePosInt.X, (int)(addCubePosInt.Y - 1), (int)addCubePosInt.Z))
			{
				return false;
			}

			int targetTerrainType = terrain.GetTerrainType((int)addCubePosInt.X, (int)addCubePosInt.Y, (int)addCubePosInt.Z);
			if (targetTerrainType == 9)
			{
				return false;
			}

			return true;
		}
        
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
			int textureType = type;
			Vector3 baseCol = Vector3.One;
			Color baseColor = new Color(baseCol);

			Game1 game = Game1.Instance;
			game.mBlockDefinitions.GetTexCoordsForBlockType(textureType, out leftX, out leftY, out rightX, out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY, out bottomX, out bottomY);
			
			// These are the corners of the unit cell: X runs from xChunk to xChunk+1, Z from
			// zChunk to zChunk+1, and Y from y-1 (p2, p3, p6, p7) to y (p0, p1, p4, p5). For (3,
			// 10, 5), p0 is (3, 10, 6) and p7 is (4, 9, 5).
			p0.X=xChunk; p0.Y=y; p0.Z=zChunk+1;
			p1.X=xChunk+1; p1.Y=y; p1.Z=zChunk+1;
			p2.X=xChunk; p2.Y=y-1; p2.Z=zChunk+1;
			p3.X=xChunk+1; p3.Y=y-1; p3.Z=zChunk+1;
			p4.X=xChunk; p4.Y=y; p4.Z=zChunk;
			p5.X=xChunk+1; p5.Y=y; p5.Z=zChunk;
			p6.X=xChunk; p6.Y=y-1; p6.Z=zChunk;
			p7.X=xChunk+1; p7.Y=y-1; p7.Z=zChunk;
			
			// Only the front texture coordinates are passed, so every face of the cross shows the
			// same tile.
			BlockBase.CreateCrossBillboard(ref p0,
				                  ref p1,
				                  ref p2,
				                  ref p3,
				                  ref p4,
				                  ref p5,
				                  ref p6,
				                  ref p7,
				                  frontX,
				                  frontY);	
		}
		
		public override void LightCubeGeometry(ref Vector3 baseCol, int type, int left, int right, int bottom, int top, int front, int back, int lightxyz, float[] LA_Sun_float, float[] LA_Lights_float)
		{                                   
			// Sun light is the brighter of the two samples at offsets X1Y1Z1 and X1Y2Z1 from
			// lightxyz; lamp light uses only the X1Y1Z1 sample.
			BlockBase.LightCrossBillboard(ref baseCol,			                                      
			                                Math.Max(LA_Sun_float[lightxyz + BlockBase.X1Y1Z1], LA_Sun_float[lightxyz + BlockBase.X1Y2Z1]),
			                                LA_Lights_float[lightxyz + BlockBase.X1Y1Z1]);
		}
		
		public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
		{
			// Keeps the nearest hit whose distance is at least 0 and below maxDistance. The
			// triangles are in cell-local coordinates, so the ray is compared in that frame.
			float _shortestDist = maxDistance;
			bool result = false;
			foreach (SollaRio.Triangle t in this.mCrossTriangles)
			{
				float tempDist = 0;
				bool RayResult = this.RayIntersectTriangle( ref ray , t , ref tempDist);
				if (RayResult && tempDist >= 0f && tempDist < _shortestDist)
				{
					_shortestDist = tempDist;
					result = true;
				}
			}

			
			// rs is the input ray with Direction scaled by the hit distance, or by maxDistance on
			// a miss; for a unit direction, Position + Direction is the hit point.
			rs = ray;
			rs.Direction *= _shortestDist;
			
			return result;
		}
		
		/// <summary>
		/// Runs the same test as Pick over any triangle list. shortestDist and isHit are passed by
		/// reference, so results add up across several calls.
		/// </summary>
		void PickLoop(List<SollaRio.Triangle> checkTriangles, Ray ray, ref float shortestDist, ref bool isHit, out Ray rs)
		{
			foreach (SollaRio.Triangle t in checkTriangles)
			{
				float tempDist = 0;
				bool RayResult = this.RayIntersectTriangle( ref ray , t , ref tempDist);
				if (RayResult && tempDist >= 0f && tempDist < shortestDist)
				{
					shortestDist = tempDist;
					isHit = true;
				}
			}
			rs = ray;
			rs.Direction *= shortestDist;
		}
		
		internal override void DrawMaterialButton(GraphicsDevice g, VertexPositionColorTexture[] vpc)
		{
			// Draws three strips of two triangles each, starting at vertices 0, 4 and 8, so vpc
			// must hold at least 12 vertices.
			g.DrawUserPrimitives<VertexPositionColorTexture>(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, vpc, 0, 2);
			g.DrawUserPrimitives<VertexPositionColorTexture>(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, vpc, 4, 2);
			g.DrawUserPrimitives<VertexPositionColorTexture>(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip, vpc, 8, 2);
		}
		
		public void DrawCollTriangles(Vector3 offset)
		{
			List<SollaRio.Triangle> currentTriangles = this.mCrossTriangles;
			
			// Draws each collision triangle in yellow, shifted by offset, to show the pick shape.
			foreach (SollaRio.Triangle t in currentTriangles)
			{
				DrawTriangle(t, offset, Color.Yellow);
			}
		}
	}
}
