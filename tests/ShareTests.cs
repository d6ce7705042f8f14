/*
 * Tests sharing and redeeming decks by code against a DatabaseServer started for each test
 * instance and stopped in Dispose. Stored and Put read and write records over HTTP at server.Url
 * plus code plus ".json", so a test can check what the game uploaded or plant a deck for it to
 * redeem. Online starts a Game pointed at that server and waits for the reachability check to
 * pass, since sharing reports no connection otherwise. Uploads and lookups complete on later
 * frames, so Printed, Redeem and the tests poll with Host.RunUntil rather than reading results
 * straight after a command.
 */
using System;
using System.Linq;
using System.Net.Http;
using BralaLor.Serverless;
using Example;
using FirebaseServer;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Status = InternetReachabilityVerifier.Status;

namespace Tests
{
    /// <summary>Deck sharing by code: the database stand-in runs in-process on a free loopback port.</summary>
    public sealed class ShareTests : IDisposable
    {
        /// <summary>
        /// One client is shared by every test; its calls block on Result.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();
        private readonly DatabaseServer server = new DatabaseServer();

        /// <summary>
        /// Each test gets its own server, started before any Game can reach it.
        /// </summary>
        public ShareTests() => server.Start();

        public void Dispose() => server.Stop();

        /// <summary>
        /// Stored("") reads the root, whose children are all stored decks; the tests count them to
        /// see whether an upload happened.
        /// </summary>
        private JToken Stored(string code) => JToken.Parse(http.GetStringAsync(server.Url + code + ".json").Result);

        /// <summary>
        /// EnsureSuccessStatusCode throws when the server refuses the write, failing the test at
        /// the setup step.
        /// </summary>
        private void Put(string code, string json) => http.PutAsync(server.Url + code + ".json", new StringContent(json)).Result.EnsureSuccessStatusCode();

        /// <summary>
        /// data is passed on to Game; the database URL is always this test's server.
        /// </summary>
        private Game Online(string data = null)
        {
            var game = new Game(data, server.Url);
            // Asserting the RunUntil result makes the test fail here if the reachability check
            // never passes.
            Assert.True(Host.RunUntil(() => InternetReachabilityVerifier.Instance.status == Status.NetVerified));
            return game;
        }

        /// <summary>Runs the command, then waits for the first line printed after it that starts with the prefix.</summary>
        private static string Printed(Game game, string command, string prefix)
        {
            // The line count is taken before the command, so a matching line printed earlier is
            // never returned.
            int from = game.Session.Lines.Count;
            game.Run(command);
            string line = null;
            // line is assigned inside the predicate, so the match that ended the wait is the one
            // returned.
            Assert.True(Host.RunUntil(() => (line = game.Session.Lines.Skip(from).FirstOrDefault(l => l.StartsWith(prefix))) != null));
            return line;
        }

        /// <summary>Types a code into the new-deck modal (opened from My decks) and waits until it has closed or shows the clash popup.</summary>
        private static string Redeem(Game game, string code)
        {
            // Fetched before typing so its active state can be polled afterwards.
            var modal = Game.One<NewDeckModal>();
            game.Run("type NewDeckModal.shareCodeField " + code);
            // Waits for either outcome: the modal closes after a redeem attempt, or conflictDeck
            // is set when the name clashes; half a second more then lets the screen settle.
            Assert.True(Host.RunUntil(() => !modal.gameObject.activeSelf || modal.Get("conflictDeck") != null));
            return game.Run("wait 0.5");
        }

        // ---- the jobs ----

