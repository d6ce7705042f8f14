/*
 * Keeps the card database as inspector-assigned decks, along with saved player state: unlocked
 * card ids and custom decks. Each Card's IsLocked flag is not saved; it is rebuilt from
 * unlockedCards on every load. On the first load, unlocked ids are seeded from the decks that
 * cannot be purchased, and the launch decks become the starting custom decks. All card lookups go
 * through GetAllCards, which reads the database decks only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using MivoNor.Utils;

public class CardManager : SaveableSingleton<CardManager>
{
	#region Variables

	[Header("Special Case Cards")]
	[SerializeField]
	private Card kingCard;

	[SerializeField]
	private Card reverseCard;

	[Header("Decks")]
	[SerializeField]
	private List<Deck> databaseDecks = new List<Deck>();

	[SerializeField]
	private List<Deck> launchCustomDecks = new List<Deck>();

	[SaveProperty]
	private List<string> unlockedCards;

	[SaveProperty]
	private List<Deck> customDecks = new List<Deck>();

	// Required for deck creation
	private JsonConverterCollection converterCollection = new JsonConverterCollection { new DeckCreation() };

	#endregion

	#region Accessors

	public List<Deck> DatabaseDecks => databaseDecks;
	public List<Deck> CustomDecks => customDecks;

	/// <summary>
	/// Builds a new list on each call, with database decks first.
	/// </summary>
	public List<Deck> AllDecks => databaseDecks.Concat(customDecks).ToList();

	public Card KingCard => kingCard;

	public Card ReverseCard => reverseCard;

	public override JsonConverterCollection ConverterCollection => converterCollection;

	#endregion

	#region Card methods

	public Card GetCardFromId(string cardId)
	{
		// Returns null when no card has that id.
		return GetAllCards().Where(c => c.CardId == cardId).FirstOrDefault();
	}

	public List<Card> GetCardsFromCardIds(List<string> cardIds)
	{
		List<Card> allCards = GetAllCards();
		List<Card> foundCards = new List<Card>();
		// Ids with no match are skipped, so the result can be shorter than cardIds; the order and
		// duplicates of cardIds are kept.
		for (int i = 0; i < cardIds.Count; i++)
		{
			Card foundCard = allCards.Find(c => c.CardId == cardIds[i]);
			if (foundCard != null)
			{
				foundCards.Add(foundCard);
			}
		}

		return foundCards;
	}

	public List<Card> GetAllCards()
	{
		// Gets all cards from our decks
		return databaseDecks.Select(d => d.Cards)
							.SelectMany(x => x)
							.GroupBy(a => a.Name)
							.Select(g => g.First())
							.ToList();
	}

	public List<Card> GetAllUnlockedCards()
	{
		return GetAllCards().Where(c => !c.IsLocked).ToList();
	}

	public Card GetRandomCard()
	{
		List<Card> cardDatabase = GetAllUnlockedCards();
		// The int overload excludes the maximum, so each unlocked card is equally likely.
		return cardDatabase[UnityEngine.Random.Range(0, cardDatabase.Count)];
	}

	#endregion

	#region Deck methods

	public Deck AddCustomDeck(string name, List<Card> cards, Deck deckToOverwrite = null)
	{
		// A null or unknown deckToOverwrite falls through and creates a new deck. Overwriting
		// edits the deck in place and clears its ShareId.
		if (customDecks.Contains(deckToOverwrite))
		{
			int deckId = customDecks.IndexOf(deckToOverwrite);
			customDecks[deckId].Name = name;
			customDecks[deckId].Cards = cards;
			customDecks[deckId].ShareId = string.Empty;

			return customDecks[deckId];
		}
		else
		{
			Deck createdDeck = ScriptableObject.CreateInstance<Deck>();
			createdDeck.Name = name;
			createdDeck.Cards = cards;

			customDecks.Add(createdDeck);

			return createdDeck;
		}
	}

	public Deck AddCustomDeck(Deck newDeck)
	{
		customDecks.Add(newDeck);

		return newDeck;
	}

	/// <summary>
	/// Removes every locked card, including repeated entries, because the loop walks the original
	/// list. It replaces deck.Cards with the filtered copy and returns whether anything was
	/// removed.
	/// </summary>
	public bool ValidateDeck(Deck deck)
	{
		List<Card> cardsInDeck = new List<Card>(deck.Cards);
		bool hasLocked = false;

		for (int i = 0; i < deck.Cards.Count; i++)
		{
			if (deck.Cards[i].IsLocked)
			{
				cardsInDeck.Remove(deck.Cards[i]);
				hasLocked = true;
			}
		}

		deck.Cards = cardsInDeck;

		return hasLocked;
	}

	public void UnlockDeck(Deck deck)
	{
		if (databaseDecks.Contains(deck))
		{
			// Unlocks preview cards as well, and records each id once. Expects unlockedCards to
			// exist, as it does after either load path.
			deck.Cards.Concat(deck.PreviewCards).ToList().ForEach(c =>
			{
				c.IsLocked = false;

				if (!unlockedCards.Contains(c.CardId))
				{
					unlockedCards.Add(c.CardId);
				}
			});
		}
		else
		{
			DebugUtils.LogError("Tried to unlocked deck that couldnt be found");
		}
	}

	#endregion

	#region Save Methods

	public override void OnFirstLoad()
	{
		base.OnFirstLoad();

		// unlockedCards is filled before ProcessLockedCards runs, so cards from non-purchasable
		// decks end up unlocked and all others locked.
		unlockedCards = new List<string>();

		// Set up card deck references
		for (int i = 0; i < databaseDecks.Count; i++)
		{
			for (int j = 0; j < databaseDecks[i].Cards.Count; j++)
			{
				databaseDecks[i].Cards[j].Deck = databaseDecks[i];
			}
		}

		// Unlock cards of decks that can't be purchased
		List<Card> cardsToUnlock = databaseDecks
				.Where(d => !d.CanPurchase)
				.Select(d => d.Cards.Concat(d.PreviewCards))
				.SelectMany(x => x).ToList();

		for (int i = 0; i < cardsToUnlock.Count; i++)
		{
			cardsToUnlock[i].IsLocked = false;

			if (!unlockedCards.Contains(cardsToUnlock[i].CardId))
			{
				unlockedCards.Add(cardsToUnlock[i].CardId);
			}
		}

		ProcessLockedCards();
		ProcessDeckIcons();

		// Set up default custom decks
		customDecks = new List<Deck>();
		for (int i = 0; i < launchCustomDecks.Count; i++)
		{
			// CardIds is read from Cards, so the ids are copied before Cards is replaced and then
			// resolved back into database cards.
			List<string> cardIds = new List<string>(launchCustomDecks[i].CardIds);
			launchCustomDecks[i].Cards = new List<Card>();
			launchCustomDecks[i].Cards = GetCardsFromCardIds(cardIds);

			customDecks.Add(launchCustomDecks[i]);
		}
	}

	public override void OnLoadComplete()
	{
		base.OnLoadComplete();

		ProcessLockedCards();

		ProcessDeckIcons();
	}

	/// <summary>
	/// A card listed in several database decks ends up linked to the last of them.
	/// </summary>
	private void ProcessDeckIcons()
	{
		for (int i = 0; i < databaseDecks.Count; i++)
		{
			for (int j = 0; j < databaseDecks[i].Cards.Count; j++)
			{
				databaseDecks[i].Cards[j].Deck = databaseDecks[i];
			}
		}
	}

	private void ProcessLockedCards()
	{
		List<Card> allCards = GetAllCards();
		if (unlockedCards == null)
		{
			unlockedCards = new List<string>();
		}

		for (int i = 0; i < allCards.Count; i++)
		{
			// Saved ids with no matching card are ignored, and any card whose id is missing from
			// the list is locked.
			allCards[i].IsLocked = !unlockedCards.Contains(allCards[i].CardId);
		}
	}

	#endregion
}
