/*
 * Builds a standard 52-card deck and deals random cards from it without replacement; Reset
 * restores a full deck of new card objects before each deal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

public class MGPokerDeck
{
    /// <summary>
    /// Underlying values run from Two = 0 to Ace = 12, and the calculator compares these integers,
    /// so a straight needs ranks that differ by exactly 1.
    /// </summary>
    public enum Rank { Two, Three, Four, Five, Six, Seven, Eight, Nine, Ten, Jack, Queen, King, Ace }
    public enum Suit { Clubs = 1, Diamonds, Hearts, Spades }
    public bool dirty { get; private set; }
    public List<MGPokerCard> initialDeck { get; private set; }
    public List<MGPokerCard> currentDeck { get; private set; }

    public MGPokerDeck()
    {
        initialDeck = CreateDeck();
        currentDeck = new List<MGPokerCard>(initialDeck);
        dirty = true;
    }

    public List<MGPokerCard> CreateDeck()
    {
        List<MGPokerCard> tempDeck = new List<MGPokerCard>();
        int i = 1;
        foreach (Rank rank in Enum.GetValues(typeof(Rank)))
        {
            foreach (Suit suit in Enum.GetValues(typeof(Suit)))
            {
                tempDeck.Add(new MGPokerCard(rank, suit));
                i++;
            }
        }
        return tempDeck;
    }

    public MGPokerCard DrawCard()
    {
        MGPokerCard drawnCard = null;
        if (currentDeck != null && currentDeck.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so every index can be
            // picked; removing the card means each card is dealt at most once per Reset.
            var rndNr = Random.Range(0, currentDeck.Count);
            drawnCard = currentDeck[rndNr];
            currentDeck.RemoveAt(rndNr);
        }
        return drawnCard;
    }

    public void Reset()
    {
        initialDeck = CreateDeck();
        currentDeck = new List<MGPokerCard>(initialDeck);
    }
}
