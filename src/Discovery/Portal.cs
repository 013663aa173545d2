/*
 * Captures a bookmark of the game state (a name, the terrain time and the player's position and
 * rotation) together with a screenshot of the rendered save target. It can write that bookmark to
 * a stream, read it back, and later put the player back at the stored spot. Set and Load both end
 * by rebuilding the displayable texture from the raw pixel buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using SollaRio;

namespace Discovery
{
    /// <summary>
    /// Used by portal screen; includes a save screenshot texture2d, plus state so that control can
    /// jump to that loc
    /// </summary>
    public class Portal
    {
        public Texture2D mScreenShot = null;
        public string mName;
        public Vector3 mPosition;
        public Vector3 mRotation;
        public float mMSec;
        private byte[] mPixelData;

        public Portal()
        {
            mMSec = 0f;
            mScreenShot = null;
            mPosition = Vector3.Zero;
            mRotation = Vector3.Zero;
            // Four bytes per pixel of the save target, so an 800×600 target gives 1,920,000 bytes.
            // Save writes exactly this many bytes and Load reads exactly this many, with no length
            // stored.
            mPixelData = new byte[Game1.Instance.SaveTarget.Width * Game1.Instance.SaveTarget.Height * 4];
        }

        public void Set(string name)
        {
            mName = name;

            mMSec = Game1.Instance.Terrain.MSec;
            mPosition = Game1.Instance.Player.mPosition;
            mRotation = Game1.Instance.Player.mRotation;

            // Rendering first means the copied pixels show the current view rather than an older
            // frame.
            Game1.Instance.RenderToTexture();
            Texture2D target = Game1.Instance.SaveTarget;
            target.GetData<byte>(mPixelData);

            GetTextureFromScreenshot();
        }

        private void GetTextureFromScreenshot()
        {
            mScreenShot =
                new Texture2D(Game1.Instance.GraphicsDevice, Game1.Instance.SaveTarget.Width, Game1.Instance.SaveTarget.Height);
            mScreenShot.SetData<byte>(mPixelData);
        }

        /// <summary>
        /// Fields are read in exactly the order Save writes them: name, time, position, rotation,
        /// then the raw pixels.
        /// </summary>
        public void Load(Stream s)
        {
            mName = StreamHelpers.ReadString(s);

            mMSec = StreamHelpers.ReadFloat(s);
            mPosition = StreamHelpers.ReadVector(s);
            mRotation = StreamHelpers.ReadVector(s);
            s.Read(mPixelData, 0, mPixelData.Length);
            GetTextureFromScreenshot();
        }

        public void Save(Stream s)
        {
            StreamHelpers.WriteString(s, mName);

            StreamHelpers.WriteFloat(s, mMSec);
            StreamHelpers.WriteVector(s, mPosition);
            StreamHelpers.WriteVector(s, mRotation);
            s.Write(mPixelData, 0, mPixelData.Length);
        }

        public void Activate()
        {
            Game1.Instance.Player.mPosition = mPosition;
            Game1.Instance.Player.mRotation = mRotation;
        }


    }
}
