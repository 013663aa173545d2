/*
 * Draws one coloured line segment between two world-space points using the game's shared graphics
 * device and its SkyEffect. The three public fields can be set by the constructor or directly, and
 * they are read again on every Draw call.
 */
#define DEBUG
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Discovery.DebugCode
{
    public class DebugLine
    {
        public Vector3 mStart;
        public Vector3 mEnd;
        public Color mColor;

        /// <summary>
        /// Leaves both endpoints at the zero vector and the colour at its default, so the fields
        /// must be assigned before a visible line is drawn.
        /// </summary>
        public DebugLine(){ }
        #region Constructor
        public DebugLine(Vector3 start, Vector3 end, Color col )
        {
            mStart = start;
            mEnd = end;
            mColor = col;
        }
        #endregion

        #region Draw
        public void Draw( )
        {
            DrawLine(mStart,mEnd,mColor);
        }
        #endregion


        /// <summary>
        /// Changes the shared effect's world matrix, texturing and vertex-colour flags and does not
        /// restore them, so later users of SkyEffect must set their own state. The index pair 0,1
        /// makes a single LineList primitive.
        /// </summary>
        private void DrawLine(Vector3 start, Vector3 end, Color col)
        {
            GraphicsDevice g = Game1.Instance.GraphicsDevice;
            BasicEffect eff = Game1.Instance.SkyEffect;
            VertexPositionColor[] vpc = new VertexPositionColor[2];
            vpc[0] = new VertexPositionColor(start, col);
            vpc[1] = new VertexPositionColor(end,   col);
            //now we need our Indices for drawing the Line
            short[] indices = new short[] { 0, 1 };

            eff.World = Matrix.Identity;
            eff.TextureEnabled = false;
            eff.VertexColorEnabled = true;
            eff.Alpha = 1.0f;
            eff.CurrentTechnique.Passes[0].Apply();
            g.DrawUserIndexedPrimitives(PrimitiveType.LineList, vpc, 0, 2, indices, 0, 1);
        }
    }
}
