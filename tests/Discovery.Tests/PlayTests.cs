/*
 * xUnit tests that drive the running game through a shared GameFixture and check terrain edits,
 * block placement rules, explosions, ramp lighting, portals, screenshots and screen changes. Each
 * test's constructor rebuilds a small world with seed 3, loads the 3×3 chunks around the origin,
 * finds the ground height in column (4, 4) and clears the air above x 4 to 5. Every test then
 * works relative to that ground through Above.
 */
using System;
using System.IO;
using Discovery.GameEvents;
using Discovery.Screens;
using Discovery.SpecialBlocks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// All tests in this collection share one fixture and xUnit does not run them in parallel, so
    /// each constructor must reset the shared terrain itself.
    /// </summary>
    [Collection("Game")]
    public class PlayTests
    {
        private readonly GameFixture mGame;
        private readonly Terrain mTerrain;
        private readonly int mGround;

        /// <summary>A fresh basic world, with the ground at (4, 4) and free air above it.</summary>
        public PlayTests(GameFixture game)
        {
            mGame = game;
            mTerrain = game.Game.Terrain;
            mTerrain.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Basic;
            mTerrain.SetWorld(null, false, 3);
            mTerrain.ChunkGenerationType = Terrain.TerrainGenerationType.TG_Extended;
            for (int x = -1; x <= 1; x++)
                for (int z = -1; z <= 1; z++)
                    mTerrain.LoadChunkInstantly(x, z, true);
            // The scan starts just under the top of the map and moves down until column (4, 4)
            // holds one of the listed block types.
            mGround = Terrain.MapHeight - 2;
            while (Array.IndexOf(new[] { 2, 3, 4, 79 }, mTerrain.GetTerrainType(4, mGround, 4)) < 0) mGround--;
            // Plants and trees come by chance: the cells above the ground are cleared.
            for (int x = 4; x <= 5; x++)
                for (int y = mGround + 1; y < Terrain.MapHeight - 1; y++)
                    mTerrain.SetTerrainType(new Vector3(x, y, 4), 0, Vector3.Zero, new Ray(), false);
        }

        /// <summary>
        /// Takes arguments in the order x, z, height; up 0 is the ground cell itself, so Above(4,
        /// 4, 1) is the first air cell.
        /// </summary>
        private Vector3 Above(int x, int z, int up)
        {
            return new Vector3(x, mGround + up, z);
        }

        [Fact]
        public void PlacingAndRemovingABlockChangesTheTerrainAndItsChunk()
        {
            Vector3 cell = Above(4, 4, 3);
            // The third argument is the cell directly below the new block.
            Chunk chunk = mTerrain.AddCube(cell, 1, cell - Vector3.Up, new Ray());
            Assert.NotNull(chunk);
            Assert.Equal(1, mTerrain.GetTerrainType(4, mGround + 3, 4));
            Assert.True(chunk.mDirty);

            // Deleting returns the same chunk that the placement marked dirty.
            Assert.Same(chunk, mTerrain.DeleteCube(cell));
            Assert.Equal(0, mTerrain.GetTerrainType(4, mGround + 3, 4));
        }

        [Fact]
        public void ADoorNeedsFreeRoomAboveAndGroundBelow()
        {
            BlockBase door = mGame.Game.mBlockDefinitions.GetBlockInfo(64);
            Assert.True(door.IsValidPlacement(Above(4, 4, 1), 64, Above(4, 4, 0)));
            // At height 2 the cell below is air, so the door has no ground.
            Assert.False(door.IsValidPlacement(Above(4, 4, 2), 64, Above(4, 4, 1)));
            mTerrain.AddCube(Above(4, 4, 2), 1, Above(4, 4, 1), new Ray());
            // With a block at height 2, the door at height 1 no longer has room above it.
            Assert.False(door.IsValidPlacement(Above(4, 4, 1), 64, Above(4, 4, 0)));
        }

        [Fact]
        public void AFenceJoinsItsNeighbour()
        {
            mTerrain.AddCube(Above(4, 4, 1), 85, Above(4, 4, 0), new Ray());
            // Bits from 10 upward of the cube value stay zero while the fence stands alone.
            Assert.Equal(0, mTerrain.GetCubeAt(4, mGround + 1, 4) >> 10);
            mTerrain.AddCube(Above(5, 4, 1), 85, Above(5, 4, 0), new Ray());
            Assert.NotEqual(0, mTerrain.GetCubeAt(4, mGround + 1, 4) >> 10);
        }

        [Fact]
        public void TntRemovesTheBlocksInItsRadius()
        {
            mTerrain.AddCube(Above(4, 4, 1), 46, Above(4, 4, 0), new Ray());
            Explosion boom = new Explosion(Above(4, 4, 1));
            // A single 4-second update is enough for the explosion to finish and flag itself for
            // removal.
            boom.Update(4f);
            Assert.True(boom.Destroy);
            Assert.Equal(0, mTerrain.GetTerrainType(4, mGround + 1, 4));
            // The blast reaches down into the ground and two cells along x, as far as (6, ground).
            Assert.Equal(0, mTerrain.GetTerrainType(4, mGround, 4));
            Assert.Equal(0, mTerrain.GetTerrainType(6, mGround, 4));
        }

        [Fact]
        public void ARampsRightFaceIsLitFromItsRightNeighbour()
        {
            // A ramp (128, facing 0) with air left and right and stone behind and below gives 4
            // slope, 3 left and 3 right vertices; the right face must not follow the left column.
            BlockBase ramp = mGame.Game.mBlockDefinitions.GetBlockInfo(128);
            // Index stride is 1 for y, Chunk.zoffset for z and Chunk.xoffset for x, so the centre
            // cell sits at 2 × zoffset.
            int centre = 2 * Chunk.zoffset;
            float[] lit = new float[4 * Chunk.zoffset];
            Array.Fill(lit, 1f);
            float[] leftDark = (float[])lit.Clone();
            // Darkens the 3×3 cells of the left neighbour column; for y = -1, z = -1 the index is
            // centre - xoffset - 1 - zoffset.
            for (int y = -1; y <= 1; y++)
                for (int z = -1; z <= 1; z++)
                    leftDark[centre - Chunk.xoffset + y + z * Chunk.zoffset] = 0f;
            Color[] RightFace(float[] sun)
            {
                // LightCubeGeometry writes into these static fields, so they are reset before each
                // call.
                BlockBase.vertArrayToLight = new VertexPositionColorTexture[16];
                BlockBase.lightVertIndex = 0;
                Vector3 white = Vector3.One;
                ramp.LightCubeGeometry(ref white, 128, 0, 0, 1, 0, 0, 1, centre, sun, new float[sun.Length]);
                Assert.Equal(10, BlockBase.lightVertIndex);
                // The range 7..10 takes vertices 7, 8 and 9, the three right-face vertices that
                // follow 4 slope and 3 left ones.
                return Array.ConvertAll(BlockBase.vertArrayToLight[7..10], v => v.Color);
            }
            Assert.Equal(RightFace(lit), RightFace(leftDark));
        }

        [Fact]
        public void APortalBringsThePlayerBackToWhereItWasSet()
        {
            Player player = mGame.Game.Player;
            Vector3 there = Above(4, 4, 2);
            // Set records the position the player holds at that moment.
            player.mPosition = there;
            Portal portal = new Portal();
            portal.Set("Portal0");
            player.mPosition = Above(40, 40, 5);
            portal.Activate();
            Assert.Equal(there, player.mPosition);
        }

        [Fact]
        public void AScreenshotIsAJpegOfTheHighResolutionTarget()
        {
            // The Pictures folder is created if it does not exist yet.
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
            string[] before = Directory.GetFiles(folder, "Discovery_*.jpg");
            mGame.Game.SaveScreenShot();
            string[] after = Directory.GetFiles(folder, "Discovery_*.jpg");
            // The new screenshot is the one file present after the save but not before.
            string shot = Array.Find(after, f => Array.IndexOf(before, f) < 0);
            Assert.NotNull(shot);
            using (Stream s = File.OpenRead(shot))
            {
                Texture2D tex = Game1.DecodeJpeg(s);
                Assert.Equal(1600, tex.Width);
                Assert.Equal(960, tex.Height);
            }
            // The file is removed so repeated runs do not pile up images.
            File.Delete(shot);
        }

        [Fact]
        public void PauseAndResumeKeepTheWorld()
        {
            mTerrain.AddCube(Above(4, 4, 1), 1, Above(4, 4, 0), new Ray());
            mGame.Game.ShowGame();
            mGame.StepUntil(() => mGame.Game.InputPlayer0.CurrentScreen is HUD);
            mGame.Game.ShowPauseMenu();
            mGame.StepUntil(() => mGame.Game.InputPlayer0.CurrentScreen is PauseMenu);
            // Going back from the pause menu should return to the HUD.
            mGame.Game.InputPlayer0.CurrentScreen.Back();
            mGame.StepUntil(() => mGame.Game.InputPlayer0.CurrentScreen is HUD);
            Assert.Equal(1, mTerrain.GetTerrainType(4, mGround + 1, 4));
            Assert.Equal(3, mTerrain.PerlinSeed);
            // Ends at the main menu, stepping one frame so the screen change is processed.
            mGame.Game.ShowMainMenu();
            mGame.Step(1);
        }
    }
}
