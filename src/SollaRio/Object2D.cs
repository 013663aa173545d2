/*
 * Draws a textured quad centred on Position that can show one tile of a texture atlas and fade in
 * and out over a time window. The tile setters and the constructor rebuild the four vertices and
 * the bounding box through InitBillBoard. Draw translates the effect to Position, works out the
 * alpha and draws the quad as a triangle strip, while ContainsPoint tests a point against the box
 * in local space. Changing Width, Height, Depth or DiffuseColor directly takes effect only after
 * InitBillBoard is called again.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SollaRio
{
    public class Object2D
    {
        protected Texture2D mBillboardTexture;

        public Texture2D BillboardTexture
        {
            get { return mBillboardTexture; }
            set { mBillboardTexture = value; }
        }

        /// <summary>
        /// Vertices are ordered top-left, top-right, bottom-left, bottom-right, which forms the two
        /// triangles of the strip.
        /// </summary>
        protected VertexPositionColorTexture[] mVPC = new VertexPositionColorTexture[4];
        public Vector3 Position;

        public Vector3 Direction;

        public Color DiffuseColor;   // vertex color of the billboard
        /// <summary>
        /// Width and Height are half-extents: the quad spans -Width to Width and -Height to Height,
        /// so a Width of 1 gives a quad 2 units wide.
        /// </summary>
        public float Width, Height, Depth;

        /// <summary>
        /// Start, End, FadeTime and MSec are read only when EnableFade is true, and nothing here
        /// advances MSec.
        /// </summary>
        public float Alpha;
        public float Start;
        public float End;
        public float FadeTime;
        public float MSec;

        protected BoundingBox mBoundingBox;
        protected float mStartTexX;
        protected float mStartTexY;
        protected float mDX;
        protected float mDY;

        protected int mTilesX;
        protected int mTilesY;
        protected int mActiveTileX;
        protected int mActiveTileY;

        public bool EnableFade;

        /// <summary>
        /// Example: TilesX 4 with ActiveTileX 2 gives mDX 0.25, so U runs from 0.5 to 0.75.
        /// </summary>
        public int TilesX
        {
            get { return mTilesX; }
            set
            {
                mTilesX = value;
                mDX = (1.0f / mTilesX);
                mStartTexX = mDX * mActiveTileX;

                InitBillBoard();
            }
        }
        public int TilesY
        {
            get { return mTilesY; }
            set
            {
                mTilesY = value;
                mDY = (1.0f / mTilesY);
                mStartTexY = mDY * mActiveTileY;


                InitBillBoard();
            }
        }
        /// <summary>
        /// Each setter recomputes the start from both the tile count and the active tile, so they
        /// can be set in either order.
        /// </summary>
        public int ActiveTileX
        {
            get { return mActiveTileX; }
            set
            {
                mActiveTileX = value;

                mStartTexX = mDX * mActiveTileX;

                InitBillBoard();
            }
        }
        public int ActiveTileY
        {
            get { return mActiveTileY; }
            set
            {
                mActiveTileY = value;
                mStartTexY = mDY * mActiveTileY;


                InitBillBoard();
            }
        }


        protected bool mVisible = true;
        public bool Visible
        {
            get
            {
                return mVisible;
            }
            set
            {
                mVisible = value;
            }
        }


        public Object2D(float width, float height, float depth, Texture2D texture)
        {
            DiffuseColor = Color.White;
            Width = width;
            Height = height;
            Depth = depth;
            Alpha = 1.0f;
            FadeTime = 2.0f;
            EnableFade = false;
            MSec = 0.0f;

            // The setters each call InitBillBoard, so the vertices are rebuilt several times here,
            // and the final explicit call sees all values. The texture is assigned afterwards
            // because InitBillBoard does not use it.
            TilesX = 1;
            TilesY = 1;
            mStartTexX = 0.0f;
            mStartTexY = 0.0f;

            ActiveTileX = 0;
            ActiveTileY = 0;

            InitBillBoard();

            Position = Vector3.Zero;
            Direction = Vector3.Zero;

            mBillboardTexture = texture;
        }

        public virtual void Draw(GraphicsDevice g, BasicEffect eff)
        {
            if (!mVisible)
                return;
            Matrix tempWorld = eff.World;
            eff.World = Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);

            eff.Texture = mBillboardTexture;

            float a = Alpha;
            // Example: with Start 0, End 10 and FadeTime 2, MSec 1 and MSec 9 both give 0.5, MSec
            // 5 gives 1, and MSec 12 gives 0.
            if (EnableFade)
            {
                a = 0.0f;

                if (MSec > Start && MSec < End)
                {
                    a = 1.0f;

                    if (MSec > (End - FadeTime) && MSec < End)
                        a = (End - MSec) / FadeTime;

                    // The start ramp is checked second, so it wins when the two fade windows
                    // overlap.
                    if (MSec > (Start) && MSec < (Start + FadeTime))
                        a = (MSec - Start) / FadeTime;
                }

            }
            // While fading, the Alpha field is ignored.
            eff.Alpha = a;

            //Draws the bill board
            eff.CurrentTechnique.Passes[0].Apply();
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVPC, 0, 2);

            // Restores the effect so later draws start from full alpha and the previous world
            // matrix.
            eff.Alpha = 1.0f;
            eff.World = tempWorld;
        }

        public virtual void InitBillBoard()
        {
            //SET UP VERTEX COORDINATE & UVS
            //TRIANGLE STRIP
            //CREATES A 2D SQUARE

            mVPC[0].Color = DiffuseColor;
            mVPC[0].TextureCoordinate.X = mStartTexX;
            mVPC[0].TextureCoordinate.Y = mStartTexY;

            mVPC[1].Color = DiffuseColor;
            mVPC[1].TextureCoordinate.X = mStartTexX + mDX;
            mVPC[1].TextureCoordinate.Y = mStartTexY;

            mVPC[2].Color = DiffuseColor;
            mVPC[2].TextureCoordinate.X = mStartTexX;
            mVPC[2].TextureCoordinate.Y = mStartTexY + mDY;

            mVPC[3].Color = DiffuseColor;
            mVPC[3].TextureCoordinate.X = mStartTexX + mDX;
            mVPC[3].TextureCoordinate.Y = mStartTexY + mDY;

            mVPC[0].Position.X = -(Width);
            mVPC[0].Position.Y = (Height);
            mVPC[0].Position.Z = Depth;

            mVPC[1].Position.X = (Width);
            mVPC[1].Position.Y = (Height);
            mVPC[1].Position.Z = Depth;

            mVPC[2].Position.X = -(Width);
            mVPC[2].Position.Y = -(Height);
            mVPC[2].Position.Z = Depth;

            mVPC[3].Position.X = (Width);
            mVPC[3].Position.Y = -(Height);
            mVPC[3].Position.Z = Depth;

            // The box runs from the bottom-left to the top-right corner, with z fixed from -1 to 1
            // regardless of Depth.
            mBoundingBox = new BoundingBox
                (new Vector3(mVPC[2].Position.X, mVPC[2].Position.Y, -1),
                new Vector3(mVPC[1].Position.X, mVPC[1].Position.Y, 1));
        }

        public bool ContainsPoint(Vector3 pos)
        {
            // Subtracts Position so the point is tested in the quad's local frame.
            return (mBoundingBox.Contains(pos - Position) == ContainmentType.Contains);
        }
    }
}
