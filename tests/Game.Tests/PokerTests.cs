/*
 * Checks the poker hand calculator: five cards built from rank and suit pairs are classified, and
 * two hands of one category are compared card by card.
 */
using System.Collections.Generic;
using Xunit;
using R = MGPokerDeck.Rank;
using S = MGPokerDeck.Suit;

public class PokerTests
{
	/// <summary>
	/// Cards are added in the order given, using the R and S aliases.
	/// </summary>
	static List<MGPokerCard> Hand(params (R, S)[] cards)
	{
		var hand = new List<MGPokerCard>();
		foreach (var c in cards) hand.Add(new MGPokerCard(c.Item1, c.Item2));
		return hand;
	}

	[Fact]
	public void HandsAreRankedStrongestFirst()
	{
		var calc = new MGPokerHandsCalculator();
		// Ten to Ace in one suit is classified as StraightFlush.
		Assert.Equal(MGPokerHandsCalculator.Hands.StraightFlush, calc.CalculateHand(Hand((R.Ten, S.Spades), (R.Jack, S.Spades), (R.Queen, S.Spades), (R.King, S.Spades), (R.Ace, S.Spades))).hands);
		Assert.Equal(MGPokerHandsCalculator.Hands.FullHouse, calc.CalculateHand(Hand((R.Two, S.Spades), (R.Two, S.Hearts), (R.Two, S.Clubs), (R.King, S.Spades), (R.King, S.Hearts))).hands);
		Assert.Equal(MGPokerHandsCalculator.Hands.Flush, calc.CalculateHand(Hand((R.Two, S.Hearts), (R.Five, S.Hearts), (R.Nine, S.Hearts), (R.Jack, S.Hearts), (R.King, S.Hearts))).hands);
		Assert.Equal(MGPokerHandsCalculator.Hands.Straight, calc.CalculateHand(Hand((R.Five, S.Hearts), (R.Six, S.Clubs), (R.Seven, S.Hearts), (R.Eight, S.Spades), (R.Nine, S.Hearts))).hands);
		Assert.Equal(MGPokerHandsCalculator.Hands.TwoPairs, calc.CalculateHand(Hand((R.Five, S.Hearts), (R.Five, S.Clubs), (R.Seven, S.Hearts), (R.Seven, S.Spades), (R.Nine, S.Hearts))).hands);
		Assert.Equal(MGPokerHandsCalculator.Hands.HighCard, calc.CalculateHand(Hand((R.Two, S.Hearts), (R.Five, S.Clubs), (R.Seven, S.Hearts), (R.Jack, S.Spades), (R.King, S.Hearts))).hands);
	}

	[Fact]
	public void EqualCategoriesAreDecidedByTheirCards()
	{
		var calc = new MGPokerHandsCalculator();
		var kings = calc.CalculateHand(Hand((R.King, S.Hearts), (R.King, S.Clubs), (R.Two, S.Hearts), (R.Five, S.Spades), (R.Nine, S.Hearts)));
		var queens = calc.CalculateHand(Hand((R.Queen, S.Hearts), (R.Queen, S.Clubs), (R.Ace, S.Hearts), (R.Five, S.Clubs), (R.Nine, S.Clubs)));
		// The pair's rank decides before the kickers: kings beat queens even though the queens
		// hold an ace.
		Assert.Equal(MGPoker.FinalGameResult.Win, calc.CompareSimilarHands(kings, queens));
		Assert.Equal(MGPoker.FinalGameResult.Loss, calc.CompareSimilarHands(queens, kings));
		// The same pair and kicker ranks in other suits give a Draw, so suits break no ties.
		Assert.Equal(MGPoker.FinalGameResult.Draw, calc.CompareSimilarHands(kings, calc.CalculateHand(Hand((R.King, S.Spades), (R.King, S.Diamonds), (R.Two, S.Clubs), (R.Five, S.Clubs), (R.Nine, S.Clubs)))));
		var nine = calc.CalculateHand(Hand((R.Ace, S.Hearts), (R.King, S.Clubs), (R.Nine, S.Hearts), (R.Five, S.Spades), (R.Two, S.Hearts)));
		var eight = calc.CalculateHand(Hand((R.Ace, S.Spades), (R.King, S.Diamonds), (R.Eight, S.Clubs), (R.Six, S.Clubs), (R.Three, S.Hearts)));
		// Both high-card hands share Ace and King; the third card, nine against eight, decides.
		Assert.Equal(MGPoker.FinalGameResult.Win, calc.CompareSimilarHands(nine, eight));
	}
}
