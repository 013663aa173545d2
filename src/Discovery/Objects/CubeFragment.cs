/*
 * A short-lived textured tetrahedron that flies off a broken block under gravity while tumbling.
 * Init builds the geometry once from one 16x16 atlas tile and the sky light color, and it sets the
 * lifetime and random spin rates. Update then advances age, velocity, position and spin. Draw
 * renders the fragment through a temporary world matrix. The age in mMSec, compared with
 * mLifetime, drives both Active and Destroy, so Reset and the Active setter restart or end a
 * fragment by rewriting the age alone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Discovery;
using SollaRio;

namespace Discovery.Objects
{
    /// <summary>
    /// an individual cube flying off a destroyed block
    /// </summary>
    public class CubeFragment
        : DynamicObject
    {
           #region private fields

        // fields    
        private float mLifetime;
        /// <summary>
        /// The age limit that mMSec is compared with; a lifetime of zero or less makes the fragment
        /// inactive from the start.
        /// </summary>
        public float Lifetime { get { return mLifetime; } set { mLifetime = value; } }

        private float mSize = 1.0f;

        protected Texture2D mBillboardTexture;
        public Texture2D BillboardTexture { get { return mBillboardTexture;} set { mBillboardTexture = value; } }

        /// <summary>
        /// The sky light color captured when Init runs and baked into the vertex colors, so later
        /// sky changes only reach a fragment when Init runs again.
        /// </summary>
        private Color DiffuseColor;

        // vertex buffer
        protected VertexPositionColorTexture[] mVPC;

        // cached list of indices
        protected short[] mTriangleIndices;

        // individual fragment rotation, randomized
        private float mRotX;
        private float mRotZ;
        /// <summary>
        /// Spin rates set by Init and multiplied by the step in Update; the accumulated angles feed
        /// the world matrix in Draw.
        /// </summary>
        private float mRotDX;
        private float mRotDZ;
        #endregion

        #region properties

        // this is for cleaning up the cached instance...
        // <see cref="CachedInstance<DynamicObject>" />
        public override bool Destroy
        {
            // The test is strictly greater, so setting Active to false (age equal to Lifetime)
            // makes the fragment inactive, but it only becomes destroyable after the next Update
            // adds time.
            get { return mMSec > mLifetime; }
        }

        // override reset base class implememtation
        public override void Reset()
        {
 	        // Only the age is cleared; position, direction, spin and geometry stay as they were,
 	        // so a reused fragment needs Init to get new values.
 	        mMSec = 0;
        }

        // override Active base class implementation
        public override bool Active
        {
            get
            {
                return (mMSec < mLifetime);
            }
            
            set
            {
                // Writing true restarts the age at zero; writing false jumps the age to the
                // lifetime, so Active turns false at once.
                if (value)
                {
                    mMSec = 0;
                    
                }
                else
                {
                    mMSec = Lifetime;
                }
            }
        }
        #endregion

        #region constructor/destructor
        /// <summary>
        /// Twelve vertices and twelve indices give four triangles with three unshared vertices
        /// each, so every face carries its own colors and UVs.
        /// </summary>
        public CubeFragment()
        {
            //build vertex list to contain the 4 triangles per fragment
            mVPC = new VertexPositionColorTexture[12];
            mTriangleIndices = new short[12];
        }
        #endregion

        #region methods

        // destroyed block
        public void Init(Vector3 pos, Vector3 dir, float texX, float texY, 
            float lt, float size)
        {
            // Half-extent of the shape: base corners sit at ±size and the apex at +size on Y.
            mSize = size; // cube fragment size

            // set pos and dir
            mPosition = pos;
            mDirection = dir;

            // lifetime
            mLifetime = lt;

            //init texture and set diffuse color
            mBillboardTexture = Game1.Instance.MaterialTexture; 
            DiffuseColor = Game1.Instance.Sky.ColorLight;

            Color apexColor = DiffuseColor;
            // Apex vertices get three quarters of the light color, which darkens the tip against
            // the base corners.
            apexColor *= 0.75f;

            // calculate relative texture offset
            // based on the available 16x16 tile file
            int texXSize = 16;
            int texYSize = 16;

            // One atlas tile spans 1/16 of the texture on each axis, so tile (texX, texY) covers
            // [texX/16, (texX+1)/16] by [texY/16, (texY+1)/16]; for example, tile (3, 2) gives U
            // 0.1875 to 0.25 and V 0.125 to 0.1875.
            float xNormalized = 1.0f / (float)texXSize;
            float yNormalized = 1.0f / (float)texYSize;

            // relative offsets
            float relX = texX * xNormalized;
            float relY = texY * yNormalized;

            float relX2 = relX + xNormalized;
            float relY2 = relY + yNormalized;

            // tris
            mVPC[0].Color = DiffuseColor;
            // The base points are (size,-size,size), (-size,-size,size) and (0,-size,-size), and
            // the apex is (0,size,0). Vertices 0–2, 3–5 and 6–8 form the three side faces and 9–11
            // the bottom face.
            mVPC[0].TextureCoordinate.X = relX2;
            mVPC[0].TextureCoordinate.Y = relY2;
            mVPC[0].Position.X = mSize;
            mVPC[0].Position.Y = -mSize;
            mVPC[0].Position.Z = +mSize;

            mVPC[1].Color = DiffuseColor;
            mVPC[1].TextureCoordinate.X = relX;
            mVPC[1].TextureCoordinate.Y = relY2;
            mVPC[1].Position.X = -mSize;
            mVPC[1].Position.Y = -mSize;
            mVPC[1].Position.Z = +mSize;

            mVPC[2].Color = apexColor;
            mVPC[2].TextureCoordinate.X = relX;
            mVPC[2].TextureCoordinate.Y = relY;
            mVPC[2].Position.X = 0.0f;
            mVPC[2].Position.Y = +mSize;
            mVPC[2].Position.Z = 0.0f;

            mVPC[3].Color = DiffuseColor;
            mVPC[3].TextureCoordinate.X = relX2;
            mVPC[3].TextureCoordinate.Y = relY2;
            mVPC[3].Position.X = 0.0f;
            mVPC[3].Position.Y = -mSize;
            mVPC[3].Position.Z = -mSize;

            mVPC[4].Color = DiffuseColor;
            mVPC[4].TextureCoordinate.X = relX;
            mVPC[4].TextureCoordinate.Y = relY2;
            mVPC[4].Position.X = +mSize;
            mVPC[4].Position.Y = -mSize;
            mVPC[4].Position.Z = +mSize;

            mVPC[5].Color = apexColor;
            mVPC[5].TextureCoordinate.X = relX;
            mVPC[5].TextureCoordinate.Y = relY;
            mVPC[5].Position.X = 0.0f;
            mVPC[5].Position.Y = +mSize;
            mVPC[5].Position.Z = 0.0f;

            mVPC[6].Color = DiffuseColor;
            mVPC[6].TextureCoordinate.X = relX2;
            mVPC[6].TextureCoordinate.Y = relY2;
            mVPC[6].Position.X = -mSize;
            mVPC[6].Position.Y = -mSize;
            mVPC[6].Position.Z = +mSize;

            mVPC[7].Color = DiffuseColor;
            mVPC[7].TextureCoordinate.X = relX;
            mVPC[7].TextureCoordinate.Y = relY2;
            mVPC[7].Position.X = 0.0f;
            mVPC[7].Position.Y = -mSize;
            mVPC[7].Position.Z = -mSize;

            mVPC[8].Color = apexColor;
            mVPC[8].TextureCoordinate.X = relX;
            mVPC[8].TextureCoordinate.Y = relY;
            mVPC[8].Position.X = 0.0f;
            mVPC[8].Position.Y = +mSize;
            mVPC[8].Position.Z = 0.0f;

            mVPC[9].Color = DiffuseColor;
            mVPC[9].TextureCoordinate.X = relX2;
            mVPC[9].TextureCoordinate.Y = relY2;
            mVPC[9].Position.X = -mSize;
            mVPC[9].Position.Y = -mSize;
            mVPC[9].Position.Z = +mSize;

            mVPC[10].Color = DiffuseColor;
            mVPC[10].TextureCoordinate.X = relX;
            mVPC[10].TextureCoordinate.Y = relY2;
            mVPC[10].Position.X = +mSize;
            mVPC[10].Position.Y = -mSize;
            mVPC[10].Position.Z = +mSize;

            mVPC[11].Color = DiffuseColor;
            mVPC[11].TextureCoordinate.X = relX;
            mVPC[11].TextureCoordinate.Y = relY; ;
            mVPC[11].Position.X = 0;
            mVPC[11].Position.Y = -mSize;
            mVPC[11].Position.Z = -mSize;


            // organize them into a triangle list
            mTriangleIndices[0] = 0;
            mTriangleIndices[1] = 1;
            mTriangleIndices[2] = 2;

            mTriangleIndices[3] = 3;
            mTriangleIndices[4] = 4;
            mTriangleIndices[5] = 5;

            mTriangleIndices[6] = 6;
            mTriangleIndices[7] = 7;
            mTriangleIndices[8] = 8;

            mTriangleIndices[9] = 9;
            mTriangleIndices[10] = 10;
            mTriangleIndices[11] = 11;


            // NextDouble lies in [0, 1), so each spin rate lands in [-15, 15) radians per unit of
            // the Update step; the current angles are not reset here.
            mRotDX = (((float)Game1.Instance.Terrain.NonDetermRand.NextDouble()) - 0.5f) * 30;
            mRotDZ = (((float)Game1.Instance.Terrain.NonDetermRand.NextDouble()) - 0.5f) * 30;
        }

        public override void Update(float msec)
        {
            // Velocity first gains gravity for this step, and the updated velocity then moves the
            // position; both use the same step.
            mMSec += msec;

            mDirection += Game1.Instance.GravityDir * msec;
            mPosition += mDirection * msec;

            // Spin integrates the same way; for example, a rate of 10 with a step of 0.016 turns
            // the fragment 0.16 radians this frame.
            mRotX += mRotDX * msec;
            mRotZ += mRotDZ * msec;
        }

        public override void Draw(GraphicsDevice g, AlphaTestEffect ate)
        {
            //remaining effect parameters have to be set externally

            #region special matrix for fragments
            Matrix bakMatrix = ate.World;
            // The matrix rotates about X, then about Z, then translates, since XNA matrices apply
            // left to right to row vectors. The previous World is kept in bakMatrix and put back
            // after drawing, so other draws sharing the effect keep their matrix.
            ate.World = Matrix.CreateRotationX(mRotX) * Matrix.CreateRotationZ(mRotZ) * Matrix.CreateTranslation(mPosition.X, mPosition.Y, mPosition.Z);
            #endregion


            ate.Texture = mBillboardTexture;

            ate.Alpha = 1.0f;

            ate.CurrentTechnique.Passes[0].Apply();

            // The primitive count is 12 indices / 3 = 4 triangles, drawn straight from the arrays.
            g.DrawUserIndexedPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, mVPC, 0, mVPC.Length, mTriangleIndices, 0, mTriangleIndices.Length / 3);

            ate.World = bakMatrix;
        }


        #endregion

    }
}
