/*
 * Checks CardManager's state after a fresh game's first load and after a restart, using Game
 * sessions. The first load must unlock every card of the free decks, lock the one purchasable deck
 * and seed House Mix; a later start must instead load the saved custom decks as they were left.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>CardManager's first load and the saves (SaveableBehaviour) kept across a restart.</summary>
    public class SaveTests
    {
        [Fact]
        public void FirstLoadUnlocksTheFreeDecksAndSeedsTheLaunchDecks()
        {
            using var game = new Game();
            var cards = CardManager.Instance;
            Assert.All(cards.DatabaseDecks.Where(d => !d.CanPurchase).SelectMany(d => d.Cards.Concat(d.PreviewCards)), c => Assert.False(c.IsLocked));
            // Single also asserts that exactly one deck can be bought.
            Assert.All(cards.DatabaseDecks.Single(d => d.CanPurchase).Cards, c => Assert.True(c.IsLocked));
            Assert.Equal(new[] { "House Mix" }, cards.CustomDecks.Select(d => d.Name));
            Assert.Equal(new[] { "abc1", "chill1", "start4" }, cards.CustomDecks[0].CardIds);
            // Every card refers back to the deck that holds it.
            Assert.All(cards.DatabaseDecks, d => Assert.All(d.Cards, c => Assert.Same(d, c.Deck)));
        }

        [Fact]
        public void ACustomDeckIsSavedOnQuitAndLoadedByTheNextStart()
        {
            // Not a using declaration, because Restart replaces game; it is disposed at the end.
            var game = new Game();
            var cards = CardManager.Instance;
            // Duplicate ids are kept, so the deck holds abc2 twice.
            cards.AddCustomDeck("Road Trip", cards.GetCardsFromCardIds(new() { "abc2", "abc2", "chill3" }));
            // Removing the seeded deck shows whether the next start loads saved data or seeds
            // again.
            cards.CustomDecks.RemoveAt(0);
            game = game.Restart();
            // Loaded, not first-loaded: the removed launch deck stays removed.
            Deck loaded = Assert.Single(CardManager.Instance.CustomDecks);
            Assert.Equal("Road Trip", loaded.Name);
            Assert.Equal(new[] { "Three Fruits", "Three Fruits", "Quiet Sip" }, loaded.Cards.Select(c => c.Name));
            // Loaded cards are the catalog's own instances, not copies.
            Assert.Same(CardManager.Instance.GetCardFromId("abc2"), loaded.Cards[0]);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(game.Data, "SaveMetaData.json")));
            game.Dispose();
        }
    }
}
