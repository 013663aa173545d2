using System;
using Microsoft.Xna.Framework;
using SollaRio;
using ScreenSystem;
using Xunit;

namespace Discovery.Tests
{
    /// <summary>
    /// Game1 is a singleton: the tests that need it share one instance, stepped frame by frame
    /// in a real window (under Xvfb where there is no display).
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Game1 Game { get; private set; }

        public GameFixture()
        {
            CloudStandIn.Start();
            Game = new Game1();
            Game.RunOneFrame();
        }

        public void Step(int frames)
        {
            for (int i = 0; i < frames; i++)
                Game.RunOneFrame();
        }

        /// <summary>Steps until the condition holds, failing after a minute.</summary>
        public void StepUntil(Func<bool> condition)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.Elapsed < TimeSpan.FromMinutes(1))
                Game.RunOneFrame();
            Assert.True(condition());
        }

        /// <summary>A press and release at a point in 0..1 view space, as the pointer gives them.</summary>
        public void Click(Vector3 position)
        {
            InputLocation loc = new MouseInputLocation(position, 0f);
            loc.InputState = InputState.Pressed;
            Game.InputPlayer0.CurrentScreen.OnPressed(loc);
            loc.InputState = InputState.Released;
        }

        public void Dispose()
        {
            Game.Dispose();
            CloudStandIn.Stop();
        }
    }

    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
