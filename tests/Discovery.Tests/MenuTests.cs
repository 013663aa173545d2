/*
 * Walks the menus of the shared game by clicking fixed points in 0..1 view space and stepping
 * frames until the expected screen is on top. ToMainMenu brings the game to the main menu from
 * wherever an earlier test of the Game collection left it, and most tests end on the main menu or
 * a known screen. The options test saves the chosen settings to the app storage file, loads them
 * into a new OptionsMenu to check how they are applied, and sets other choices in finally.
 */
using System;
using System.IO;
using Discovery.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using ScreenSystem;
using SollaRio;
using Xunit;

namespace Discovery.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture mGame;

        public MenuTests(GameFixture game)
        {
            mGame = game;
        }

        /// <summary>
        /// The screen that receives clicks: the current screen of player 0.
        /// </summary>
        private BaseScreen Current { get { return mGame.Game.InputPlayer0.CurrentScreen; } }

        /// <summary>Clicks at pos each frame until done holds (buttons may still be fading in).</summary>
        private void ClickUntil(Vector3 pos, Func<bool> done)
        {
            mGame.StepUntil(() =>
            {
                // Clicking only while the condition still fails keeps a late click from landing on
                // the screen that follows.
                if (!done() && Current != null) mGame.Click(pos);
                return done();
            });
        }

        private void ToMainMenu()
        {
            // A click in the middle of the start screen leads to the main menu; from any other
            // screen ShowMainMenu is called directly.
            if (Current is StartScreen)
                ClickUntil(new Vector3(0.5f, 0.5f, 0f), () => Current is MainMenu);
            else if (!(Current is MainMenu))
                mGame.Game.ShowMainMenu();
            mGame.StepUntil(() => Current is MainMenu);
        }

        [Fact]
        public void TheDebugLogClosesWithAClick()
        {
            ToMainMenu();
            mGame.Game.InputPlayer0.PushScreen(mGame.Game.DebugLog);
            mGame.StepUntil(() => Current is DebugLogScreen);
            mGame.Click(new Vector3(0.5f, 0.5f, 0f));
            mGame.StepUntil(() => Current is MainMenu);
        }

        [Fact]
        public void TheMainMenuOpensOptionsInfoAndExitAndEachClosesBack()
        {
            ToMainMenu();
            // The y value picks the main menu button by height: 0.424 for options, 0.322 for info,
            // 0.221 for buy and 0.121 for exit.
            ClickUntil(new Vector3(0.5f, 0.424f, 0f), () => Current is OptionsMenu);
            Current.Back();
            mGame.StepUntil(() => Current is MainMenu);

            ClickUntil(new Vector3(0.5f, 0.322f, 0f), () => Current is InfoScreen);
            Current.Back();
            mGame.StepUntil(() => Current is MainMenu);

            ClickUntil(new Vector3(0.5f, 0.121f, 0f), () => Current is ExitMenu);
            mGame.Click(new Vector3(0.5f, 0.499f, 0f)); // Go Back
            mGame.StepUntil(() => Current is MainMenu);
        }

        [Fact]
        public void BuyInTrialReachesTheMarketplaceAndTheGameStaysATrial()
        {
            ToMainMenu();
            // The count is taken before the click so that requests left by earlier tests do not
            // matter.
            int requests = Guide.MarketplaceRequests.Count;
            ClickUntil(new Vector3(0.5f, 0.221f, 0f), () => Guide.MarketplaceRequests.Count > requests);
            mGame.Step(2);
            // Opening the marketplace does not end the trial, and the main menu is still showing.
            Assert.True(AppLicense.IsTrial);
            Assert.IsType<MainMenu>(Current);
        }

        [Fact]
        public void InAWorldThePauseMenuOpensTheOptionsAndContinuesAndHelpCloses()
        {
            mGame.Game.ShowGame();
            mGame.Step(1);
            mGame.Game.ShowPauseMenu();
            // In the pause menu, 0.398 opens the options and 0.499 continues back to the HUD.
            ClickUntil(new Vector3(0.5f, 0.398f, 0f), () => Current is OptionsMenu);
            Current.Back();
            mGame.StepUntil(() => Current is PauseMenu);
            ClickUntil(new Vector3(0.5f, 0.499f, 0f), () => Current is HUD);

            mGame.Game.ShowHelpScreen();
            ClickUntil(new Vector3(0.5f, 0.5f, 0f), () => Current is HUD);
            // Returns to the main menu so the next test starts outside a world.
            mGame.Game.ShowMainMenu();
        }

        [Fact]
        public void ATrialWorldPlayedPastTheMaxWorldTimeShowsTheEndOfTrialAndGoesToTheMainMenu()
        {
            mGame.Game.ShowGame();
            mGame.Step(1);
            // One update with 30 * 60 + 1 = 1801 passes the trial's maximum world time, which
            // brings up the end-of-trial screen.
            mGame.Game.Terrain.Update(mGame.Game.Player.mPosition, 30 * 60 + 1, false);
            mGame.StepUntil(() => Current is SuggestBuyScreen);
            SuggestBuyScreen buy = (SuggestBuyScreen)Current;
            Assert.Equal(SuggestBuyScreen.SuggestBuyScreenMode.EndOfTrial, buy.CurrSuggestMode);
            // Back does nothing here: after a frame the same screen is still on top.
            buy.Back();
            mGame.Step(1);
            Assert.Same(buy, Current);

            // The point lies 0.175 * 1.1 = 0.1925 right of the centre, at x = 0.6925.
            mGame.Click(new Vector3(0.5f + 0.175f * 1.1f, 0.25f, 0f)); // Goto Main Menu
            mGame.StepUntil(() => Current is MainMenu);
        }

        [Fact]
        public void OptionsChosenAreSavedAndAppliedAtTheNextStart()
        {
            Game1 game = mGame.Game;
            OptionsMenu options = game.OptionsMenu;
            try
            {
                // Picks index 0 of sound, draw range, resolution and bloom and turns inverted Y
                // on, then saves them to the file that Load reads.
                options.SelectSound(0);
                options.SelectYInverted(1);
                options.SelectDrawRange(0, false);
                options.SelectResolution(0, false);
                options.SelectBloom(0);
                using (Stream s = game.mAppStorage.GetFile("AppState\\SavedFile.txt", FileMode.Create, FileAccess.Write))
                    options.Save(s);

                // The next start: a new menu with its defaults, then the saved file.
                OptionsMenu next = new OptionsMenu(game.GUITexture);
                // A new menu sets the master volume to its default of 0.3 before anything is
                // loaded.
                Assert.Equal(0.3f, SoundEffect.MasterVolume);
                using (Stream s = game.mAppStorage.GetFile("AppState\\SavedFile.txt", FileMode.Open, FileAccess.Read))
                    next.Load(s);

                // Loading applies each saved choice: sound 0 silences effects and music, draw
                // range mode 0 gives DrawRange 3, resolution mode 0 a scale of 0.5, and bloom 0
                // hides the bloom.
                Assert.Equal(0f, SoundEffect.MasterVolume);
                Assert.Equal(0f, game.MusicManager.Volume);
                Assert.True(game.Player.mInvertedY);
                Assert.Equal(3, game.DrawRange);
                Assert.Equal(0, next.CurrentlySetDrawRangeMode);
                Assert.Equal(0.5f, game.ResolutionScale);
                Assert.Equal(0, next.CurrentlySetResolutionMode);
                Assert.False(game.Bloom.Visible);
                game.ShowGame(); // a world drawn at the lower resolution
                mGame.Step(2);
            }
            finally
            {
                // Sets sound 1, normal Y, draw range 2, resolution 2 and bloom 1 for the tests
                // that follow.
                options.SelectSound(1);
                options.SelectYInverted(0);
                options.SelectDrawRange(2, false);
                options.SelectResolution(2, false);
                options.SelectBloom(1);
                game.ShowMainMenu();
            }
        }
    }
}
