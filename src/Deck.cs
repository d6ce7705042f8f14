/*
 * Describes a deck asset: its name, its purchase settings, a cover and symbol, and its cards and
 * preview cards. Opt-in JSON saves only name, shareId, cardIds, createdAt and downloads. Cards are
 * written as ids and resolved back through CardManager when read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using NaughtyAttributes;
using Newtonsoft.Json;
using System;
using Newtonsoft.Json.Converters;

[CreateAssetMenu(fileName = "Deck", menuName = "Database/Deck", order = 1)]
[JsonObject(MemberSerialization.OptIn)]
public class Deck : ScriptableObject
{
	#region Variables

	[Space(10.0f)]
	[JsonProperty("name")]
	public string Name;

	public bool CanPurchase;

	[ShowIf("ShowIfIAP")]
	public string iapID;

	public Sprite CoverImage;
	public Sprite deckSymbol;

	public List<Card> Cards;
	public List<Card> PreviewCards;
	#endregion

	#region Accessor methods

	[JsonProperty("shareId")]
	public string ShareId { get; set; }

	public bool IsUnlocked
	{
		get
		{
			// True for an empty Cards list; preview cards are not checked.
			return Cards.All(x => !x.IsLocked);
		}
	}

	[JsonProperty("cardIds")]
	public List<string> CardIds {
		get
		{
			if (Cards != null)
			{
				return Cards.Select(c => c.CardId).ToList();
			}
			else
			{
				return null;
			}
		}
		set
		{
			// If no CardManager exists yet, the incoming ids are dropped and Cards is left
			// unchanged.
			if (CardManager.Instance != null)
			{
				Cards = CardManager.Instance.GetCardsFromCardIds(value);
			}
		}
	}

	[JsonProperty("createdAt")]
	public DateTime CreatedAt { get; set; }

	[JsonProperty("downloads")]
	public int Downloads { get; set; }

	#endregion

	/// <summary>
	/// Condition for the ShowIf on iapID, so the id field only appears for purchasable decks.
	/// </summary>
	private bool ShowIfIAP()
	{
		return CanPurchase;
	}
}
