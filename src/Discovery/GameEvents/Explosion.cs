/*
 * Runs a timed block explosion: while its timer runs it sends up fizzle particles, and once the
 * timer reaches 4 it clears a sphere of blocks around its position, sets off nearby blocks of type
 * 46 as new explosions, rebuilds the surrounding chunks and bursts particles. PreCalcSphereOffsets
 * must run before any Trigger, since Trigger walks the shared static offset table. The blast
 * happens inside the Destroy getter, so whatever reads Destroy drives the sequence.
 */
using System;
using System.Linq;
using SollaRio;
using SollaRio.container;

using Discovery.SpecialBlocks;

using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using ScreenSystem;
using Discovery.Objects;

namespace Discovery.GameEvents
{
  public class Explosion : BaseEvent
  {
    /// <summary>
    /// Shared by every explosion; null until PreCalcSphereOffsets fills it.
    /// </summary>
    static Vector3[] mSphereOffsets = null;
    /// <summary>
    /// Collects every integer offset in a 9x9x9 cube whose length is strictly under 4, keyed by
    /// that length; (3,0,0) at 3 is kept, while (4,0,0) and (3,3,0) at about 4.24 are not. Putting
    /// z first in the Vector3 doesn't change the set, since the sphere is symmetric.
    /// </summary>
    public static void PreCalcSphereOffsets()
    {
      var map = new BinaryArray<float, Vector3>();

      int paintRadius = 4;
      for (int z = -paintRadius; z <= paintRadius; z++)
      {
        for (int y = -paintRadius; y <= paintRadius; y++)
        {
          for (int x = -paintRadius; x <= paintRadius; x++)
          {
            Vector3 offset = new Vector3(z, y, x);
            float l = offset.Length();
            if (l < paintRadius)
            {
              map.Add(l, offset);
            }
          }
        }
      }

      map.Build();

      // The values, in the order Build leaves them, become the offset array; Trigger's k == 0 and
      // k % 40 tests depend on that order.
      mSphereOffsets = map.ValueArray.ToList().ToArray();

    }

    public Explosion(Vector3 pos)
    {
      mPosition = pos;
    }

    /// <summary>
    /// Lets the fizz sound play only on the first read; chained explosions clear it so they stay
    /// silent until the blast.
    /// </summary>
    bool mFirstUpdate = true;
    /// <summary>
    /// Reading this fires the explosion: false while the timer is under 4, otherwise Trigger runs
    /// and true is returned.
    /// </summary>
    public override bool Destroy
    {
      get
      {
        if (mFirstUpdate)
        {
          mFirstUpdate = false;
          Game1.Instance.Fizz.Play();
        }

        if (mMSec < 4)
        {
          return false;
        }

        Trigger();
        return true;
      }
    }

    float mLastParticleTime = 0;
    public override void Update(float msec)
    {
      base.Update(msec);

      // Particles are emitted only while the timer is at most 3.
      if (mMSec > 3)
      {
        return;
      }

      // Accumulates elapsed time so one particle spawns per 0.07 gathered; any excess over 0.07 is
      // dropped when the counter resets.
      mLastParticleTime += msec;
      if (mLastParticleTime < 0.07f)
      {
        return;
      }

      mLastParticleTime = 0;

      Particle p = Game1.Instance.Particles.Get();

      Vector3 pos = mPosition + new Vector3(0.5f, 1, 0.5f);
      float dirMax = 0.3f;

      NWRandom rand = Game1.Instance.Terrain.NonDetermRand;
      // Upward speed 1.5 to 2.0 with sideways drift of at most 0.15 either way on x and z;
      // lifetime 3, size 0.2.
      p.Init(
        Particle.ParticleType.Fizzle,
        pos,
        new Vector3
        (dirMax * ((float)rand.NextDouble() - 0.5f), 1.5f + 0.5f * (float)rand.NextDouble(), dirMax * ((float)rand.NextDouble() - 0.5f)),
        3,
        0.2f);
    }

