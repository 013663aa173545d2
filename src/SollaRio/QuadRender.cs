/*
 * Draws a textured rectangle with the first pass of an effect, reusing four vertices whose
 * positions are rewritten on each call; RenderFullScreenQuad spans −1 to 1 on both axes.
 */
namespace SollaRio
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    // for rendering post processing stuff
    internal sealed class QuadRender
    {
        /// <summary>
        /// Positions start at zero and are filled in by RenderQuad; the colour stays white and the
        /// UVs stay fixed.
        /// </summary>
        VertexPositionColorTexture[] verts;              // quad vertices (position + uvs)
        GraphicsDevice myDevice;                         // device used for drawing

        short[] ib;                                      // quad index buffer

        public QuadRender(GraphicsDevice device)
        {
            myDevice = device;
            
            verts = new VertexPositionColorTexture[] {
                new VertexPositionColorTexture(new Vector3(0,0,0), Color.White, new Vector2(1,1)),
                new VertexPositionColorTexture(new Vector3(0,0,0), Color.White, new Vector2(0,1)),
                new VertexPositionColorTexture(new Vector3(0,0,0), Color.White, new Vector2(0,0)),
                new VertexPositionColorTexture(new Vector3(0,0,0), Color.White, new Vector2(1,0)),   
            };
            
            // Two triangles, 0-1-2 and 2-3-0, share the diagonal from vertex 0 to vertex 2.
            ib = new short[] { 0, 1, 2, 2, 3, 0 };
        }

        // *** WRITERS ***

        // draws a quad covering the whole screen
        public void RenderFullScreenQuad(Effect effect)
        {
            RenderQuad(effect, Vector2.One * -1, Vector2.One);
        }

        // ::::::::::::::::::::
        // RENDERER functions
        // ::::::::::::::::::::

        public void RenderQuad(Effect effect, Vector2 v1, Vector2 v2)
        {
            // Only pass 0 is applied, so further passes of a multi-pass technique are not drawn.
            effect.CurrentTechnique.Passes[0].Apply();
            // In the full-screen case the corner (−1, −1) gets UV (0, 1) and (1, 1) gets UV (1,
            // 0), so texture v runs downward while screen y runs upward.
            verts[0].Position.X = v2.X; verts[0].Position.Y = v1.Y;
            verts[1].Position.X = v1.X; verts[1].Position.Y = v1.Y;
            verts[2].Position.X = v1.X; verts[2].Position.Y = v2.Y;
            verts[3].Position.X = v2.X; verts[3].Position.Y = v2.Y;
            myDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, verts, 0, 4, ib, 0, 2);
        }
    }
}
