/*
 * Plays the card game end to end through the Game harness. Tests set up a game either on the
 * create game screen or straight from a RuleSet. They draw cards by tapping the table at positions
 * parsed from the report, then check turns, kings, the game settings modal and what the save
 * keeps. The report lists the table as a header line followed by one card per line, topmost first;
 * Top reads that first card. Hide followed by a two-second wait puts a shown card away and lets
 * its animations finish. Private fields are read and set by name through Get and Set, to reach
 * states the screens do not show.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Game setup, playing a game on the table, the game's settings, and the rules they rest on.</summary>
    public class GameTests
    {
        /// <summary>
        /// Pressing the card container while a card is shown puts the card away. Every draw in
        /// these tests ends with this call.
        /// </summary>
        private const string Hide = "call InGameScreen.OnCardContainerPressed";

        /// <summary>The topmost card on the table as the report lists it first: its name and screen position.</summary>
        private static (string name, string at) Top(string report)
        {
            // Matches the first line under the table header: two spaces, the card name, " at ",
            // then integer x and y, either of which may be negative. If no table is shown, Match
            // fails and both parts come back empty.
            Match m = Regex.Match(report, @"\[table \d+ cards\]\n  (.+) at (-?\d+ -?\d+)");
            return (m.Groups[1].Value, m.Groups[2].Value);
        }

        private static InGameScreen Screen => UIManager.Instance.InGameScreen;

        /// <summary>A game started straight from a rule set, as play again does.</summary>
        private static string Start(Game game, int rules, int kings, params string[] players)
        {
            // IsUsingPlayers follows whether any names were given. The deck is always
            // DatabaseDecks[0].
            GameManager.Instance.StartGame(new RuleSet { IsUsingPlayers = players.Length > 0, PlayerList = players.ToList(),
                Deck = CardManager.Instance.DatabaseDecks[0], RuleCount = rules, KingCount = kings });
            return game.Run("show");
        }

        /// <summary>Shows a card as drawn (or from history) and hides it, waiting out a king's animation.</summary>
        private static string Play(Game game, string card, bool history = false)
        {
            // The three reports are joined so a caller can search everything that happened from
            // the show to the end of the wait.
            return game.Run($"call InGameScreen.ShowCard {card} {history}") + game.Run(Hide) + game.Run("wait 2");
        }

        [Fact]
        public void CreateGameSetsPlayersDeckRulesAndKingsThenStarts()
        {
            using var game = new Game();
            string r = game.Run("call MenuScreen.OpenCreateGame");
            Assert.Contains("deckLabel: Starter\n  rulesCountLabel: 40\n  kingsCountLabel: 4", r);
            Assert.Equal(new[] { "Player 1", "Player 2", "Player 3" }, Object.FindObjectsOfType<PlayerListItem>().Select(p => p.PlayerName));
            Assert.True(UIManager.Instance.CreateGameScreen.Get<CustomSlider>("playerToggle").IsOn);

            // A deck the player does not own is listed with a lock sprite, and choosing it is
            // refused with a purchase prompt.
            Assert.Contains("Premium <sprite=\"Icon - Lock@3x\" index=0>", game.Run("call CreateGameScreen.ExpandDeck"));
            Assert.Contains("Hold up! You don't own the Premium deck. Click here to purchase it.", game.Run("call DeckListItem#3.SetCurrentItem"));
            Assert.Contains("deckLabel: Chill\n  rulesCountLabel: 4\n", game.Run("call DeckListItem#2.SetCurrentItem"));
            // The rules picker runs from 5 to 100 and opens at the current count, Chill's 4. The
            // kings picker runs from 1 to 20 and also opens at 4.
            Assert.Contains("[picker 5 to 100, at 4]", game.Run("call CreateGameScreen.ChooseRules"));
            Assert.Contains("rulesCountLabel: 12", game.Run("pick 12"));
            Assert.Contains("[picker 1 to 20, at 4]", game.Run("call CreateGameScreen.ChooseKings"));
            Assert.Contains("kingsCountLabel: 2", game.Run("pick 2"));

            // A new player gets the next number. Blank input reverts to the last name typed, and
            // deleting Player 1 leaves Alice, Player 3 and Player 4.
            Assert.Contains("playerNameInput/text: Player 4", game.Run("call CreateGameScreen.AddPlayer"));
            game.Run("type PlayerListItem#2.playerNameInput Alice");
            Assert.Contains("playerNameInput/text: Alice", game.Run("type PlayerListItem#2.playerNameInput "));
            // No soft keyboard shows, so the list is not scrolled out of its way.
            Assert.Equal(1f, UIManager.Instance.CreateGameScreen.Get<ScrollRect>("scrollRect").verticalNormalizedPosition);
            Assert.DoesNotContain("Player 1", game.Run("call PlayerListItem#1.DeleteItem"));

            // 12 rules plus 2 kings make the 14 cards remaining. Starting also logs an analytics
            // event with the deck and the player count.
            r = game.Run("call CreateGameScreen.StartGame");
            Assert.Contains("analytics gameStarted deckName=Chill playerCount=3", r);
            Assert.Contains("cardsRemainingLabel: 14", r);
            Assert.Equal(new[] { "Alice", "Player 3", "Player 4" }, GameManager.Instance.CurrentRules.PlayerList);
        }

        [Fact]
        public void PlayingDrawsCardsFromTheTableUntilTheEnd()
        {
            using var game = new Game();
            game.Run("call MenuScreen.OpenCreateGame");
            game.Run("call CreateGameScreen.ExpandDeck");
            game.Run("call DeckListItem#2.SetCurrentItem");
            string r = game.Run("call CreateGameScreen.StartGame");
            // Chill's default 4 rules plus the default 4 kings put 8 cards on the table.
            Assert.Contains("[table 8 cards]", r);
            Assert.Contains("cardsRemainingLabel: 8", r);
            // The starting player's number is read from the label, so the next turn can be
            // predicted below.
            int turn = int.Parse(Regex.Match(r, @"playerTurnLabel: Player (\d) to start!").Groups[1].Value);
            // Every table card rests at its start position right after the deal.
            Assert.All(Object.FindObjectsOfType<CardInteraction>(), c => Assert.True(Vector3.Distance(c.StartPosition, c.transform.position) < 0.01f));
            // A tap at a point away from the cards draws nothing.
            Assert.Contains("[table 8 cards]", game.Run("tap 20 1900"));

            var (name, at) = Top(r);
            r = game.Run("tap " + at);
            Assert.Contains("[table 7 cards]", r);
            // A king shows in the king container; any other card shows in the rule container under
            // its name.
            Assert.Contains(name == "King" ? "kingContainer/title: King" : "ruleContainer/nameLabel: " + name, r);
            Assert.Contains("[table 7 cards]", game.Run("tap " + Top(r).at)); // it may hit the shown card, which hides it
            r = game.Run(Hide) + game.Run("wait 2");
            // Turns run 1, 2, 3 and back to 1. For example, from player 3, 3 % 3 + 1 gives 1.
            turn = turn % 3 + 1;
            Assert.Contains($"playerTurnLabel: It's Player {turn}'s turn!\n  cardsRemainingLabel: 7", r);
            Assert.DoesNotContain("ruleContainer", r);
            // The drawn card is kept as one history item.
            Assert.Equal(1, Screen.Get<Transform>("historyItemContainer").childCount);
            // The history strip lies along the bottom edge; the shown card is centred 175 px above the middle.
            Assert.Contains("sound CardReveal", game.Run("tap 540 75"));
            // Tapping the card reopened from history dismisses it. The turn and the remaining
            // count stay as they were.
            r = game.Run("tap 540 1135");
            Assert.Contains("sound CardDismiss", r);
            Assert.Contains($"playerTurnLabel: It's Player {turn}'s turn!\n  cardsRemainingLabel: 7", r);

            // A fast drag moves the top card, and it slides on after the finger lifts.
            var card = Object.FindObjectsOfType<CardInteraction>().OrderBy(c => c.transform.position.z).First();
            // The drag runs 300 px from the card towards the screen point 540 960.
            Vector3 from = Camera.main.WorldToScreenPoint(card.transform.position), to = from + (new Vector3(540, 960) - from).normalized * 300;
            game.Run($"drag {from.x} {from.y} {to.x} {to.y}");
            Vector3 released = card.transform.position;
            game.Run("wait 1");
            // Positive dot products with the drag direction show two things. The card had moved
            // along the drag by the time the finger lifted, and it kept moving the same way during
            // the second after.
            Assert.True(Vector3.Dot(released - Camera.main.ScreenToWorldPoint(from), to - from) > 0);
            Assert.True(Vector3.Dot(card.transform.position - released, to - from) > 0);

            // Draws the seven cards left. A king may open FinalKingScreen along the way, and play
            // continues from there only while cards remain.
            for (int left = 7; left > 0; left--)
            {
                r = game.Run("tap " + Top(game.Run("show")).at);
                r = game.Run(Hide) + game.Run("wait 2");
                if (r.Contains("[screen FinalKingScreen]"))
                {
                    Assert.Matches("Bad Luck Player [123]", r);
                    Assert.Equal(left > 1, game.Run("call FinalKingScreen.ContinuePlaying").Contains("[screen InGameScreen]"));
                }
            }
            Assert.Contains("[screen Final", r);
            // Either final screen offers play again, which deals Chill again with 8 cards.
            r = game.Run(r.Contains("FinalCardScreen") ? "call FinalCardScreen.PlayAgain" : "call FinalKingScreen.PlayAgain");
            Assert.Contains("[table 8 cards]", r);
            Assert.Contains("analytics gameStarted deckName=Chill", r);
        }

        [Fact]
        public void AShownCardDraggedFarFliesOffAndTheGameGoesOnAsAfterATap()
        {
            using var game = new Game();
            string r = Start(game, 5, 2, "Ann", "Bob");
            // With two players, whoever did not start plays next.
            string next = r.Contains("Ann to start!") ? "Bob" : "Ann";
            Assert.Contains("cardContainer/card/", game.Run("tap " + Top(r).at));
            // The shown card is centred at 540 1135: a short drag lets it snap back.
            r = game.Run("drag 540 1135 580 1135") + game.Run("wait 1");
            Assert.Contains("cardContainer/card/", r);
            Assert.DoesNotContain("CardDismiss", r);
            // A 565 px drag down makes the card fly off. The dismiss sound plays, the card leaves,
            // and the turn passes as it would after a tap.
            r = game.Run("drag 540 1135 540 1700") + game.Run("wait 2");
            Assert.Contains("sound CardDismiss", r);
            Assert.DoesNotContain("cardContainer/card/", r);
            Assert.Contains($"playerTurnLabel: It's {next}'s turn!\n  cardsRemainingLabel: 6", r);
            // 5 rules plus 2 kings made 7. One draw left 6, and this tap leaves 5.
            Assert.Contains("[table 5 cards]", game.Run("tap " + Top(r).at));
        }

        [Fact]
        public void GameSettingsShowTheGameAndEditPlayersHistorySoundAndExit()
        {
            // This test does not use a using block, because Restart hands back a new session that
            // is disposed at the end.
            var game = new Game();
            game.Run("call MenuScreen.OpenCreateGame");
            string r = game.Run("call CreateGameScreen.StartGame");
            game.Run("tap " + Top(r).at);
            game.Run(Hide);
            r = game.Run("wait 2");
            string player = Regex.Match(r, @"It's (Player \d)'s turn!").Groups[1].Value;
            // The count of kings already shown, read by field name, for comparison with the
            // modal's used-king marks.
            int used = Screen.Get<int>("_kingsShown");

            r = game.Run("call InGameScreen.OpenGameSettings");
            // The defaults of 40 rules and 4 kings made 44 cards. One draw leaves 43, and a tap on
            // the table while the modal is open draws nothing.
            Assert.Contains("[table 43 cards]", game.Run("tap " + Top(r).at)); // nothing is drawn while the modal is open
            Assert.Contains("cardsRemainingSettingsLabel: 43", r);
            Assert.Contains("gameDurationLabel: 0m", r);
            Assert.Matches("lastKingLabel: It's looking a lot like Player [123] will draw the last king.", r);
            Image[] kings = UIManager.Instance.GameSettingsModal.Get<ScrollRect>("kingScroll").content.GetComponentsInChildren<Image>();
            // The modal shows one image per king in the game, 4 by default. As many of them are
            // tinted usedKing as kings have been shown.
            Assert.Equal(4, kings.Length);
            Assert.Equal(used, kings.Count(k => k.color.Equals(UIManager.Instance.GameSettingsModal.Get<Color>("usedKing"))));

            game.Run("call GameSettingsModal.ToggleShowPlayers");
            Assert.Contains("playerNameInput/text: Player 4", game.Run("call GameSettingsModal.AddPlayer"));
            // The new player is named after someone other than the current player, so returning to
            // the game is blocked as a duplicate.
            game.Run("type PlayerListItem#4.playerNameInput " + (player == "Player 1" ? "Player 2" : "Player 1"));
            Assert.Contains("Please ensure there are no duplicate player names.", game.Run("call GameSettingsModal.ReturnToGame"));
            game.Run("type PlayerListItem#4.playerNameInput Dan");
            // Deletes whichever of the first two players is not the current one, so the turn label
            // can still name that player.
            game.Run($"call PlayerListItem#{(Game.One<PlayerListItem>(1).PlayerName == player ? 2 : 1)}.DeleteItem");
            r = game.Run("call GameSettingsModal.ReturnToGame");
            Assert.Contains($"playerTurnLabel: It's {player}'s turn!", r);
            // Dan is added and one player is deleted, leaving three.
            Assert.Equal(3, GameManager.Instance.CurrentRules.PlayerList.Count);
            Assert.Contains("Dan", GameManager.Instance.CurrentRules.PlayerList);

            // 3725 seconds is 1 h 2 m 5 s, and the label drops the seconds.
            GameManager.Instance.GameDuration = 3725;
            Assert.Contains("gameDurationLabel: 1h 2m", game.Run("call InGameScreen.OpenGameSettings"));
            // A player added to the closed list opens it; the arrow then closes it and opens it again.
            game.Run("call GameSettingsModal.AddPlayer");
            Assert.Contains("sound ContainerCollapse", game.Run("call GameSettingsModal.ToggleShowPlayers"));
            Assert.Contains("sound ContainerExpand", game.Run("call GameSettingsModal.ToggleShowPlayers"));
            game.Run("call GameSettingsModal.showHistorySlider.OnClick");
            Assert.False(GameManager.Instance.ShowHistory);
            // Turning history off moves the history container to an anchored y of -75.
            Assert.Equal(-75, Screen.Get<RectTransform>("historyContainer").anchoredPosition.y);
            game.Run("call GameSettingsModal.sfxSlider.OnClick");
            // Exit refuses to run until its confirm container is opened.
            Assert.StartsWith("the button can't be tapped now", game.Run("call GameSettingsModal.ExitGame"));
            Assert.Contains("Exit game?", game.Run("call GameSettingsModal.ToggleExitGameContainer true"));
            // With sound off, exiting reports no sound and leaves no table behind.
            r = game.Run("call GameSettingsModal.ExitGame");
            Assert.Contains("[screen MenuScreen]", r);
            Assert.DoesNotContain("[table", r);
            Assert.DoesNotContain("sound", r);

            game = game.Restart();
            Assert.False(GameManager.Instance.PlaySFX);
            Assert.DoesNotContain("sound", game.Run("call MenuScreen.OpenCreateGame"));
            game.Dispose();
        }

        [Fact]
        public void TurnsPassInOrderAndWrapAndTheReverseCardTurnsThemRound()
        {
            using var game = new Game();
            Start(game, 10, 1, "Ann", "Bob", "Cat");
            // Sets the turn to Cat, the third player, so the next turn wraps round to Ann.
            Screen.Set("_playerIndex", 2);
            Assert.Contains("It's Ann's turn!", Play(game, "start5"));
            Assert.Contains("It's Bob's turn!", Play(game, "start5"));
            // Bob draws the reverse card and keeps his place: play goes back to Ann.
            Assert.Contains("It's Ann's turn!", Play(game, "rev1"));
            // The reverse card reverses the stored player list itself, from Ann, Bob, Cat to Cat,
            // Bob, Ann. Bob stays current, so the next turn goes to Ann.
            Assert.Equal(new[] { "Cat", "Bob", "Ann" }, GameManager.Instance.CurrentRules.PlayerList);
            Assert.Contains("It's Cat's turn!", Play(game, "start5"));
            // Seen again from the history it changes nothing and takes no turn.
            Assert.Contains("It's Cat's turn!", Play(game, "rev1", history: true));
            Assert.Contains("It's Bob's turn!", Play(game, "start5"));
            // Ten rules plus one king made 11. Five draws leave 6, because the card seen from
            // history does not count as a draw.
            Assert.Contains("cardsRemainingLabel: 6", game.Run("show"));
        }

        [Theory]
        [InlineData(4, 2)] // fewer rules than deck cards: a shuffled pick without repeats
        [InlineData(14, 3)] // whole copies of the deck, topped up with random picks
        public void ThePileHoldsTheRulesFromTheDeckAndTheKings(int rules, int kings)
        {
            using var game = new Game();
            Assert.Contains($"cardsRemainingLabel: {rules + kings}", Start(game, rules, kings));
            List<Card> pile = Object.FindObjectsOfType<CardInteraction>().Select(c => c.CardInfo).ToList();
            // Every king in the pile is the same KingCard object.
            Assert.Equal(kings, pile.Count(c => c == CardManager.Instance.KingCard));
            List<Card> deck = CardManager.Instance.DatabaseDecks[0].Cards;
            // Counts each deck card's copies in the pile. The counts must add up to the rule
            // count, so every rule card comes from the deck.
            int[] counts = deck.Select(c => pile.Count(p => p == c)).ToArray();
            Assert.Equal(rules, counts.Sum());
            // Each card appears at least rules / deck.Count times. Below one full copy of the deck
            // the upper bound is 1, so no card repeats. For a 5-card deck, 14 rules would give 2
            // whole copies plus 4 random picks, with each count between 2 and 6.
            Assert.All(counts, n => Assert.InRange(n, rules / deck.Count, rules < deck.Count ? 1 : rules / deck.Count + rules % deck.Count));
        }

        [Fact]
        public void KingsFillTheCupAndTheLastOneEndsTheRound()
        {
            using var game = new Game();
            // One rule and three kings, so each king drawn fills the cup by another third.
            Start(game, 1, 3);
            Animator cup = Screen.Get<Animator>("cupAnimator");
            Assert.Contains("historyKingsRemainingLabel: 2 kings left", Play(game, "King"));
            Assert.Equal(1 / 3f, cup.GetFloat("FloatCompletionLevel"), 3);
            // Put away during the kings-left animation: the king already counted is not counted again.
            string r = game.Run("call InGameScreen.ShowCard King false") + game.Run(Hide) + game.Run("focus off") + game.Run("wait 2");
            Assert.Contains("historyKingsRemainingLabel: 1 king left", r);
            // A single heavy haptic shows the second king was handled once, even though it was put
            // away during its animation.
            Assert.Single(Regex.Matches(r, "haptic ImpactHeavy"));
            Assert.Equal(2 / 3f, cup.GetFloat("FloatCompletionLevel"), 3);

            r = game.Run("call InGameScreen.OpenGameSettings");
            Assert.DoesNotContain("lastKingLabel", r);
            var modal = UIManager.Instance.GameSettingsModal;
            // Two of the three kings are marked used.
            Assert.Equal(2, modal.Get<ScrollRect>("kingScroll").content.GetComponentsInChildren<Image>().Count(k => k.color.Equals(modal.Get<Color>("usedKing"))));
            game.Run("call GameSettingsModal.ReturnToGame");

            r = Play(game, "King");
            // The third and last king ends the round.
            Assert.Contains("playerNameLabel: The final King has been drawn! Drink up!", r);
            Assert.Contains("[screen InGameScreen]", game.Run("call FinalKingScreen.ContinuePlaying"));
            // After play continues, the one rule card is the last card and leads to
            // FinalCardScreen.
            Assert.Contains("[screen FinalCardScreen]", Play(game, "start5"));
            r = game.Run("call FinalCardScreen.ReturnToMainMenu");
            Assert.Contains("[screen MenuScreen]", r);
            Assert.DoesNotContain("[table", r);
        }

        [Fact]
        public void TheLastKingGuessNamesOnlyPlayersWhoCanStillDraw()
        {
            using var game = new Game();
            Start(game, 10, 4, "P1", "P2", "P3", "P4", "P5");
            GameSettingsModal modal = UIManager.Instance.GameSettingsModal;
            var label = modal.Get<TMPro.TextMeshProUGUI>("lastKingLabel");
            modal.Load(2, 0, 4);
            Assert.False(label.gameObject.activeSelf); // not on the first turn
            GameManager.Instance.IsFirstTurn = false;
            var guesses = new HashSet<string>();
            // The guess varies between loads, so thirty loads collect the names it gives. Both P5
            // and P1 must be among them.
            for (int i = 0; i < 30; i++)
            {
                modal.Load(2, 0, 4);
                guesses.Add(label.text);
            }
            Assert.True(label.gameObject.activeSelf);
            Assert.Subset(new HashSet<string> { "It's looking a lot like P5 will draw the last king.", "It's looking a lot like P1 will draw the last king." }, guesses);
            // Once all kings are shown, the guess is hidden.
            GameManager.Instance.AllKingsShown = true;
            modal.Load(2, 4, 4);
            Assert.False(label.gameObject.activeSelf);
        }

        [Fact]
        public void SetupChecksThePlayerListBeforeStarting()
        {
            using var game = new Game();
            game.Run("call MenuScreen.OpenCreateGame");
            const string start = "call CreateGameScreen.StartGame";
            // Naming the third player Player 1 duplicates the first player.
            game.Run("type PlayerListItem#3.playerNameInput Player 1");
            Assert.Contains("Please ensure there are no duplicate player names.", game.Run(start));
            // A single empty name is reported as unfilled.
            Game.One<PlayerListItem>(3).PlayerName = "";
            Assert.Contains("Please ensure all player names are filled.", game.Run(start));
            Game.One<PlayerListItem>(2).PlayerName = "";
            // Two empty names count as duplicates, and that message is shown instead of the
            // unfilled one.
            Assert.Contains("Please ensure there are no duplicate player names.", game.Run(start));
            game.Run("call PlayerListItem#3.DeleteItem");
            game.Run("call PlayerListItem#2.DeleteItem");
            // One player left is too few.
            Assert.Contains("Please enter at least 2 player's names.", game.Run(start));

            // Nineteen adds to the one player left make 20, the limit, so the next add is refused
            // because the button is disabled.
            for (int n = 2; n <= 20; n++) game.Run("call CreateGameScreen.AddPlayer");
            Assert.Equal(20, Object.FindObjectsOfType<PlayerListItem>().Length);
            Assert.StartsWith("the button can't be tapped now", game.Run("call CreateGameScreen.AddPlayer"));
            // A slider that is not interactable ignores taps, and a state set on it still shows.
            var toggle = UIManager.Instance.CreateGameScreen.Get<CustomSlider>("playerToggle");
            // The toggle is on when the slider is made non-interactable, so the click below must
            // leave it on.
            toggle.interactable = false;
            game.Run("call CreateGameScreen.playerToggle.OnClick");
            Assert.True(toggle.IsOn);
            toggle.SetState(false);
            // SetState still moves the animator's Value to 0 while the slider is not interactable.
            Assert.Equal(0f, toggle.GetComponent<Animator>().GetFloat("Value"));
            toggle.SetState(true);
            toggle.interactable = true;
            // From on, a tap turns the toggle off, and the game then starts without player names.
            game.Run("call CreateGameScreen.playerToggle.OnClick");
            Assert.Contains("[screen InGameScreen]", game.Run(start));
            Assert.False(GameManager.Instance.CurrentRules.IsUsingPlayers);
        }
    }
}
