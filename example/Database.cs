/*
 * Reads the Database text asset from Resources once and turns its JSON into Card and Deck
 * ScriptableObjects. The king and reverse cards come first, then the store decks with purchase
 * data and store text, then the launch custom decks. Every card made goes into one id-keyed map. A
 * deck can therefore list a card either inline as an object or by the id of a card made earlier in
 * the file.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The card and deck database (Unity's Card and Deck assets), read from the plain
    /// Resources/Database.json. Card art is missing: sprites are blank placeholders named after the card.
    /// </summary>
    public sealed class Database
    {
        public Card King, Reverse;
        public readonly List<Deck> Decks = new List<Deck>();
        public readonly List<Deck> LaunchCustomDecks = new List<Deck>();
        /// <summary>The store's title and description of each database deck.</summary>
        public readonly Dictionary<Deck, (string title, string description)> Store = new Dictionary<Deck, (string, string)>();
        /// <summary>
        /// Filled only by MakeCard. A repeated id replaces the entry, but the earlier card stays in
        /// any deck that already holds it.
        /// </summary>
        private readonly Dictionary<string, Card> cards = new Dictionary<string, Card>();

        public static Database Load()
        {
            var db = new Database();
            JObject json = JObject.Parse(((TextAsset)Resources.Load("Database")).text);
            db.King = db.MakeCard(json["king"]);
            db.Reverse = db.MakeCard(json["reverse"]);
            foreach (JToken d in json["decks"])
            {
                Deck deck = db.MakeDeck(d);
                deck.CanPurchase = (bool)d["canPurchase"];
                deck.iapID = (string)d["iapID"];
                deck.CoverImage = Sprite.Placeholder(deck.Name + " cover");
                deck.deckSymbol = Sprite.Placeholder(deck.Name + " symbol");
                // Runs after MakeDeck, so preview ids may name cards defined inline in this same
                // deck. An unknown id throws KeyNotFoundException.
                deck.PreviewCards = d["preview"].Select(id => db.cards[(string)id]).ToList();
                db.Decks.Add(deck);
                db.Store[deck] = ((string)d["title"], (string)d["description"]);
            }
            // Launch decks get only a name and cards: no purchase data, art or Store entry, and an
            // empty preview list.
            foreach (JToken d in json["launchCustomDecks"]) db.LaunchCustomDecks.Add(db.MakeDeck(d));
            return db;
        }

        private Deck MakeDeck(JToken d)
        {
            var deck = ScriptableObject.CreateInstance<Deck>();
            deck.name = deck.Name = (string)d["name"];
            // A string entry must be the id of a card already made, or the lookup throws
            // KeyNotFoundException.
            deck.Cards = d["cards"].Select(c => c.Type == JTokenType.String ? cards[(string)c] : MakeCard(c)).ToList();
            deck.PreviewCards = new List<Card>();
            return deck;
        }

        private Card MakeCard(JToken c)
        {
            var card = ScriptableObject.CreateInstance<Card>();
            card.CardId = (string)c["id"];
            card.name = card.Name = (string)c["name"];
            card.Rule = (string)c["rule"];
            card.Image = Sprite.Placeholder(card.Name);
            card.SmallImage = Sprite.Placeholder(card.Name + " icon");
            string hex = (string)c["colour"];
            // Expects "#RRGGBB". With "#FF8000", offsets 1, 3 and 5 read FF, 80 and 00, giving 1,
            // about 0.502 and 0. Alpha stays 1, and characters past the seventh are ignored.
            card.CardColour = new Color(Hex(hex, 1), Hex(hex, 3), Hex(hex, 5));
            cards[card.CardId] = card;
            return card;
        }

        private static float Hex(string s, int at) => System.Convert.ToInt32(s.Substring(at, 2), 16) / 255f;
    }
}
