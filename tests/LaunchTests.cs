/*
 * Drives the card game end to end through a Game harness that takes text commands and returns a
 * text report of screens, labels, sounds, URLs and analytics lines, while Host and Game.One expose
 * the live objects for direct checks. Each test builds its own Game and disposes it, so scenes and
 * saves start fresh, and the first test shows that saves survive Game.Restart. The tests cover the
 * first start, shaking for a card, menu navigation, the back key, outside links and the
 * how-to-play pager.
 */
using System.Linq;
using MagneticScrollView;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The start and the main menu: launch, the menu card, navigation, links, how to play.</summary>
    public class LaunchTests
    {
        /// <summary>
        /// Names of the locked cards, read from the CardManager singleton of whichever game is
        /// running, so it is only meaningful once a Game exists; the order is whatever GetAllCards
        /// yields, and the assertions compare it in that exact order.
        /// </summary>
        private static string[] Locked => CardManager.Instance.GetAllCards().Where(c => c.IsLocked).Select(c => c.Name).ToArray();

        [Fact]
        public void TheFirstStartShowsTheMenuAndARestartRestoresItsSaves()
        {
            var game = new Game();
            string first = game.Run("show");
            Assert.StartsWith("[screen MenuScreen]", first);
            Assert.Single(Host.FindAll<MivoNor.UI.UIScreen>());
            Assert.Equal(new[] { "Dare Round", "Hot Seat", "Mimic", "Two Truths" }, Locked);
            game = game.Restart();
            Assert.Contains("[screen MenuScreen]", game.Run("show"));
            Assert.Equal(new[] { "Dare Round", "Hot Seat", "Mimic", "Two Truths" }, Locked);
            Assert.Equal("House Mix", CardManager.Instance.CustomDecks.Single().Name);
            // A save time under a minute old shows that the restarted game read a save written
            // during this run.
            Assert.True((System.DateTime.Now - Object.FindObjectOfType<SaveMetaData>().saveTime).TotalMinutes < 1);
            game.Dispose();
        }

        [Fact]
        public void AShakeShowsAnUnlockedCardAndATapHidesIt()
        {
            using var game = new Game();
            // With the argument 2 the report carries no name label, while the plain shake below
            // deals and reveals a card.
            Assert.DoesNotContain("nameLabel", game.Run("shake 2"));
            string shown = game.Run("shake");
            Assert.Contains("sound CardReveal", shown);
            // The report's labels are checked against the card actually held by the single CardUI,
            // not against a fixed name.
            Card card = Game.One<CardUI>().CardInfo;
            Assert.Contains("nameLabel: " + card.Name, shown);
            Assert.Contains("ruleLabel: " + card.Rule, shown);
            // A shake while the card is shown deals one new card in its place.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(game.Run("shake"), "sound CardReveal"));
            // Tapping the card container hides the card, so the report no longer lists its name
            // label.
            Assert.DoesNotContain("nameLabel", game.Run("call MenuScreen.CardContainerTapped"));
            // Twenty shakes, one frame apart, check that dealing never picks one of the locked
            // cards.
            for (int i = 0; i < 20; i++)
            {
                game.Session.Frames(1);
                Game.One<MenuScreen>().FakeShake();
                Assert.False(Game.One<CardUI>().CardInfo.IsLocked);
            }
        }

        [Theory]
        [InlineData("OpenAbout", "AboutScreen")]
        [InlineData("OpenMyDecks", "MyDecksScreen")]
        [InlineData("OpenHowToPlay", "HowToPlayScreen")]
        [InlineData("OpenExtras", "ExtrasScreen")]
        [InlineData("OpenCreateGame", "CreateGameScreen")]
        public void EachMenuButtonOpensItsScreenAndReturnGoesBack(string button, string screen)
        {
            using var game = new Game();
            string opened = game.Run("call MenuScreen." + button);
            // A report may begin with other lines, so only the first line starting with '[' is
            // taken as the screen line.
            Assert.StartsWith($"[screen {screen}]", opened.Split('\n').First(l => l.StartsWith("[")));
            // Exactly one UIScreen is live both after opening and after returning, so each move
            // replaces the previous screen.
            Assert.Single(Host.FindAll<MivoNor.UI.UIScreen>());
            Assert.Contains("[screen MenuScreen]", game.Run($"call {screen}.ReturnToMainMenu"));
            Assert.Single(Host.FindAll<MivoNor.UI.UIScreen>());
        }

        [Fact]
        public void BackActsOnlyOnceTheScreenHasOpened()
        {
            using var game = new Game();
            Game.One<MenuScreen>().OpenExtras();
            // Escape is pressed in the same frame that OpenExtras starts the opening animation;
            // two frames later Extras has finished opening and is still open, so that early press
            // was ignored, and only the later back returns to the menu.
            Input.PressKey(KeyCode.Escape);
            game.Session.Frames(2);
            Assert.Equal(MivoNor.UI.UIScreen.AnimState.Open, Game.One<ExtrasScreen>().State);
            Assert.Contains("[screen MenuScreen]", game.Run("back"));
        }

        [Theory]
        [InlineData("AboutScreen.OpenToInstagram", "About", "https://www.instagram.com/examplecardgame/")]
        [InlineData("ExtrasScreen.OpenToWebsite", "Extras", "http://partygame.example")]
        public void LinksOpenTheirUrlAndLogWhereTheClickCameFrom(string button, string location, string url)
        {
            using var game = new Game();
            // The location value serves both as the suffix of the menu button that opens the
            // screen and as the location field expected in the analytics line.
            game.Run("call MenuScreen.Open" + location);
            string report = game.Run("call " + button);
            Assert.Contains("open url " + url, report);
            Assert.Contains($"analytics linkClicked location={location} url={url}", report);
        }

        [Fact]
        public void HowToPlayIsBackOnItsFirstPageEachTimeItOpens()
        {
            using var game = new Game();
            game.Run("call MenuScreen.OpenHowToPlay");
            var pages = Game.One<MagneticScrollRect>();
            pages.ScrollForward();
            // The wait lets the pager settle on page 1 before the screen is closed and opened
            // again.
            game.Run("wait 1");
            Assert.Equal(1, pages.CurrentSelectedIndex);
            game.Run("call HowToPlayScreen.ReturnToMainMenu");
            game.Run("call MenuScreen.OpenHowToPlay");
            Assert.Equal(0, pages.CurrentSelectedIndex);
        }
    }
}
