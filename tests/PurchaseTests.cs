/*
 * Drives a purchase of the premium deck through the game's screens and, separately, drives
 * IAPManager directly in a scene of its own. The screen tests run commands on a Game session and
 * read back the printed screen text, then check the lock state of the premium deck's cards.
 * StandInStore.MarkPaid decides whether the store answers a purchase with success. The IAPManager
 * tests rely on the constructor subscribing to IAPManager's static events and on Dispose removing
 * those handlers, so each test's events list holds only its own callbacks, in firing order.
 * StoreScene must run first in those tests, because it resets Host, the store and IAPManager's
 * static controller fields before building a fresh scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using MivoNor.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Buying the locked deck through the billing stand-in (codeless IAP), and MivoNor's scripted IAPManager.</summary>
    public class PurchaseTests : IDisposable
    {
        /// <summary>
        /// Command that taps the message button on CreateGameScreen, which starts a purchase once
        /// ChooseLockedDeck has shown the "purchase it" message.
        /// </summary>
        const string Tap = "call CreateGameScreen.messageController.onTapButton";
        /// <summary>
        /// Looked up again on every read; Single throws when zero or several decks have the iapID
        /// "premium_deck", so a changed catalog fails loudly instead of checking the wrong deck.
        /// </summary>
        static Deck Premium => CardManager.Instance.DatabaseDecks.Single(d => d.iapID == "premium_deck");
        /// <summary>
        /// Lines printed for the premium store item on My decks: Play when the deck is owned, Buy
        /// with its price and Locked when it is not.
        /// </summary>
        const string Play = "Premium/playButton/label: Play", Buy = "Premium/purchaseButton/costLabel: Buy $1.99", Lock = "Premium/deckLock: Locked";

        /// <summary>
        /// Opens the create-game screen, expands the deck list and selects DeckListItem#3,
        /// returning that last report so callers can check the ownership message it shows.
        /// </summary>
        static string ChooseLockedDeck(Game game)
        {
            game.Run("call MenuScreen.OpenCreateGame");
            game.Run("call CreateGameScreen.ExpandDeck");
            return game.Run("call DeckListItem#3.SetCurrentItem");
        }

        [Fact]
        public void TheStoreAnswersUnpaidSoTheLockedDeckStaysLocked()
        {
            using var game = new Game();
            Assert.Contains("Hold up! You don't own the Premium deck. Click here to purchase it.", ChooseLockedDeck(game));
            var create = Game.One<CreateGameScreen>();
            // One frame after the tap the screen shows Purchasing... and the canvas group blocks
            // input until the store answers.
            Assert.True(create.Messenger.Get<Button>("onTapButton").Tap());
            game.Session.Frames(1);
            Assert.Contains("messageLabel: Purchasing...", Session.ScreenText());
            Assert.False(create.Get<CanvasGroup>("canvasGroup").interactable);
            // With nothing marked paid, the store's answer arrives within one waited second; the
            // failure message shows and input is enabled again.
            Assert.Contains("messageLabel: Purchase failed.", game.Run("wait 1"));
            Assert.True(create.Get<CanvasGroup>("canvasGroup").interactable);

            game.Run("call CreateGameScreen.ReturnToMainMenu");
            game.Run("call MenuScreen.OpenMyDecks");
            Assert.Contains(Buy, game.Run("wait 1"));
            // The same purchase started from the My decks store item also fails, leaving its
            // button usable and every premium card locked.
            string report = game.Run("call DeckStoreItem#3.purchaseButton");
            Assert.Contains("messageLabel: Purchase failed.", report);
            Assert.Contains(Lock, report);
            Assert.True(Game.One<DeckStoreItem>(3).Get<Button>("purchaseButton").interactable);
            Assert.All(Premium.Cards, c => Assert.True(c.IsLocked));

            // On LinuxPlayer no restore branch runs: a warning, and the result never comes.
            Assert.Contains("warning LinuxPlayer is not a supported platform for the Codeless IAP restore button", game.Run("call MyDecksScreen.RestorePurchases"));
            Assert.Contains("messageLabel: Restoring purchases...", game.Run("wait 4"));
        }

        [Fact]
        public void APaidPurchaseUnlocksSelectsAndOutlivesARestart()
        {
            // Not a using declaration, because Restart replaces game; the last instance is
            // disposed at the end.
            var game = new Game();
            // Marked paid before the tap, so the store answers with success.
            StandInStore.MarkPaid("premium_deck");
            ChooseLockedDeck(game);
            string report = game.Run(Tap);
            Assert.Contains("sound DeckSuccess", report);
            Assert.Contains("messageLabel: Purchase success!", report);
            Assert.Contains("deckLabel: Premium", report);
            // A successful purchase unlocks the preview cards as well as the playable ones.
            Assert.All(Premium.Cards.Concat(Premium.PreviewCards), c => Assert.False(c.IsLocked));

            // The deck is still unlocked in the restarted game, so the unlock must have been
            // saved.
            game = game.Restart();
            Assert.All(Premium.Cards, c => Assert.False(c.IsLocked));
            report = game.Run("call MenuScreen.OpenMyDecks");
            Assert.Contains(Play, report);
            Assert.DoesNotContain(Buy, report);
            Assert.DoesNotContain(Lock, report);
            game.Dispose();
        }

        /// <summary>A new install on the same store account: the store answers DuplicateTransaction, handled as a
        /// completed purchase; only a receipt issued for this app unlocks the deck.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void OnANewInstallOnlyThisAppsReceiptUnlocks(bool valid)
        {
            // The real identifier is kept so it can be put back before the second game starts.
            string app = Application.identifier, report;
            using (var first = new Game())
            {
                StandInStore.MarkPaid("premium_deck");
                first.Run("call MenuScreen.OpenMyDecks");
                // In the invalid row the purchase is made while the app identifier differs, so its
                // receipt does not belong to this app.
                if (!valid) Application.identifier = "com.other.app";
                report = first.Run("call DeckStoreItem#3.purchaseButton");
                Application.identifier = app;
            }
            // The first run reports success in both rows; only the second run's receipt check
            // tells them apart.
            Assert.Contains("messageLabel: Purchase success!", report);
            Assert.Contains(Play, report);
            // keepStore carries the store's record into a fresh game, in which the deck starts
            // locked again, so the tap below buys it a second time.
            using var game = new Game(keepStore: true);
            ChooseLockedDeck(game);
            report = game.Run(Tap);
            // Each row asserts one outcome and also the absence of the other: success and unlock
            // when valid, only the invalid-receipt log when not.
            Assert.Equal(valid, report.Contains("Purchase success!"));
            Assert.Equal(!valid, report.Contains("log Invalid receipt, not unlocking content"));
            Assert.Equal(valid, !Premium.Cards.Any(c => c.IsLocked));

            game.Run("call CreateGameScreen.ReturnToMainMenu");
            report = game.Run("call MenuScreen.OpenMyDecks");
            Assert.Equal(valid, report.Contains(Play));
            // When the receipt is rejected, My decks still offers Buy and shows the lock.
            Assert.Equal(!valid, report.Contains(Buy) && report.Contains(Lock));
            Assert.Equal(valid, !Premium.Cards.Any(c => c.IsLocked));
        }

        // ---- MivoNor.IAP.IAPManager in a scene of its own ----

        readonly List<string> events = new List<string>();
        /// <summary>
        /// Each handler appends one line; the order of lines is what the IAPManager tests compare.
        /// </summary>
        void Initialised() => events.Add("initialised");
        void InitFailed() => events.Add("init failed");
        void Attempted(string id) => events.Add("attempted " + id);
        void Bought(Product p) => events.Add("bought " + p.definition.id);
        /// <summary>
        /// The product can be null, for example when the store is not initialised or the id is
        /// unknown; it is then printed as "null".
        /// </summary>
        void Failed(Product p, PurchaseFailureReason r) => events.Add($"failed {p?.definition.id ?? "null"} {r}");

        /// <summary>
        /// A new instance is made for each test, so the static event handlers are added here and
        /// removed again in Dispose.
        /// </summary>
        public PurchaseTests()
        {
            IAPManager.OnIAPInitialiseSucceeded += Initialised; IAPManager.OnIAPInitialiseFailed += InitFailed;
            IAPManager.OnPurchaseAttempted += Attempted; IAPManager.OnIAPPurchaseSucceeded += Bought; IAPManager.OnIAPPurchaseFailed += Failed;
        }

        public void Dispose()
        {
            IAPManager.OnIAPInitialiseSucceeded -= Initialised; IAPManager.OnIAPInitialiseFailed -= InitFailed;
            IAPManager.OnPurchaseAttempted -= Attempted; IAPManager.OnIAPPurchaseSucceeded -= Bought; IAPManager.OnIAPPurchaseFailed -= Failed;
        }

        /// <summary>A scene holding an IAPManager linked to an IAPDatabase of these product ids.</summary>
        static IAPManager StoreScene(params string[] ids)
        {
            // Clears the host and the store first, so a product marked paid by an earlier test
            // does not carry over.
            Host.Reset();
            StandInStore.Reset();
            // IAPManager keeps the store controller in static fields, which a new scene would still see: clear them.
            foreach (string f in new[] { "m_StoreController", "m_StoreExtensionProvider" })
                typeof(IAPManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Read after LoadScene returns, so the lambda must have run by then for a manager to
            // be returned.
            IAPManager manager = null;
            Host.LoadScene(() =>
            {
                var db = new GameObject("IAP", typeof(IAPDatabase)).GetComponent<IAPDatabase>();
                // Every id becomes a NonConsumable product in the database.
                db.data = ids.Select(id => new ProductData { id = id, productType = ProductType.NonConsumable }).ToList();
                manager = db.gameObject.AddComponent<IAPManager>().Set("storeData", db);
            });
            return manager;
        }

        [Fact]
        public void IAPManagerSellsTheDatabaseProductsAndOnlyATestsPaymentBuysOne()
        {
            // Three frames give the store time to answer initialisation.
            IAPManager iap = StoreScene("premium_deck");
            Host.Step(3);
            Assert.Equal(new[] { "initialised" }, events);
            Assert.Equal("$1.99", iap.GetProductLocalizedPrice("premium_deck"));
            Assert.Equal("USD $1.99", iap.GetProductLocalizedPriceWithCode("premium_deck"));
            // gold_deck is not in this scene's database, so the price comes back as "???".
            Assert.Equal("???", iap.GetProductLocalizedPriceWithCode("gold_deck"));

            // IsWaitingForStore stays true from BuyProductID until the store's answer arrives.
            iap.BuyProductID("premium_deck");
            Assert.True(iap.IsWaitingForStore);
            Host.Step(3);
            // Skip(1) drops the "initialised" entry; nothing is paid yet, so the store declines
            // payment.
            Assert.Equal(new[] { "attempted premium_deck", "failed premium_deck PaymentDeclined" }, events.Skip(1));
            Assert.False(iap.IsWaitingForStore);
            Assert.False(iap.HasPurchasedProduct("premium_deck"));

            bool? restored = null;
            // The callback runs before RestorePurchases returns, answering false.
            iap.RestorePurchases(r => restored = r);
            Assert.False(restored);

            StandInStore.MarkPaid("premium_deck");
            iap.BuyProductID("premium_deck");
            Host.Step(3);
            Assert.Equal("bought premium_deck", events.Last());
            Assert.True(iap.HasPurchasedProduct("premium_deck"));
        }

        [Fact]
        public void IAPManagerFailsWithTheReasonTheCodeGives()
        {
            // Not initialised yet (the store answers on a later frame): PurchasingUnavailable.
            IAPManager iap = StoreScene("premium_deck", "gold_deck");
            // One frame is too early for initialisation, so the purchase fails with
            // PurchasingUnavailable and no product.
            Host.Step(1);
            iap.BuyProductID("premium_deck");
            bool? restored = null;
            iap.RestorePurchases(r => restored = r);
            Assert.False(restored);
            Host.Step(3);
            // Unknown, or in the database but not sold by the store: ProductUnavailable.
            iap.BuyProductID("silver_deck");
            iap.BuyProductID("gold_deck");
            // silver_deck is unknown and fails with a null product; gold_deck is in the database
            // but not sold, so its failure carries the product.
            Assert.Equal(new[] { "attempted premium_deck", "failed null PurchasingUnavailable", "initialised",
                "attempted silver_deck", "failed null ProductUnavailable", "attempted gold_deck", "failed gold_deck ProductUnavailable" }, events);

            // No catalog product at all: initialisation fails.
            events.Clear();
            // The database holds only gold_deck, which the store does not sell.
            StoreScene("gold_deck");
            Host.Step(3);
            Assert.Equal(new[] { "init failed" }, events);
        }
    }
}
