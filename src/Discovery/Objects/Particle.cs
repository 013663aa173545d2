/*
 * Drives a textured billboard particle that moves along its direction, which each Update pulls
 * toward a fixed wind vector, and ages until its lifetime. The age picks a column in an 8x8
 * texture atlas, 16x16 for LightDebug, so the sprite steps across a row as it ages, and the four
 * quad vertices' texture coordinates are rewritten each step. Init must be called before Update or
 * Draw, since it sets the lifetime, tile size and vertex positions.
 */
using System;

using SollaRio;
using SollaRio.container;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using ScreenSystem;

using Discovery.GameEvents;

using Discovery.SpecialBlocks;

namespace Discovery.Objects
{
  public class Particle : DynamicObject
  {
    public enum ParticleType
    {
      Fizzle,
      Fire,
      Smoke,
      LightDebug
    };

    /// <summary>
    /// Same time units as Update's msec; Destroy and Active compare the age against it.
    /// </summary>
    float mLifetime;
    public float Lifetime { get { return mLifetime; } set { mLifetime = value; } }

    protected Texture2D mBillboardTexture;
    public Texture2D BillboardTexture { get { return mBillboardTexture; } set { mBillboardTexture = value; } }

    public override bool Destroy
    {
      // Strictly greater: a particle aged exactly its lifetime is inactive but not yet destroyed.
      get { return mMSec > mLifetime; }
    }

    public override void Reset()
    {
      mMSec = 0;
    }

    public override bool Active
    {
      get
      {
        return mMSec < mLifetime;
      }
      // Setting false jumps the age to the lifetime, so Active turns false while Destroy stays
      // false until the next Update adds time.
      set
      {
        if (value)
        {
          mMSec = 0;
        }
        else
        {
          mMSec = mLifetime;
        }
      }
    }

    /// <summary>
    /// Atlas layout: mDX and mDY are one tile's width and height in texture space, for example 1/8
    /// = 0.125.
    /// </summary>
    protected float mStartTexX;
    protected float mStartTexY;
    protected float mDX;
    protected float mDY;
    protected int mTilesX;
    protected int mTilesY;

    protected float mActiveX;
    protected float mActiveY;

    /// <summary>
    /// Changing the row alone leaves the vertices untouched; it takes effect on the next ActiveX
    /// set or Update.
    /// </summary>
    public float ActiveY { get { return mActiveY; } set { mActiveY = value; } }

    /// <summary>
    /// Write-only: stores the column and rewrites all four texture coordinates and colours for tile
    /// (ActiveX, ActiveY).
    /// </summary>
    public float ActiveX
    {
      set
      {
        mActiveX = value;

        float x = mActiveX * mDX;
        float y = mActiveY * mDY;

        mVPC[0].Color = DiffuseColor;
        mVPC[0].TextureCoordinate.X = x;
        mVPC[0].TextureCoordinate.Y = y;
        mVPC[1].Color = DiffuseColor;
        mVPC[1].TextureCoordinate.X = x + mDX;
        mVPC[1].TextureCoordinate.Y = y;
        mVPC[2].Color = DiffuseColor;
        mVPC[2].TextureCoordinate.X = x;
        mVPC[2].TextureCoordinate.Y = y + mDY;
        mVPC[3].Color = DiffuseColor;
        mVPC[3].TextureCoordinate.X = x + mDX;
        mVPC[3].TextureCoordinate.Y = y + mDY;
      }
    }

    Color DiffuseColor;

    protected VertexPositionColorTexture[] mVPC;
    private float mSize = 1.0f;

    /// <summary>
    /// Direction that every particle drifts toward in Update.
    /// </summary>
    Vector3 mWindDirection = new Vector3(0.5f, 0.3f, 0.7f);

    public Particle()
    {
      // Each particle fetches the atlas by name when it is created.
      mBillboardTexture = Game1.Instance.ResourceManager.GetTexture("particles.png");
      mVPC = new VertexPositionColorTexture[4];
    }

