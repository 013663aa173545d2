using Discovery.Screens;
using Microsoft.Xna.Framework;
using Xunit;

namespace Discovery.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture mGame;

        public StartTests(GameFixture game)
        {
            mGame = game;
        }

        [Fact]
        public void AClickOnTheStartScreenLeadsToTheMainMenu()
        {
            // The start screen is the first screen, unless other tests of this game came first.
            if (mGame.Game.InputPlayer0.CurrentScreen is not StartScreen)
                mGame.Game.ShowStartScreen();
            mGame.StepUntil(() => mGame.Game.InputPlayer0.CurrentScreen is StartScreen);
            // A second press before the screen turns black still shows one main menu.
            mGame.Click(new Vector3(0.5f, 0.5f, 0f));
            mGame.Step(1);
            mGame.Click(new Vector3(0.5f, 0.5f, 0f));
            mGame.StepUntil(() => mGame.Game.InputPlayer0.CurrentScreen is MainMenu);
            Assert.Equal(1, mGame.Game.InputPlayer0.ScreenCount());
        }
    }
}
