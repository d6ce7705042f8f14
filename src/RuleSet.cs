/*
 * Bundles the chosen players, deck, rule count and king count for starting a game.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RuleSet
{
    public bool IsUsingPlayers;
    public List<string> PlayerList;

    public Deck Deck;

    public int RuleCount;
    public int KingCount;
}
