/*
 * Drives the deck screens end to end through the Game harness. Each test starts a session and
 * sends text commands such as call, tap, drag, type, show and wait through game.Run, then checks
 * the report string it returns. Some tests also check the CardManager, UIManager and GameManager
 * singletons directly. In the card builder, the selected card of the card scroll sits at 540 460
 * and the deck strip at 540 1260, so a drag between them adds a copy and a tap on the strip takes
 * one out. Most builder tests enter through NewDeck. One test restarts the session and another
 * quits it, to check what the save keeps.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using MagneticScrollView;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>My decks (store and custom tabs), the deck builder and the custom decks kept across a restart.</summary>
    public class DeckTests
    {
        /// <summary>
        /// The unlocked card names in the order the card scroll lists them. The fullscreen test
        /// indexes this array modulo 10 to follow the list as it wraps, so its length must equal
        /// the number of unlocked cards.
        /// </summary>
        private static readonly string[] Unlocked =
            { "Compliment", "Give Two", "Left Hand", "Name a Song", "Quiet Sip", "Reverse", "Sing a Line", "Story Time", "Swap Seats", "Three Fruits" };

        /// <summary>
        /// Single throws if no card or more than one card has this name, so a renamed or duplicated
        /// card fails the test at once instead of giving a wrong card.
        /// </summary>
        private static Card Card(string name) => CardManager.Instance.GetAllCards().Single(c => c.Name == name);
        private static DeckBuildingScreen Builder => UIManager.Instance.DeckBuildingScreen;

        /// <summary>My decks > new deck > Build deck.</summary>
        private static Game NewDeck(Game game = null)
        {
            // Takes an existing session so a caller can seed custom decks first, as the name test
            // does, and returns it so the caller can dispose it.
            game ??= new Game();
            game.Run("call MenuScreen.OpenMyDecks");
            game.Run("call MyDecksScreen.CreateNewDeck");
            game.Run("call NewDeckModal.BuildDeck");
            return game;
        }

        [Fact]
        public void StoreTabShowsEachDeckWithPreviewsPlayAndALockedBuy()
        {
            using var game = new Game();
            UIManager.Instance.MenuScreen.OpenMyDecks();
            // The buy button of the third store item must start out not interactable and become
            // interactable within half a second of game time.
            Button buy = Game.One<DeckStoreItem>(3).Get<Button>("purchaseButton");
            Assert.False(buy.interactable);
            string shown = game.Run("wait 0.5");
            Assert.True(buy.interactable);
            Assert.Contains("DeckStoreItem Starter/titleLabel: Starter Deck", shown);
            Assert.Contains("DeckStoreItem Chill/descriptionLabel: Slow rules for a quiet night.", shown);
            Assert.Contains("DeckStoreItem Chill/playButton/label: Play", shown);
            Assert.Contains("DeckStoreItem Premium/deckLock: Locked", shown);
            Assert.Contains("DeckStoreItem Premium/purchaseButton/costLabel: Buy $1.99", shown);
            Assert.DoesNotContain("Premium/playButton", shown);
            Assert.DoesNotContain("Chill/deckLock", shown);
            // The second store item must show DatabaseDecks[1]'s cover sprite object itself, not
            // an equal copy.
            Assert.Same(CardManager.Instance.DatabaseDecks[1].CoverImage, Game.One<DeckStoreItem>(2).Get<Image>("deckCoverImage").sprite);

            // Pressing a card preview opens that card in the card container. Pressing
            // MyDecksScreen's card afterwards leaves no cardContainer card in the report.
            Assert.Contains("cardContainer/card/nameLabel: Three Fruits", game.Run("call CardUI#2.Pressed"));
            Assert.DoesNotContain("cardContainer/card/", game.Run("call MyDecksScreen.card.Pressed"));
            // Play on an owned deck opens game setup with that deck already chosen.
            shown = game.Run("call DeckStoreItem#2.PlayDeck");
            Assert.Contains("[screen CreateGameScreen]", shown);
            Assert.Contains("deckLabel: Chill", shown);
        }

        [Fact]
        public void CustomTabListsDecksEditsAndDeletesAfterConfirming()
        {
            using var game = new Game();
            game.Run("call MenuScreen.OpenMyDecks");
            // A fresh session starts with exactly one custom deck, House Mix, as the Assert.Single
            // check further down confirms.
            Assert.Contains("customScrollRect/content/CustomDeckListItem(Clone)/nameLabel: House Mix", game.Run("call MyDecksScreen.ShowCustom"));
            string shown = game.Run("call CustomDeckListItem.Edit");
            Assert.Contains("[screen DeckBuildingScreen]", shown);
            Assert.Contains("deckNameInput/text: House Mix", shown);
            // House Mix holds three cards, each shown as one MiniCard in the deck strip.
            Assert.Equal(3, Regex.Matches(shown, "deckScroll/viewport/content/MiniCard\\(Clone\\)/nameLabel").Count);
            Assert.Contains("CustomDeckListItem(Clone)/nameLabel: House Mix", game.Run("call DeckBuildingScreen.BackButtonClicked"));

            // Delete only asks at first. Hiding the confirm container cancels, so the deck count
            // is still one until the confirm button is pressed.
            Assert.Contains("deleteDeckLabel: Are you sure you want to delete House Mix?", game.Run("call CustomDeckListItem.Delete"));
            Assert.DoesNotContain("deleteDeckLabel", game.Run("call MyDecksScreen.HideDeleteDeckContainer"));
            Assert.Single(CardManager.Instance.CustomDecks);
            game.Run("call CustomDeckListItem.Delete");
            shown = game.Run("call MyDecksScreen.confirmDeleteButton");
            Assert.Contains("House Mix has been deleted", shown);
            Assert.Contains("addCustomDeckLabel: No custom decks yet. Tap + to build one.", shown);
            Assert.DoesNotContain("CustomDeckListItem", shown);
            Assert.Empty(CardManager.Instance.CustomDecks);
        }

        [Fact]
        public void BuilderAddsByButtonAndByDragTakesCopiesOutAndSaves()
        {
            using var game = NewDeck();
            string shown = game.Run("show");
            // With House Mix as the only saved deck the default name is #2. The name test shows
            // that numbers already taken are skipped.
            Assert.Contains("deckNameInput/text: Custom Deck #2", shown);
            // The unlocked cards by name, 220 px apart from the selected one: three fit on the screen.
            Assert.Equal(Unlocked.Take(3), Regex.Matches(shown, "cardScroll/viewport/MiniCard\\(Clone\\)/nameLabel: (.*)").Select(m => m.Groups[1].Value.Trim()));
            // The selected mini card sits at 540 460, the deck at 540 1260.
            Assert.Contains("card0/nameLabel: Compliment", game.Run("tap 540 460"));
            // AddToDeck adds the fullscreen card as one copy and closes it. The drag below then
            // makes two copies, which is why the counts read x2 and 2.
            Assert.DoesNotContain("card0/", game.Run("call DeckBuildingScreen.AddToDeck"));
            // Dragging the selected Compliment onto the deck adds a second copy. Both the deck
            // entry and the scroll's MiniCard mirror the x2 count.
            shown = game.Run("drag 540 460 540 1260");
            Assert.Contains("deckScroll/viewport/content/MiniCard(Clone)/countContainer/countLabel: x2", shown);
            Assert.Contains("cardScroll/viewport/MiniCard(Clone)/countContainer/countLabel: x2", shown);
            Assert.Contains("cardCountLabel: 2", shown);
            // A tap on the deck entry takes one copy out, leaving one copy, so no label shows x2.
            shown = game.Run("tap 540 1260");
            Assert.Contains("cardCountLabel: 1", shown);
            Assert.DoesNotContain("x2", shown);
            shown = game.Run("call DeckBuildingScreen.VerifyDeck");
            Assert.Contains("[screen MyDecksScreen]", shown);
            Assert.Contains("Custom Deck #2 has been created successfully.", shown);
            Assert.Contains("CustomDeckListItem(Clone)/nameLabel: Custom Deck #2", shown);
            // Only card ids are stored. The one Compliment copy left is stored as chill2, and the
            // new deck comes after House Mix at index 1.
            Assert.Equal(new[] { "chill2" }, CardManager.Instance.CustomDecks[1].CardIds);
        }

        [Fact]
        public void CustomDecksUnlockedCardsAndSfxAreKeptAcrossARestart()
        {
            // This test does not use a using block, because Restart hands back a new session. The
            // last session is disposed by hand at the end.
            var game = new Game();
            game.Run("call MenuScreen.OpenMyDecks");
            game.Run("call MyDecksScreen.ShowCustom");
            game.Run("call CustomDeckListItem.Edit");
            // The dragged card is appended after House Mix's three cards; the restart shows it
            // last, as chill2.
            game.Run("drag 540 460 540 1260");
            game.Run("type DeckBuildingScreen.deckNameInput Road Trip");
            Assert.Contains("Road Trip has been updated successfully.", game.Run("call DeckBuildingScreen.VerifyDeck"));
            // After the restart, the test reads three changes back through the singletons: the
            // renamed deck, the deck unlocked here through the manager, and the sound setting.
            CardManager.Instance.UnlockDeck(CardManager.Instance.DatabaseDecks[2]);
            GameManager.Instance.PlaySFX = false;
            game = game.Restart();
            Deck deck = Assert.Single(CardManager.Instance.CustomDecks);
            Assert.Equal("Road Trip", deck.Name);
            Assert.Equal(new[] { "abc1", "chill1", "start4", "chill2" }, deck.CardIds);
            Assert.False(Card("Two Truths").IsLocked);
            Assert.False(GameManager.Instance.PlaySFX);
            // With sound off, opening a screen reports no sound event at all.
            Assert.DoesNotContain("sound", game.Run("call MenuScreen.OpenMyDecks"));
            game.Dispose();
        }

        [Fact]
        public void CopiesAreCountedPerCardMirroredInTheCardScrollAndCappedAt100()
        {
            using var game = NewDeck();
            Card sip = Card("Quiet Sip"), two = Card("Give Two");
            // Three Quiet Sips and one Give Two make two deck entries counting 3 and 1, for a
            // total of 4. The scroll's Quiet Sip entry mirrors its deck count.
            for (int i = 0; i < 3; i++) Builder.AddCardToDeck(sip);
            Builder.AddCardToDeck(two);
            DeckBuildingCard[] inDeck = Host.FindAll<DeckBuildingCard>().Where(c => c.IsInDeck).ToArray();
            DeckBuildingCard sipInScroll = Host.FindAll<DeckBuildingCard>().Single(c => !c.IsInDeck && c.CardUI.CardInfo == sip);
            Assert.Equal(new[] { 3, 1 }, inDeck.Select(c => c.Count));
            Assert.Equal(3, sipInScroll.Count);
            Assert.Contains("cardCountLabel: 4", game.Run("show"));

            // Each press takes one copy out. Quiet Sip drops to 2, and Give Two drops from 1 to 0,
            // so its entry leaves the deck. The first entry object is the only one left.
            inDeck[0].OnPressed();
            inDeck[1].OnPressed();
            // The counts are read after half a second of game time, by which point the emptied
            // entry has gone.
            string shown = game.Run("wait 0.5");
            Assert.Contains("cardCountLabel: 2", shown);
            Assert.Equal(2, sipInScroll.Count);
            Assert.Same(inDeck[0], Assert.Single(Host.FindAll<DeckBuildingCard>(), c => c.IsInDeck));

            // 98 more Give Two raise the total from 2 to 100. The drag that follows is refused
            // with the cap message, and the count stays at 100.
            for (int i = 0; i < 98; i++) Builder.AddCardToDeck(two);
            shown = game.Run("drag 540 460 540 1260");
            Assert.Contains("Custom decks can have a maximum of 100 cards.", shown);
            Assert.Contains("cardCountLabel: 100", shown);
        }

        [Fact]
        public void BackAsksToConfirmOnlyAfterAnEdit()
        {
            using var game = NewDeck();
            // A new deck with no changes goes straight back to the new deck modal without asking.
            Assert.Contains("[modal NewDeckModal]", game.Run("call DeckBuildingScreen.BackButtonClicked"));
            game.Run("call NewDeckModal.BuildDeck");
            // After one card is added, back asks for confirmation first. ReturnToPrevious then
            // leaves without saving.
            game.Run("drag 540 460 540 1260");
            Assert.Contains("exitLabel: Leave without saving this deck?", game.Run("call DeckBuildingScreen.BackButtonClicked"));
            Assert.Contains("[modal NewDeckModal]", game.Run("call DeckBuildingScreen.ReturnToPrevious"));

            // An edited deck: taking out one of two copies is an edit too.
            CardManager.Instance.AddCustomDeck("Pair", new() { Card("Compliment"), Card("Compliment") });
            game.Run("call NewDeckModal.ReturnToMyDecks");
            game.Run("call MyDecksScreen.ShowCustom");
            // Pair is the second custom deck, after House Mix.
            game.Run("call CustomDeckListItem#2.Edit");
            // The two copies of one card show as a single deck entry marked x2.
            Assert.Contains("x2", game.Run("show"));
            game.Run("tap 540 1260");
            Assert.Contains("exitLabel:", game.Run("call DeckBuildingScreen.BackButtonClicked"));
            Assert.Contains("CustomDeckListItem(Clone)/nameLabel: Pair", game.Run("call DeckBuildingScreen.ReturnToPrevious"));
            // Leaving without saving keeps both copies in the stored deck, although one was taken
            // out on screen.
            Assert.Equal(2, CardManager.Instance.CustomDecks[1].Cards.Count);
        }

        [Fact]
        public void NewNamesSkipTakenOnesBlankRevertsAndClashesAreRefused()
        {
            using var game = new Game();
            var cards = CardManager.Instance;
            cards.AddCustomDeck("Custom Deck #3", new() { Card("Reverse") });
            cards.AddCustomDeck("Custom Deck #4", new() { Card("Reverse") });
            NewDeck(game);
            // House Mix, #3 and #4 are saved, so #4 is taken and the default name moves on to #5.
            Assert.Contains("deckNameInput/text: Custom Deck #5", game.Run("show"));
            Assert.Contains("You cannot create an empty deck.", game.Run("call DeckBuildingScreen.VerifyDeck"));
            game.Run("drag 540 460 540 1260");
            game.Run("type DeckBuildingScreen.deckNameInput Custom Deck #3");
            Assert.Contains("You already have a deck named Custom Deck #3. Please enter a new name.", game.Run("call DeckBuildingScreen.VerifyDeck"));
            game.Run("type DeckBuildingScreen.deckNameInput Road Trip");
            // Typing an empty name reverts the field to the last name typed, Road Trip, instead of
            // leaving it blank.
            Assert.Contains("deckNameInput/text: Road Trip", game.Run("type DeckBuildingScreen.deckNameInput "));

            // Editing: the deck may keep its own name, not take another's; it is replaced in place.
            Deck third = CardManager.Instance.CustomDecks[1];
            // The share id is set only so the test can check that saving the edit clears it to an
            // empty string.
            third.ShareId = "1234AB";
            // Load opens the deck at CustomDecks[1], Custom Deck #3, in the builder directly. The
            // unsaved Road Trip draft is dropped, as the final count of 3 shows.
            Builder.Load(third);
            game.Run("type DeckBuildingScreen.deckNameInput House Mix");
            Assert.Contains("You already have a deck named House Mix.", game.Run("call DeckBuildingScreen.VerifyDeck"));
            game.Run("type DeckBuildingScreen.deckNameInput Custom Deck #3");
            // A deck being edited may keep its own name. The same Deck object stays at index 1 and
            // the count stays at 3, so the edit replaced the deck in place.
            Assert.Contains("Custom Deck #3 has been updated successfully.", game.Run("call DeckBuildingScreen.VerifyDeck"));
            Assert.Same(third, CardManager.Instance.CustomDecks[1]);
            Assert.Equal("", third.ShareId);
            Assert.Equal(3, CardManager.Instance.CustomDecks.Count);
        }

        [Fact]
        public void ValidateDeckStripsLockedCardsAndTellsWhetherItDid()
        {
            using var game = new Game();
            Card locked = Card("Hot Seat"), free = Card("Give Two");
            Deck deck = ScriptableObject.CreateInstance<Deck>();
            // The deck holds two copies of a locked card around one free card. The first
            // ValidateDeck call removes every locked copy and returns true because it removed
            // something. A second call finds nothing to remove and returns false.
            deck.Cards = new() { locked, free, locked };
            Assert.True(CardManager.Instance.ValidateDeck(deck));
            Assert.Equal(new[] { free }, deck.Cards);
            Assert.False(CardManager.Instance.ValidateDeck(deck));
            Assert.Equal(new[] { free }, deck.Cards);
        }

        [Fact]
        public void FullscreenListWrapsAroundTheCardsAndItsRingOfViews()
        {
            using var game = NewDeck();
            var container = Builder.Get<CardContainer>("cardContainer");
            var scroll = container.Get<MagneticScrollRect>("magneticScrollRect");
            var views = container.Get<System.Collections.Generic.List<CardUI>>("cardUIList");
            // The list mode has no single card view, as the inspector hides that field.
            container.Set("cardUI", null);
            int ready = 0;
            // Counts OnShowComplete calls. The tap below must raise it exactly once, and the
            // earlier swipe must not raise it.
            container.OnShowComplete += () => ready++;
            // A swipe along the card scroll selects the next card and opens none.
            string shown = game.Run("drag 760 460 540 460");
            Assert.DoesNotContain("card0/", shown);
            Assert.DoesNotContain("exception", shown);
            shown = game.Run("tap 540 460");
            Assert.Contains("card0/nameLabel: Give Two", shown);
            Assert.DoesNotContain("exception", shown);
            Assert.Equal(1, ready);
            game.Run("call DeckBuildingScreen.OnCloseClicked");
            // The tenth builder card is Three Fruits, the last of the ten unlocked cards, so the
            // list opens at the end.
            game.Run("call DeckBuildingCard#10.cardUI.Pressed");
            Assert.Equal("Three Fruits", container.CardToAdd.Name);
            // Twelve steps on: past the last card and more than twice round the five views.
            for (int i = 0; i < 12; i++)
            {
                // Step i shows Unlocked[i % 10]. Starting from Three Fruits, step 0 wraps to
                // Compliment, step 10 reaches Compliment again, and step 11 ends on Give Two. The
                // view at the scroll's selected index must always hold the current card.
                game.Run("call CardContainer.NextCardClicked");
                Assert.Equal(Unlocked[i % 10], container.CardToAdd.Name);
                Assert.Same(container.CardToAdd, views[scroll.CurrentSelectedIndex].CardInfo);
            }
            // Two steps back from Give Two pass Compliment and wrap round to Three Fruits.
            for (int i = 0; i < 2; i++) game.Run("call CardContainer.PrevCardClicked");
            Assert.Equal("Three Fruits", container.CardToAdd.Name);
            Assert.Same(container.CardToAdd, views[scroll.CurrentSelectedIndex].CardInfo);
            game.Run("call DeckBuildingScreen.AddToDeck");
            // Adding from the list leaves the card scroll selecting index 9, the card that was
            // shown.
            Assert.Equal(9, Builder.CardScroll.CurrentSelectedIndex);

            // Two cards over five views: the views ahead and behind repeat them (+1, +2, -2, -1).
            game.Run("call DeckBuildingCard#1.cardUI.Pressed");
            Card[] two = { Card("Compliment"), Card("Give Two") };
            container.PopulateList(two.ToList(), two[0]);
            // Reading the ring from the selected view, the offsets +1, +2, -2 and -1 alternate
            // cards, so with two cards they hold the other card, the same card, the same card, the
            // other card. For example, at i = 1 Give Two is selected and the ring reads Give Two,
            // Compliment, Give Two, Give Two, Compliment.
            for (int i = 1; i <= 3; i++)
            {
                game.Run("call CardContainer.NextCardClicked");
                Assert.Same(two[i % 2], container.CardToAdd);
                Assert.Equal(new[] { 0, 1, 0, 0, 1 }.Select(n => two[(n + i) % 2]), Enumerable.Range(0, 5).Select(n => views[(scroll.CurrentSelectedIndex + n) % 5].CardInfo));
            }
        }

        [Fact]
        public void AFullscreenCardCaughtInItsFlickIsHeldAndTheListStepsOnAfterward()
        {
            using var game = NewDeck();
            var container = Builder.Get<CardContainer>("cardContainer");
            game.Run("tap 540 460");
            CardUI card = container.Get<System.Collections.Generic.List<CardUI>>("cardUIList")[0];
            // The first view's screen height is read fresh at each call, so it follows the card as
            // it moves.
            float At() => Camera.main.WorldToScreenPoint(card.transform.position).y;
            // Each call feeds one touch to Input.touches and to the event system, then runs one
            // frame, so one call is one frame of the gesture.
            void Finger(TouchPhase phase, float y)
            {
                Input.touches = new[] { new Touch { fingerId = 1, position = new Vector2(540, y), phase = phase } };
                UnityEngine.EventSystems.EventSystem.current.Pointer(Input.touches[0]);
                game.Session.Frames(1);
            }
            // A fast flick up, caught a frame later and brought back to where it rested.
            float rest = At(), y = rest;
            Finger(TouchPhase.Began, y);
            // Five 40 px moves in five frames make a 200 px flick up before the finger lifts.
            for (int i = 0; i < 5; i++) Finger(TouchPhase.Moved, y += 40);
            Finger(TouchPhase.Ended, y);
            // The next touch begins wherever the card has reached one frame after release,
            // catching it there.
            Finger(TouchPhase.Began, y = At());
            while (At() > rest + 5) Finger(TouchPhase.Moved, y -= 10);
            // The finger rests for six frames at the card's rest height before lifting.
            for (int i = 0; i < 6; i++) Finger(TouchPhase.Stationary, y);
            Finger(TouchPhase.Ended, y);
            Input.touches = new Touch[0];
            // The whole flick, catch and release must produce exactly one dismiss sound, and the
            // container must end up not interacting.
            Assert.Single(Regex.Matches(game.Run("wait 1"), "sound CardDismiss"));
            Assert.False(container.IsInteracting());
            // The list still steps from Compliment to Give Two after the gesture.
            game.Run("call CardContainer.NextCardClicked");
            Assert.Equal("Give Two", container.CardToAdd.Name);
        }

        [Fact]
        public void TheSaveKeepsEachCustomDeckAsItsNameAndCardIds()
        {
            using var game = new Game();
            CardManager.Instance.AddCustomDeck("Pair", CardManager.Instance.GetCardsFromCardIds(new() { "abc2", "abc2" }));
            // quit makes the session write its save, which is then read from CardManager.json in
            // the session's data folder.
            game.Run("quit");
            var saved = (JObject)JObject.Parse(File.ReadAllText(Path.Combine(game.Data, "CardManager.json")))["customDecks"][1];
            // Each deck is saved as exactly these five properties in this order, with cards stored
            // as ids. Index 1 is Pair, after House Mix.
            Assert.Equal(new[] { "name", "shareId", "cardIds", "createdAt", "downloads" }, saved.Properties().Select(p => p.Name));
            Assert.Equal("Pair", (string)saved["name"]);
            // A repeated id is saved twice, not merged into one.
            Assert.Equal(new[] { "abc2", "abc2" }, saved["cardIds"].Values<string>());
        }
    }
}
