/*
 * Draws a BoundingBox as a coloured wireframe for debugging, using the game's shared graphics
 * device and sky effect. Draw passes the stored box and colour to DrawBoundingBox, which builds
 * the eight corners, sets the effect to untextured vertex colours and issues two line-strip draws.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Discovery.DebugCode
{
    public class DebugBox
    {
        public BoundingBox mAABB;
        public Color mColor;

        public DebugBox() { }

        public DebugBox(Vector3 min,Vector3 max,Color col)
        {
            mAABB = new BoundingBox(min, max);
            mColor = col;
        }

        public DebugBox(BoundingBox bb, Color col)
        {
            mAABB = bb;
            mColor = col;
        }

        public void Draw()
        {
            DrawBoundingBox(mAABB, mColor);
        }

      

        private void DrawBoundingBox(BoundingBox bb, Color col)
        {
            // The shared SkyEffect is borrowed, so the World, TextureEnabled, VertexColorEnabled
            // and Alpha values set below stay changed after this call; its view and projection are
            // used as they are.
            GraphicsDevice graphics = Game1.Instance.GraphicsDevice;
            BasicEffect basicEffect = Game1.Instance.SkyEffect;

            VertexPositionColor[] v = new VertexPositionColor[8];
            Vector3 d = bb.Max - bb.Min;

            // Corner i takes the X extent if bit 0 of i is set, Z if bit 1 and Y if bit 2, so v[5]
            // is Min + (d.X, d.Y, 0).
            v[0] = new VertexPositionColor(bb.Min, col);
            v[1] = new VertexPositionColor(bb.Min + new Vector3(d.X, 0f, 0f), col);
            v[2] = new VertexPositionColor(bb.Min + new Vector3(0f, 0f, d.Z), col);
            v[3] = new VertexPositionColor(bb.Min + new Vector3(d.X, 0f, d.Z), col);

            v[4] = new VertexPositionColor(bb.Min + new Vector3(0f, d.Y, 0f), col);
            v[5] = new VertexPositionColor(bb.Min + new Vector3(d.X, d.Y, 0f), col);
            v[6] = new VertexPositionColor(bb.Min + new Vector3(0f, d.Y, d.Z), col);
            v[7] = new VertexPositionColor(bb.Min + new Vector3(d.X, d.Y, d.Z), col);

            // Each half is one continuous strip of 12 indices, which gives 11 segments. The first
            // half traces the bottom face 0-1-3-2-0 and then some verticals. The second half
            // traces the top face and the remaining verticals, so all 12 edges are drawn, some of
            // them twice.
            short[] index = new short[24]{
                                            0,1,3,2,
                                            0,4,5,1,
                                            0,4,6,2,
                                            7,6,4,5,
                                            7,6,2,3,
                                            7,5,1,3
                                         };

            basicEffect.World = Matrix.Identity;
            basicEffect.TextureEnabled = false;
            basicEffect.VertexColorEnabled = true;
            basicEffect.Alpha = 1f;

            basicEffect.CurrentTechnique.Passes[0].Apply();
            graphics.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, v, 0, 8, index, 0, 11);
            graphics.DrawUserIndexedPrimitives<VertexPositionColor>(PrimitiveType.LineStrip, v, 0, 8, index, 12, 11);
            
        }
         
    }
}