    /// <summary>
    /// Prepares a particle for use; size is half the quad's edge, since the corners sit at plus or
    /// minus size, and the tile goes back to column 0, row 0.
    /// </summary>
    public void Init(ParticleType pt, Vector3 pos, Vector3 dir, float lt, float size)
    {

      mSize = size;

      mPosition = pos;
      mDirection = dir;
      mLifetime = lt;

      DiffuseColor = Color.White;

      mTilesX = 8;
      mTilesY = 8;

      if (pt == ParticleType.LightDebug)
      {
        mTilesX = 16;
        mTilesY = 16;
      }

      mDX = 1.0f / mTilesX;
      mDY = 1.0f / mTilesY;

      mActiveX = 0;
      mActiveY = 0;

      float x = mActiveX * mDX;
      float y = mActiveY * mDY;

      mVPC[0].Color = DiffuseColor;
      mVPC[0].TextureCoordinate.X = x;
      mVPC[0].TextureCoordinate.Y = y;

      mVPC[1].Color = DiffuseColor;
      mVPC[1].TextureCoordinate.X = x + mDX;
      mVPC[1].TextureCoordinate.Y = y;

      mVPC[2].Color = DiffuseColor;
      mVPC[2].TextureCoordinate.X = x;
      mVPC[2].TextureCoordinate.Y = y + mDY;

      mVPC[3].Color = DiffuseColor;
      mVPC[3].TextureCoordinate.X = x + mDX;
      mVPC[3].TextureCoordinate.Y = y + mDY;


      // Corners in strip order (+,+), (-,+), (+,-), (-,-) form two triangles covering a quad
      // centred on the origin; the billboard matrix in Draw places it in the world.
      mVPC[0].Position.X = mSize;
      mVPC[0].Position.Y = mSize;
      mVPC[0].Position.Z = 0;
      mVPC[1].Position.X = -mSize;
      mVPC[1].Position.Y = mSize;
      mVPC[1].Position.Z = 0;
      mVPC[2].Position.X = mSize;
      mVPC[2].Position.Y = -mSize;
      mVPC[2].Position.Z = 0;
      mVPC[3].Position.X = -mSize;
      mVPC[3].Position.Y = -mSize;
      mVPC[3].Position.Z = 0;

    }

    public override void Update(float msec)
    {
      mMSec += msec;

      // Blends the direction toward the wind by fraction msec, so an msec of 1 or more reaches or
      // passes the wind vector in one step.
      Vector3.Lerp(ref mDirection, ref mWindDirection, msec, out mDirection);

      mPosition += mDirection * msec;

      // With lifetime 1 and 8 tiles, age 0.3 gives ceil(2.4) - 1 = column 2, so u runs from 0.25
      // to 0.375; an age just above 0 gives column 0, and an age equal to the lifetime gives 7.
      mActiveX = (float)Math.Ceiling(mMSec / mLifetime * mTilesX) - 1;

      float x = mActiveX * mDX;
      float y = mActiveY * mDY;

      mVPC[0].Color = DiffuseColor;
      mVPC[0].TextureCoordinate.X = x;
      mVPC[0].TextureCoordinate.Y = y;

      mVPC[1].Color = DiffuseColor;
      mVPC[1].TextureCoordinate.X = x + mDX;
      mVPC[1].TextureCoordinate.Y = y;

      mVPC[2].Color = DiffuseColor;
      mVPC[2].TextureCoordinate.X = x;
      mVPC[2].TextureCoordinate.Y = y + mDY;

      mVPC[3].Color = DiffuseColor;
      mVPC[3].TextureCoordinate.X = x + mDX;
      mVPC[3].TextureCoordinate.Y = y + mDY;
    }
    public void Draw(GraphicsDevice g, AlphaTestEffect ate, Vector3 lookAtPos)
    {
      // The world matrix turns the quad at mPosition to face lookAtPos, with Up as the up axis.
      ate.World = Matrix.CreateBillboard(mPosition, lookAtPos, Vector3.Up, null);

      ate.Texture = mBillboardTexture;

      ate.Alpha = 1.0f;

      ate.CurrentTechnique.Passes[0].Apply();
      // Four vertices drawn as a triangle strip give the 2 triangles.
      g.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleStrip, mVPC, 0, 2);
    }
  }
}
