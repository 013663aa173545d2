/*
 * Runs the XNA game loop for a block-building world. Initialize loads textures, sounds, songs,
 * effects and render targets, builds every screen, restores saved options, connects the cloud
 * service and opens the start screen. Each Update clamps the time step and feeds input; unless the
 * window is inactive or the game is paused, it also advances the player, pooled fragments and
 * particles, queued events, chunk rebuilds, sky and music. Draw calls InternalDraw, which derives
 * a smoothed camera from the player (or from a menu flyby path) and renders sky, terrain, water,
 * fragments and particles, optionally into a smaller target and through the bloom component;
 * events and the input screen stack are then drawn on top. Other code reaches the game through the
 * static Instance, and Show methods switch screens by pushing onto the input stack and choosing
 * Gui or Game input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Threading;
using System.IO.IsolatedStorage;
using SollaRio;
using Discovery.Screens;
using System.IO;
using Discovery.Objects;
using Discovery.GameEvents;
using Discovery.DebugCode;
using Discovery.SpecialBlocks;
using FluxJpeg.Core;
using FluxJpeg.Core.Decoder;
using FluxJpeg.Core.Encoder;

namespace Discovery
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public const string ApiKeyValue = "YOUR_API_KEY";


        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Stays 1 until LoadContent sets it to 10/36, about 0.278, once both fonts are loaded.
        /// </summary>
        public float MainToLargeFontRatio = 1.0f;
        public SpriteFont MainFont;
        public SpriteFont LargeFont;
        /// <summary>
        /// Viewport centre captured in LoadContent, e.g. (640, 360) on a 1280 × 720 back buffer.
        /// </summary>
        Vector2 FontPos;
        VertexPositionColorTexture[] mQuadVertices = new VertexPositionColorTexture[4];

        /// <summary>
        /// Screenshot target, sized in Initialize to 1600 × 960 on devices with Is512MB and to 600
        /// × 360 otherwise.
        /// </summary>
        RenderTarget2D mSaveTargetHigh;
        BoundingFrustum mViewFrustum;
        AlphaTestEffect mAlphaEffect;
        BasicEffect mSkyEffect;
        BasicEffect mSolidEffect;
        GameResourceManager mResourceManager;

        Texture2D mMaterialTexture;
        Texture2D mGUITexture;
        Texture2D mItemTexture;
        Texture2D mTitleTexture;
        Texture2D mGradientTexture;
        Texture2D mHelpTexture;

        Texture2D mSkyTexture;
        Texture2D mSkyTexture2;
        Texture2D mSunMoon;
        Texture2D mLightDebug;

        AnimatedTexture mWaterTexture;
        QuadRender mScreenQuad;

        Model mSkyModel;

        /// <summary>
        /// World snapshot target of 512 × 256; mPixelData is sized to match it, at 524,288 bytes,
        /// and is reused for every save and load.
        /// </summary>
        RenderTarget2D mSaveTarget;
        byte[] mPixelData;

        BloomPostprocess.BloomComponentReach mBloom;

        Song mGameSong;
        Song mTitleSong;
        SoundEffect mPortal;
        SoundEffect mGlass;
        SoundEffect mGravel;
        SoundEffect mJump;
        SoundEffect mDoorSound;
        SoundEffect mStone;
        SoundEffect mFizz;
        SoundEffect mExplosion;
        SoundEffect mWaterSplash;
        internal OrientationCube mOrientationCube;

        public bool mFogEnabled = true;
        /// <summary>
        /// Draw range in chunks; Initialize and RecalcFogRegions derive all fog distances from it.
        /// </summary>
        int mDrawRange = 3;
        private int mSoundEnabled = 1;//0=off,1=low,2=high
        float mTimeModifier = 1.0f;
        /// <summary>
        /// The constructor replaces this -20 with -10 before play starts.
        /// </summary>
        Vector3 mGravityDir = new Vector3(0, -20, 0);
        int mViewDistance = 256;
        bool waitingForDialog = false;
        SamplerState mPointMipLinearSS;
        internal RasterizerState mNoCull;
        internal RasterizerState mCull;
        /// <summary>
        /// Trial play limit in seconds, 30 × 60 = 1800, compared with the terrain's clock in
        /// Update.
        /// </summary>
        int mMaxWorldTime = 30 * 60;
        /// <summary>
        /// Staging list for events created while mEvents is being enumerated; Update merges it
        /// after the event loop.
        /// </summary>
        List<BaseEvent> mNewAddedEvents = new List<BaseEvent>();

        /// <summary>
        /// Set once in the constructor. Instance and the static text and JPEG helpers all read it,
        /// so they work only after the game object exists.
        /// </summary>
        public static Game1 mInstance;

        MusicManager mMusicManager;
        Color mBackgroundColor;
        bool mOverdraw = false;
        bool mWireFrame = false;
        float mSoundVolume;
        bool mPaused;

        public ApplicationStorage mAppStorage;
        internal CloudService.ConnectionManager mConnectionManager;
        int frameCount;
        float accumFrameTime;
        /// <summary>
        /// Smoothed camera eye position. InternalDraw copies X and Z straight from the player and
        /// eases only Y toward the target.
        /// </summary>
        Vector3 mCamPos = Vector3.Zero;

        /// <summary>
        /// Renders one frame of the world into mSaveTarget instead of the back buffer, so
        /// SaveScreenToStream can read it. With bloom visible, the bloom component gets mSaveTarget
        /// as MainRenderTarget; InternalDraw calls its BeginDraw, and base.Draw runs the registered
        /// components, bloom among them. MainRenderTarget is set back to null afterwards, or every
        /// later frame would also go to the save target. The final SetRenderTarget(null) restores
        /// the back buffer in both branches.
        /// </summary>
        public void RenderToTexture()
        {
            if (mBloom.Visible)
            {
                mBloom.MainRenderTarget = mSaveTarget;
                InternalDraw();
                base.Draw(new GameTime());
                mBloom.MainRenderTarget = null;
            }
            else
            {
                GraphicsDevice.SetRenderTarget(mSaveTarget);
                InternalDraw();
            }
            GraphicsDevice.SetRenderTarget(null);
        }
        /// <summary>
        /// Copies mSaveTarget into mPixelData and writes all 512 × 256 × 4 = 524,288 bytes as raw
        /// 32-bit pixels with no header. Call RenderToTexture first so the target holds a current
        /// image.
        /// </summary>
        public void SaveScreenToStream(Stream s)
        {
            Texture2D pTex = mSaveTarget;
            pTex.GetData<byte>(mPixelData);
            s.Write(mPixelData, 0, mPixelData.Length);
        }
        /// <summary>
        /// Reverse of SaveScreenToStream. A single Read fills mPixelData, and the target changes
        /// only when that one call returned the full buffer length. A shorter read leaves
        /// mSaveTarget with its previous image, although mPixelData may already hold the partial
        /// bytes.
        /// </summary>
        public void LoadScreenFromStream(Stream s)
        {
            int nReadBytes = s.Read(mPixelData, 0, mPixelData.Length);
            if (nReadBytes == mPixelData.Length)
            {
                mSaveTarget.SetData<byte>(mPixelData);
            }
        }

        /// <summary>
        /// Convenience overload that encodes at quality 95.
        /// </summary>
        public static void EncodeJpeg(Texture2D saveTarget, Stream destinationStream)
        {
            EncodeJpeg(saveTarget, destinationStream, 95);
        }

        /// <summary>
        /// Reads the whole texture back at 4 bytes per pixel, which matches SurfaceFormat.Color
        /// targets such as mSaveTarget and mSaveTargetHigh. The buffer is sized width × height × 4,
        /// so a texture with a different pixel size would not fit GetData.
        /// </summary>
        public static void EncodeJpeg(Texture2D saveTarget, Stream destinationStream, int quality)
        {
            int w = saveTarget.Width;
            int h = saveTarget.Height;
            byte[] p = new byte[saveTarget.Width * saveTarget.Height * 4];
            saveTarget.GetData<byte>(p);
            EncodeJpegFromByteBuffer(w,h,p,destinationStream,quality);
        }

        /// <summary>
        /// Splits a packed RGBA byte buffer into three planes indexed [x, y], as FluxJpeg's Image
        /// takes them, and encodes an RGB JPEG; the fourth byte of each pixel (alpha) is dropped. p
        /// must hold at least w × h × 4 bytes in row order.
        /// </summary>
        internal static void EncodeJpegFromByteBuffer(int w, int h, byte[] p, Stream destinationStream, int quality)
        {
            // Passes the data to FluxJpeg
            byte[][,] raster = new byte[3][,];
            raster[0] = new byte[w, h];
            raster[1] = new byte[w, h];
            raster[2] = new byte[w, h];

            // j counts pixels in row order, so pixel (x, y) starts at byte (y × w + x) × 4. For w
            // = 512, pixel (1, 1) is j = 513 and reads bytes 2052, 2053 and 2054 as R, G and B.
            int j = 0;
            for (int y = 0; y < h; y ++)
            {
                for (int x = 0; x < w; x++)
                {
                    raster[2][x, y] = p[j * 4 + 2];
                    raster[1][x, y] = p[j * 4 + 1];
                    raster[0][x, y] = p[j * 4];
                    j++;
                }
            }
            ColorModel model = new ColorModel { colorspace = ColorSpace.RGB };
            Image jfimage = new Image(model, raster);
            // The encoder writes straight into destinationStream; the caller keeps ownership of
            // the stream and closes it.
            JpegEncoder encoder = new JpegEncoder(jfimage, quality, destinationStream);
            encoder.Encode();
        }

        /// <summary>
        /// Decodes a JPEG stream into a new Color texture on Instance's graphics device, so it can
        /// only run once the game and its device exist. The caller owns the returned texture.
        /// </summary>
        public static Texture2D DecodeJpeg(Stream sourceStream)
        {
            // Decodes the JPEG
            JpegDecoder decoder = new JpegDecoder(sourceStream);
            DecodedJpeg decoded = decoder.Decode();

            // Converts to RGB
            Image jfimage = decoded.Image;
            // Converting to RGB lets the loop below read planes 0, 1 and 2 as red, green and blue.
            jfimage.ChangeColorSpace(ColorSpace.RGB);

            // Passes the data to XNA
            int w = jfimage.Width;
            int h = jfimage.Height;
            Texture2D tex = new Texture2D(Game1.Instance.GraphicsDevice, w, h, false, SurfaceFormat.Color);

            int[] pixels = new int[w * h];
            byte[][,] bitmap = jfimage.Raster;
            int idx = 0;
            for (int y = 0; y < h; y ++)
            {
                for(int x = 0;x<w;x++)
                {
                    // Packs each pixel as 0xAABBGGRR with alpha forced to 255; on little-endian
                    // hardware the bytes land in R, G, B, A order, which is SurfaceFormat.Color.
                    // For R = 10, G = 20, B = 30 the value is 0xFF1E140A.
                    pixels[idx++] = unchecked((int) 0xFF000000) |
                                    (bitmap[2][x, y] << 16) |
                                    (bitmap[1][x, y] << 8) |
                                    bitmap[0][x, y];
                }
            }
            tex.SetData<int>(pixels);

            return tex;
        }
        /// <summary>
        /// Renders the scene at screenshot size into mSaveTargetHigh and writes it as a JPEG to the
        /// user's Pictures folder, creating the folder if needed. The bloom path turns HighResMode
        /// on for this one draw and calls mBloom.Draw directly rather than base.Draw, then restores
        /// both bloom settings so normal frames are unaffected.
        /// </summary>
        public void SaveScreenShot()
        {
            DateTime dt = DateTime.Now;
            // The name carries the time to the second, so two shots taken in the same second share
            // a name and File.Create overwrites the first.
            string fileName = "Discovery_" + dt.ToString("yyyy_MM_dd_HH_mm_ss");

            if (mBloom.Visible)
            {
                mBloom.MainRenderTarget = mSaveTargetHigh;
                mBloom.HighResMode = true;
                InternalDraw();
                mBloom.Draw(new GameTime());
                mBloom.MainRenderTarget = null;
                mBloom.HighResMode = false;
            }
            else
            {
                GraphicsDevice.SetRenderTarget(mSaveTargetHigh);
                InternalDraw();
            }
            GraphicsDevice.SetRenderTarget(null);

            // The gallery is the desktop's pictures folder.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
            using (Stream file = File.Create(Path.Combine(folder, fileName + ".jpg")))
            {
                EncodeJpeg(mSaveTargetHigh, file);
            }

            // The confirmation is queued as an event, so it is updated and drawn with the other
            // events in later frames.
            UserInfo evt = new UserInfo("Screenshot saved to gallery.");
            mEvents.Add(evt);
        }

        /// <summary>
        /// Draws the twelve edges of an axis-aligned box as lines through mSkyEffect, with vertex
        /// colours and no texture. It changes mSkyEffect's World, TextureEnabled,
        /// VertexColorEnabled and Alpha and does not restore them; InternalDraw sets them again
        /// every frame.
        /// </summary>
        public void DrawBoundingBox(BoundingBox bb, Color col)
        {
            VertexPositionColor[] corners = new VertexPositionColor[8];

            // Corner index bits choose the far side per axis: bit 0 adds X, bit 1 adds Z and bit 2
            // adds Y. Corner 0 is Min, corner 5 is Min plus X and Y, and corner 7 is Max.
            Vector3 dist = bb.Max - bb.Min;
            corners[0] = new VertexPositionColor(bb.Min, col);
            corners[1] = new VertexPositionColor(bb.Min + new Vector3(dist.X, 0, 0), col);
            corners[2] = new VertexPositionColor(bb.Min + new Vector3(0, 0, dist.Z), col);
            corners[3] = new VertexPositionColor(bb.Min + new Vector3(dist.X, 0, dist.Z), col);

            corners[4] = new VertexPositionColor(bb.Min + new Vector3(0, dist.Y, 0), col);
            corners[5] = new VertexPositionColor(bb.Min + new Vector3(dist.X, dist.Y, 0), col);
            corners[6] = new VertexPositionColor(bb.Min + new Vector3(0, dist.Y, dist.Z), col);
            corners[7] = new VertexPositionColor(bb.Min + new Vector3(dist.X, dist.Y, dist.Z), col);

            short[] pBoundingBoxIndices =
            {
				0, 1, 3,
				2, 0, 4,
				5, 1, 0,
				4, 6, 2,
				7, 6, 4,
				5, 7, 6,
				2, 3, 7,
				5, 1, 3,
			};

            mSkyEffect.World = Matrix.Identity;
            mSkyEffect.TextureEnabled = false;
            mSkyEffect.VertexColorEnabled = true;
            mSkyEffect.Alpha = 1.0f;
            mSkyEffect.CurrentTechnique.Passes[0].Apply();

            // Each call draws a line strip of 11 segments through 12 indices. The first uses
            // indices 0 to 11, and the second starts at 12 and uses the remaining 12.
            GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                                                        PrimitiveType.LineStrip, corners, 0,
                                                        8, pBoundingBoxIndices, 0, 11);
            GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionColor>(
                                                        PrimitiveType.LineStrip, corners, 0,
                                                        8, pBoundingBoxIndices, 12, 11);
        }

        /// <summary>
        /// Maps a position in normalized device range (-1 to 1, Y up) to pixel coordinates (Y
        /// down). On a 1280 × 720 viewport, (0, 0) becomes (640, 360) and (-1, 1) becomes (0, 0); Z
        /// is ignored.
        /// </summary>
        Vector2 ConvertToStringPos(Vector3 pos)
        {
            Vector2 ret = new Vector2((pos.X + 1) * GraphicsDevice.Viewport.Width / 2, (1 - pos.Y) * GraphicsDevice.Viewport.Height / 2);
            return ret;
        }

        /// <summary>
        /// Align
        /// 0 = left
        /// 1 = center
        /// 2 = right
        /// </summary>
        public static void DrawStringInternal(String text, Vector3 pos, int align, float scale, SpriteFont font)
        {
            // Uses the brown (100, 60, 40) that both colourless overloads fall back to.
            DrawStringInternal(text, pos, align, scale, font, new Color(100, 60, 40));
        }

        /// <summary>
        /// Align
        /// 0 = left
        /// 1 = center
        /// 2 = right
        /// </summary>
        public static void DrawStringInternal(String text, Vector3 pos, int align, float scale, SpriteFont font, Color col)
        {
            // Same normalized-to-pixel mapping as ConvertToStringPos, but read through Instance
            // because this method is static.
            Vector2 vpos = new Vector2((pos.X + 1) * Instance.GraphicsDevice.Viewport.Width / 2, (1 - pos.Y) * Instance.GraphicsDevice.Viewport.Height / 2);
            DrawStringInternal(text, vpos, align, scale, font, col);
        }

        /// <summary>
        /// Align
        /// 0 = left
        /// 1 = center
        /// 2 = right
        /// </summary>
        public static void DrawStringInternal(String text, Vector2 fontPos, int align, float scale, SpriteFont font)
        {
            DrawStringInternal(text, fontPos, align, scale, font, new Color(100, 60, 40));
        }

        /// <summary>
        /// Align
        /// 0 = left
        /// 1 = center
        /// 2 = right
        /// </summary>
        public static void DrawStringInternal(String text, Vector2 fontPos, int align, float scale, SpriteFont font, Color col)
        {
            // SpriteBatch.Begin and End replace the device's sampler, rasterizer and depth states.
            // The three are captured here and put back at the end, so 3D drawing that follows a
            // text call keeps its own states.
            SamplerState pLastSampler = Instance.GraphicsDevice.SamplerStates[0];
            RasterizerState pLastRS = Instance.GraphicsDevice.RasterizerState;
            DepthStencilState pLastDSS = Instance.GraphicsDevice.DepthStencilState;

            // Sizes are authored for a 1024-pixel-wide screen. At 1280 wide the scale grows by
            // 1.25; at 800 wide it shrinks to about 0.78.
            float sizeFactor = Instance.ScreenWidth / 1024f;
            scale *= sizeFactor;

            Instance.spriteBatch.Begin();

            Vector2 origin = Vector2.Zero;
            Vector2 TextDim = font.MeasureString(text);
            // The origin always sits at half the text height, so fontPos marks the vertical middle
            // of the line. X picks the left edge, the middle or the right edge, and any align
            // value other than 1 or 2 falls to the left-aligned default.
            switch (align)
            {
                default:
                    origin = new Vector2(0, TextDim.Y / 2f);
                    break;
                case 1:
                    origin = new Vector2(TextDim.X / 2, TextDim.Y / 2f);
                    break;
                case 2:
                    origin = new Vector2(TextDim.X, TextDim.Y / 2f);
                    break;
            }

            // The drop shadow is a grey that gets darker as the text's strongest channel gets
            // brighter. For the default (100, 60, 40) the largest channel is 100, giving a (155,
            // 155, 155) shadow. Scaling by col.A / 255 and then restoring A keeps the shadow as
            // transparent as the text, matching SpriteBatch's default premultiplied blending.
            byte maxVal = (byte) (255 - Math.Max(Math.Max(col.R, col.G), col.B));

            Color renderCol = new Color(maxVal, maxVal, maxVal);
            renderCol *= col.A / 255f;
            renderCol.A = col.A;

            // The shadow is drawn first, two pixels right and down, then the text goes on top with
            // the same origin and scale.
            Instance.spriteBatch.DrawString(font, text, fontPos + new Vector2(2, 2), renderCol, 0,
                origin, scale, SpriteEffects.None, 0.5f);

            Instance.spriteBatch.DrawString(font, text, fontPos, col, 0,
                origin, scale, SpriteEffects.None, 0.5f);

            Instance.spriteBatch.End();

            Instance.GraphicsDevice.DepthStencilState = pLastDSS;
            Instance.GraphicsDevice.RasterizerState = pLastRS;
            Instance.GraphicsDevice.SamplerStates[0] = pLastSampler;
        }


        public BoundingFrustum ViewFrustum
        {
            get { return mViewFrustum; }
            set { mViewFrustum = value; }
        }
        public AlphaTestEffect AlphaEffect
        {
            get { return mAlphaEffect; }
        }
        public BasicEffect SkyEffect
        {
            get { return mSkyEffect; }
        }
        public BasicEffect SolidEffect
        {
            get { return mSolidEffect; }
        }
        public GameResourceManager ResourceManager
        {
            get { return mResourceManager; }
        }
        public Texture2D MaterialTexture
        {
            get { return mMaterialTexture; }
            set { mMaterialTexture = value; }
        }
        public Texture2D GUITexture
        {
            get { return mGUITexture; }
            set { mGUITexture = value; }
        }
        public Texture2D ItemTexture
        {
            get { return mItemTexture; }
            set { mItemTexture = value; }
        }
        public Texture2D TitleTexture
        {
            get { return mTitleTexture; }
            set { mTitleTexture = value; }
        }
        public Texture2D GradientTexture
        {
            get { return mGradientTexture; }
            set { mGradientTexture = value; }
        }
        public Texture2D HelpTexture
        {
            get { return mHelpTexture; }
            set { mHelpTexture = value; }
        }
        public Texture2D SkyTexture
        {
            get { return mSkyTexture; }
            set { mSkyTexture = value; }
        }
        public Texture2D SkyTexture2
        {
            get { return mSkyTexture2; }
            set { mSkyTexture2 = value; }
        }
        public Texture2D SunMoon
        {
            get { return mSunMoon; }
            set { mSunMoon = value; }
        }
        public Texture2D LightDebug
        {
            get { return mLightDebug; }
            set { mLightDebug = value; }
        }
        public AnimatedTexture WaterTexture
        {
            get { return mWaterTexture; }
        }
        public Model SkyModel
        {
            get { return mSkyModel; }
        }
        /// <summary>
        /// The setter swaps the target, but mPixelData keeps the size set in Initialize. A
        /// replacement must still be 512 × 256 at 4 bytes per pixel for the stream save and load to
        /// match.
        /// </summary>
        public RenderTarget2D SaveTarget
        {
            get { return mSaveTarget; }
            set { mSaveTarget = value; }
        }
        public byte[] PixelData
        {
            get { return mPixelData; }
        }
        public BloomPostprocess.BloomComponentReach Bloom
        {
            get { return mBloom; }
        }
        public SoundEffect Portal
        {
            get { return mPortal; }
        }
        public SoundEffect Gravel
        {
            get { return mGravel; }
        }
        public SoundEffect Jump
        {
            get { return mJump; }
        }
        public SoundEffect DoorSound
        {
            get { return mDoorSound; }
        }
        public SoundEffect Stone
        {
            get { return mStone; }
        }
        public SoundEffect Fizz
        {
            get { return mFizz; }
        }
        public SoundEffect ExplosionSound
        {
            get { return mExplosion; }
        }
        public SoundEffect WaterSplash
        {
            get { return mWaterSplash; }
        }
        /// <summary>
        /// Comes from the current viewport, so it follows resolution changes.
        /// </summary>
        public Rectangle TitleSafeArea
        {
            get
            {
                Rectangle area = new Rectangle(100, 60, 600, 360);
                area.Width = (int)(800 * 0.875f);
                area.Height = (int)(480 * 0.875f);
                area = GraphicsDevice.Viewport.TitleSafeArea;
                return area;
            }
        }
        long mDeviceTotalMemory = -1;
        long mApplicationCurrentMemoryUsage = -1;
        long mApplicationPeakMemoryUsage = -1;
        Ray mDebugRay = new Ray();
        Ray mMousePickRay = new Ray();

        /// <summary>
        /// Requests a 1280 × 720 windowed landscape back buffer, registers the gamer-services and
        /// bloom components, and publishes the object through mInstance before anything can call
        /// Instance. The size is only a preference; ScreenWidth and ScreenHeight report the real
        /// back buffer.
        /// </summary>
        public Game1()
        {
            mMSec = 0;
            graphics = new GraphicsDeviceManager(this);
            mAppStorage = new ApplicationStorage();
            mDebugLines = new List<DebugLine>();
            mDebugBBs = new List<DebugBox>();

            graphics.IsFullScreen = false;
            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            this.Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            Content.RootDirectory = "Content";
            mInstance = this;

            // The time step is variable by default, and Update clamps and scales each elapsed time
            // itself. The low-FPS branch pins frames to 1/7 s (about 143 ms), which Update then
            // clamps to 1/15 s of game time, so the world runs slower than real time.
            if (!mSimulateLowFPS)
            {
                this.IsFixedTimeStep = false;
            }
            else
            {
                this.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 7.0);
                this.IsFixedTimeStep = true;
            }
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.SynchronizeWithVerticalRetrace = true;

            mGravityDir = new Vector3(0, -10, 0);

            //Bloom
            mBloom = new BloomPostprocess.BloomComponentReach(this);
            // As a registered component, bloom is drawn by every base.Draw call; that is why
            // RenderToTexture and Draw call base.Draw to finish the post-process.
            Components.Add(mBloom);

            AppLicense.DetermineAssemblyInfo();
            AppLicense.DetermineIsTrial();
        }

        /// <summary>
        /// Runs when the window regains focus. Each step that needs objects made in Initialize
        /// checks them for null first, and any exception is logged and swallowed so activation
        /// cannot stop the game.
        /// </summary>
        protected override void OnActivated(object sender, EventArgs args)
        {
            try
            {
                if (AppLicense.DoExit())
                {
                    Exit();
                }
                AppLicense.DetermineIsTrial();
                AppLicense.SendInfo(AppLicense.RegInfoMode.Activate);
                CheckServerStatusSimple();

                //Restore GFX
                if (mPointMipLinearSS != null)
                {
                    mPointMipLinearSS = new SamplerState();
                    mPointMipLinearSS.Filter = TextureFilter.PointMipLinear;
                }

                if (mOptionsMenu != null)
                {
                    // Re-applies the chosen resolution mode with true as the second argument;
                    // ShowGame passes false.
                    mOptionsMenu.SelectResolution(mOptionsMenu.ResolutionMode, true);
                }
                if (mTerrain != null)
                {
                    mTerrain.ClearChunkCaches(false);
                }        

                // The permission check alternates. When CheckPlayPermission returns true the flag
                // is set, the next activation only clears it, and the activation after that checks
                // again.
                if (!waitingForDialog)
                {
                    waitingForDialog = SollaRio.MusicPlayer.CheckPlayPermission();
                }
                else
                {
                    waitingForDialog = false;
                }
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message);
            }
        }

        /// <summary>
        /// Reports platform, OS version and trial state (1 for trial, 0 otherwise) to the cloud
        /// service. For full versions it also sends the device's anonymous ID for a user check. It
        /// does nothing until Initialize has created mConnectionManager.
        /// </summary>
        internal void CheckServerStatusSimple()
        {
            int isTrial = AppLicense.IsTrial ? 1 : 0;
            if (mConnectionManager != null)
            {
                mConnectionManager.CheckServerStatus(AppLicense.Platform, AppLicense.OSVersion, 0, isTrial);

                if (!AppLicense.IsTrial)
                {
                    mConnectionManager.CheckUserID(AppLicense.GetDeviceAnonymousID());
                }
            }
        }

        /// <summary>
        /// Saves options and the current world snapshot when the app loses focus. A failure is
        /// logged only if the debug log exists, and base.OnDeactivated runs either way because it
        /// sits after the try block.
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            try
            {
                SaveOptions();
                if (mTerrain != null)
                {
                    mTerrain.SaveSnapshot();
                }
            }
            catch (Exception e)
            {
                if (Instance.DebugLog != null)
                {
                    Instance.DebugLog.Log(e.Message);
                }
            }

            base.OnDeactivated(sender, args);
        }

        /// <summary>
        /// Saves options one last time on exit; errors are ignored so exiting always continues.
        /// </summary>
        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            try
            {
                SaveOptions();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Blocks the calling thread for ms milliseconds. The event starts unsignalled and nothing
        /// sets it, so WaitOne always returns at the timeout.
        /// </summary>
        internal static void Sleep(int ms)
        {
            ManualResetEvent m = new ManualResetEvent(false);
            m.WaitOne(ms);
        }

        /// <summary>
        /// Marks the player's input as online only when the service reports both a connection and a
        /// login; either one alone counts as offline.
        /// </summary>
        void mConnectionManager_ConnectStatusChanged(object sender, EventArgs e)
        {
            mInputPlayer0.Connected = mConnectionManager.Connected && mConnectionManager.LoggedIn;
        }

        /// <summary>
        /// Writes the options menu's settings to AppState\SavedFile.txt in application storage, and
        /// FileMode.Create truncates any earlier file. mOptionsMenu must already exist, so this
        /// works only after InitScreenSystem. Errors are logged, and the stream is closed in
        /// finally either way.
        /// </summary>
        private void SaveOptions()
        {
            Stream pStream = null;
            try
            {
                pStream = mAppStorage.GetFile("AppState\\SavedFile.txt", FileMode.Create, FileAccess.Write);
                if (pStream != null)
                {
                    mOptionsMenu.Save(pStream);
                    pStream.Flush();
                }
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message);
            }
            finally
            {
                if (pStream != null)
                {
                    pStream.Close();
                }
            }
        }
        /// <summary>
        /// Reads the file SaveOptions writes. On a first run the file is missing: FileMode.Open
        /// throws, the message is logged, and the menu keeps its defaults.
        /// </summary>
        private void LoadOptions()
        {
            Stream pStream = null;
            try
            {
                pStream = mAppStorage.GetFile("AppState\\SavedFile.txt",  FileMode.Open, FileAccess.Read);
                if (pStream != null)
                {
                    mOptionsMenu.Load(pStream);
                    pStream.Flush();
                }
            }
            catch (Exception e)
            {
                Game1.Instance.DebugLog.Log(e.Message);
            }
            finally
            {
                if (pStream != null)
                {
                    pStream.Close();
                }
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Order matters here. Textures load before InitScreenSystem because the screens and the
        /// loading billboard take mGUITexture and mTitleTexture. Screens exist before LoadOptions
        /// and before the connection manager, which logs through mDebugLog. Reset creates terrain,
        /// sky and player before ShowStartScreen.
        /// </summary>
        protected override void Initialize()
        {
            //Setup
            LocalizedResources loc = new LocalizedResources();
            mResourceManager = new GameResourceManager(Content);
            mMusicManager = new MusicManager();
            mBlockDefinitions = new BlockTypeDefinitions();

            mBackgroundColor = Color.LightBlue;

            mSkyEffect = new BasicEffect(GraphicsDevice);
            mSolidEffect = new BasicEffect(GraphicsDevice);
            mAlphaEffect = new AlphaTestEffect(GraphicsDevice);
            mAlphaEffect.Alpha = 0.7f;

            mPointMipLinearSS = new SamplerState();
            mPointMipLinearSS.Filter = TextureFilter.PointMipLinear;
            // Point filtering keeps the block atlas's texels sharp, and linear mip blending
            // softens distant surfaces. SpriteBatch replaces slot 0, so Draw and InternalDraw put
            // this sampler back each frame.
            GraphicsDevice.SamplerStates[0] = mPointMipLinearSS;

            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            IsMouseVisible = true;
            mViewFrustum = new BoundingFrustum(Matrix.Identity);

            mCubeFragments = new CachedInstanceManager<CubeFragment>(100);
            mParticles = new CachedInstanceManager<Discovery.Objects.Particle>(1000);

            // Device resets call ReinitGraphics, which rebuilds the terrain's buffers and the
            // bloom setup.
            GraphicsDevice.DeviceReset += new EventHandler<EventArgs>(GraphicsDevice_DeviceReset);

            mNoCull = new RasterizerState();
            mNoCull.CullMode = CullMode.None;
            mCull = new RasterizerState();
            mCull.CullMode = CullMode.CullCounterClockwiseFace;

            BlendState colDrawBlendState;

            colDrawBlendState = new BlendState();
            colDrawBlendState.ColorSourceBlend = Blend.SourceAlpha;
            colDrawBlendState.ColorDestinationBlend = Blend.InverseSourceAlpha;
            colDrawBlendState.AlphaSourceBlend = Blend.SourceAlpha;
            colDrawBlendState.AlphaDestinationBlend = Blend.InverseSourceAlpha;

            mDSS = new DepthStencilState();

            // Starting fog distances for mDrawRange = 3: blocks fade from 24 to 45 units and the
            // sky from 88 to 280. RecalcFogRegions later replaces the block ranges with
            // chunk-based ones.
            mAlphaEffect.FogEnabled = mFogEnabled;
            mAlphaEffect.FogColor = mBackgroundColor.ToVector3();
            mAlphaEffect.FogStart = mDrawRange * 8;
            mAlphaEffect.FogEnd = mDrawRange * (16 - 1);
            mSkyEffect.FogEnabled = mFogEnabled;
            mSkyEffect.FogColor = mBackgroundColor.ToVector3();
            mSkyEffect.FogStart = 64 + mDrawRange * 8;
            mSkyEffect.FogEnd = 256 + mDrawRange * 8;
            mSolidEffect.FogEnabled = mFogEnabled;
            mSolidEffect.FogColor = mBackgroundColor.ToVector3();
            mSolidEffect.FogStart = mDrawRange * 8;
            mSolidEffect.FogEnd = mDrawRange * (16 - 1);

            mMaterialTexture = mResourceManager.GetTexture("materials_hd.png");
            mItemTexture = mResourceManager.GetTexture("discovery_items.png");
            mGUITexture = mResourceManager.GetTexture("gui.png");
            mSunMoon = mResourceManager.GetTexture("sunmoon.png");

            mSkyTexture = mResourceManager.GetTexture("sky.png");
            mSkyTexture2 = mResourceManager.GetTexture("nightsky.png");
            mTitleTexture = mResourceManager.GetTexture("title.png");
            mHelpTexture = mResourceManager.GetTexture("helpscreen.png");
            mGradientTexture = mResourceManager.GetTexture("start_gradient.png");
            mLightDebug = mResourceManager.GetTexture("light_debug.png");

            //Water animation
            mWaterTexture = new AnimatedTexture(32,32, GraphicsDevice);
            float uv = 0.0f;
            // Eight frames are cut from the material atlas, starting at tile column 14, row 12 of
            // a 16 × 16 grid. Each window is one tile wide and shifts 1/8 of a tile in both
            // directions per frame, so frame 7 starts at (14.875 / 16, 12.875 / 16).
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //0
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //1
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //2
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //3
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //4
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //5
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //6
            mWaterTexture.AddSourceTex(mMaterialTexture, (14 + uv) / 16, (12 + uv) / 16, (15 + uv) / 16, (13 + uv) / 16); uv += 0.125f; //7

            mScreenQuad = new QuadRender(GraphicsDevice);

            //Song
            mTitleSong = this.Content.Load<Song>("maintheme1");
            mGameSong = this.Content.Load<Song>("maintheme2");

            //Music manager
            Song daySong = this.Content.Load<Song>("daytheme");
            Song nightSong = this.Content.Load<Song>("nighttheme");

            // Song indices for the playlist: 0 is the day theme, 1 the in-game theme and 2 the
            // night theme.
            mMusicManager.Songs.Add(daySong);
            mMusicManager.Songs.Add(mGameSong);
            mMusicManager.Songs.Add(nightSong);

            // Keys are hours on the same 0–24 clock that Update feeds in as HorizonTime % 24. The
            // night theme is paired with 0 and 20, the day theme with 4 and 8, and the in-game
            // theme with 12 and 16.
            mMusicManager.PlayList.Add(0.0f, 2);
            mMusicManager.PlayList.Add(4.0f, 0);
            mMusicManager.PlayList.Add(8.0f, 0);
            mMusicManager.PlayList.Add(12.0f, 1);
            mMusicManager.PlayList.Add(16.0f, 1);
            mMusicManager.PlayList.Add(20.0f, 2);
            mMusicManager.CompilePlayList(60);

            //Sound
            mPortal = this.Content.Load<SoundEffect>("teleport");
            // Jump and gravel share the same dig sample.
            mJump = this.Content.Load<SoundEffect>("dig");
            mGlass = this.Content.Load<SoundEffect>("glass2");
            mGravel = this.Content.Load<SoundEffect>("dig");
            mDoorSound = this.Content.Load<SoundEffect>("wood1");
            mStone = this.Content.Load<SoundEffect>("stone1");
            mFizz = this.Content.Load<SoundEffect>("bomb_fuse");
            mExplosion = this.Content.Load<SoundEffect>("bomb_explosion");
            mWaterSplash = this.Content.Load<SoundEffect>("splash");

            //SkyModel
            mSkyModel = Content.Load<Model>("skysphere");

            //Volume
            SoundEffect.MasterVolume = 1.0f;

            //Render surface texture
            DepthFormat eFmt = DepthFormat.Depth24;
            SurfaceFormat surfFmt = SurfaceFormat.Color;

            // Screenshot size depends on the memory flag: 1600 × 960 with Is512MB, 600 × 360
            // otherwise; both are 5:3.
            int ssRenderWidth = 600;
            int ssRenderHeight = 360;
            if (AppLicense.Is512MB)
            {
                ssRenderWidth = 1600;
                ssRenderHeight = 960;
            }
            mSaveTargetHigh = new RenderTarget2D(Instance.GraphicsDevice,
                ssRenderWidth, ssRenderHeight, false, surfFmt, eFmt, 0, RenderTargetUsage.DiscardContents);

            // Fixed 512 × 256 snapshot target. mPixelData is sized to it here once (524,288
            // bytes), and SaveScreenToStream and LoadScreenFromStream rely on that size.
            mSaveTarget = new RenderTarget2D(Instance.GraphicsDevice,
                512, 256, false, surfFmt, eFmt, 0, RenderTargetUsage.DiscardContents);

            mPixelData = new byte[mSaveTarget.Width * mSaveTarget.Height * 4];

            // Static precomputations for Terrain and Explosion run once here, before Reset creates
            // the first terrain.
            Terrain.PreCalcRadiusOffsets();
            Explosion.PreCalcSphereOffsets();

            mOrientationCube = new OrientationCube(Vector3.Zero);

            InitScreenSystem();
            // base.Initialize runs LoadContent, so MainFont and LargeFont are still null while the
            // screen constructors above run.
            base.Initialize();

            // Options are read only after every screen exists, because loading writes into
            // mOptionsMenu.
            LoadOptions();

            string guid = AppLicense.GetWindowsLiveAnonymousID();
            string devGuid = AppLicense.GetDeviceAnonymousID();
            int isTrial = AppLicense.IsTrial ? 1 : 0;
            // DISCOVERY_CLOUD_SERVER points the client at another server, such as the stand-in.
            this.mConnectionManager = new CloudService.ConnectionManager(Environment.GetEnvironmentVariable("DISCOVERY_CLOUD_SERVER") ?? "http://cloud.example/discovery/",
                guid, devGuid, AppLicense.Platform, AppLicense.OSVersion, 0, isTrial, mDebugLog.Log);
            this.mConnectionManager.ConnectStatusChanged += new EventHandler(mConnectionManager_ConnectStatusChanged);
            mConnectionManager.ServerMOTD = LocalizedResources.Instance.GetString("Greeting");

            // Builds the first world with seed 0 and a fresh sky, camera path, event list and
            // player. Draw uses mTerrain and mSky from here on.
            Reset(0);

            bool autoStartDebug = false;
            if (autoStartDebug)
            {
                mInputPlayer0.PushScreen(mHUD);
                AppLicense.DetermineIsTrial();
            }
            else
            {
                ShowStartScreen();
            }

            // Without a hardware back button, these screens are registered with InputSimplifier as
            // standard control screens.
            if (!InputSimplifier.Instance.IsHWBackSupported)
            {
                InputSimplifier.Instance.StdControlScreens.Add(mHUD);
                InputSimplifier.Instance.StdControlScreens.Add(mWorldMenu);
                InputSimplifier.Instance.StdControlScreens.Add(mWorldMenu.WorldDetails);
                InputSimplifier.Instance.StdControlScreens.Add(mWorldMenu.WorldBrowserScreen);
                InputSimplifier.Instance.StdControlScreens.Add(mPortalMenu);
                InputSimplifier.Instance.StdControlScreens.Add(mInfoScreen);
            }

            // Full versions need a Windows Live ID for online features. An empty ID fills the
            // message box with a warning instead of checking the user.
            if (!AppLicense.IsTrial)
            {
                if (guid == "")
                {
                    MessageBox.Caption = "No Windows Live ID found!";
                    MessageBox.Text = "Please sign in\nto your Windows Live Account.\nOnline functionality\nwill be disabled!";
                }
                else
                {
                    mConnectionManager.CheckUserID(AppLicense.GetDeviceAnonymousID());
                }
            }
        }

        void Instance_ClientSizeChanged(object sender, EventArgs e)
        {
        }

        void GraphicsDevice_DeviceReset(object sender, EventArgs e)
        {
            ReinitGraphics();
        }

        /// <summary>
        /// The terrain may not exist yet, so it is checked; bloom always exists because the
        /// constructor creates it.
        /// </summary>
        internal void ReinitGraphics()
        {
            if (mTerrain != null)
            {
                mTerrain.ResetBuffers();
            }
            mBloom.Init(false);
        }
        /// <summary>
        /// Creates the input stack and each screen once; the Show methods only push these
        /// instances. The loading billboard uses tile (3, 2) of a 4 × 8 grid on the title texture,
        /// drawn black with a 2-second fade, so mTitleTexture must already be loaded. mDebugLog is
        /// made before the other screens and becomes AppLicense's log sink.
        /// </summary>
        private void InitScreenSystem()
        {
            Object2D loadingO = new Object2D(0.51f, 0.51f, 0f, mTitleTexture);
            loadingO.Position = new Vector3(0.5f, 0.5f, 0.2f);
            loadingO.TilesX = 4;
            loadingO.TilesY = 8;
            loadingO.ActiveTileX = 3;
            loadingO.ActiveTileY = 2;
            loadingO.Start = float.MaxValue;
            loadingO.End = float.MaxValue;
            loadingO.FadeTime = 2.0f;
            loadingO.EnableFade = true;
            loadingO.DiffuseColor = Color.Black;
            loadingO.InitBillBoard();

            mInputPlayer0 = new InputSimplifier(ScreenWidth, ScreenHeight, ScreenWidth, ScreenHeight, loadingO, mGUITexture);

            mDebugLog = new DebugLogScreen();
            AppLicense.sLogDelegate = mDebugLog.Log;
            mStartScreen = new StartScreen();
            mHelpScreen = new HelpScreen();
            mMainMenu = new MainMenu(mGUITexture);
            mWorldMenu = new WorldMenu(mGUITexture);
            mPauseMenu = new PauseMenu(mGUITexture);
            mExitMenu = new ExitMenu(mGUITexture);
            mPortalMenu = new PortalMenu();
            mInfoScreen = new InfoScreen();
            mSuggestBuyScreen = new SuggestBuyScreen();
            mKeyboard = new VirtualKeyboard(mGUITexture);
            mMessageBox = new MessageBoxScreen(mGUITexture);
            mHUD = new HUD();
            mMaterialSelectionScreen = new MaterialSelectionScreen(mGUITexture);
            mOptionsMenu = new OptionsMenu(mGUITexture);
        }

        /// <summary>
        /// Gate for cloud features: returns true only for a full version whose user is logged in.
        /// Otherwise it opens the buy screen (trial) or a message box with the reason and returns
        /// false, so callers simply stop.
        /// </summary>
        internal bool CheckCloudService()
        {
            if (AppLicense.IsTrial)
            {
                Instance.ShowBuyScreen(SuggestBuyScreen.SuggestBuyScreenMode.AccessCloud);
                return false;
            }
            if (!Instance.mConnectionManager.LoggedIn)
            {
                // Server status 2 shows the server's own message. Any other status shows a generic
                // offline text that adds the reason: no connection, or connected but not signed
                // in.
                if (Instance.mConnectionManager.ServerStatus == 2)
                {
                    Instance.MessageBox.Caption = "Cloud System Offline";
                    string cse = Instance.mConnectionManager.ServerStatusMessage;
                    Instance.MessageBox.Text = cse;
                }
                else
                {
                    Instance.MessageBox.Caption = "Offline Mode";
                    string msg = "Your currently in\nOFFLINE MODE.";
                    if (!Instance.mConnectionManager.Connected)
                    {
                        msg += "\nYou have no\nconnection to the internet\nor server not reachable.";
                    }
                    else
                        if (!Instance.mConnectionManager.LoggedIn)
                        {
                            msg += "\nYou're not signed in to\nWindows Live!";
                        }
                    Instance.MessageBox.Text = msg;
                }
                Instance.MessageBox.Show();
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilds world state for a new game. Fragments go back to their pool, a fresh sky and
        /// player are made, the previous terrain is disposed before the new one loads
        /// mWorldFileName with the seed, and the event list is replaced, dropping running events.
        /// mNewAddedEvents is not cleared here, so staged events still join the new list at the
        /// next unpaused Update.
        /// </summary>
        protected void Reset(int seed)
        {
            mCubeFragments.FreeAll();
            mSky = new Sky(mSkyTexture);
            if (mTerrain != null)
            {
                mTerrain.Dispose();
            }
            mTerrain = new Terrain(mWorldFileName, seed);
            mCameraPath = new CameraPath();
            // Menu flyby keyframes, with heights raised by four times the terrain's base height.
            // Times run from 0 to 110, and the last entry repeats the first, so the path ends
            // where it starts.
            float heightBias = mTerrain.BaseHeight * 4;
            mCameraPath.AddEntry(new Vector3(-113, 16.5f + heightBias, 37.6f), new Vector3(0.60f, -0.76f, 0.2f), 0);
            mCameraPath.AddEntry(new Vector3(-109, 4.8f + heightBias, 50), new Vector3(0.44f, -0.15f, -0.89f), 10);
            mCameraPath.AddEntry(new Vector3(-95, 2.5f + heightBias, 50), new Vector3(0.59f, 0.23f, -0.77f), 40);
            mCameraPath.AddEntry(new Vector3(-77, 7.86f + heightBias, 34.8f), new Vector3(-0.92f, -0.39f, -0.023f), 60);
            mCameraPath.AddEntry(new Vector3(-102, 13.7f + heightBias, 15), new Vector3(-0.08f, -0.59f, 0.81f), 90);
            mCameraPath.AddEntry(new Vector3(-113, 16.5f + heightBias, 37.6f), new Vector3(0.60f, -0.76f, 0.2f), 110);
            mCameraPath.Compile();
            mCameraPath.MSec = 0;
            addedCubes = new List<ChunkCube>();
            mEvents = new List<BaseEvent>();
            mPlayer = new Player();
            mPlayer.Reset();

            mMusicManager.Volume = mSoundVolume;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            MainFont = this.Content.Load<SpriteFont>("Courier New");
            LargeFont = this.Content.Load<SpriteFont>("Courier New Large");
            // Size ratio between the two fonts, about 0.278.
            this.MainToLargeFontRatio = 10/36f;

            FontPos = new Vector2(graphics.GraphicsDevice.Viewport.Width / 2,
                graphics.GraphicsDevice.Viewport.Height / 2);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Makes this game instance globally callable
        /// </summary>
        public static Game1 Instance
        {
            // Null until the constructor has run.
            get { return mInstance; }
        }

        public GraphicsDeviceManager Graphics
        {
            get { return graphics; }
        }
        public MusicManager MusicManager
        {
            get { return mMusicManager; }
        }

        public int DrawRange
        {
            get { return mDrawRange; }
            set
            {
                mDrawRange = value;
            }
        }
        float mResolutionScale = 1f;
        RenderTarget2D mResolutionTarget;
        /// <summary>
        /// The share of the window's width and height that the world is drawn at. Below 1, Draw
        /// renders the world into a target of that size and stretches it over the window.
        /// </summary>
        public float ResolutionScale
        {
            get { return mResolutionScale; }
            set
            {
                // Every set disposes the old target, even when the value is unchanged. For a scale
                // below 1, a new target is sized from the current back buffer: 0.75 at 1280 × 720
                // gives 960 × 540. A scale of 1 or more leaves no target. This needs the graphics
                // device, so set it only after Initialize.
                mResolutionScale = value;
                if (mResolutionTarget != null)
                {
                    mResolutionTarget.Dispose();
                    mResolutionTarget = null;
                }
                if (mResolutionScale < 1f)
                {
                    mResolutionTarget = new RenderTarget2D(GraphicsDevice, (int)(ScreenWidth * mResolutionScale),
                        (int)(ScreenHeight * mResolutionScale), false, SurfaceFormat.Color, DepthFormat.Depth24);
                }
            }
        }
        public int SoundEnabled
        {
            get {return mSoundEnabled; }
            set
            {
                // 0 silences, 2 gives full volume, and 1 or any other value gives 0.3. The level
                // applies to music and to every sound effect through MasterVolume, and Reset
                // copies it to the music manager again.
                mSoundEnabled = value;
                switch (mSoundEnabled)
                {
                    case 0:
                        mSoundVolume = 0.0f;
                        break;
                    case 1:
                        mSoundVolume = 0.3f;
                        break;
                    case 2:
                        mSoundVolume = 1.0f;
                        break;
                    default:
                        mSoundVolume = 0.3f;
                        break;
                }
                Instance.MusicManager.Volume = mSoundVolume;
                SoundEffect.MasterVolume = mSoundVolume;
                
            }
        }
        public bool Paused
        {
            get {return mPaused;}
            set {mPaused=value;}
        }
        /// <summary>
        /// Recomputed in Draw about every half second.
        /// </summary>
        float mFPS;
        public float FPS {get {return mFPS;}}
        bool mSimulateLowFPS;
        public bool SimulateLowFPS
        {
            get { return mSimulateLowFPS; }
            set { mSimulateLowFPS = value; }
        }
        bool mFlyMode = false;
        public bool FlyMode
        {
            get { return mFlyMode; }
            set
            {
                mFlyMode = value;
            }
        }
        Player mPlayer;
        public Player Player
        {
            get { return mPlayer; }
        }

        public Vector3 GravityDir
        {
            get { return mGravityDir; }
            set { mGravityDir = value; }
        }
        //Input0
        InputSimplifier mInputPlayer0 = null;
        CameraPath mCameraPath;

        public InputSimplifier InputPlayer0
        {
            get { return mInputPlayer0; }
        }

        /// <summary>
        /// Actual back-buffer size, which can differ from the 1280 × 720 the constructor asks for.
        /// </summary>
        public int ScreenWidth
        {
            get
            {
                return GraphicsDevice.PresentationParameters.BackBufferWidth;
            }
        }
        public int ScreenHeight
        {
            get
            {
                return GraphicsDevice.PresentationParameters.BackBufferHeight;
            }
        }
        /// <summary>
        /// mMSec is the clamped, time-scaled step of the current Update in seconds. mFrameTime is
        /// the unclamped duration of the last Draw in seconds, which drives animation, camera
        /// smoothing and music.
        /// </summary>
        float mMSec;
        float mFrameTime;
        public BlockTypeDefinitions mBlockDefinitions; //Generate once

        string mWorldFileName;
        Terrain mTerrain;
        ChunkCube mNormalCube;
        HUD mHUD;
        DebugLogScreen mDebugLog;
        MaterialSelectionScreen mMaterialSelectionScreen;
        MainMenu mMainMenu;
        WorldMenu mWorldMenu;
        InfoScreen mInfoScreen;
        StartScreen mStartScreen;
        SuggestBuyScreen mSuggestBuyScreen;
        HelpScreen mHelpScreen;
        PauseMenu mPauseMenu;
        OptionsMenu mOptionsMenu;
        PortalMenu mPortalMenu;
        ExitMenu mExitMenu;
        VirtualKeyboard mKeyboard;
        MessageBoxScreen mMessageBox;
        public Terrain Terrain
        {
            get { return mTerrain; }
        }
        public HUD MainHUD
        {
            get { return mHUD; }
        }

        public DebugLogScreen DebugLog
        {
            get { return mDebugLog; }
        }
        public MaterialSelectionScreen MaterialSelectionScreen
        {
            get { return mMaterialSelectionScreen; }
        }
        public WorldMenu WorldMenu
        {
            get { return mWorldMenu; }
        }
        public InfoScreen InfoScreen
        {
            get { return mInfoScreen; }
        }
        public OptionsMenu OptionsMenu
        {
            get { return mOptionsMenu; }
        }
        public VirtualKeyboard Keyboard
        {
            get { return mKeyboard; }
        }
        public MessageBoxScreen MessageBox
        {
            get { return mMessageBox; }
        }
        bool mSkyEnabled;
        Sky mSky;
        public bool SkyEnabled
        {
            get { return mSkyEnabled; }
            set { mSkyEnabled = value; }
        }

        public Sky Sky
        {
            get { return mSky; }
        }

        List<ChunkCube> addedCubes = new List<ChunkCube>();
        /// <summary>
        /// Fixed-capacity pools from Initialize (100 fragments, 1000 particles). Update and
        /// InternalDraw walk the whole InstanceArray and skip inactive entries.
        /// </summary>
        CachedInstanceManager<CubeFragment> mCubeFragments;
        CachedInstanceManager<Discovery.Objects.Particle> mParticles;
        List<BaseEvent> mEvents;
        /// <summary>
        /// Both debug lists are cleared at the start of each Update and drawn in Draw, so shapes
        /// last one frame.
        /// </summary>
        public List<DebugLine> mDebugLines;
        public List<DebugBox> mDebugBBs;

        public CachedInstanceManager<CubeFragment> CubeFragments
        {
            get { return mCubeFragments; }
        }
        public CachedInstanceManager<Discovery.Objects.Particle> Particles
        {
            get { return mParticles; }
        }
        public List<BaseEvent> Events
        {
            get { return mEvents; }
        }
        public List<BaseEvent> NewAddedEvents
        {
            get { return mNewAddedEvents; }
        }
        DepthStencilState mDSS;

        /// <summary>
        /// Unprojects the pixel at depth 0 and depth 1 through mSkyEffect's projection and view.
        /// InternalDraw sets these to the camera each frame, so the ray uses the camera of the last
        /// drawn frame. The direction has unit length; callers scale it.
        /// </summary>
        public Ray GetMouseRay(Vector2 mousePosition)
        {
            Vector3 nearSource = new Vector3(mousePosition, 0);
            Vector3 farSource = new Vector3(mousePosition, 1);
            Viewport vp = this.GraphicsDevice.Viewport;

            Vector3 nearPoint = vp.Unproject(nearSource, mSkyEffect.Projection, mSkyEffect.View, Matrix.Identity);
            Vector3 farPoint = GraphicsDevice.Viewport.Unproject(farSource, mSkyEffect.Projection, mSkyEffect.View, Matrix.Identity);

            // Create a ray from the near clip plane to the far clip plane.
            Vector3 direction = farPoint - nearPoint;
            direction.Normalize();
            return new Ray(nearPoint, direction);
        }


        /// <summary>
        /// Turns a normalized position with Y up into pixels with Y down; Z passes through. At 1280
        /// × 720, (0.5, 0.5) gives (640, 360) and Y = 0 gives the bottom row, 720.
        /// </summary>
        private Vector3 GetScreenMouseCoord(Vector3 normalizedMouseCoords)
        {
            Vector3 posScreen = normalizedMouseCoords;
            int sizeX = ScreenWidth;
            int sizeY = ScreenHeight;
            posScreen.X = (int)(normalizedMouseCoords.X * sizeX);
            posScreen.Y = (int)((sizeY - normalizedMouseCoords.Y * sizeY));
            return posScreen;
        }

        /// <summary>
        /// Casts a pick ray from a normalized screen position into the terrain and turns the hit
        /// into two integer cells. hitPos lies just beyond the hit point along hitRay.Direction,
        /// and adjPos lies just before it; orientation tells which face was crossed. On a miss both
        /// cells are zero and orientation is 0.
        /// </summary>
        private bool GetCubeByScreenPos(Vector3 posNormalized, float distance, out Vector3 hitPos, out Vector3 adjPos, out int orientation, out Ray hitRay)
        {
            Vector3 pos = GetScreenMouseCoord(posNormalized);

            Ray r = GetMouseRay(new Vector2(pos.X, pos.Y));
            // Pick receives the direction scaled to length distance (10 in every call here), and
            // the ray is kept in mMousePickRay.
            r.Direction = r.Direction * distance;
            mMousePickRay = new Ray(r.Position, r.Direction);

            bool hit = mTerrain.Pick(r, out hitRay, false, false);

            orientation = 0;
            if (hit)
            {
                Vector3 normal = hitRay.Direction;
                // The hit point hitRay.Position + hitRay.Direction is nudged 0.0003 along and
                // against hitRay.Direction, then floored. A point (4.0, 5.5, 2.5) with direction
                // (1, 0, 0) gives hitPos (4, 5, 2) and adjPos (3, 5, 2).
                Vector3 hitRelCube = hitRay.Position + hitRay.Direction + normal * 0.0003f;
                hitPos = new Vector3((int)System.Math.Floor(hitRelCube.X),
                    (int)System.Math.Floor(hitRelCube.Y), (int)System.Math.Floor(hitRelCube.Z));

                Vector3 adjRelCube = hitRay.Position + hitRay.Direction + normal * -0.0003f;
                adjPos = new Vector3((int)System.Math.Floor(adjRelCube.X),
                    (int)System.Math.Floor(adjRelCube.Y), (int)System.Math.Floor(adjRelCube.Z));

                // Normally only one axis differs; if several did, the later tests win (Z over X
                // over Y). Y negative gives 0, Y positive 5, X negative 1, X positive 2, Z
                // negative 3 and Z positive 4, so the example above gives 2.
                Vector3 dPos = hitPos - adjPos;
                if (dPos.Y < 0)
                    orientation = 0;
                if (dPos.Y > 0)
                    orientation = 5;
                if (dPos.X < 0)
                    orientation = 1;
                if (dPos.X > 0)
                    orientation = 2;
                if (dPos.Z < 0)
                    orientation = 3;
                if (dPos.Z > 0)
                    orientation = 4;

                return true;
            }
            else
            {
                hitPos = Vector3.Zero;
                adjPos = Vector3.Zero;
                return false;
            }
        }
        /// <summary>
        /// Adds this frame's preview box for the picked cell; Update clears mDebugBBs every frame,
        /// so the box shows only while this is called each frame. Removal tools in 257 to 511
        /// outline the hit cube in dark red, 0.1 larger on every side. Any other material outlines
        /// the cell where the block would go in white.
        /// </summary>
        internal void ShowModifyHelperBox(Vector3 posNormalized)
        {
            bool placeBlock = true;
            Vector3 bbhalf = new Vector3(0.1f, 0.1f, 0.1f);
            Vector3 hitPos, adjPos;
            int orientation;
            Ray hitRay;

            bool hitSomething = GetCubeByScreenPos(posNormalized, 10, out hitPos, out adjPos, out orientation, out hitRay);
            if (hitSomething)
            {
                int nMatType = mHUD.MaterialSelected.MaterialType;
                if (nMatType > 256 && nMatType < 512)
                {
                    placeBlock = false;
                }

                if (placeBlock)
                {
                    mDebugBBs.Add(new DebugBox(
                        adjPos,
                        adjPos + Vector3.One,
                        Color.White));
                }
                else
                {
                    Vector3 cp = hitPos;
                    mDebugBBs.Add(new DebugBox(
                        cp - bbhalf,
                        cp + Vector3.One + bbhalf,
                        Color.DarkRed));
                }
            }
        }

        /// <summary>
        /// Applies one place-or-remove action at a screen position and returns whether it went
        /// ahead. Placing needs the hit block's PreAdd, a target cell of air or water, and the new
        /// block's IsValidPlacement. Removing deletes the hit cube, or with tool 275 queues an
        /// explosion on TNT.
        /// </summary>
        internal bool ModifyTerrain(Vector3 posNormalized, bool forceDelete)
        {
            bool placeBlock = true;
            
            // On non-touch devices in game input mode, the crosshair at screen centre picks the
            // block, whatever position was passed in.
            if (!mInputPlayer0.IsTouchSupported && mInputPlayer0.InputStyle == InputSimplifier.InputMode.Game)
                posNormalized = new Vector3(0.5f, 0.5f, 0);

            Vector3 hitPos, adjPos;
            int orientation;
            Ray hitRay;

            bool hitSomething = GetCubeByScreenPos(posNormalized, 10, out hitPos, out adjPos, out orientation, out hitRay);

            if (hitSomething)
            {
                int nMatType = mHUD.MaterialSelected.MaterialType;
                // Material types 257 to 511 act as removal tools rather than placeable blocks, and
                // forceDelete takes the same removal path.
                if ((nMatType > 256 && nMatType < 512) || forceDelete)
                {
                    placeBlock = false;
                }

                if (placeBlock)
                {
                    // The block that was hit can refuse the addition through PreAdd before the
                    // target cell is even looked at.
                    int nHitType = mTerrain.GetTerrainType((int)hitPos.X, (int)hitPos.Y, (int)hitPos.Z);
                    BlockBase block = mBlockDefinitions.GetBlockInfo(nHitType);
                    if (!block.PreAdd(adjPos, nMatType, hitPos))
                    {
                        return false;
                    }
                    int nAdjType = mTerrain.GetTerrainType((int)adjPos.X, (int)adjPos.Y, (int)adjPos.Z);
                    // Only air (0) or water (9) can be replaced by a new block; any other content
                    // in the target cell aborts.
                    switch (nAdjType)
                    {
                        case 0: //Air
                        case 9: //Water
                            BlockBase b = mBlockDefinitions.GetBlockInfo(nMatType);
                            if (!b.IsValidPlacement(adjPos, nMatType, hitPos))
                            {
                                return false;
                            }
                            mTerrain.AddCube(adjPos, nMatType, hitPos, hitRay);
                            mStone.Play();
                            break;
                        default: return false;
                    }
                }
                else
                {
                    Vector3 delCubePos = hitPos;

                    // Tool 275 acts only on TNT: it queues an Explosion event at that cube instead
                    // of deleting it. For any other target, tool 275 deletes nothing, yet the
                    // sound below still plays and true is returned.
                    if (nMatType == 275)
                    {
                        int id = mTerrain.GetTerrainType((int)hitPos.X, (int)hitPos.Y, (int)hitPos.Z);
                        if (id == 46) //TNT
                        {
                            //Avoid multiple placements in one range
                            foreach (BaseEvent evt in mEvents)
                            {
                                if (evt is Explosion && evt.Position == delCubePos)
                                {
                                    return false;
                                }
                            }
                            Explosion boom = new Explosion(delCubePos);
                            mEvents.Add(boom);
                        }
                    }
                    else
                    {
                        mTerrain.DeleteCube(delCubePos);
                        PostprocessDeletion(delCubePos);                        
                    }

                    // Glass sound on layer 0, gravel elsewhere.
                    if (delCubePos.Y == 0)
                        mGlass.Play();
                    else
                        mGravel.Play();
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// After a cube is removed, clears the cell directly above when it holds a block that
        /// IsWalkable reports false for and is not air, so such a block goes with the cube beneath
        /// it. Always returns true.
        /// </summary>
        private bool PostprocessDeletion(Vector3 delCubePosInt)
        {
            Vector3 playerFootPosInt = mPlayer.GetPositionInt();
            int sx = (int)delCubePosInt.X;
            int sy = (int)delCubePosInt.Y;
            int sz = (int)delCubePosInt.Z;

            bool walkable = mTerrain.IsWalkable(sx, sy + 1, sz);
            if((walkable == false) && (mTerrain.GetTerrainType(sx, sy+1, sz) != 0))
            {
                mTerrain.SetTerrainType(delCubePosInt + Vector3.Up, 0, Vector3.Zero, new Ray());
            }
            return true;
        }

        public void ShowMaterialSelection()
        {
            // The selection screen copies the HUD's materials first, so it opens showing the
            // current set.
            mMaterialSelectionScreen.SyncMaterialsFromHUD();
            mInputPlayer0.PushScreen(mMaterialSelectionScreen);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }
        public void ShowHelpScreen()
        {
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
            mInputPlayer0.PushScreen(mHelpScreen);
        }
        public void ShowBuyScreen(SuggestBuyScreen.SuggestBuyScreenMode suggestMode)
        {
            // The mode is set before the push, so the screen shows the right offer from its first
            // frame.
            mSuggestBuyScreen.CurrSuggestMode = suggestMode;
            mInputPlayer0.PushScreen(mSuggestBuyScreen);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowWorldMenu()
        {
            mWorldMenu.Reset();
            mInputPlayer0.PushScreen(mWorldMenu);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowPortalMenu()
        {
            mPortalMenu.Reset();
            mInputPlayer0.PushScreen(mPortalMenu);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowMainMenu()
        {
            // Restarts the sky clock and flyby at time 0 and steps the path once, so the player,
            // which serves as the menu camera, starts at the path's first point. Clear runs before
            // the push, whereas most other Show methods stack their screen over the current one.
            mSky.MSec = 0;
            mCameraPath.MSec = 0;
            mCameraPath.Update(this.mFrameTime);
            mPlayer.mPosition = mCameraPath.Position;

            mTerrain.FlushTerrainLoad();

            mMusicManager.Resume();
            mMusicManager.MusicPlayer.PlaySongCheck(mTitleSong, mSoundVolume, 1);

            mInputPlayer0.Clear();
            mInputPlayer0.PushScreen(mMainMenu);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowGame()
        {
            ShowGame(false);
        }
        public void ShowGame(bool setToGround)
        {
            if (setToGround)
            {
                Instance.Player.SetPlayerToGround();
            }
            this.mPaused = false;
            // Resolution and draw-range changes made in the options take effect only when play
            // resumes, and only if they differ from what is currently set.
            if (OptionsMenu.CurrentlySetResolutionMode
                !=
                OptionsMenu.ResolutionMode)
            {
                OptionsMenu.SelectResolution(OptionsMenu.ResolutionMode, false);
            }
            if (OptionsMenu.CurrentlySetDrawRangeMode
                !=
                OptionsMenu.DrawRangeMode)
            {
                OptionsMenu.SelectDrawRange(OptionsMenu.DrawRangeMode, false);
            }

            // The stack is cleared so the HUD is the only screen, which Update requires before it
            // moves the player.
            mInputPlayer0.Clear();
            mInputPlayer0.PushScreen(mHUD);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Game;
        }

        public void ShowPauseMenu()
        {
            // mPaused stops world updates in Update, and music pauses; ShowGame clears the flag
            // again.
            mPaused = true;
            mMusicManager.Pause();
            mInputPlayer0.PushScreen(mPauseMenu);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowStartScreen()
        {
            mPaused = true;
            mInputPlayer0.PushScreen(mStartScreen);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowOptionsMenu(bool showAnim)
        {
            // Online settings are synced only for full versions. mShowAnimation decides whether
            // InternalDraw runs the flyby behind the menu.
            if (!AppLicense.IsTrial)
            {
                mOptionsMenu.SyncWithOnline();
            }
            mOptionsMenu.mShowAnimation = showAnim;
            mInputPlayer0.PushScreen(mOptionsMenu);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowInfoScreen()
        {
            mInputPlayer0.PushScreen(mInfoScreen);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }

        public void ShowExitMenu()
        {
            mInputPlayer0.PushScreen(mExitMenu);
            mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
        }
        List<Chunk> mChunksNeedingRebuild = new List<Chunk>();
        /// <summary>
        /// Contains is a linear search; it keeps each chunk in the queue once, however many edits
        /// touch it before Update processes the queue.
        /// </summary>
        public void AddChunkForRebuild(Chunk ch)
        {
            if (!mChunksNeedingRebuild.Contains(ch))
            {
                mChunksNeedingRebuild.Add(ch);
            }
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            mDebugLines.Clear();
            mDebugBBs.Clear();

            //Calculate a maximum time per loop
            mMSec = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;
            const float MAX_MSEC = 1f / 15;
            
            if (mMSec > MAX_MSEC)
            {
                mMSec = MAX_MSEC;
            }

            //Slow down time
            mMSec = mMSec * mTimeModifier;

            mInputPlayer0.Update(mMSec);

            // F12 shows the debug log over any screen; a click or Escape closes it again.
            if (mInputPlayer0.mKBState[(int)Keys.F12] && !mInputPlayer0.mLastKBState[(int)Keys.F12]
                && mInputPlayer0.CurrentScreen != mDebugLog)
            {
                mInputPlayer0.PushScreen(mDebugLog);
                mInputPlayer0.InputStyle = InputSimplifier.InputMode.Gui;
            }

            // Trial state is rechecked every frame, before the inactive-window return, so it stays
            // current even in the background.
            AppLicense.DetermineIsTrial();
            // While the window is inactive, input and licence checks still run, but terrain, world
            // and music updates stop.
            if (!this.IsActive)
            {
                return;
            }

            //Get terrain ready
            mTerrain.Update(mPlayer.mPosition, mMSec);

            if (!mPaused)
            {
                // With a gamepad, or without touch, the placement preview follows the screen
                // centre, which is also where ModifyTerrain aims.
                if (mInputPlayer0.IsGamePadConnected || !InputPlayer0.IsTouchSupported)
                {
                    Vector3 ctrMouse = (new Vector3(0.5f, 0.5f, 0.0f));
                    SetOrientationCube(ctrMouse);
                }
                //Get game world state
                if (mInputPlayer0.CurrentScreen == mHUD)
                {
                    mPlayer.Update(mMSec);
                    // A trial world is played for mMaxWorldTime seconds at most.
                    if (AppLicense.IsTrial && mTerrain.MSec > mMaxWorldTime)
                    {
                        ShowBuyScreen(SuggestBuyScreen.SuggestBuyScreenMode.EndOfTrial);
                    }
                }

                //Update cubefragments
                foreach (CubeFragment c in mCubeFragments.InstanceArray)
                {
                    if (c.Active)
                    {
                        c.Update(mMSec);
                        if (c.Destroy)
                        {
                            mCubeFragments.Free(c);
                        }
                    }
                }
                foreach (Discovery.Objects.Particle p in mParticles.InstanceArray)
                {
                    if (p.Active)
                    {
                        p.Update(mMSec);
                        if (p.Destroy)
                        {
                            mParticles.Free(p);
                        }
                    }
                }
                //Update events
                List<BaseEvent> removeList = new List<BaseEvent>();
                // Only the first ten events in the list are updated each frame; the loop leaves as
                // soon as the tenth has run.
                int loopBreakCtr = 10;
                foreach (BaseEvent evt in mEvents)
                {
                    evt.Update(mMSec);
                    loopBreakCtr--;
                    if (loopBreakCtr == 0)
                    {
                        break;
                    }
                    if (evt.Destroy)
                    {
                        removeList.Add(evt);
                    }
                }
                // Removal waits until after the loop because a List cannot change while foreach
                // enumerates it.
                foreach (BaseEvent evt in removeList)
                {
                    mEvents.Remove(evt);
                }
                //Add new modified events to loop
                mEvents.AddRange(mNewAddedEvents);
                mNewAddedEvents.Clear();

                //Rebuild/Relight chunks
                for (int i = 0; i < mChunksNeedingRebuild.Count; i++)
                {
                    Chunk ch = mChunksNeedingRebuild[i];
                    if (mTerrain.ActiveList.Contains(ch.mIndex))
                    {
                        ch.Rebuild(false);
                        ch.Relight();
                    }
                }
                mChunksNeedingRebuild.Clear();
                mSky.Update(mMSec, mPlayer.mPosition, mPlayer.mDirection);
                // The music clock follows the sky's hour. HorizonTime 30.5 becomes 6.5, which lies
                // between the playlist keys 4 and 8.
                mMusicManager.MSec = Sky.HorizonTime % 24f;
            }
            // Music uses the last Draw's frame time and keeps updating while paused.
            mMusicManager.Update(mFrameTime);
            base.Update(gameTime);
        }
        internal void SetOrientationCube(Vector3 centeredMouse)
        {
            // The cube is parked far above the world first, so it stays out of sight when nothing
            // is hit or the placement is invalid.
            mOrientationCube.mPosition.Y = 10000;

            Vector3 hitPos, adjPos;
            int orientation;
            Ray hitRay;

            bool hitSomething = GetCubeByScreenPos(centeredMouse, 10, out hitPos, out adjPos, out orientation, out hitRay);
            if (hitSomething)
            {
                int nMatType = mHUD.MaterialSelected.MaterialType;
                SpecialBlocks.BlockBase block = mBlockDefinitions.GetBlockInfo(nMatType);
                bool placementIsValid = block.IsValidPlacement(adjPos, nMatType, hitPos);
                if (placementIsValid)
                {
                    mOrientationCube.mPosition = adjPos;
                    mOrientationCube.Orientation = orientation;
                    // Removal tools (257 to 511) mark the cube as a delete preview.
                    if (nMatType > 256 && nMatType < 512)
                    {
                        mOrientationCube.DeleteBlock = true;
                    }
                    else
                    {
                        mOrientationCube.DeleteBlock = false;
                    }
                }
            }
        }
        /// <summary>
        /// Recomputes fog ranges from mDrawRange after the draw range or overdraw setting changes.
        /// </summary>
        public void RecalcFogRegions(bool fogEnable)
        {
            // Overdraw forces mFogEnabled off. The effects' own FogEnabled flags are not touched
            // here, except the sky's, which is always switched on.
            if (mOverdraw)
                fogEnable = false;
            mFogEnabled = fogEnable;

            // Distances are in chunks before scaling by Terrain.ChunkSize. For mDrawRange 3, fog
            // runs from 1.0 to 2.5 chunks; for 1 or 2 the end is held at 2 and the start at 0.5.
            float fogEnd = Math.Max(2, mDrawRange - 0.5f);
            float fogStart = fogEnd - 1.5f;
            mSolidEffect.FogStart = fogStart * Terrain.ChunkSize;
            mSolidEffect.FogEnd = fogEnd * Terrain.ChunkSize;

            mAlphaEffect.FogStart = fogStart * Terrain.ChunkSize;
            mAlphaEffect.FogEnd = fogEnd * Terrain.ChunkSize;

            mSkyEffect.FogStart = 64 + mDrawRange * 8;
            mSkyEffect.FogEnd = 256 + mDrawRange * 8;
            mSkyEffect.FogEnabled = true;
        }
        protected override void Draw(GameTime gameTime)
        {
            // The frame time is taken here rather than in Update; it drives water animation,
            // camera smoothing, the menu flyby and music.
            mFrameTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds / 1000f;
            mWaterTexture.Update(mFrameTime);
            // At a lower resolution the world goes into its smaller target, through the bloom
            // when that is on, as RenderToTexture does.
            if (mResolutionTarget != null)
            {
                mBloom.MainRenderTarget = mResolutionTarget;
                mBloom.HighResMode = true;
                GraphicsDevice.SetRenderTarget(mResolutionTarget);
            }
            InternalDraw();

            // Debug shapes from Update are drawn into the same target as the world, so at a lower
            // resolution they are scaled with it.
            foreach (DebugLine l in mDebugLines)
            {
                l.Draw();
            }
            foreach (DebugBox l in mDebugBBs)
            {
                l.Draw();
            }

            //Calc FPS
            accumFrameTime += mFrameTime;
            frameCount++;
            // FPS is averaged over windows longer than half a second: 30 frames in 0.51 s gives an
            // average of 0.017 s and about 58.8 FPS.
            if (accumFrameTime > 0.5)
            {
                float avgFrameTime = accumFrameTime / frameCount;
                mFPS = 1.0f / avgFrameTime;
                accumFrameTime = 0.0f;
                frameCount = 0;
            }

            // base.Draw runs the registered components, bloom among them, over what InternalDraw
            // rendered.
            base.Draw(gameTime);

            // Stretches the reduced target over the whole back buffer with linear filtering and no
            // blending; for example, 960 × 540 is drawn at 1280 × 720.
            if (mResolutionTarget != null)
            {
                mBloom.MainRenderTarget = null;
                mBloom.HighResMode = false;
                GraphicsDevice.SetRenderTarget(null);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                spriteBatch.Draw(mResolutionTarget, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.White);
                spriteBatch.End();
            }

            spriteBatch.Begin();
            spriteBatch.End();

            // Events and the input screens draw afterwards at full resolution, on top of the
            // post-processed image. The point sampler is restored because the SpriteBatch calls
            // above replaced it.
            GraphicsDevice.SamplerStates[0] = mPointMipLinearSS;
            foreach (BaseEvent evt in mEvents)
            {
                evt.Draw(GraphicsDevice, mSolidEffect);
            }

            // Fog is switched off and diffuse colours reset before the screen stack draws, so GUI
            // elements are not tinted by the world's fog.
            mAlphaEffect.FogEnabled = false;
            mSolidEffect.DiffuseColor = Vector3.One;
            mAlphaEffect.DiffuseColor = Vector3.One;
            mInputPlayer0.Draw(GraphicsDevice, mSolidEffect);
        }

        /// <summary>
        /// Renders sky, terrain, water, fragments and particles for the current camera into
        /// whichever render target is bound; Draw, RenderToTexture and SaveScreenShot each choose
        /// the target. It begins the bloom frame and sets view and projection on all three effects,
        /// which GetMouseRay and the later event and GUI drawing reuse.
        /// </summary>
        public void InternalDraw()
        {
            // Background and fog share the sky's atmosphere colour, so distant fogged blocks fade
            // into the cleared background.
            mBackgroundColor = mSky.ColorAtmosphere;
            mBloom.BeginDraw();

            GraphicsDevice.Clear(mBackgroundColor);
            mSkyEffect.World = Matrix.Identity;
            mSkyEffect.TextureEnabled = false;
            mSkyEffect.VertexColorEnabled = true;
            mSkyEffect.Alpha = 1.0f;
            mSky.DrawAtmosphere(GraphicsDevice, mSkyEffect);

            // The eye sits mEyeToTorsoReal above the player position. During the flyby below, the
            // offset is zero because the path gives the camera position directly.
            Vector3 tPos = Vector3.Zero;
            tPos = Vector3.Up * mPlayer.mEyeToTorsoReal;

            // On these menu screens, and on the options menu when it animates, the camera follows
            // the flyby path. The sky is advanced here with the draw time, because Update advances
            // it only while not paused.
            if (mInputPlayer0.CurrentScreen == mMainMenu
                || mInputPlayer0.CurrentScreen == mKeyboard
                || mInputPlayer0.CurrentScreen == mMessageBox
                || mInputPlayer0.CurrentScreen == mInfoScreen
                || mInputPlayer0.CurrentScreen == mExitMenu
                || (mInputPlayer0.CurrentScreen == mOptionsMenu && mOptionsMenu.mShowAnimation)
                || mInputPlayer0.CurrentScreen == mWorldMenu
                || mInputPlayer0.CurrentScreen == mWorldMenu.ConfirmScreen
                || mInputPlayer0.CurrentScreen == mWorldMenu.WorldDetails
                || mInputPlayer0.CurrentScreen == mWorldMenu.WorldBrowserScreen
                || mInputPlayer0.CurrentScreen == mWorldMenu.SlotSelector
                )
            {
                mCameraPath.Update(mFrameTime);
                mPlayer.mPosition = mCameraPath.Position;
                mPlayer.mDirection = mCameraPath.Rotation;

                tPos = Vector3.Zero;
                mSky.Update(mFrameTime, mPlayer.mPosition, mPlayer.mDirection);
            }

            // lazyTime and vecStrafe are both zero, so the look-at eye is simply the smoothed
            // camera position.
            float lazyTime = 0.0f;
            Vector3 vecStrafe = new Vector3((float)(0 * Math.Cos(0)),
                (float)(0 * Math.Sin(0)), 0);
            Vector3 trueCamPos = mPlayer.mPosition + tPos;

            // X and Z follow the player exactly, so only the vertical gap is smoothed. A gap over
            // 10 units snaps straight to the target, which avoids a long glide after teleports or
            // respawns.
            mCamPos.X = trueCamPos.X;
            mCamPos.Z = trueCamPos.Z;
            float nlength =  (mCamPos - trueCamPos).Length();
            if(nlength > 10)
            {
                mCamPos = trueCamPos;
            }

            if (nlength < 1.0)
                nlength = 1.0f;

            // The blend factor grows with the gap and is capped at 1. At 60 FPS (0.0167 s) a
            // 0.5-unit gap counts as 1 and closes a third per frame, while a 4-unit gap gives
            // 1.33, capped to 1, and snaps.
            float lerpValue = (mFrameTime * 20.0f) * nlength;
            if (lerpValue > 1.0f)
                lerpValue = 1.0f;
            Vector3.Lerp(ref mCamPos, ref trueCamPos, lerpValue, out mCamPos);
            
            trueCamPos = mCamPos;
            Matrix cameraView = Matrix.CreateLookAt(trueCamPos - mPlayer.mDirection * lazyTime + vecStrafe,
                trueCamPos + mPlayer.mDirection + vecStrafe, new Vector3(0, 1.0f, 0));

            Matrix timeLazyCam = Matrix.CreateLookAt(mPlayer.mPosition - mPlayer.mDirection * lazyTime + vecStrafe,
                mPlayer.mPosition + mPlayer.mDirection + vecStrafe, new Vector3(0, 1.0f, 0));

            // About 1.335 radians, roughly 76.5 degrees of vertical field of view, with the near
            // plane at 0.05 and the far plane at 800 units.
            float fieldOfViewAngle = 1.335176879f;

            Matrix projection = Matrix.CreatePerspectiveFieldOfView(
                    fieldOfViewAngle, GraphicsDevice.Viewport.AspectRatio,
                    0.05f, 800f);

            // Rebuilt from the smoothed camera every frame; ViewFrustum hands out this instance.
            mViewFrustum = new BoundingFrustum(cameraView * projection);

            mAlphaEffect.View = cameraView;
            mAlphaEffect.Projection = projection;
            mAlphaEffect.World = Matrix.Identity;
            mAlphaEffect.Texture = mMaterialTexture;
            // Overdraw mode draws blocks at 30 % opacity and turns the sky's texture off.
            mAlphaEffect.Alpha = (mOverdraw ? 0.3f : 1.0f);
            mAlphaEffect.VertexColorEnabled = true;

            mSolidEffect.Projection = projection;
            mSolidEffect.View = timeLazyCam;

            mSkyEffect.View = cameraView;
            mSkyEffect.Projection = projection;
            mSkyEffect.World = Matrix.Identity;
            mSkyEffect.TextureEnabled = !mOverdraw;
            mSkyEffect.VertexColorEnabled = true;
            mSkyEffect.Alpha = (mOverdraw ? 0.3f : 1.0f);
            mSkyEffect.Texture = mMaterialTexture;

            GraphicsDevice.SamplerStates[0] = mPointMipLinearSS;
            mSky.Draw(GraphicsDevice, mSkyEffect);

            mSolidEffect.View = cameraView;
            mSolidEffect.World = Matrix.Identity;
            mSolidEffect.TextureEnabled = true;
            mSolidEffect.VertexColorEnabled = true;
            mSolidEffect.Alpha = (mOverdraw ? 0.3f : 1.0f);
            mSolidEffect.Texture = mMaterialTexture;

            mAlphaEffect.FogColor = mBackgroundColor.ToVector3();
            mSolidEffect.FogColor = mBackgroundColor.ToVector3();
            
            mSolidEffect.DiffuseColor = Vector3.One;
            mAlphaEffect.DiffuseColor = Vector3.One;
            GraphicsDevice.SamplerStates[0] = mPointMipLinearSS;

            // Behind the keyboard, the message box and the start screen, terrain and water are
            // skipped and only the sky is drawn.
            if (mInputPlayer0.CurrentScreen != mKeyboard
                && mInputPlayer0.CurrentScreen != mMessageBox
                && mInputPlayer0.CurrentScreen != mStartScreen)
            {
                mTerrain.Draw(mPlayer.mPosition, mPlayer.mDirection, mViewDistance);
            }

            // && binds tighter than ||, so the cube shows on any gamepad-capable device, or on a
            // non-touch device in game input mode.
            if (InputPlayer0.IsGamePadSupported ||
                !InputPlayer0.IsTouchSupported
                && InputPlayer0.InputStyle == InputSimplifier.InputMode.Game)
            {
                mOrientationCube.Draw();
            }

            // Water goes after the opaque terrain and the orientation cube, so its translucent
            // layer blends over what is already drawn.
            if (mInputPlayer0.CurrentScreen != mKeyboard
                && mInputPlayer0.CurrentScreen != mMessageBox
                && mInputPlayer0.CurrentScreen != mStartScreen)
            {
                mTerrain.DrawWaterLayer();
            }

            foreach (CubeFragment c in mCubeFragments.InstanceArray)
            {
                if (c.Active)
                {
                    c.Draw(GraphicsDevice, mAlphaEffect);
                }
            }

            mSolidEffect.DiffuseColor = Vector3.One;
            mAlphaEffect.DiffuseColor = Vector3.One;
            foreach (Discovery.Objects.Particle p in mParticles.InstanceArray)
            {
                if (p.Active)
                {
                    // Particles also receive the smoothed camera position used for the view
                    // matrix.
                    p.Draw(GraphicsDevice, mAlphaEffect, trueCamPos);
                }
            }
        }
    }
}
