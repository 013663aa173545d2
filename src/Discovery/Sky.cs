/*
 * Renders a day-night sky from a game clock that advances with elapsed time and is measured in
 * hours. The clock picks gradient colours, light colour, star visibility and a sun angle from
 * curves keyed on hours 0 to 24. Init builds those curves and every vertex array once. Update
 * advances the clock, recolours the gradient, scrolls the cloud texture and moves the cloud plane
 * under the camera. DrawAtmosphere paints the screen-space gradient, then Draw adds the star
 * model, clouds, sun and moon. Update should run before both draws each frame, since they use the
 * colours, clock and positions it stores in fields.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;

namespace Discovery {
    public class Sky {
        /// <summary>
        /// Colour curves keyed by hour of day. Update samples each one at mHorizonTime and turns
        /// the Vector3 result into a Color.
        /// </summary>
        private Curve3D mUpperSkyCurve;
        private Curve3D mLowerSkyCurve;
        private Curve3D mAtmosphereCurve;
        private Curve3D mLightCurve;
        /// <summary>
        /// Scalar curves. mStarsCurve gives star visibility, which Draw clamps to 0..1. mSunCurve
        /// gives the sun's rotation about Z in radians; the moon uses the same angle plus pi.
        /// </summary>
        private Curve1D mStarsCurve;
        private Curve1D mSunCurve;

        /// <summary>
        /// Height of the cloud plane and half its width, both set in Init from Terrain dimensions.
        /// </summary>
        private float mSkyHeight;
        private float mSkyDim;
        /// <summary>
        /// Number of times the cloud texture tiles across the plane; Update spans the texture
        /// coordinates by this amount.
        /// </summary>
        private float mRepeat;
        /// <summary>
        /// Scroll offsets for the cloud texture. Init leaves mTexX at 0.25 after laying out the
        /// moon's atlas cell, so scrolling starts from that value.
        /// </summary>
        private float mTexX, mTexY;
        private Vector3 mWindDirection;
        private Texture2D mTexture;
        /// <summary>
        /// mOffsetPos is the latest view position; the mStatic corners are the cloud plane's
        /// corners relative to it. Update adds the two together every frame.
        /// </summary>
        private Vector3 mOffsetPos;
        private Vector3 mViewDir;
        private Vector3 mStatic1, mStatic2, mStatic3, mStatic4;
        private SamplerState mSamplerState;
        private Color mColorUpperSky, mColorLowerSky, mColorAtmosphere, mColorLight;
        /// <summary>
        /// Accumulated elapsed time that drives the clock. The setter lets other code jump to any
        /// time of day.
        /// </summary>
        private float mMSec;
        private float mHorizonTime;
        /// <summary>
        /// Clock values derived from mHorizonTime in Update; all stay zero until the first Update.
        /// </summary>
        private long mDays;
        private long mHour;
        private long mMin;

        public Vector3 WindDirection {
            get { return mWindDirection; }
            set { mWindDirection = value; }
        }

        public Color ColorAtmosphere {
            get { return mColorAtmosphere; }
        }

        public Color ColorLight {
            get { return mColorLight; }
        }

        public float MSec {
            get { return mMSec; }
            set { mMSec = value; }
        }

        public float HorizonTime {
            get { return mHorizonTime; }
        }

        public long Hour {
            get { return mHour; }
        }

        public long Min {
            get { return mMin; }
        }

        private VertexPositionColorTexture[] mQuadVertices = new VertexPositionColorTexture[4];
        /// <summary>
        /// Replaced in Init by an 8-element array, because the gradient strip needs eight vertices.
        /// </summary>
        private VertexPositionColorTexture[] mBackground = new VertexPositionColorTexture[6];
        private VertexPositionColorTexture[] mSunVertices = new VertexPositionColorTexture[4];
        private VertexPositionColorTexture[] mMoonVertices = new VertexPositionColorTexture[4];

        /// <summary>
        /// The cloud texture comes from Game1.Instance.SkyTexture. Before the first Update,
        /// mHorizonTime is 0, so Draw shows midnight values such as full star visibility.
        /// </summary>
        public Sky(Texture2D texture) {
            mTexture = Game1.Instance.SkyTexture;
            Init(Vector3.Zero);
        }

        private void Init(Vector3 viewpos) {
            mColorUpperSky = Color.DarkBlue;
            mColorLowerSky = Color.CornflowerBlue;
            mColorAtmosphere = Color.LightBlue;
            mColorLight = Color.White;

            mUpperSkyCurve = new Curve3D();
            mLowerSkyCurve = new Curve3D();
            mAtmosphereCurve = new Curve3D();
            mLightCurve = new Curve3D();
            mStarsCurve = new Curve1D();
            mSunCurve = new Curve1D();

            // Brightens the DarkSlateGray night light by 1.5 so the scene is not nearly black at
            // night.
            float lum = 1.5f;

            // The keys at 0 and 24 hold the same colour, so the gradient joins smoothly across
            // midnight; the other colour curves follow the same pattern.
            mUpperSkyCurve.AddPoint(Color.Black.ToVector3(), 0.0f);    // Night
            mUpperSkyCurve.AddPoint(Color.Black.ToVector3(), 4.0f);
            mUpperSkyCurve.AddPoint(Color.SlateGray.ToVector3(), 6.0f);   // Morning
            mUpperSkyCurve.AddPoint(Color.DarkBlue.ToVector3(), 12.0f);   // Midday
            mUpperSkyCurve.AddPoint(Color.DarkBlue.ToVector3(), 16.0f);
            mUpperSkyCurve.AddPoint(Color.DarkBlue.ToVector3(), 21.0f);
            mUpperSkyCurve.AddPoint(Color.MidnightBlue.ToVector3(), 22.0f); // Evening
            mUpperSkyCurve.AddPoint(Color.SlateGray.ToVector3(), 22.5f);
            mUpperSkyCurve.AddPoint(Color.Black.ToVector3(), 23.5f);   // Night
            mUpperSkyCurve.AddPoint(Color.Black.ToVector3(), 24.0f);
            mUpperSkyCurve.SetTangents();

            mLowerSkyCurve.AddPoint(Color.Black.ToVector3(), 0.0f);    // Night
            mLowerSkyCurve.AddPoint(Color.Black.ToVector3(), 4.0f);
            mLowerSkyCurve.AddPoint(Color.OrangeRed.ToVector3(), 6.0f);   // Morning
            mLowerSkyCurve.AddPoint(Color.Coral.ToVector3(), 6.5f);   // Morning
            mLowerSkyCurve.AddPoint(Color.Khaki.ToVector3(), 7.25f);   // Morning
            mLowerSkyCurve.AddPoint(Color.CornflowerBlue.ToVector3(), 8.0f);   // Morning
            mLowerSkyCurve.AddPoint(Color.CornflowerBlue.ToVector3(), 12.0f); // Midday
            mLowerSkyCurve.AddPoint(Color.CornflowerBlue.ToVector3(), 16.0f);
            mLowerSkyCurve.AddPoint(Color.CornflowerBlue.ToVector3(), 19.0f);
            mLowerSkyCurve.AddPoint(Color.Orange.ToVector3(), 21.0f); // Evening
            mLowerSkyCurve.AddPoint(Color.OrangeRed.ToVector3(), 22.0f);
            mLowerSkyCurve.AddPoint(Color.DarkRed.ToVector3(), 22.5f);
            mLowerSkyCurve.AddPoint(Color.Black.ToVector3(), 23.5f);   // Night
            mLowerSkyCurve.AddPoint(Color.Black.ToVector3(), 24.0f);
            mLowerSkyCurve.SetTangents();

            mAtmosphereCurve.AddPoint(Color.Black.ToVector3(), 0.0f);    // Night
            mAtmosphereCurve.AddPoint(Color.Black.ToVector3(), 4.0f);
            mAtmosphereCurve.AddPoint(Color.OrangeRed.ToVector3(), 5.0f);   // Morning
            mAtmosphereCurve.AddPoint(Color.Coral.ToVector3(), 5.5f);   // Morning
            mAtmosphereCurve.AddPoint(Color.Khaki.ToVector3(), 6.75f);   // Morning
            mAtmosphereCurve.AddPoint(Color.LightBlue.ToVector3(), 8.0f);   // Morning
            mAtmosphereCurve.AddPoint(Color.LightBlue.ToVector3(), 12.0f); // Midday
            mAtmosphereCurve.AddPoint(Color.LightBlue.ToVector3(), 16.0f);
            mAtmosphereCurve.AddPoint(Color.LightBlue.ToVector3(), 19.0f);
            mAtmosphereCurve.AddPoint(Color.Gold.ToVector3(), 21.0f); // Evening
            mAtmosphereCurve.AddPoint(Color.OrangeRed.ToVector3(), 22.0f);
            mAtmosphereCurve.AddPoint(Color.IndianRed.ToVector3(), 22.5f);
            mAtmosphereCurve.AddPoint(Color.Black.ToVector3(), 23.5f);   // Night
            mAtmosphereCurve.AddPoint(Color.Black.ToVector3(), 24.0f);
            mAtmosphereCurve.SetTangents();

            mLightCurve.AddPoint(Color.DarkSlateGray.ToVector3() * lum, 0.0f);    // Night
            mLightCurve.AddPoint(Color.DarkSlateGray.ToVector3() * lum, 4.0f);
            mLightCurve.AddPoint(Color.Coral.ToVector3(), 5.0f);   // Morning
            mLightCurve.AddPoint(Color.Khaki.ToVector3(), 6.0f);   // Morning
            mLightCurve.AddPoint(Color.White.ToVector3(), 8.0f);   // Morning
            mLightCurve.AddPoint(Color.White.ToVector3(), 12.0f); // Midday
            mLightCurve.AddPoint(Color.White.ToVector3(), 16.0f);
            mLightCurve.AddPoint(Color.White.ToVector3(), 19.0f);
            mLightCurve.AddPoint(Color.Gold.ToVector3(), 21.0f); // Evening
            mLightCurve.AddPoint(Color.OrangeRed.ToVector3(), 22.0f);
            mLightCurve.AddPoint(Color.IndianRed.ToVector3(), 22.5f);
            mLightCurve.AddPoint(Color.DarkSlateGray.ToVector3() * lum, 23.5f);   // Night
            mLightCurve.AddPoint(Color.DarkSlateGray.ToVector3() * lum, 24.0f);
            mLightCurve.SetTangents();

            // Stars are fully visible until 3.5, fade out by 5, stay hidden until 22, and fade
            // back in by 23.5.
            mStarsCurve.AddPoint(1.0f, 0.0f);    // Night
            mStarsCurve.AddPoint(1.0f, 3.5f);
            mStarsCurve.AddPoint(0.0f, 5.0f);   // Morning
            mStarsCurve.AddPoint(0.0f, 22.0f); // Evening
            mStarsCurve.AddPoint(1.0f, 23.5f);   // Night
            mStarsCurve.AddPoint(1.0f, 24.0f);
            mStarsCurve.SetTangents();

            // The angle rises from -0.75pi at 0 to 1.25pi at 24; the two ends differ by exactly
            // 2pi, so the sun is in the same place at both. At 6 the angle is 0, putting the sun
            // on the +X horizon. At 12, 0.33pi lifts it about 59 degrees. At 22, pi sets it on the
            // -X side.
            mSunCurve.AddPoint(-(float)(0.75f * Math.PI), 0.0f);    // Night
            mSunCurve.AddPoint(-(float)(0.25f * Math.PI), 4.0f);   // Morning
            mSunCurve.AddPoint(0.0f, 6.0f);   // Morning
            mSunCurve.AddPoint((float)(0.33f * Math.PI), 12.0f); // Midday
            mSunCurve.AddPoint((float)(0.66f * Math.PI), 18.0f); // Evening
            mSunCurve.AddPoint((float)(1.0f * Math.PI), 22.0f);   // Night
            mSunCurve.AddPoint((float)(1.25f * Math.PI), 24.0f);
            mSunCurve.SetTangents();

            // Four rows of two vertices at heights 2, 1, 0.75 and 0, drawn as a six-triangle
            // strip. Upper-sky colour blends down to lower-sky colour, then into a band of solid
            // atmosphere colour. Heights above 1 only become visible when DrawAtmosphere shifts
            // the strip down.
            mBackground = new VertexPositionColorTexture[8];
            mBackground[0].Position = new Vector3(0, 2, 0);
            mBackground[0].Color = mColorUpperSky;
            mBackground[0].TextureCoordinate = new Vector2(0, 0);

            mBackground[1].Position = new Vector3(1, 2, 0);
            mBackground[1].Color = mColorUpperSky;
            mBackground[1].TextureCoordinate = new Vector2(1, 0);

            mBackground[2].Position = new Vector3(0, 1, 0);
            mBackground[2].Color = mColorLowerSky;
            mBackground[2].TextureCoordinate = new Vector2(0, 0);

            mBackground[3].Position = new Vector3(1, 1, 0);
            mBackground[3].Color = mColorLowerSky;
            mBackground[3].TextureCoordinate = new Vector2(1, 0);

            mBackground[4].Position = new Vector3(0, 0.75f, 0);
            mBackground[4].Color = mColorAtmosphere;
            mBackground[4].TextureCoordinate = new Vector2(0, 0.75f);

            mBackground[5].Position = new Vector3(1, 0.75f, 0);
            mBackground[5].Color = mColorAtmosphere;
            mBackground[5].TextureCoordinate = new Vector2(1, 0.75f);

            mBackground[6].Position = new Vector3(0, 0, 0);
            mBackground[6].Color = mColorAtmosphere;
            mBackground[6].TextureCoordinate = new Vector2(0, 1);

            mBackground[7].Position = new Vector3(1, 0, 0);
            mBackground[7].Color = mColorAtmosphere;
            mBackground[7].TextureCoordinate = new Vector2(1, 1);

            // Linear filtering for the cloud texture; Draw swaps this into sampler slot 0 and
            // restores the previous state afterwards.
            mSamplerState = new SamplerState();
            mSamplerState.Filter = TextureFilter.Linear;

            mOffsetPos = viewpos;
            // The cloud plane spans plus or minus ChunkSize * 64 in X and Z around the camera.
            mSkyDim = Terrain.ChunkSize * 64f;
            mSkyHeight = Terrain.MapHeight;
            // Scroll speed per unit of elapsed time scales with sky height. For example, a height
            // of 256 gives 0.0128 on both texture axes.
            mWindDirection = new Vector3(mSkyHeight * 0.00005f, mSkyHeight * 0.00005f, 0); /// Texture movement vector
            mRepeat = 16f; /// Texture repeat
            float x1 = -mSkyDim, x2 = mSkyDim, z1 = -mSkyDim, z2 = mSkyDim;
            mStatic1 = new Vector3(x1, mSkyHeight, z2);
            mStatic2 = new Vector3(x2, mSkyHeight, z2);
            mStatic3 = new Vector3(x1, mSkyHeight, z1);
            mStatic4 = new Vector3(x2, mSkyHeight, z1);
            // Only initial values; Update rewrites every position, texture coordinate and colour
            // of these four vertices.
            mQuadVertices[0].Position = mStatic1;
            mQuadVertices[0].Color = mColorLight;
            mQuadVertices[0].TextureCoordinate = new Vector2(mTexX, mTexY);

            mQuadVertices[1].Position = mStatic2;
            mQuadVertices[1].Color = mColorLight;
            mQuadVertices[1].TextureCoordinate = new Vector2(mTexX + 1, mTexY);

            mQuadVertices[2].Position = mStatic3;
            mQuadVertices[2].Color = mColorLight;
            mQuadVertices[2].TextureCoordinate = new Vector2(mTexX, mTexY + 1);

            mQuadVertices[3].Position = mStatic4;
            mQuadVertices[3].Color = mColorLight;
            mQuadVertices[3].TextureCoordinate = new Vector2(mTexX + 1, mTexY + 1);

            // The sun is a 24-unit square in the YZ plane, 100 units out along +X. It samples the
            // top-left quarter (amt = 0.25) of the sun/moon atlas. Draw rotates it about Z to
            // place it in the sky.
            Vector3 sunpos = new Vector3(100, 0, 0);
            float size = 12;
            float amt = 1.0f / 4;
            mTexX = 0;
            mTexY = 0;

            mSunVertices[0].Position = sunpos + new Vector3(0, size, -size);
            mSunVertices[0].Color = mColorLight;
            mSunVertices[0].TextureCoordinate = new Vector2(mTexX, mTexY);

            mSunVertices[1].Position = sunpos + new Vector3(0, size, size);
            mSunVertices[1].Color = mColorLight;
            mSunVertices[1].TextureCoordinate = new Vector2(mTexX + amt, mTexY);

            mSunVertices[2].Position = sunpos + new Vector3(0, -size, -size);
            mSunVertices[2].Color = mColorLight;
            mSunVertices[2].TextureCoordinate = new Vector2(mTexX, mTexY + amt);

            mSunVertices[3].Position = sunpos + new Vector3(0, -size, size);
            mSunVertices[3].Color = mColorLight;
            mSunVertices[3].TextureCoordinate = new Vector2(mTexX + amt, mTexY + amt);

            // The moon uses the same geometry but the next atlas cell, starting at u = 0.25.
            Vector3 moonpos = new Vector3(100, 0, 0);
            mTexX = amt;
            mTexY = 0;

            mMoonVertices[0].Position = moonpos + new Vector3(0, size, -size);
            mMoonVertices[0].Color = mColorLight;
            mMoonVertices[0].TextureCoordinate = new Vector2(mTexX, mTexY);

            mMoonVertices[1].Position = moonpos + new Vector3(0, size, size);
            mMoonVertices[1].Color = mColorLight;
            mMoonVertices[1].TextureCoordinate = new Vector2(mTexX + amt, mTexY);

            mMoonVertices[2].Position = moonpos + new Vector3(0, -size, -size);
            mMoonVertices[2].Color = mColorLight;
            mMoonVertices[2].TextureCoordinate = new Vector2(mTexX, mTexY + amt);

            mMoonVertices[3].Position = moonpos + new Vector3(0, -size, size);
            mMoonVertices[3].Color = mColorLight;
            mMoonVertices[3].TextureCoordinate = new Vector2(mTexX + amt, mTexY + amt);
        }

        /// <summary>
        /// Advances the clock by msec and updates colours, cloud scroll and cloud-plane placement.
        /// Draw and DrawAtmosphere read the fields this method writes.
        /// </summary>
        public void Update(float msec, Vector3 viewpos, Vector3 viewdir) {
            mMSec += msec;
            mTexX += mWindDirection.X * msec;
            mTexY += mWindDirection.Y * msec;

            float velocity = 1.0f / 60;
            // Each 60 units of elapsed time is one game hour, and the clock starts at noon. For
            // example, MSec = 630 gives 630/60 + 12 = 22.5, which yields mDays 0, mHour 22 and
            // mMin 30.
            mHorizonTime = MSec * velocity + 12;
            mDays = (long)(mHorizonTime / 24);
            mHour = (long)(mHorizonTime % 24);
            // The fractional hour times 60 gives whole minutes; 0.75 of an hour becomes 45.
            mMin = (long)((mHorizonTime % 1.0f) * 60.0f);

            // Samples all four colour curves at the same time, so the gradient and the light
            // colour stay in step.
            mColorUpperSky = new Color(mUpperSkyCurve.GetPointOnCurve(mHorizonTime));
            mColorLowerSky = new Color(mLowerSkyCurve.GetPointOnCurve(mHorizonTime));
            mColorAtmosphere = new Color(mAtmosphereCurve.GetPointOnCurve(mHorizonTime));
            mColorLight = new Color(mLightCurve.GetPointOnCurve(mHorizonTime));

            // Copies the new colours into the gradient vertices, keeping the same row-to-colour
            // mapping Init set up.
            mBackground[0].Color = mColorUpperSky;
            mBackground[1].Color = mColorUpperSky;
            mBackground[2].Color = mColorLowerSky;
            mBackground[3].Color = mColorLowerSky;
            mBackground[4].Color = mColorAtmosphere;
            mBackground[5].Color = mColorAtmosphere;
            mBackground[6].Color = mColorAtmosphere;
            mBackground[7].Color = mColorAtmosphere;

            mViewDir = viewdir;
            mOffsetPos = viewpos;
            // This reduces to mSkyHeight + viewpos.Y / 2, so the clouds rise at half the camera's
            // rate. For example, height 256 and camera Y 64 give a plane at 288.
            float height = mSkyHeight + (mSkyHeight / 2) * (viewpos.Y / mSkyHeight);

            int start = 0;
            Color white = Color.White;

            // Each corner is the camera position plus a fixed offset, with Y then replaced by the
            // computed height. The plane therefore follows the camera horizontally and never
            // drifts out of view.
            Vector3.Add(ref mOffsetPos, ref mStatic1, out mQuadVertices[start].Position);
            mQuadVertices[start].Position.Y = height;
            mQuadVertices[start].TextureCoordinate.X = mTexX;
            mQuadVertices[start].TextureCoordinate.Y = mTexY;
            mQuadVertices[start].Color = white;

            Vector3.Add(ref mOffsetPos, ref mStatic2, out mQuadVertices[start + 1].Position);
            mQuadVertices[start + 1].Position.Y = height;
            // Texture coordinates span mRepeat units from the scroll offset, so the texture tiles
            // 16 times and slides as mTexX and mTexY grow. This relies on the sampler wrapping
            // texture coordinates.
            mQuadVertices[start + 1].TextureCoordinate.X = mTexX + mRepeat;
            mQuadVertices[start + 1].TextureCoordinate.Y = mTexY;
            mQuadVertices[start + 1].Color = white;

            Vector3.Add(ref mOffsetPos, ref mStatic3, out mQuadVertices[start + 2].Position);
            mQuadVertices[start + 2].Position.Y = height;
            mQuadVertices[start + 2].TextureCoordinate.X = mTexX;
            mQuadVertices[start + 2].TextureCoordinate.Y = mTexY + mRepeat;
            mQuadVertices[start + 2].Color = white;

            Vector3.Add(ref mOffsetPos, ref mStatic4, out mQuadVertices[start + 3].Position);
            mQuadVertices[start + 3].Position.Y = height;
            mQuadVertices[start + 3].TextureCoordinate.X = mTexX + mRepeat;
            mQuadVertices[start + 3].TextureCoordinate.Y = mTexY + mRepeat;
            mQuadVertices[start + 3].Color = white;
        }

        /// <summary>
        /// Draws the colour gradient full-screen with depth testing off, so later geometry always
        /// draws over it. The previous depth state is restored at the end.
        /// </summary>
        public void DrawAtmosphere(GraphicsDevice g, BasicEffect eff) {
            DepthStencilState dss = g.DepthStencilState;
            g.DepthStencilState = DepthStencilState.None;

            // Maps 0..1 in X and Y onto the whole viewport. The strip's Z of 0 lies inside the
            // 0..2 depth range.
            eff.Projection = Matrix.CreateOrthographicOffCenter(0, 1, 0, 1, 0, 2);
            eff.View = Matrix.Identity;
            // Shifts the gradient down as the camera looks up. For example, viewdir.Y = 0.5 moves
            // the row at height 1 to the middle of the screen, so the upper-sky colour fills the
            // top half.
            eff.World = Matrix.CreateTranslation(new Vector3(0, -mViewDir.Y, 0));
            eff.FogEnabled = false;
            eff.TextureEnabled = false;

            eff.CurrentTechnique.Passes[0].Apply();
            // Eight strip vertices make six triangles, covering all four colour rows.
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mBackground, 0, 6);

            g.DepthStencilState = dss;
        }

        /// <summary>
        /// Draws in this order: rotating star model, scrolling clouds with additive blending, sun,
        /// then moon. Depth testing stays off throughout, and depth ends reset to Default rather
        /// than to its earlier state.
        /// </summary>
        public void Draw(GraphicsDevice g, BasicEffect eff) {
            Matrix translation = Matrix.CreateTranslation(mOffsetPos);
            Matrix rot = Matrix.Identity;
            // The star dome turns a quarter turn per game day. At mMSec = 1440, which is 24 game
            // hours, the angle is 0.25 * 2pi = pi/2.
            float rotangle = 0.25f * (mMSec / 1440.0f) * (float)Math.PI * 2;
            Matrix.CreateRotationZ(rotangle, out rot);
            g.DepthStencilState = DepthStencilState.None;

            BasicEffect model_effect = Game1.Instance.SolidEffect;
            // Points the sky model's first mesh part at SolidEffect so that Meshes[0].Draw uses
            // the texture, world and alpha set just below.
            Game1.Instance.SkyModel.Meshes[0].MeshParts[0].Effect = Game1.Instance.SolidEffect;
            model_effect.DiffuseColor = Color.White.ToVector3();
            model_effect.VertexColorEnabled = false;
            model_effect.Texture = Game1.Instance.SkyTexture2;
            Matrix previousWorld = model_effect.World;
            model_effect.World = Matrix.Multiply(rot, translation);
            // Star visibility is clamped to 0..1. It sets the star model's alpha and, through its
            // square root, the moon's alpha.
            float starlight = mStarsCurve.GetPointOnCurve(mHorizonTime);
            if (starlight < 0)
                starlight = 0;
            if (starlight > 1)
                starlight = 1;
            model_effect.Alpha = starlight;
            if (model_effect.Alpha < 0) { model_effect.Alpha = 0; }
            // Skips drawing the star model entirely in daytime, when the alpha is zero.
            if (model_effect.Alpha > 0) {
                model_effect.CurrentTechnique.Passes[0].Apply();
                Game1.Instance.SkyModel.Meshes[0].Draw();
            }
            // Resets alpha and world on the shared SolidEffect so other users of it are
            // unaffected.
            model_effect.Alpha = 1;
            model_effect.World = previousWorld;

            // Saves the sampler and blend states so they can be put back once the sky is drawn.
            SamplerState previousSamplerState = g.SamplerStates[0];
            g.SamplerStates[0] = mSamplerState;
            BlendState previousBlendState = g.BlendState;
            g.BlendState = BlendState.Additive;
            eff.FogEnabled = false;
            eff.Texture = mTexture;
            eff.TextureEnabled = true;
            eff.World = Matrix.Identity;

            eff.CurrentTechnique.Passes[0].Apply();
            // Additive blending adds the white-coloured cloud texture on top of the gradient
            // already drawn.
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mQuadVertices, 0, 2);

            eff.Texture = Game1.Instance.SunMoon;
            Matrix rot2 = Matrix.Identity;
            float teta = 1 * (mMSec / 1440.0f) * (float)Math.PI * 2 + (float)(Math.PI / 2);
            // The sun's angle comes from mSunCurve at the current hour, and the rotation is
            // applied before the camera translation.
            teta = mSunCurve.GetPointOnCurve(mHorizonTime);
            Matrix.CreateRotationZ(teta, out rot2);
            eff.World = Matrix.Multiply(rot2, translation);
            eff.CurrentTechnique.Passes[0].Apply();
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mSunVertices, 0, 2);

            eff.Texture = Game1.Instance.SunMoon;
            // Adding pi keeps the moon directly opposite the sun.
            teta = mSunCurve.GetPointOnCurve(mHorizonTime) + (float)Math.PI;
            g.BlendState = BlendState.AlphaBlend;
            Matrix.CreateRotationZ(teta, out rot2);
            eff.World = Matrix.Multiply(rot2, translation);
            // The square root makes the moon brighten sooner than the stars. For example,
            // starlight 0.25 gives the moon an alpha of 0.5.
            eff.Alpha = (float)Math.Sqrt(starlight);
            eff.CurrentTechnique.Passes[0].Apply();
            g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mMoonVertices, 0, 2);

            g.SamplerStates[0] = previousSamplerState;
            g.BlendState = previousBlendState;
            g.DepthStencilState = DepthStencilState.Default;
        }
    }
}