        [Fact]
        public void ShareShowsTheUploadedCodeAndABuilderSaveKeepsItsShareId()
        {
            // Not a using declaration, because Restart replaces game.
            var game = Online();
            game.Run("call MenuScreen.OpenMyDecks");
            game.Run("call MyDecksScreen.ShowCustom");
            game.Run("call CustomDeckListItem.Share");
            Deck mix = CardManager.Instance.CustomDecks[0];
            // Share uploads the seeded deck and copies its six-character code to the clipboard;
            // both are waited for.
            Assert.True(Host.RunUntil(() => mix.ShareId?.Length == 6 && GUIUtility.systemCopyBuffer == mix.ShareId));
            string shown = game.Run("show");
            // Each character of the code is shown in its own slot, code0 to code5.
            for (int i = 0; i < 6; i++) Assert.Contains($"shareCodeContainer/code{i}: {mix.ShareId[i]}", shown);
            Assert.Equal(new[] { "abc1", "chill1", "start4" }, Stored(mix.ShareId)["cardIds"].Values<string>());

            // Shared again: the same code at once, nothing new on the server.
            game.Run("call MyDecksScreen.HideShareMessage");
            // A deck that already has a ShareId shows it in the Share call's own report, with no
            // wait, and the server still holds one record.
            Assert.Contains("code5: " + mix.ShareId[5], game.Run("call CustomDeckListItem.Share"));
            Assert.Single(Stored("").Children());

            game.Run("call MyDecksScreen.CreateNewDeck");
            // Building abc3 into a new deck and saving it with VerifyDeck false also uploads it,
            // so the server then holds two records.
            game.Run("call NewDeckModal.BuildDeck");
            game.Run("call DeckBuildingScreen.AddCardToDeck abc3");
            game.Run("call DeckBuildingScreen.VerifyDeck false");
            Deck saved = CardManager.Instance.CustomDecks[1];
            Assert.True(Host.RunUntil(() => Stored("").Children().Count() == 2));
            string code = saved.ShareId;
            Assert.Equal(new[] { "abc3" }, Stored(code)["cardIds"].Values<string>());
            game = game.Restart();
            // The new deck's ShareId is saved and comes back after a restart.
            Assert.Equal(code, CardManager.Instance.CustomDecks[1].ShareId);
            game.Dispose();
        }

        [Fact]
        public void ADeckSharedInOneRunIsPastedAndRedeemedInAnother()
        {
            string code;
            // Cleared so the length check below only passes once the new code has been copied.
            GUIUtility.systemCopyBuffer = "";
            using (var first = Online())
            {
                // Added after the seeded House Mix, so it is the second custom deck, shared
                // through CustomDeckListItem#2.
                CardManager.Instance.AddCustomDeck("Road Trip", CardManager.Instance.GetCardsFromCardIds(new() { "abc2", "chill3" }));
                first.Run("call MenuScreen.OpenMyDecks");
                first.Run("call CustomDeckListItem#2.Share");
                Assert.True(Host.RunUntil(() => GUIUtility.systemCopyBuffer.Length == 6));
                code = GUIUtility.systemCopyBuffer;
            }
            using var second = Online();
            second.Run("call MenuScreen.OpenMyDecks");
            // The code is put on the clipboard in lower case with a space inserted; the pasted
            // letters match the original code, so pasting drops the space and restores upper case.
            second.Run("clipboard " + code.ToLower().Insert(3, " "));
            Assert.Contains("pasteButton/label: Paste", second.Run("call MyDecksScreen.CreateNewDeck"));
            string pasted = second.Run("call NewDeckModal.PasteClipboard");
            for (int i = 0; i < 6; i++) Assert.Contains($"letter{i}: {code[i]}", pasted);
            // Pasting alone starts the redeem; the modal closes when it finishes.
            Assert.True(Host.RunUntil(() => !UIManager.Instance.NewDeckModal.gameObject.activeSelf));
            string done = second.Run("wait 0.5");
            Assert.Contains("messageLabel: Road Trip has been redeemed successfully.", done);
            Assert.Contains("customScrollRect/content/CustomDeckListItem(Clone)/nameLabel: Road Trip", done);
            // The redeemed deck is listed on the custom tab, and the standard list is not shown.
            Assert.DoesNotContain("standardScrollRect", done);
            Assert.Equal(new[] { "abc2", "chill3" }, CardManager.Instance.CustomDecks[1].CardIds);
            // Redeeming adds one to the record's download count on the server.
            Assert.Equal(1, (int)Stored(code)["downloads"]);

            second.Run("call MyDecksScreen.CreateNewDeck");
            // After a redeem the modal's Build Deck still opens the deck builder.
            Assert.Contains("[screen DeckBuildingScreen]", second.Run("call NewDeckModal.BuildDeck"));
        }

        [Fact]
        public void SharingTestsUploadsAndGetsADeckThroughTheDatabase()
        {
            using var game = Online();
            // Substring(4) drops the "log " prefix, leaving the JSON of the uploaded deck.
            var uploaded = JObject.Parse(Printed(game, "call SharingTests.UploadDeck", "log ").Substring(4));
            string code = (string)uploaded["shareId"];
            JToken stored = Stored(code);
            Assert.Equal(("Test Deck", code, 0), ((string)stored["name"], (string)stored["shareId"], (int)stored["downloads"]));
            // createdAt must fall within the last hour, so a fresh timestamp was written.
            Assert.True((DateTime)stored["createdAt"] > DateTime.Now.AddHours(-1));

            // Sets the component's getShareId field, which GetDeck then looks up.
            Game.One<SharingTests>().Set("getShareId", code);
            var got = JObject.Parse(Printed(game, "call SharingTests.GetDeck", "log ").Substring(4));
            // The deck resolves with the count read before its own download is added.
            Assert.Equal((code, 0), ((string)got["shareId"], (int)got["downloads"]));
            Assert.Equal(new[] { "abc1", "chill2" }, got["cardIds"].Values<string>());
            // The server's count does reach one afterwards, on a later frame.
            Assert.True(Host.RunUntil(() => (int)Stored(code)["downloads"] == 1));

            // No record exists under this code, so GetDeck ends in DeckNotFoundException.
            Game.One<SharingTests>().Set("getShareId", "ZZZZZZ");
            Assert.Equal("exception DeckNotFoundException: Deck not found with id: ZZZZZZ", Printed(game, "call SharingTests.GetDeck", "exception"));
        }

