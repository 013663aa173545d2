/*
 * Draws a menu button whose face is a material icon. Block types below 256 are drawn by their
 * block definition; other types are drawn as one textured quad. Setting MaterialType, or calling
 * InitBillBoard, fills the vertex arrays mVPC2 and mBorderVPC from the current Color, Width,
 * Height and Depth. Draw then renders those arrays with the shared alpha-test effect, can add a
 * border quad, and while dragging draws a second copy at the input location. Draw borrows the
 * effect's matrices and the Alpha property and puts them back before returning. The two static
 * builders write a flat quad or a three-face block icon into a caller's array.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SollaRio;
using ScreenSystem;
using Discovery.Screens;
#endregion

namespace Discovery
{
    public class MaterialButton2D : MenuButton2D
    {
        private Color mColor;
        /// <summary>
        /// Tint from which InitBillBoard derives the three face shades. The setter does not rebuild
        /// the vertices, so a new color shows only after InitBillBoard runs again, for example
        /// through the MaterialType setter.
        /// </summary>
        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }
        private int mMaterialType;
        public int MaterialType
        {
            get { return mMaterialType; }
            // InitBillBoard reads Color, Width, Height and Depth, so those should hold their final
            // values before this is set.
            set { mMaterialType = value;
            InitBillBoard();
            }
        }
        private bool mShowBorder;
        public bool ShowBorder
        {
            get { return mShowBorder; }
            set { mShowBorder = value; }
        }
        /// <summary>
        /// Icon vertices, with room for 40. The flat quad uses the first 4 and
        /// CreateStandardBlockItem uses the first 12. Each group of four forms its own two-triangle
        /// strip.
        /// </summary>
        protected VertexPositionColorTexture[] mVPC2 = new VertexPositionColorTexture[4*10];
        /// <summary>
        /// Four corners of the border quad, filled by InitBillBoard.
        /// </summary>
        protected VertexPositionColorTexture[] mBorderVPC = new VertexPositionColorTexture[4];
        /// <summary>
        /// Starts as material type 1 with a white tint and no border. TilesX and TilesY of 16 make
        /// one texture tile 1/16 = 0.0625 wide in InitBillBoard. Assigning mMaterialType directly
        /// here builds no vertices.
        /// </summary>
        public MaterialButton2D(float width, float height, float depth)
            : base(width, height, depth, Game1.Instance.MaterialTexture)

        {
            mShowBorder = false;
            mColor = Color.White;
            mMaterialType = 1;
            TilesX = 16;
            TilesY = 16;
        }
        public override void Draw(GraphicsDevice g, BasicEffect eff)
        {
            // Uses the shared alpha-test effect rather than eff. Its World, Projection and View
            // are saved here and restored at the end, so other users of the effect keep their
            // matrices. Its Texture is left set to this button's texture.
            AlphaTestEffect ate = Game1.Instance.AlphaEffect;
            Matrix previousWorld = ate.World;
            Matrix previousProjection = ate.Projection;
            Matrix previousView = ate.View;

            ate.View = eff.View;
            ate.Projection = eff.Projection;
            ate.World = Matrix.CreateTranslation(Position.X, Position.Y, Position.Z);
            ate.Texture = mBillboardTexture;

            // Alpha is halved only for the length of this call and is restored at the end of Draw,
            // so repeated frames do not keep halving it.
            float alphaBack = Alpha;
            if (!mEnabled)
            {
                Alpha = 0.5f * alphaBack;
            }
            else
            {
                Alpha = alphaBack;
            }

            float myAlpha = Alpha;
            // With fading on, the computed value replaces Alpha entirely, so the disabled dimming
            // above does not apply. Outside the open interval (Start, End) the icon is invisible;
            // inside it, alpha ramps up over the first FadeTime and down over the last. Example
            // with Start 0, End 1000, FadeTime 200: MSec 100 gives 0.5, 500 gives 1, 950 gives
            // 0.25. If the ramps overlap, the fade-in check runs second and wins.
            if (EnableFade)
            {
                myAlpha = 0.0f;
                if (MSec > Start && MSec < End)
                {
                    myAlpha = 1.0f;
                    if (MSec > (End - FadeTime) && MSec < End)
                    {
                        myAlpha = (End - MSec) / FadeTime;
                    }
                    if (MSec > (Start) && MSec < (Start + FadeTime))
                    {
                        myAlpha = (MSec - Start) / FadeTime;
                    }


                }
            }
            ate.Alpha = myAlpha;
            // Apply has to come after the matrices and alpha are set so that the draw calls below
            // use them.
            ate.CurrentTechnique.Passes[0].Apply();
            // Block types below 256 draw through their block definition, using the vertices
            // InitBillBoard filled; an unknown type (null) draws nothing. Higher types draw the
            // flat quad held in the first four vertices.
            if (mMaterialType < 256)
            {
                Discovery.SpecialBlocks.BlockBase bb = Game1.Instance.mBlockDefinitions.GetBlockInfo(mMaterialType);
                if (bb != null)
                {
                    bb.DrawMaterialButton(g, mVPC2);
                }
            }
            else
            {
                g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVPC2, 0, 2);
            }
            // The border spans the full ±Width by ±Height, larger than the icon at 90%, so it
            // frames the icon.
            if (mShowBorder)
            {
                g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mBorderVPC, 0, 2);
            }
            // Reset so that later draws with the shared effect start fully opaque.
            ate.Alpha = 1.0f;

            // Both the input location and the orthographic extents are multiplied by 0.4, but the
            // icon vertices are not. The dragged copy therefore keeps its relative place yet
            // covers 2.5 times as much of the view as it would under a 0-to-1 projection.
            if (mDragging)
            {
                Vector3 rPos = mAssignedInputLocation.Location;
                float scalef = 0.4f;
                rPos *= scalef;
                ate.World = Matrix.CreateTranslation(rPos.X, rPos.Y, rPos.Z + 0.1f);
                ate.Projection = Matrix.CreateOrthographicOffCenter(0, scalef,
                    0, scalef, -1, 2);
                ate.Alpha = myAlpha;
                ate.CurrentTechnique.Passes[0].Apply();
                if (mMaterialType < 256)
                {
                    Discovery.SpecialBlocks.BlockBase bb = Game1.Instance.mBlockDefinitions.GetBlockInfo(mMaterialType);
                    if (bb != null)
                    {
                        bb.DrawMaterialButton(g, mVPC2);
                    }
                }
                else
                {
                    g.DrawUserPrimitives(PrimitiveType.TriangleStrip, mVPC2, 0, 2);
                }
                ate.Alpha = 1.0f;
            }
            // Put back the matrices saved at the start.
            ate.World = previousWorld;
            ate.Projection = previousProjection;
            ate.View = previousView;

            // Undo the temporary dimming so the stored Alpha is unchanged between frames.
            Alpha = alphaBack;
        }
        /// <summary>
        /// Chooses the texture, derives three shades and the icon size, gets tile coordinates from
        /// the block definitions, then fills mVPC2 and the border quad. Types 256 to 511 use the
        /// item texture; every other type, including 512 and above, uses the material texture.
        /// </summary>
        public override void InitBillBoard()
        {
            if ((mMaterialType >= 256) && (mMaterialType < 512))
            {
                mBillboardTexture = Game1.Instance.ItemTexture;
            }
            else
            {
                mBillboardTexture = Game1.Instance.MaterialTexture;
            }

            // Three shades for the darker and lighter faces. Each RGB channel is scaled and
            // truncated to a byte, and alpha is kept. White (255) gives 153, 204 and 255.
            float colPerc1 = 0.6f;
            float colPerc2 = 0.8f;
            float colPerc3 = 1.0f;

            Color col1 = mColor;
            Color col2 = mColor;
            Color col3 = mColor;

            col1.R = (byte)(colPerc1 * col1.R);
            col1.G = (byte)(colPerc1 * col1.G);
            col1.B = (byte)(colPerc1 * col1.B);

            col2.R = (byte)(colPerc2 * col2.R);
            col2.G = (byte)(colPerc2 * col2.G);
            col2.B = (byte)(colPerc2 * col2.B);

            col3.R = (byte)(colPerc3 * col3.R);
            col3.G = (byte)(colPerc3 * col3.G);
            col3.B = (byte)(colPerc3 * col3.B);


            // The icon uses 90% of the button size, and 40% of its height is the slant of the
            // block's side faces. With iconHeight 1 that is 0.4 of slant and 0.6 of remaining edge
            // height.
            float scale = 0.9f;
            float iconWidth = scale * Width;
            float iconHeight = scale * Height;
            float perPct = .4f;
            float iconHeightPerspectiveAmount = perPct * iconHeight;
            float iconHeightMinusPerspectiveAmount = iconHeight - perPct * iconHeight;

            float leftX;
            float leftY;
            float rightY;
            float rightX;
            float frontY;
            float frontX;
            float backX;
            float backY;
            float topX;
            float topY;
            float bottomX;
            float bottomY;
            // Size of one tile in texture coordinates: 0.0625 with 16 tiles.
            float dTx = 1.0f / TilesX;
            float dTy = 1.0f / TilesY;
            mBoundingBox = new BoundingBox(new Vector3(-Width, -Height, -1), new Vector3(Width, Height, 1));

            Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(mMaterialType, out leftX, out leftY, out rightX,
                out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY, out bottomX, out bottomY);
            // Only the front and top tile coordinates are passed on; the other faces' ones are
            // read but not used here.
            if (mMaterialType < 256)
            {
                Discovery.SpecialBlocks.BlockBase bb = Game1.Instance.mBlockDefinitions.GetBlockInfo(mMaterialType);
                if (bb != null)
                {
                    bb.CreateItem(mVPC2, col1, col2, col3, frontX, frontY, topX, topY, dTx, dTy, Depth, iconWidth, iconHeight, iconHeightMinusPerspectiveAmount, iconHeightPerspectiveAmount);
                }

            }
            else
            {
                CreateStandardFlatItem(mVPC2, col3, frontX, frontY, dTx,dTy, Depth, iconWidth,  iconHeight);
            }

            // The border uses tile column 14, row 15 of whichever texture was chosen above. With
            // 16 tiles that is u from 0.875 to 0.9375 and v from 0.9375 to 1.0.
            float borderTileX = 14.0f;
            float borderTileY = 15.0f;
            mBorderVPC[0].Color = col3;
            mBorderVPC[0].TextureCoordinate.X = borderTileX * dTx;
            mBorderVPC[0].TextureCoordinate.Y = borderTileY * dTy;

            mBorderVPC[1].Color = col3;
            mBorderVPC[1].TextureCoordinate.X = borderTileX * dTx + dTx;
            mBorderVPC[1].TextureCoordinate.Y = borderTileY * dTy;

            mBorderVPC[2].Color = col3;
            mBorderVPC[2].TextureCoordinate.X = borderTileX * dTx;
            mBorderVPC[2].TextureCoordinate.Y = borderTileY * dTy + dTy;

            mBorderVPC[3].Color = col3;
            mBorderVPC[3].TextureCoordinate.X = borderTileX * dTx + dTx;
            mBorderVPC[3].TextureCoordinate.Y = borderTileY * dTy + dTy;

            // Corners sit at the full button extent at this button's depth, in strip order:
            // top-left, top-right, bottom-left, bottom-right.
            mBorderVPC[0].Position.X = -Width;
            mBorderVPC[0].Position.Y = Height;
            mBorderVPC[0].Position.Z = Depth;

            mBorderVPC[1].Position.X = Width;
            mBorderVPC[1].Position.Y = Height;
            mBorderVPC[1].Position.Z = Depth;

            mBorderVPC[2].Position.X = -Width;
            mBorderVPC[2].Position.Y = -Height;
            mBorderVPC[2].Position.Z = Depth;

            mBorderVPC[3].Position.X = Width;
            mBorderVPC[3].Position.Y = -Height;
            mBorderVPC[3].Position.Z = Depth;

        }

        /// <summary>
        /// Writes one single-colour quad into vpc[0..3], showing the tile at (frontX, frontY), with
        /// corners at ±iconWidth and ±iconHeight. Tile indices are multiplied by the tile size, so
        /// frontX 3 with dTX 0.0625 spans u from 0.1875 to 0.25.
        /// </summary>
        internal static void CreateStandardFlatItem(VertexPositionColorTexture[] vpc, 
          Color col3, float frontX, float frontY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeight)
        {

            
            vpc[0].Color = col3;
            vpc[0].TextureCoordinate.X = frontX * dTX;
            vpc[0].TextureCoordinate.Y = frontY * dTY;

            vpc[1].Color = col3;
            vpc[1].TextureCoordinate.X = frontX * dTX + dTX;
            vpc[1].TextureCoordinate.Y = frontY * dTY;

            vpc[2].Color = col3;
            vpc[2].TextureCoordinate.X = frontX * dTX;
            vpc[2].TextureCoordinate.Y = frontY * dTY + dTY;

            vpc[3].Color = col3;
            vpc[3].TextureCoordinate.X = frontX * dTX + dTX;
            vpc[3].TextureCoordinate.Y = frontY * dTY + dTY;

            vpc[0].Position.X = -iconWidth;
            vpc[0].Position.Y = iconHeight;
            vpc[0].Position.Z = zDepth;

            vpc[1].Position.X = iconWidth;
            vpc[1].Position.Y = iconHeight;
            vpc[1].Position.Z = zDepth;

            vpc[2].Position.X = -iconWidth;
            vpc[2].Position.Y = -iconHeight;
            vpc[2].Position.Z = zDepth;

            vpc[3].Position.X = iconWidth;
            vpc[3].Position.Y = -iconHeight;
            vpc[3].Position.Z = zDepth;
            
        }
        /// <summary>
        /// Writes a three-face block icon into vpc[0..11], so the array needs at least 12 entries.
        /// The left face (0-3, darkest col1) and the right face (4-7, col2) meet at x = 0 and both
        /// show the front tile; the top face (8-11, col3) shows the top tile. With iconHeight 1 (p
        /// 0.4, m 0.6) the left face runs from (-w, 0.6) and (0, 0.2) down to (-w, -0.6) and (0,
        /// -1.0).
        /// </summary>
        internal static void CreateStandardBlockItem(VertexPositionColorTexture[] vpc, 
            Color col1, Color col2, Color col3, float frontX, float frontY, float topX, float topY, float dTX, float dTY
            ,float zDepth, float iconWidth, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            
            vpc[0].Color = col1;
            vpc[0].TextureCoordinate.X = frontX * dTX;
            vpc[0].TextureCoordinate.Y = frontY * dTY;

            vpc[1].Color = col1;
            vpc[1].TextureCoordinate.X = frontX * dTX + dTX;
            vpc[1].TextureCoordinate.Y = frontY * dTY;

            vpc[2].Color = col1;
            vpc[2].TextureCoordinate.X = frontX * dTX;
            vpc[2].TextureCoordinate.Y = frontY * dTY + dTY;

            vpc[3].Color = col1;
            vpc[3].TextureCoordinate.X = frontX * dTX + dTX;
            vpc[3].TextureCoordinate.Y = frontY * dTY + dTY;

            vpc[0].Position.X = -iconWidth;
            vpc[0].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[0].Position.Z = zDepth;

            vpc[1].Position.X = 0.0f;
            vpc[1].Position.Y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[1].Position.Z = zDepth;

            vpc[2].Position.X = -iconWidth;
            vpc[2].Position.Y = -iconHeightMinusPerspectiveAmount;
            vpc[2].Position.Z = zDepth;

            vpc[3].Position.X = 0.0f;
            vpc[3].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[3].Position.Z = zDepth;
            

            // The right face copies the left face's texture coordinates, so vpc[0..3] must be
            // written first.
            vpc[4].Color = col2;
            vpc[4].TextureCoordinate = vpc[0].TextureCoordinate;

            vpc[5].Color = col2;
            vpc[5].TextureCoordinate = vpc[1].TextureCoordinate;

            vpc[6].Color = col2;
            vpc[6].TextureCoordinate = vpc[2].TextureCoordinate;

            vpc[7].Color = col2;
            vpc[7].TextureCoordinate = vpc[3].TextureCoordinate;

            vpc[4].Position.X = 0.0f;
            vpc[4].Position.Y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[4].Position.Z = zDepth;

            vpc[5].Position.X = iconWidth;
            vpc[5].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[5].Position.Z = zDepth;

            vpc[6].Position.X = 0.0f;
            vpc[6].Position.Y = -iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[6].Position.Z = zDepth;

            vpc[7].Position.X = iconWidth;
            vpc[7].Position.Y = -iconHeightMinusPerspectiveAmount;
            vpc[7].Position.Z = zDepth;

            // The top face is a diamond with points (0, m + p), (w, m), (-w, m) and (0, m - p), in
            // that order, which as a strip still gives two triangles. Its lowest point meets the
            // tops of both side faces.
            vpc[8].Color = col3;
            vpc[8].TextureCoordinate.X = topX * dTX;
            vpc[8].TextureCoordinate.Y = topY * dTY;

            vpc[9].Color = col3;
            vpc[9].TextureCoordinate.X = topX * dTX + dTX;
            vpc[9].TextureCoordinate.Y = topY * dTY;

            vpc[10].Color = col3;
            vpc[10].TextureCoordinate.X = topX * dTX;
            vpc[10].TextureCoordinate.Y = topY * dTY + dTY;

            vpc[11].Color = col3;
            vpc[11].TextureCoordinate.X = topX * dTX + dTX;
            vpc[11].TextureCoordinate.Y = topY * dTY + dTY;

            vpc[8].Position.X = 0.0f;
            vpc[8].Position.Y = iconHeightMinusPerspectiveAmount + iconHeightPerspectiveAmount;
            vpc[8].Position.Z = zDepth;

            vpc[9].Position.X = iconWidth;
            vpc[9].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[9].Position.Z = zDepth;

            vpc[10].Position.X = -iconWidth;
            vpc[10].Position.Y = iconHeightMinusPerspectiveAmount;
            vpc[10].Position.Z = zDepth;

            vpc[11].Position.X = 0.0f;
            vpc[11].Position.Y = iconHeightMinusPerspectiveAmount - iconHeightPerspectiveAmount;
            vpc[11].Position.Z = zDepth;
        }
    }
}
