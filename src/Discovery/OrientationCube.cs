/*
 * Builds a translucent unit cube whose faces all show one cell of a shared 2×2 GUI texture, and
 * draws only the one face picked by the orientation. The constructor builds the geometry once as a
 * 36-vertex triangle list. The list is already moved to the given cell and shrunk slightly so it
 * sits inside that cell. Draw borrows the game-wide graphics device and alpha-test effect, adds
 * the mPosition translation, and tints the face red when DeleteBlock is set. It then puts back the
 * rasterizer state, effect alpha and diffuse color. Orientation and DeleteBlock can change between
 * frames without rebuilding the vertices.
 */
#region

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace Discovery
{
    public class OrientationCube
    {
        private Texture2D mTexture;
        /// <summary>
        /// Six faces, each made of two triangles of three vertices, so each face takes six
        /// consecutive entries starting at a multiple of 6; Draw depends on that layout when it
        /// picks a start index.
        /// </summary>
        private readonly VertexPositionColorTexture[] mVertices = new VertexPositionColorTexture[36];
        private bool mDeleteBlock;
        /// <summary>
        /// Extra world translation applied in Draw on top of the position built into the vertices;
        /// at its default of zero, the built-in position alone places the cube.
        /// </summary>
        public Vector3 mPosition = Vector3.Zero;
        /// <summary>
        /// Chooses the face Draw renders: 0 is y=0, 1 is x=0, 2 is x=1, 3 is z=-1, 4 is z=0, 5 is
        /// y=1; any other value falls to start index 0, the same face as 5.
        /// </summary>
        private int mOrientation = 0;

        public int Orientation
        {
            get { return mOrientation; }
            set { mOrientation = value; }
        }

        /// <summary>
        /// When true, Draw tints the rendered face red instead of leaving the diffuse color white.
        /// </summary>
        public bool DeleteBlock
        {
            get { return mDeleteBlock; }
            set { mDeleteBlock = value; }
        }


        public OrientationCube(Vector3 pos)
        {
            Init(pos);
        }

        private void Init(Vector3 pos)
        {
            // The raw geometry spans z from -1 to 0, so adding 1 here makes the cube cover pos.Z
            // to pos.Z+1, as it already does on x and y.
            pos.Z += 1.0f;
            mTexture = Game1.Instance.GUITexture;

            // The texture is treated as a 2×2 grid, so each cell is 0.5 of the texture's width and
            // height.
            const int TEXW = 2;
            const int TEXH = 2;
            const float TEX_WIDTH_RATIO = 1.0f/TEXW;
            const float TEX_HEIGHT_RATIO = 1.0f/TEXH;

            var col = Color.White;
            // Vertex alpha of 228 out of 255, slightly below opaque.
            col.A = 228;

            // tx=1, ty=0 selects u 0.5..1 and v 0..0.5. Every face below resets to these same
            // values, so all six faces show the same cell. Within each face the six vertices go
            // corner (u0,v0), (u1,v0), (u0,v1), (u1,v1), then repeat the third and second, giving
            // two triangles that share a diagonal.
            int tx = 1;
            int ty = 0;
            // Face on the y=1 plane, spanning x 0..1 and z -1..0.
            mVertices[0].Position = new Vector3(0, 1, -1);
            mVertices[0].Color = col;
            mVertices[0].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[1].Position = new Vector3(1, 1, -1);
            mVertices[1].Color = col;
            mVertices[1].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[2].Position = new Vector3(0, 1, 0);
            mVertices[2].Color = col;
            mVertices[2].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[3].Position = new Vector3(1, 1, 0);
            mVertices[3].Color = col;
            mVertices[3].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO,
                                                         ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[4].Position = new Vector3(0, 1, 0);
            mVertices[4].Color = col;
            mVertices[4].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[5].Position = new Vector3(1, 1, -1);
            mVertices[5].Color = col;
            mVertices[5].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);


            // Face on the z=0 plane.
            tx = 1;
            ty = 0;
            mVertices[6].Position = new Vector3(0, 1, 0);
            mVertices[6].Color = col;
            mVertices[6].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[7].Position = new Vector3(1, 1, 0);
            mVertices[7].Color = col;
            mVertices[7].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[8].Position = new Vector3(0, 0, 0);
            mVertices[8].Color = col;
            mVertices[8].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[9].Position = new Vector3(1, 0, 0);
            mVertices[9].Color = col;
            mVertices[9].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO,
                                                         ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[10].Position = new Vector3(0, 0, 0);
            mVertices[10].Color = col;
            mVertices[10].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[11].Position = new Vector3(1, 1, 0);
            mVertices[11].Color = col;
            mVertices[11].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            // Face on the x=0 plane.
            tx = 1;
            ty = 0;
            mVertices[12].Position = new Vector3(0, 1, -1);
            mVertices[12].Color = col;
            mVertices[12].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[13].Position = new Vector3(0, 1, 0);
            mVertices[13].Color = col;
            mVertices[13].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[14].Position = new Vector3(0, 0, -1);
            mVertices[14].Color = col;
            mVertices[14].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[15].Position = new Vector3(0, 0, 0);
            mVertices[15].Color = col;
            mVertices[15].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO,
                                                          ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[16].Position = new Vector3(0, 0, -1);
            mVertices[16].Color = col;
            mVertices[16].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[17].Position = new Vector3(0, 1, 0);
            mVertices[17].Color = col;
            mVertices[17].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            // Face on the x=1 plane.
            tx = 1;
            ty = 0;
            mVertices[18].Position = new Vector3(1, 1, 0);
            mVertices[18].Color = col;
            mVertices[18].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[19].Position = new Vector3(1, 1, -1);
            mVertices[19].Color = col;
            mVertices[19].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[20].Position = new Vector3(1, 0, 0);
            mVertices[20].Color = col;
            mVertices[20].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[21].Position = new Vector3(1, 0, -1);
            mVertices[21].Color = col;
            mVertices[21].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO,
                                                          ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[22].Position = new Vector3(1, 0, 0);
            mVertices[22].Color = col;
            mVertices[22].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[23].Position = new Vector3(1, 1, -1);
            mVertices[23].Color = col;
            mVertices[23].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);


            // Face on the z=-1 plane.
            tx = 1;
            ty = 0;
            mVertices[24].Position = new Vector3(1, 1, -1);
            mVertices[24].Color = col;
            mVertices[24].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[25].Position = new Vector3(0, 1, -1);
            mVertices[25].Color = col;
            mVertices[25].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[26].Position = new Vector3(1, 0, -1);
            mVertices[26].Color = col;
            mVertices[26].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[27].Position = new Vector3(0, 0, -1);
            mVertices[27].Color = col;
            mVertices[27].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO,
                                                          ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[28].Position = new Vector3(1, 0, -1);
            mVertices[28].Color = col;
            mVertices[28].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[29].Position = new Vector3(0, 1, -1);
            mVertices[29].Color = col;
            mVertices[29].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            // Face on the y=0 plane.
            tx = 1;
            ty = 0;
            mVertices[30].Position = new Vector3(0, 0, 0);
            mVertices[30].Color = col;
            mVertices[30].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[31].Position = new Vector3(1, 0, 0);
            mVertices[31].Color = col;
            mVertices[31].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            mVertices[32].Position = new Vector3(0, 0, -1);
            mVertices[32].Color = col;
            mVertices[32].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[33].Position = new Vector3(1, 0, -1);
            mVertices[33].Color = col;
            mVertices[33].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO,
                                                          ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[34].Position = new Vector3(0, 0, -1);
            mVertices[34].Color = col;
            mVertices[34].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO + TEX_HEIGHT_RATIO);

            mVertices[35].Position = new Vector3(1, 0, 0);
            mVertices[35].Color = col;
            mVertices[35].TextureCoordinate = new Vector2((tx)*TEX_WIDTH_RATIO + TEX_WIDTH_RATIO, ty*TEX_HEIGHT_RATIO);

            // Scale factor that shrinks the cube about its own centre, leaving a 0.025 gap on each
            // side of the unit cell.
            float k = 0.95f;
            // The raw cube's centre is (0.5, 0.5, -0.5), so adding move puts the centre at the
            // origin before scaling, and subtracting it moves the centre back. Example: (1,1,0)
            // becomes (0.5,0.5,0.5), then (0.475,0.475,0.475), then (0.975,0.975,-0.025).
            var move = new Vector3(-0.5f, -0.5f, 0.5f);

            for (int i = 0; i < mVertices.Length; i++)
            {
                var ver = mVertices[i];
                ver.Position += move;
                ver.Position *= k;
                ver.Position -= move;

                // Shift into place using pos, after its Z adjustment. Shrinking happens first so
                // that it is centred on the cube and not on the world origin.
                ver.Position += pos;
                mVertices[i] = ver;
            }
        }


        public void Draw()
        {
            GraphicsDevice device = Game1.Instance.GraphicsDevice;
            AlphaTestEffect alphaEffect = Game1.Instance.AlphaEffect;
            // Alpha-test threshold; pixels whose final alpha fails the effect's comparison against
            // 120 are discarded and not blended.
            alphaEffect.ReferenceAlpha = 120;
            // The device is shared, so its current rasterizer state is saved here and put back at
            // the end of Draw.
            RasterizerState origState = device.RasterizerState;
            // No culling, so the single quad shows from either side whatever the winding of its
            // triangles.
            device.RasterizerState = RasterizerState.CullNone;

            // Vertices already hold the cell position; this only adds mPosition on top.
            alphaEffect.World = Matrix.CreateTranslation(mPosition.X, mPosition.Y, mPosition.Z);
            alphaEffect.Texture = mTexture;

            alphaEffect.Alpha = 0.6f;
            // Vector3.Right is (1,0,0), which zeroes green and blue for a red tint. Otherwise the
            // color stays at whatever the shared effect holds; this method leaves it at white on
            // exit.
            if (mDeleteBlock)
                alphaEffect.DiffuseColor = Vector3.Right;
            // Apply must come after every parameter change above, or the GPU draws with stale
            // values.
            alphaEffect.CurrentTechnique.Passes[0].Apply();

            int index = 0;
            // Maps each orientation to the first vertex of one face's six-vertex block; see the
            // mOrientation field for which plane each value selects.
            switch (mOrientation)
            {
                case 0:
                    index = 30;
                    break;
                case 1:
                    index = 12;
                    break;
                case 2:
                    index = 18;
                    break;
                case 3:
                    index = 24;
                    break;
                case 4:
                    index = 6;
                    break;
                case 5:
                    index = 0;
                    break;
            }

            // Draws two triangles, six vertices, starting at index, so only one face of the
            // 36-vertex cube is rendered.
            device.DrawUserPrimitives(PrimitiveType.TriangleList, mVertices, index, 2);
            // Alpha and diffuse color are reset because the effect comes from Game1.Instance and
            // is reused, so later draws would otherwise inherit the translucency or red tint.
            alphaEffect.Alpha = 1;
            alphaEffect.DiffuseColor = Vector3.One;
            device.RasterizerState = origState;
        }
    }
}
