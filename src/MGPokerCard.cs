/// <summary>
/// Plain card holding one rank and one suit from MGPokerDeck's enums.
/// </summary>
public class MGPokerCard
{
    public MGPokerDeck.Rank rank;
    public MGPokerDeck.Suit suit;

    public MGPokerCard(MGPokerDeck.Rank rank, MGPokerDeck.Suit suit)
    {
        this.rank = rank;
        this.suit = suit;
    }
}
