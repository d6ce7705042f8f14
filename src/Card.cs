/*
 * Holds one card's data as an editor asset: its id, name, images, rule text and colour. It also
 * carries a runtime lock flag and its owning deck, orders cards by CardId, and picks a history
 * icon.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "Card", menuName = "Database/Card", order = 1)]
public class Card : ScriptableObject, IComparer<Card>
{

	#region Variables

	[Space(10.0f)]
	public string CardId;

	public string Name;

	public Sprite Image;

	public Sprite SmallImage;

	[TextArea(2, 4)]
	public string Rule;

	public Color CardColour;

	// Creates our card attributes like deck, locked, etc...
	public bool IsLocked { get; set; }

	public Deck Deck { get; set; }

	#endregion

	#region Interface IComparer<T> methods

	public int Compare(Card x, Card y)
	{
		// Orders by CardId with the culture-aware string.CompareTo, not ordinal comparison.
		return x.CardId.CompareTo(y.CardId);
	}

	#endregion

	#region Public methods

	public Sprite GetHistoryIcon()
	{
		// Falls back to the full Image when no small image is assigned.
		if (SmallImage != null)
		{
			return SmallImage;
		}

		return Image;
	}

	#endregion
}
