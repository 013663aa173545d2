/*
 * Builds the 36 vertices of one textured unit cube in world space, as six faces of two triangles
 * each, with no shared-vertex indexing. The constructor fills the public array once through Init,
 * and nothing else in the class changes it. The cube spans from pos to pos + (1, 1, -1): +X, +Y
 * (Vector3.Up) and −Z. Texture coordinates pick one tile of an atlas split into 16 by 16 tiles:
 * the top uses tile (0,0), the four sides use (3,0) and the bottom uses (2,0).
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Discovery
{
  public class ChunkCube
    {
        /// <summary>
        /// 6 faces × 2 triangles × 3 vertices = 36. Init writes every slot. Because the array is
        /// public, callers can read or change it directly.
        /// </summary>
        public VertexPositionColorTexture[] mVertices = new VertexPositionColorTexture[36];
        
        /// <summary>
        /// Positions are final world coordinates fixed at construction. To move the cube, build a
        /// new instance or rewrite the array.
        /// </summary>
        public ChunkCube(Vector3 pos)
        {
            Init(pos);
        }

        /// <summary>
        /// Faces are written in this order: top, z = pos.Z, x = pos.X, x = pos.X + 1, z = pos.Z -
        /// 1, bottom. Each face lists corners A, B, C, then D, C, B, so its two triangles share the
        /// diagonal B–C.
        /// </summary>
        private void Init(Vector3 pos)
        {
            // The atlas is treated as 16 tiles across and 16 down.
            float size_x = 16.0f;
            float size_y = 16.0f;

            // One tile's width and height in texture space: 1 / 16 = 0.0625.
            float d_x = 1.0f / size_x;
            float d_y = 1.0f / size_y;


            // Tile column x and row y. With (0,0) the top face samples u and v in the range 0 to
            // 0.0625.
            int x = 0;
            int y = 0;

            // Top face, all at height pos.Y + 1.
            mVertices[0].Position = pos + Vector3.Up + new Vector3(0, 0, -1);
            mVertices[0].Color = Color.White;
            mVertices[0].TextureCoordinate = new Vector2(x * d_x, y * d_y);

            mVertices[1].Position = pos + Vector3.Up + new Vector3(1, 0, -1);
            mVertices[1].Color = Color.White;
            mVertices[1].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);
            
            mVertices[2].Position = pos + Vector3.Up;
            mVertices[2].Color = Color.White;
            mVertices[2].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);
            
            // Every face uses the same UV pattern. The first corner gets (u, v), the second (u+d,
            // v), the third (u, v+d) and the fourth (u+d, v+d). Slots 4 and 5 repeat the third and
            // second corners with their UVs.
            mVertices[3].Position = pos + Vector3.Up + new Vector3(1, 0, 0);
            mVertices[3].Color = Color.White;
            mVertices[3].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y + d_y);

            mVertices[4].Position = pos + Vector3.Up;
            mVertices[4].Color = Color.White;
            mVertices[4].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);
            
            mVertices[5].Position = pos + Vector3.Up + new Vector3(1, 0, -1);
            mVertices[5].Color = Color.White;
            mVertices[5].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            // Side tile (3,0): u runs from 3 × 0.0625 = 0.1875 to 0.25, and v from 0 to 0.0625.
            // The later assignments reset the same tile, so to change one side, edit the x and y
            // set just before that side's six vertices.
            x = 3;
            y = 0;
            
            // Face at z = pos.Z. Its upper edge gets v and its lower edge v + d, so row 0 of the
            // tile lands at the top.
            mVertices[6].Position = pos + Vector3.Up;
            mVertices[6].Color = Color.White;
            mVertices[6].TextureCoordinate = new Vector2(x * d_x, y * d_y);
            
            mVertices[7].Position = pos + Vector3.Up + new Vector3(1, 0, 0);
            mVertices[7].Color = Color.White;
            mVertices[7].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);
            
            mVertices[8].Position = pos;
            mVertices[8].Color = Color.White;
            mVertices[8].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[9].Position = pos + new Vector3(1, 0, 0);
            mVertices[9].Color = Color.White;
            mVertices[9].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y + d_y);
            
            mVertices[10].Position = pos;
            mVertices[10].Color = Color.White;
            mVertices[10].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);
            
            mVertices[11].Position = pos + Vector3.Up + new Vector3(1, 0, 0);
            mVertices[11].Color = Color.White;
            mVertices[11].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            x = 3;
            y = 0;

            // Face at x = pos.X, spanning z from pos.Z - 1 to pos.Z.
            mVertices[12].Position = pos + Vector3.Up + new Vector3(0, 0, -1);
            mVertices[12].Color = Color.White;
            mVertices[12].TextureCoordinate = new Vector2(x * d_x, y * d_y);
            
            mVertices[13].Position = pos + Vector3.Up;
            mVertices[13].Color = Color.White;
            mVertices[13].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            mVertices[14].Position = pos + new Vector3(0, 0, -1);
            mVertices[14].Color = Color.White;
            mVertices[14].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[15].Position = pos;
            mVertices[15].Color = Color.White;
            mVertices[15].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y + d_y);
            
            mVertices[16].Position = pos + new Vector3(0, 0, -1);
            mVertices[16].Color = Color.White;
            mVertices[16].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[17].Position = pos + Vector3.Up;
            mVertices[17].Color = Color.White;
            mVertices[17].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            x = 3;
            y = 0;

            // Face at x = pos.X + 1.
            mVertices[18].Position = pos + Vector3.Up + new Vector3(1, 0, 0);
            mVertices[18].Color = Color.White;
            mVertices[18].TextureCoordinate = new Vector2(x * d_x, y * d_y);

            mVertices[19].Position = pos + Vector3.Up + new Vector3(1, 0, -1);
            mVertices[19].Color = Color.White;
            mVertices[19].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            mVertices[20].Position = pos + new Vector3(1, 0, 0);
            mVertices[20].Color = Color.White;
            mVertices[20].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);
            
            mVertices[21].Position = pos + new Vector3(1, 0, -1);
            mVertices[21].Color = Color.White;
            mVertices[21].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y + d_y);
            
            mVertices[22].Position = pos + new Vector3(1, 0, 0);
            mVertices[22].Color = Color.White;
            mVertices[22].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[23].Position = pos + Vector3.Up + new Vector3(1, 0, -1);
            mVertices[23].Color = Color.White;
            mVertices[23].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            x = 3;
            y = 0;

            // Face at z = pos.Z - 1.
            mVertices[24].Position = pos + Vector3.Up + new Vector3(1, 0, -1);
            mVertices[24].Color = Color.White;
            mVertices[24].TextureCoordinate = new Vector2(x * d_x, y * d_y);

            mVertices[25].Position = pos + Vector3.Up + new Vector3(0, 0, -1);
            mVertices[25].Color = Color.White;
            mVertices[25].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            mVertices[26].Position = pos + new Vector3(1, 0, -1);
            mVertices[26].Color = Color.White;
            mVertices[26].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[27].Position = pos + new Vector3(0, 0, -1);
            mVertices[27].Color = Color.White;
            mVertices[27].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y + d_y);

            mVertices[28].Position = pos + new Vector3(1, 0, -1);
            mVertices[28].Color = Color.White;
            mVertices[28].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[29].Position = pos + Vector3.Up + new Vector3(0, 0, -1);
            mVertices[29].Color = Color.White;
            mVertices[29].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            // Bottom tile (2,0): u runs from 0.125 to 0.1875.
            x = 2;
            y = 0;
            
            // Bottom face, all at height pos.Y.
            mVertices[30].Position = pos;
            mVertices[30].Color = Color.White;
            mVertices[30].TextureCoordinate = new Vector2(x * d_x, y * d_y);

            mVertices[31].Position = pos + new Vector3(1, 0, 0);
            mVertices[31].Color = Color.White;
            mVertices[31].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);

            mVertices[32].Position = pos + new Vector3(0, 0, -1);
            mVertices[32].Color = Color.White;
            mVertices[32].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[33].Position = pos + new Vector3(1, 0, -1);
            mVertices[33].Color = Color.White;
            mVertices[33].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y + d_y);

            mVertices[34].Position = pos + new Vector3(0, 0, -1);
            mVertices[34].Color = Color.White;
            mVertices[34].TextureCoordinate = new Vector2(x * d_x, y * d_y + d_y);

            mVertices[35].Position = pos + new Vector3(1, 0, 0);
            mVertices[35].Color = Color.White;
            mVertices[35].TextureCoordinate = new Vector2(x * d_x + d_x, y * d_y);
        }

    }
}
