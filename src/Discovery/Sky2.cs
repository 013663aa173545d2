/*
 * Draws a scrolling sky centred on the camera. Init builds a 16x16 grid of cells bent into a dome
 * whose height drops with the square of distance from the centre, and stores it once in a vertex
 * buffer. Update advances texture offsets by the wind direction times elapsed time and records the
 * view position. Draw then sets linear filtering, turns the mesh about Y by the accumulated X
 * offset and moves it to the view position before drawing. The constructor calls Init, so
 * Terrain.MapHeight, Terrain.ChunkSize and the game's graphics device must be ready at
 * construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace Discovery
{
    public class Sky2
    {
        /// <summary>
        /// Height of the dome's centre, taken from Terrain.MapHeight.
        /// </summary>
        private float mSkyHeight = 0;
        /// <summary>
        /// Edge length of one grid cell.
        /// </summary>
        private float mSkyDim = 0;
        /// <summary>
        /// Cells on each side of the centre; Init sets this to 8, giving a 16x16 grid.
        /// </summary>
        private float mRepeat = 0;
        /// <summary>
        /// Texture offsets accumulated from the wind; Draw also uses mTexX as the rotation angle.
        /// </summary>
        private float mTexX = 0;
        private float mTexY = 0;

        private Vector3 mWindDirection;
        public Vector3 WindDirection { get { return mWindDirection; } set { mWindDirection = value; } }

        private Texture2D mTexture;

        /// <summary>
        /// Where the dome is centred when drawn; Update sets it to the view position on each call.
        /// </summary>
        private Vector3 mOffsetPos;

        private SamplerState mSamplerState;

        /// <summary>
        /// Four corners per cell, whose texture coordinates Update rewrites with the current
        /// offsets.
        /// </summary>
        private VertexPositionColorTexture[] mQuadVertices = new VertexPositionColorTexture[4];

        private VertexBuffer mSkyVB;
        private int mSkyVBTriangleCount = 0;

        public Sky2(Texture2D texture)
        {
            mTexture = texture;
            mRepeat = 1.0f;
            mSkyHeight = Terrain.MapHeight;
            
            // Wind speed scales with sky height: each unit of msec adds 0.00005 of the height to
            // both offsets.
            mWindDirection = new Vector3(mSkyHeight * 0.00005f, mSkyHeight * 0.00005f, 0);

            Init(Vector3.Zero);

        }

        private void Init(Vector3 viewpos)
        {
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mOffsetPos = viewpos;

            // Each cell spans 12 terrain chunks along a side.
            mSkyDim = Terrain.ChunkSize * 12;

            // With 8 cells on each side of the centre, the grid spans -8 to +8 cells in X and Z,
            // 256 cells in total.
            mRepeat = 8;
            float left = -mRepeat * mSkyDim;
            float up = -mRepeat * mSkyDim;
            float right = mRepeat * mSkyDim;
            float down = mRepeat * mSkyDim;

            // sl is the half-extent used to normalise X and Z to the range -1 to 1; sh is how far
            // the dome falls at a normalised X of 1.
            float sl = mRepeat * mSkyDim;
            float sh = mSkyHeight * 10;

            // 16 * 8 * 8 = 1024, which is 256 cells times four corners. The buffer below needs 24
            // * 64 = 1536, which is 256 cells times six vertices.
            mQuadVertices = new VertexPositionColorTexture[(int)(16 * mRepeat * mRepeat)];

            VertexPositionColorTexture[] l_SkyVertices = new VertexPositionColorTexture[(int)(24 * mRepeat * mRepeat)];

            int index = 0;

            for (float y = up; y < down; y += mSkyDim)
            {
                left = -mRepeat * mSkyDim; //reset 
                for (float x = left; x < right; x += mSkyDim)
                {
                    mQuadVertices[index].Position = new Vector3(x, mSkyHeight, y + mSkyDim);
                    // Y = H - 10H * ((x/sl)^2 + (z/sl)^2 / 2). At the centre Y = H; at x = sl, z =
                    // 0 it is -9H; at a corner it is H - 15H = -14H. Z counts half as much as X,
                    // so the dome falls off more slowly along Z.
                    mQuadVertices[index].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(mQuadVertices[index].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(mQuadVertices[index].Position.Z / sl), 2.0) / 2));
                    mQuadVertices[index].Color = Color.White;
                    // Each cell maps the texture once, from (mTexX, mTexY) to one unit further in
                    // both directions, so the texture repeats across cells.
                    mQuadVertices[index].TextureCoordinate = new Vector2(mTexX, mTexY);

                    mQuadVertices[index + 1].Position = new Vector3(x + mSkyDim, mSkyHeight, y + mSkyDim);
                    mQuadVertices[index + 1].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(mQuadVertices[index + 1].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(mQuadVertices[index + 1].Position.Z / sl), 2.0) / 2));
                    mQuadVertices[index + 1].Color = Color.White;
                    mQuadVertices[index + 1].TextureCoordinate = new Vector2(this.mTexX + 1, this.mTexY);

                    mQuadVertices[index + 2].Position = new Vector3(x, mSkyHeight, y);
                    mQuadVertices[index + 2].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(mQuadVertices[index + 2].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(mQuadVertices[index + 2].Position.Z / sl), 2.0) / 2));
                    mQuadVertices[index + 2].Color = Color.White;
                    mQuadVertices[index + 2].TextureCoordinate = new Vector2(mTexX, mTexY + 1);

                    mQuadVertices[index + 3].Position = new Vector3(x + mSkyDim, mSkyHeight, y);
                    mQuadVertices[index + 3].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(mQuadVertices[index + 3].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(mQuadVertices[index + 3].Position.Z / sl), 2.0) / 2));
                    mQuadVertices[index + 3].Color = Color.White;
                    mQuadVertices[index + 3].TextureCoordinate = new Vector2(mTexX + 1, mTexY + 1);

                    index += 4;

                    left += mSkyDim;
                }
                up += mSkyDim;
            }

            left = -mRepeat * mSkyDim;
            up = -mRepeat * mSkyDim;
            right = mRepeat * mSkyDim;
            down = mRepeat * mSkyDim;

            index = 0;

            // The second pass emits two triangles per cell for the vertex buffer, using the same
            // positions and dome formula as above.
            for (float y = up; y < down; y += mSkyDim)
            {
                left = -mRepeat * mSkyDim;
                for (float x = left; x < right; x += mSkyDim)
                {
                    // First triangle: back-left, back-right, front-left, where back means z +
                    // mSkyDim.
                    l_SkyVertices[index].Position = new Vector3(x, mSkyHeight, y + mSkyDim);
                    l_SkyVertices[index].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(l_SkyVertices[index].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(l_SkyVertices[index].Position.Z / sl), 2.0) / 2));
                    l_SkyVertices[index].Color = Color.White;
                    l_SkyVertices[index].TextureCoordinate = new Vector2(mTexX, mTexY);

                    l_SkyVertices[index + 1].Position = new Vector3(x + mSkyDim, mSkyHeight, y + mSkyDim);
                    l_SkyVertices[index + 1].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(l_SkyVertices[index + 1].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(l_SkyVertices[index + 1].Position.Z / sl), 2.0) / 2));
                    l_SkyVertices[index + 1].Color = Color.White;
                    l_SkyVertices[index + 1].TextureCoordinate = new Vector2(mTexX + 1, mTexY);

                    l_SkyVertices[index + 2].Position = new Vector3(x, mSkyHeight, y);
                    l_SkyVertices[index + 2].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(l_SkyVertices[index + 2].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(l_SkyVertices[index + 2].Position.Z / sl), 2.0) / 2));
                    l_SkyVertices[index + 2].Color = Color.White;
                    l_SkyVertices[index + 2].TextureCoordinate = new Vector2(mTexX, mTexY + 1);

                    // Second triangle: back-right, front-right, front-left, sharing the diagonal
                    // with the first.
                    l_SkyVertices[index + 3].Position = new Vector3(x + mSkyDim, mSkyHeight, y + mSkyDim);
                    l_SkyVertices[index + 3].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(l_SkyVertices[index + 3].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(l_SkyVertices[index + 3].Position.Z / sl), 2.0) / 2));
                    l_SkyVertices[index + 3].Color = Color.White;
                    l_SkyVertices[index + 3].TextureCoordinate = new Vector2(mTexX + 1, mTexY);

                    l_SkyVertices[index + 4].Position = new Vector3(x + mSkyDim, mSkyHeight, y);
                    l_SkyVertices[index + 4].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(l_SkyVertices[index + 4].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(l_SkyVertices[index + 4].Position.Z / sl), 2.0) / 2));
                    l_SkyVertices[index + 4].Color = Color.White;
                    l_SkyVertices[index + 4].TextureCoordinate = new Vector2(mTexX + 1, mTexY + 1);

                    l_SkyVertices[index + 5].Position = new Vector3(x, mSkyHeight, y);
                    l_SkyVertices[index + 5].Position.Y = mSkyHeight - (float)(sh * (Math.Pow(Math.Abs(l_SkyVertices[index + 5].Position.X / sl), 2.0) +
                        Math.Pow(Math.Abs(l_SkyVertices[index + 5].Position.Z / sl), 2.0) / 2));
                    l_SkyVertices[index + 5].Color = Color.White;
                    l_SkyVertices[index + 5].TextureCoordinate = new Vector2(mTexX, mTexY + 1);
                    index += 6;
                    left += mSkyDim;
                }
                up += mSkyDim;
            }

            // The mesh is built once here with the texture offsets at their values at this time.
            mSkyVB = new VertexBuffer(Game1.Instance.GraphicsDevice, typeof(VertexPositionColorTexture), l_SkyVertices.Length, BufferUsage.None);
            mSkyVB.SetData<VertexPositionColorTexture>(l_SkyVertices);

            // Three vertices per triangle: 1536 / 3 = 512 triangles.
            mSkyVBTriangleCount = l_SkyVertices.Length / 3;
        }

        /// <summary>
        /// Updates the billboard moving it forward in a direction
        /// </summary>
        /// <param name="msec"></param>
        public void Update(float msec, Vector3 viewpos)
        {
            //Move the billboard forward. 
            mTexX += this.mWindDirection.X * msec;
            // Offsets accumulate wind times msec on every call; they feed the quad texture
            // coordinates below and Draw's rotation.
            mTexY += this.mWindDirection.Y * msec;

            mOffsetPos = viewpos;

            //Update the UV coordinates for the billboard primarily for non-generated cloud textures
            int l_quadcount = (int)(4 * this.mRepeat * this.mRepeat);
            // There are 256 quads of four vertices, so i runs from 0 to 1020 in steps of 4, and
            // each corner is set to the offset plus 0 or 1 as in Init.
            for (int i = 0; i < l_quadcount * 4; i += 4)
            {
                mQuadVertices[i].TextureCoordinate.X = this.mTexX;
                mQuadVertices[i].TextureCoordinate.Y = this.mTexY;

                mQuadVertices[i + 1].TextureCoordinate.X = this.mTexX + 1;
                mQuadVertices[i + 1].TextureCoordinate.Y = this.mTexY;

                mQuadVertices[i + 2].TextureCoordinate.X = this.mTexX;
                mQuadVertices[i + 2].TextureCoordinate.Y = this.mTexY + 1;

                mQuadVertices[i + 3].TextureCoordinate.X = this.mTexX + 1;
                mQuadVertices[i + 3].TextureCoordinate.Y = this.mTexY + 1;
            }
        }

        public void Draw(GraphicsDevice g, BasicEffect eff)
        {
            // The current sampler state is saved and restored after drawing, so linear filtering
            // stays local to the sky.
            SamplerState backup = g.SamplerStates[0];

            g.SamplerStates[0] = mSamplerState;

            // Fog is turned off and the sky texture is bound on the shared effect before its pass
            // is applied.
            eff.FogEnabled = false;
            eff.Texture = mTexture;
            eff.TextureEnabled = true;

            Matrix l_transmat;
            l_transmat = Matrix.CreateTranslation(mOffsetPos);
            Matrix l_rotmat = Matrix.Identity;
            // Rotation about Y uses mTexX as radians, so the sky turns as wind accumulates. It
            // comes before the translation, so the dome spins in place around the view position.
            Matrix.CreateRotationY(this.mTexX, out l_rotmat);
            eff.World = Matrix.Multiply(l_rotmat, l_transmat);
            // Applied after the world matrix is set so that the draw uses it.
            eff.CurrentTechnique.Passes[0].Apply();

            Game1.Instance.GraphicsDevice.SetVertexBuffer(mSkyVB);
            // All 512 triangles are drawn in one call.
            Game1.Instance.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, mSkyVBTriangleCount);

            g.SamplerStates[0] = backup;
        }

    }
}