        // ---- the rules ----

        [Fact]
        public void TheStubSetServesItsDecksAfterADelayAndGivesSixDigitIds()
        {
            // With no database URL, the FunctionSet answers from decks it holds itself.
            using var game = new Game();
            IFunctionSet set = SharingManager.Instance.FunctionSet;
            Deck deck = null;
            Exception error = null;
            // Both requests are pending at first; deck is still null right after the calls and is
            // filled only after frames run.
            set.GetDeck("1234CD").Then(d => deck = d);
            set.GetDeck("1234GH").Catch(e => error = e);
            Assert.Null(deck);
            Assert.True(Host.RunUntil(() => deck != null && error != null));
            Assert.Equal(("Awesome Deck", "1234CD", "abc1 abc2 abc3"), (deck.Name, deck.ShareId, string.Join(" ", deck.CardIds)));
            Assert.IsType<DeckNotFoundException>(error);
            // Its uploads get six digits with no leading zero.
            Assert.Matches("^log .*\"shareId\":\"[1-9][0-9]{5}\"", Printed(game, "call SharingTests.UploadDeck", "log "));
        }

        [Fact]
        public void UploadRetriesATakenCodeAndUsesSixLettersOrDigits()
        {
            using var game = Online();
            // Builds a one-card deck, uploads it, waits for the promise and returns the code the
            // server kept.
            string Upload(string name)
            {
                Deck deck = ScriptableObject.CreateInstance<Deck>(), up = null;
                deck.Name = name;
                deck.CardIds = new() { "abc1" };
                SharingManager.Instance.FunctionSet.UploadDeck(deck).Then(d => up = d);
                Assert.True(Host.RunUntil(() => up != null));
                return up.ShareId;
            }
            // Seeding twice with the same value makes the second upload first try the same code as
            // the first, so it must retry and get a different one while both records stay stored.
            UnityEngine.Random.InitState(6);
            string first = Upload("First");
            UnityEngine.Random.InitState(6);
            string second = Upload("Second");
            Assert.NotEqual(first, second);
            Assert.Equal(("First", "Second"), ((string)Stored(first)["name"], (string)Stored(second)["name"]));
            // Twenty more uploads plus the first two all give six upper-case letters or digits.
            Assert.All(Enumerable.Range(0, 20).Select(i => Upload("Deck" + i)).Append(first).Append(second), c => Assert.Matches("^[0-9A-Z]{6}$", c));
        }

        [Theory]
        [InlineData("\"prem1\",\"prem2\",\"abc1\",\"prem1\",\"chill2\"", "Mixed redeemed successfully.\\n\\nYou don't own some of the cards in this deck, so they have been removed.", "abc1 chill2")]
        [InlineData("\"prem1\",\"prem2\"", "Mixed was not redeemed. You do not own any of the cards in this deck.", null)]
        public void CardsThePlayerDoesNotOwnAreRemovedBeforeRedeeming(string cardIds, string message, string kept)
        {
            using var game = Online();
            // Planted under PREM01 while the player types prem01, so the typed code matches
            // regardless of letter case.
            Put("PREM01", "{\"name\":\"Mixed\",\"cardIds\":[" + cardIds + "]}");
            game.Run("call MenuScreen.OpenMyDecks");
            game.Run("call MyDecksScreen.CreateNewDeck");
            Assert.Contains("messageLabel: " + message, Redeem(game, "prem01"));
            // SingleOrDefault yields null when no Mixed deck was added, as the second row expects,
            // and throws if several were.
            Assert.Equal(kept, CardManager.Instance.CustomDecks.Where(d => d.Name == "Mixed").Select(d => string.Join(" ", d.CardIds)).SingleOrDefault());
        }

