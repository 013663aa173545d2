// Stand-in for the outside BloomPostprocess component (Reach profile): a real bloom made of
// SpriteBatch passes over render targets with the built-in blend states, no custom shaders.
// The scene is drawn into a target of its own (BeginDraw); Draw takes its bright parts
// above BloomThreshold, blurs them BlurPasses times and adds them BloomIntensity times over
// the scene in MainRenderTarget (null: the back buffer).
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BloomPostprocess
{
    public class BloomComponentReach : DrawableGameComponent
    {
        private static readonly BlendState sAdd = new BlendState
        {
            ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.One, AlphaDestinationBlend = Blend.One,
        };
        private static readonly BlendState sSubtract = new BlendState
        {
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            ColorSourceBlend = Blend.One, ColorDestinationBlend = Blend.One,
            AlphaSourceBlend = Blend.Zero, AlphaDestinationBlend = Blend.One,
        };
        // Binomial weights of a 5-tap blur.
        private static readonly float[] sWeights = { 1 / 16f, 4 / 16f, 6 / 16f, 4 / 16f, 1 / 16f };

        private SpriteBatch mSpriteBatch;
        private Texture2D mWhite;
        private RenderTarget2D mSceneTarget, mBlurA, mBlurB;

        public BloomComponentReach(Game game) : base(game)
        {
            BloomThreshold = 0.5f;
            BloomIntensity = 1.25f;
            BlurPasses = 2;
        }

        public RenderTarget2D MainRenderTarget { get; set; }
        public bool HighResMode { get; set; }
        public float BloomThreshold { get; set; }
        public float BloomIntensity { get; set; }
        public int BlurPasses { get; set; }

        private Point TargetSize(bool highRes)
        {
            if (highRes && MainRenderTarget != null)
                return new Point(MainRenderTarget.Width, MainRenderTarget.Height);
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            return new Point(pp.BackBufferWidth, pp.BackBufferHeight);
        }

        /// <summary>Makes the targets anew: the back buffer's size, or MainRenderTarget's when highRes.</summary>
        public void Init(bool highRes)
        {
            if (mSpriteBatch == null)
            {
                mSpriteBatch = new SpriteBatch(GraphicsDevice);
                mWhite = new Texture2D(GraphicsDevice, 1, 1);
                mWhite.SetData(new[] { Color.White });
            }
            if (mSceneTarget != null)
            {
                mSceneTarget.Dispose(); mBlurA.Dispose(); mBlurB.Dispose();
            }
            Point size = TargetSize(highRes);
            mSceneTarget = new RenderTarget2D(GraphicsDevice, size.X, size.Y, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            mBlurA = new RenderTarget2D(GraphicsDevice, Math.Max(1, size.X / 4), Math.Max(1, size.Y / 4));
            mBlurB = new RenderTarget2D(GraphicsDevice, mBlurA.Width, mBlurA.Height);
        }

        /// <summary>Sends the scene to the bloom's own target while bloom is on.</summary>
        public void BeginDraw()
        {
            if (!Visible)
                return;
            Point size = TargetSize(HighResMode);
            if (mSceneTarget == null || mSceneTarget.IsDisposed || mSceneTarget.Width != size.X || mSceneTarget.Height != size.Y)
                Init(HighResMode);
            GraphicsDevice.SetRenderTarget(mSceneTarget);
        }

        public override void Draw(GameTime gameTime)
        {
            if (mSceneTarget == null)
                return;
            // Bright pass: the scene, less the threshold, at a quarter of its size.
            GraphicsDevice.SetRenderTarget(mBlurA);
            DrawQuad(mSceneTarget, BlendState.Opaque, Color.White, Vector2.Zero, mBlurA);
            DrawQuad(mWhite, sSubtract, new Color(BloomThreshold, BloomThreshold, BloomThreshold, 0f), Vector2.Zero, mBlurA);

            for (int pass = 0; pass < BlurPasses; pass++)
            {
                Blur(Vector2.UnitX);
                Blur(Vector2.UnitY);
            }

            // Combine: the scene, then the blurred bright parts added over it.
            GraphicsDevice.SetRenderTarget(MainRenderTarget);
            DrawQuad(mSceneTarget, BlendState.Opaque, Color.White, Vector2.Zero, MainRenderTarget);
            for (float left = BloomIntensity; left > 0f; left -= 1f)
            {
                float w = Math.Min(1f, left);
                DrawQuad(mBlurA, sAdd, new Color(w, w, w, w), Vector2.Zero, MainRenderTarget);
            }
        }

        /// <summary>One blur direction from mBlurA through mBlurB, the result back in mBlurA.</summary>
        private void Blur(Vector2 direction)
        {
            GraphicsDevice.SetRenderTarget(mBlurB);
            GraphicsDevice.Clear(Color.Transparent);
            for (int tap = 0; tap < sWeights.Length; tap++)
            {
                float w = sWeights[tap];
                DrawQuad(mBlurA, sAdd, new Color(w, w, w, w), direction * (tap - 2), mBlurB);
            }
            RenderTarget2D swap = mBlurA;
            mBlurA = mBlurB;
            mBlurB = swap;
        }

        private void DrawQuad(Texture2D texture, BlendState blend, Color color, Vector2 offset, RenderTarget2D target)
        {
            Point size = target != null ? new Point(target.Width, target.Height) : TargetSize(false);
            mSpriteBatch.Begin(SpriteSortMode.Immediate, blend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            mSpriteBatch.Draw(texture, new Rectangle((int)offset.X, (int)offset.Y, size.X, size.Y), color);
            mSpriteBatch.End();
        }
    }
}
