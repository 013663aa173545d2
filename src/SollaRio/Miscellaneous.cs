/*
 * Two rendering helpers. CameraPath keys camera position and rotation to the same times on two
 * Curve3D curves and samples both at an accumulated time on each Update. AnimatedTexture
 * cross-fades a sequence of source texture regions into its own render target. AddSourceTex
 * registers frames, Update advances the clock at half rate and redraws the target with additive
 * sprites, and Texture exposes the result like any other texture.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SollaRio
{
    /// <summary>
    /// sequentially moves along a camera path
    /// </summary>
    public class CameraPath
    {
        // members
        private Curve3D cameraCurvePosition;
        private Curve3D cameraCurveRotation;

        // accessors
        public Vector3 Position;
        public Vector3 Rotation;

        /// <summary>
        /// Nothing in the class resets it; setting it back to 0 replays the path from the start.
        /// </summary>
        public float MSec; // always starts at zero!

        // constructor
        public CameraPath()
        {
            cameraCurvePosition = new Curve3D();
            cameraCurveRotation = new Curve3D();
        }

        /// <summary>
        /// Both curves get a point at the same time, which keeps position and rotation aligned.
        /// </summary>
        public void AddEntry(Vector3 pos, Vector3 rot, float time)
        {
            cameraCurvePosition.AddPoint(pos, time);
            cameraCurveRotation.AddPoint(rot, time);
        }

        /// <summary>
        /// update
        /// </summary>
        /// <param name="msec"></param>
        public void Update(float msec)
        {
            MSec += msec;

            Position = cameraCurvePosition.
                GetPointOnCurve(MSec);
            Rotation = cameraCurveRotation.
                GetPointOnCurve(MSec);
        }

        /// <summary>
        /// build the the tangent for spline
        /// </summary>
        public void Compile()
        {
            // Both curves get the same treatment, so call it once after the last AddEntry and
            // before sampling.
            cameraCurvePosition.SetTangents();
            cameraCurveRotation.SetTangents();
        }
    }

    public class AnimatedTexture
    {

           //accessors
        public RenderTarget2D Texture
        {
            get
            {
                return mRenderTarget;
            }
        }
    

         // to be set in the constructor
        // texture that can be read directly as if it was a standard texture
        private RenderTarget2D mRenderTarget;
        
        // opaque data
        private GraphicsDevice mGraphicsDevice;
        
        /// <summary>
        /// Animation frames, kept parallel to mTexCoords: the same index gives a texture and its
        /// source rectangle.
        /// </summary>
        private List<Texture2D> mSourceTextures = new List<Texture2D>();

        // temporary rectangles for single targets, fully generic texture atlas
        private List<Rectangle> mTexCoords = new List<Rectangle>();

        // quad draw
        private SpriteBatch spriteBatch;

        // for simple animation
        private BasicEffect mEffect;
        private VertexPositionColorTexture[] verts;
        private short[] ib;
        private float mMSec;

        public AnimatedTexture(int width, int height, GraphicsDevice gd)
        {
            mGraphicsDevice = gd;
            spriteBatch = new SpriteBatch(gd);
            mEffect = new BasicEffect(gd);
            PresentationParameters pp = mGraphicsDevice.PresentationParameters;

            // No mipmaps and no depth buffer; the size comes from the caller, not the back buffer.
            mRenderTarget = new RenderTarget2D(mGraphicsDevice, width, height,
                false, SurfaceFormat.Color, DepthFormat.None);

            mMSec = 0;

            // A quad with corners at ±1 and UVs from 0 to 1; ib splits it into two triangles.
            verts = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(new Vector3(1, -1, 0), Color.White, new Vector2(1,1)),
                new VertexPositionColorTexture(new Vector3(-1, -1, 0), Color.White, new Vector2(0,1)),
                new VertexPositionColorTexture(new Vector3(-1, 1, 0), Color.White, new Vector2(0,0)),
                new VertexPositionColorTexture(new Vector3(1, 1, 0), Color.White, new Vector2(1,0)),
            };
            ib = new short[]
            {
                0,1,2,
                2,3,0,
            };
        }   

        public void AddSourceTex(Texture2D src,
            float tx_start, float ty_start,
            float tx_end, float ty_end)
        {
            mSourceTextures.Add(src);
            // Normalized coordinates become a pixel rectangle; for example, 0.25 to 0.5 on a
            // 256-pixel-wide texture gives X 64 and width 64.
            mTexCoords.Add(new Rectangle((int)(tx_start * src.Width),
                (int)(ty_start * src.Height),
                (int)((tx_end - tx_start) * src.Width),
                (int)((ty_end - ty_start) * src.Height)
                ));
        }

        /// <summary>
        /// The clock runs at half rate, so each source frame leads for 2 units of the step.
        /// </summary>
        public void Update(float msec)
        {
            // animation runs at half speed
            mMSec += msec * 0.5f;

            // Sprites go into the private target, which is first cleared to transparent black;
            // SetRenderTarget(null) then returns to the back buffer, and alpha blending is
            // restored for later draws.
            mGraphicsDevice.SetRenderTarget(mRenderTarget);
            mGraphicsDevice.Clear(new Color(0, 0, 0, 0));
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);
            RenderSpriteBlending();
            spriteBatch.End();

            mGraphicsDevice.SetRenderTarget(null);
            mGraphicsDevice.BlendState = BlendState.AlphaBlend;
        }


        private void RenderSpriteBlending()
        {

            int numBlends = 1;
            float alphaRectValue = 0.5f;
            // diff weights the current frame and diffIntegral the next, and the two sum to 1. For
            // example, mMSec 2.25 with three sources draws frame 2 at 0.75 and frame 0 at 0.25.
            float diff = 1.0f - (mMSec % 1.0f);
            float diffIntegral = 1.0f - diff;

            Color clr = new Color(diff, diff, diff, alphaRectValue);
            Color clrFull = new Color(diffIntegral, diffIntegral, diffIntegral,
                alphaRectValue);

            for (int k = 0; k < numBlends; k++)
            {
                int index = (int)mMSec;
                // At least one source frame must be registered, otherwise the modulo by zero
                // throws.
                index %= mSourceTextures.Count;
                spriteBatch.Draw(mSourceTextures[index],
                    new Rectangle(0, 0, mRenderTarget.Width, mRenderTarget.Height),
                    mTexCoords[index], clr);

                index++;
                index %= mSourceTextures.Count;
                spriteBatch.Draw(mSourceTextures[index], new Rectangle(0, 0, mRenderTarget.Width, mRenderTarget.Height),
                    mTexCoords[index], clrFull);
            }
        }



        // draws a quad with animated texture coordinates
        private void RenderAnimatedQuad()
        {
            float inc = 1.0f / 16.0f;

            // Uses the atlas tile at column 14, row 12 of a 16x16 grid, offset by the clock
            // wrapped to one tile width; for example, mMSec 0.1 gives 0.1 mod 0.0625 = 0.0375, so
            // U starts at 0.9125.
            float w = (mMSec % inc) + (14 * inc);
            float h = (mMSec % inc) + (12 * inc);

            // fill vertices
            verts[0].TextureCoordinate.X = w + inc;
            verts[0].TextureCoordinate.Y = h;

            verts[1].TextureCoordinate.X = w;
            verts[1].TextureCoordinate.Y = h;

            verts[2].TextureCoordinate.X = w;
            verts[2].TextureCoordinate.Y = h + inc;

            verts[3].TextureCoordinate.X = w + inc;
            verts[3].TextureCoordinate.Y = h + inc;

            mEffect.Texture = mSourceTextures[0];
            mEffect.TextureEnabled = true;
            mEffect.VertexColorEnabled = true;
            mEffect.CurrentTechnique.Passes[0].Apply();

            mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>
                (PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }

        // draws two additively blended quads
        private void RenderBlendingQuad()
        {
            float inc = 1.0f / 16.0f;

            float w = (0 % inc) + (14 * inc);
            float h = (0 % inc) + (12 * inc);

            // fill vertices
            verts[0].TextureCoordinate.X = w + inc;
            verts[0].TextureCoordinate.Y = h;

            verts[1].TextureCoordinate.X = w;
            verts[1].TextureCoordinate.Y = h;

            verts[2].TextureCoordinate.X = w;
            verts[2].TextureCoordinate.Y = h + inc;

            verts[3].TextureCoordinate.X = w + inc;
            verts[3].TextureCoordinate.Y = h + inc;

            // Additive blending lets the two draws of the same quad, tinted by the two weights,
            // add up to full intensity.
            mGraphicsDevice.BlendState = BlendState.Additive;
            mEffect.Texture = mSourceTextures[0];
            
            mEffect.TextureEnabled = true;
            mEffect.VertexColorEnabled = true;
            mEffect.Alpha = 1.0f;

            mEffect.CurrentTechnique.Passes[0].Apply();

            // calc interpolation quotient
            float diff = 1.0f - (mMSec % 1.0f);
            // The same cross-fade weights as RenderSpriteBlending; for example, at mMSec 1.75 the
            // first draw is tinted 0.25 and the second 0.75.
            float diffIntegral = 1.0f - diff;

            Color col = new Color(diff, diff, diff, 1.0f);
            Color colFull = new Color(diffIntegral, diffIntegral, diffIntegral, 1.0f);

            int k = (int)mMSec;
            k = k % mSourceTextures.Count;

            verts[0].Color = col;
            verts[1].Color = col;
            verts[2].Color = col;
            verts[3].Color = col;
            mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>
                (PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
            k++;
            k = k % mSourceTextures.Count;
            verts[0].Color = colFull;
            verts[1].Color = colFull;
            verts[2].Color = colFull;
            verts[3].Color = colFull;
            mGraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColorTexture>
                (PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }
    }
}
