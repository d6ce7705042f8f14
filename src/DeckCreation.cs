/*
 * Lets Json.NET build Deck objects with ScriptableObject.CreateInstance instead of a constructor.
 */
using Newtonsoft.Json.Converters;
using System;
using UnityEngine;

public class DeckCreation : CustomCreationConverter<Deck>
{
	public override Deck Create(Type objectType)
	{
		return ScriptableObject.CreateInstance<Deck>();
	}
}