    /// <summary>
    /// Sprays 12 fizzle particles from points scattered in a cube of side expansionRadius around
    /// the spawn point, each pushed outward with speed expansionRadius divided by its squared
    /// distance.
    /// </summary>
    private void DoExplosion(Vector3 center, float expansionRadius)
    {
      int particles = 12;

      for (int i = 0; i < particles; i++)
      {
        Particle p = Game1.Instance.Particles.Get();

        Vector3 pos = center + new Vector3(0.5f, 1, 0.5f);

        NWRandom rand = Game1.Instance.Terrain.NonDetermRand;

        Vector3 randDir = new Vector3
          (expansionRadius * ((float)rand.NextDouble() - 0.5f),
          expansionRadius * ((float)rand.NextDouble() - 0.5f),
          expansionRadius * ((float)rand.NextDouble() - 0.5f));

        Vector3 dir = randDir;

        // The squared distance is clamped to at least 1: with radius 4, a point 2 away gets 4 / 4
        // = speed 1, and a point 0.5 away gets speed 4, not 16.
        float distSquared = Math.Max(dir.LengthSquared(), 1);
        dir.Normalize();
        dir *= expansionRadius * (1 / distSquared);

        p.Init(
          Particle.ParticleType.Fizzle,
          pos + randDir,
          dir,
          (float)rand.NextDouble() * 0.6f + 0.7f,
          (float)rand.NextDouble() * 2.0f + 0.5f);

      }



    }
    /// <summary>
    /// Loads the 3x3 chunks around the explosion's chunk first, so the block reads and writes below
    /// work on loaded terrain, then visits each sphere offset.
    /// </summary>
    public void Trigger()
    {

      var bc = Game1.Instance.Terrain.GetChunkXZ(mPosition);
      int xx = (int)bc.X;
      int yy = (int)bc.Y;
      int d = 1;
      for (int j = yy - d; j <= yy + d; j++)
      {
        for (int i = xx - d; i <= xx + d; i++)
        {
          Game1.Instance.Terrain.LoadChunkInstantly(i, j, true);
        }
      }

      int ci = Game1.Instance.Terrain.GetIndexByChunkCoord(xx, yy);
      var c0 = Game1.Instance.Terrain.ChunkIndexMap[ci];

      for (int k = 0; k < mSphereOffsets.Length; k++)
      {

        Vector3 block = mSphereOffsets[k] + mPosition;
        int bxi = (int)Math.Floor(block.X);
        int byi = (int)Math.Floor(block.Y);
        int bzi = (int)Math.Floor(block.Z);

        // Skips the bottom layer and anything at or above MapHeight, so y = 0 is never removed.
        if (byi <= 0 || byi >= Terrain.MapHeight)
        {
          continue;
        }

        int blockType = Game1.Instance.Terrain.GetTerrainType(bxi, byi, bzi);

        // A block of type 46 in the blast starts its own Explosion unless an event already sits at
        // that exact position; the new one skips the fizz and starts at timer 3, so with the
        // threshold of 4 it goes off shortly after.
        if (blockType == 46)
        {
          bool found = false;
          foreach (var x in Game1.Instance.Events)
          {
            if (x.Position == block)
            {
              found = true;
              break;
            }
          }

          if (!found)
          {
            var n = new Explosion(block);
            n.mFirstUpdate = false;
            n.MSec = 3;

            Game1.Instance.NewAddedEvents.Add(n);
          }

          // Such a block is deleted here only when it is the first offset; otherwise it is left to
          // its own explosion.
          if (k != 0)
          {
            continue;
          }
        }

        var bt = Game1.Instance.Terrain.GetTerrainType(bxi, byi, bzi);

        BlockBase bb = Game1.Instance.mBlockDefinitions.GetBlockInfo(bt);
        // Only blocks whose definition agrees in PreDelete are removed; PostDelete runs before the
        // cell is set to type 0.
        if (bb.PreDelete(block))
        {
          bb.PostDelete(block);
          Game1.Instance.Terrain.SetTerrainType(new Vector3(bxi, byi, bzi), 0, Vector3.Zero, new Ray(), false);

          // Debris spawns only at offsets 0, 40, 80 and so on, and only when that block was
          // removed.
          if (k % 40 == 0)
          {
            Game1.Instance.Terrain.CreateBrokenParts(
              blockType,
              block,
              6,
              3,
              0.2f
              );
          }
        }

      }
         
      // Rebuilds the centre chunk and its eight neighbours, matching the loaded 3x3 area, since
      // the sphere can cross chunk borders.
      Game1.Instance.AddChunkForRebuild(c0);
      Game1.Instance.AddChunkForRebuild(c0.mNorth);
      Game1.Instance.AddChunkForRebuild(c0.mSouth);
      Game1.Instance.AddChunkForRebuild(c0.mEast);
      Game1.Instance.AddChunkForRebuild(c0.mWest);
      Game1.Instance.AddChunkForRebuild(c0.mNorthEast);
      Game1.Instance.AddChunkForRebuild(c0.mNorthWest);
      Game1.Instance.AddChunkForRebuild(c0.mSouthEast);
      Game1.Instance.AddChunkForRebuild(c0.mSouthWest);

            
      Game1.Instance.ExplosionSound.Play();
      DoExplosion(this.mPosition, 4);
    }
  }
}