        [Fact]
        public void ANameClashIsCancelledReplacedOrRenamed()
        {
            using var game = Online();
            var decks = CardManager.Instance.CustomDecks;
            // Same name as the seeded House Mix, which brings up the clash popup instead of
            // redeeming.
            Put("CLASH1", "{\"name\":\"House Mix\",\"cardIds\":[\"abc2\",\"abc3\"]}");
            game.Run("call MenuScreen.OpenMyDecks");
            game.Run("call MyDecksScreen.CreateNewDeck");
            string popup = Redeem(game, "clash1");
            Assert.Contains("staticContent/shareCodeTitle: Checking Code...", popup);
            Assert.Contains("conflictMessage: Woah there!\\nLooks like you're adding a new deck named \"House Mix\"", popup);
            // Cancelling resets the modal's title, hides the clash message and leaves House Mix
            // unchanged.
            string cancelled = game.Run("call NewDeckModal.CancelShare");
            Assert.Contains("shareCodeTitle: Enter Share Code", cancelled);
            Assert.DoesNotContain("conflictMessage", cancelled);
            Assert.Equal("abc1 chill1 start4", string.Join(" ", Assert.Single(decks).CardIds));

            Redeem(game, "clash1");
            // Replace overwrites House Mix's cards in place, keeps a single custom deck and leaves
            // it with an empty ShareId.
            game.Run("call NewDeckModal.ReplaceDeck");
            Assert.Contains("messageLabel: House Mix has been updated successfully.", game.Run("wait 1"));
            Assert.Equal(("House Mix", "abc2 abc3", ""), (decks[0].Name, string.Join(" ", Assert.Single(decks).CardIds), decks[0].ShareId));

            game.Run("call MyDecksScreen.CreateNewDeck");
            Redeem(game, "clash1");
            // Rename adds the redeemed cards as a second deck named Custom Deck #2.
            game.Run("call NewDeckModal.RenameDeck");
            Assert.Contains("messageLabel: Custom Deck #2 has been updated successfully.", game.Run("wait 1"));
            Assert.Equal(("Custom Deck #2", "abc2 abc3"), (decks[1].Name, string.Join(" ", decks[1].CardIds)));
        }

        [Fact]
        public void WithTheServerDownShareAndRedeemSayThereIsNoConnection()
        {
            // Stopped before the game starts, so the reachability check ends in
            // NetVerificationFailed.
            server.Stop();
            using var game = new Game(database: server.Url);
            Assert.True(Host.RunUntil(() => InternetReachabilityVerifier.Instance.status == Status.NetVerificationFailed));
            game.Run("call MenuScreen.OpenMyDecks");
            Assert.Contains("shareCode/shareCodeStatus: No internet connection.", game.Run("call CustomDeckListItem.Share"));
            game.Run("call MyDecksScreen.CreateNewDeck");
            // Typing a code reports no connection in the modal title and adds no deck.
            Assert.Contains("shareCodeTitle: No internet connection.", game.Run("type NewDeckModal.shareCodeField 1234ab"));
            Assert.Single(CardManager.Instance.CustomDecks);
        }

        [Fact]
        public void AFailedRequestRejectsTheUploadAndTheLookup()
        {
            using var game = Online();
            // Reachable, but the database requests go to a closed port.
            ((FirebaseFunctionSet)SharingManager.Instance.FunctionSet).Set("databaseUrl", "http://127.0.0.1:1/");
            game.Run("call MenuScreen.OpenMyDecks");
            var decks = Game.One<MyDecksScreen>();
            var status = decks.Get<TextMeshProUGUI>("shareCodeStatus");
            decks.ShareCustomDeck(CardManager.Instance.CustomDecks[0]);
            // The status shows Uploading... as soon as ShareCustomDeck is called, before any
            // request completes.
            Assert.Equal("Uploading...", status.text);
            Assert.True(Host.RunUntil(() => status.text == "Error. Try again."));

            game.Run("call MyDecksScreen.CreateNewDeck");
            var title = Game.One<NewDeckModal>().Get<TextMeshProUGUI>("shareCodeTitle");
            game.Run("type NewDeckModal.shareCodeField abcdef");
            // A failed lookup shows the same title as a missing deck, but the log holds an HTTP or
            // aggregate exception and never DeckNotFound.
            Assert.True(Host.RunUntil(() => title.text == "Unable to find deck."));
            Assert.Contains(game.Session.Lines, l => l.StartsWith("exception HttpRequestException") || l.StartsWith("exception AggregateException"));
            Assert.DoesNotContain(game.Session.Lines, l => l.Contains("DeckNotFound"));
            Assert.Single(CardManager.Instance.CustomDecks);
        }
    }
}
