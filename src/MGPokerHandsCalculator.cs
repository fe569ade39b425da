/*
 * Classifies a five-card hand into a poker category and breaks ties between two hands of the same
 * category. CalculateHand copies the hand into the shared currentHand field and tries the checks
 * from strongest to weakest, returning the first non-null Result. The order is required because
 * most checks count rank groups, and one group count can fit two categories. Each Result carries
 * the category plus the tiebreak ranks in value1 to value5, and CompareSimilarHands dispatches on
 * the category to the matching Compare method, which reads those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MGPokerHandsCalculator
{
    /// <summary>
    /// Holds the category and its tiebreak ranks as integer Rank values. Straights store their top
    /// rank; four of a kind, three of a kind and one pair store the group rank. A full house stores
    /// triple then pair, two pairs store higher then lower pair, and flush and high card store all
    /// five ranks high to low. Unused fields stay 0.
    /// </summary>
    public class Result
    {
        public MGPokerHandsCalculator.Hands hands;
        public int value1 = 0;
        public int value2 = 0;
        public int value3 = 0;
        public int value4 = 0;
        public int value5 = 0;
        public Result(MGPokerHandsCalculator.Hands hands, int value1 = 0, int value2 = 0, int value3 = 0, int value4 = 0, int value5 = 0)
        {
            this.hands = hands;
            this.value1 = value1;
            this.value2 = value2;
            this.value3 = value3;
            this.value4 = value4;
            this.value5 = value5;
        }
    }

    /// <summary>
    /// Values start at 1 and rise with strength, so MGPoker compares two categories with a plain
    /// &gt; on the enum.
    /// </summary>
    public enum Hands
    {
        HighCard = 1,
        OnePair,
        TwoPairs,
        ThreeOfAKind,
        Straight,
        Flush,
        FullHouse,
        FourOfAKind,
        StraightFlush,
        RoyalFlush
    }

    /// <summary>
    /// Set by CalculateHand and read by every Check method; each check sorts or groups its own
    /// copy, so currentHand is unchanged between checks.
    /// </summary>
    private List<MGPokerCard> currentHand;
    
    /// <summary>
    /// Expects exactly five cards, since the checks index up to position 4 and the group counts
    /// assume five. CheckHighCard returns a result for any such hand, so the final null is not
    /// reached then.
    /// </summary>
    public MGPokerHandsCalculator.Result CalculateHand(List<MGPokerCard> hand)
    {
        MGPokerHandsCalculator.Result result = null;
        currentHand = new List<MGPokerCard>(hand);

        // Runs before Flush and Straight because a straight flush would also pass both of those
        // checks.
        result = CheckStraightFlush();
        if (result != null)
            return result;
        
        // Four of a kind and full house both give two rank groups; this check returns only for a
        // four-card group, which leaves a 3-2 split to CheckFullHouse.
        result = CheckFourOfAKind();
        if (result != null)
            return result;
        
        result = CheckFullHouse();
        if (result != null)
            return result;
        
        result = CheckFlush();
        if (result != null)
            return result;
        
        result = CheckStraight();
        if (result != null)
            return result;

        // Three rank groups fit both 3-1-1 and 2-2-1; checking three of a kind first leaves
        // CheckTwoPairs only the 2-2-1 split.
        result = CheckThreeOfAKind();
        if (result != null)
            return result;

        result = CheckTwoPairs();
        if (result != null)
            return result;
        
        result = CheckOnePair();
        if (result != null)
            return result;
        
        result = CheckHighCard();
        if (result != null)
            return result;

        return null;
    }

    /// <summary>
    /// Called only with two results of the same category, so switching on the player's category
    /// picks the rule for both. Categories without a case, RoyalFlush among them, end as Draw with
    /// a warning.
    /// </summary>
    public MGPoker.FinalGameResult CompareSimilarHands(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        MGPoker.FinalGameResult result;
        switch (playerResult.hands)
        {
            case MGPokerHandsCalculator.Hands.HighCard:          
                result = CompareHighCard(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.OnePair:
                result = CompareOnePair(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.TwoPairs:
                result = CompareTwoPairs(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.ThreeOfAKind:
                result = CompareThreeOfAKind(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.Straight:
                result = CompareStraight(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.Flush:
                result = CompareFlush(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.FullHouse:
                result = CompareFullHouse(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.FourOfAKind:
                result = CompareFourOfAKind(playerResult, opponentResult);
                break;
            case MGPokerHandsCalculator.Hands.StraightFlush:
                result = CompareStraightFlush(playerResult, opponentResult);
                break;
            default:
                Debug.LogWarning($" Cannot compare hands. Draw");
                result = MGPoker.FinalGameResult.Draw;
                break;
        }
        return result;
    }

    private MGPokerHandsCalculator.Result CheckStraightFlush()
    {
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        // Sorting high to low means each card must be exactly one rank below the one before it.
        // For 9-8-7-6-5 of Hearts the values are 7, 6, 5, 4, 3: every step is 1 and all suits
        // match, giving value1 7.
        tempHand = tempHand.OrderByDescending(s => (int)s.rank).ToList();
        int firstSuitVal = (int)tempHand[0].suit;

        for (var i = 1; i < 5; i++)
        {
            //if curr value +1 != prev value  || cards are not of the same suit return null
            if ((int)tempHand[i].rank + 1 != (int)tempHand[i - 1].rank || (int)tempHand[i].suit != firstSuitVal)
                return null;
        }
        
        return new MGPokerHandsCalculator.Result(MGPokerHandsCalculator.Hands.StraightFlush, (int)tempHand[0].rank);
    }

    private MGPokerHandsCalculator.Result CheckFourOfAKind()
    {
        MGPokerHandsCalculator.Result result = null;
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        // Groups by rank; with five cards, two groups mean a 4-1 or 3-2 split.
        var res = tempHand.GroupBy(c => (int)c.rank);
        if (res.Count() == 2)//check if 4 cards in one group
        {           
            foreach (var group in res)
            {
                if (group.Count() == 4)
                {
                    return new Result(MGPokerHandsCalculator.Hands.FourOfAKind, (int)group.ElementAt(0).rank);
                }
            }
        }
        return result;
    }
    
    private MGPokerHandsCalculator.Result CheckFullHouse()
    {
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        var res = tempHand.GroupBy(c => (int)c.rank);

        // -1 marks a rank not yet found, and both must be set for a full house.
        int[] rank = new int[2] { -1, -1 };
        
        // Example: Q-Q-Q-4-4 gives a group of three Queens (10) and two Fours (2), so the result
        // is FullHouse with value1 10 and value2 2. A 4-1 split matches neither count, leaves both
        // slots at -1 and returns null.
        if (res.Count() == 2)//check if 3 cards in one group and 2 in the other
        {
            foreach (var group in res)
            {
                if (group.Count() == 3)
                {
                    rank[0] = (int)group.ElementAt(0).rank;
                }
                else if (group.Count() == 2)
                {
                    rank[1] = (int)group.ElementAt(0).rank;
                }
            }
        }

        if (rank[0] == -1 || rank[1] == -1)
        {
            return null;
        }
        return new Result(MGPokerHandsCalculator.Hands.FullHouse, rank[0], rank[1]);
    }

    private MGPokerHandsCalculator.Result CheckFlush()
    {
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        tempHand = tempHand.OrderByDescending(s => (int)s.rank).ToList();
        int first = (int)tempHand[0].suit;
        // A flush needs only matching suits. Any flush that is also a straight was already taken
        // by CheckStraightFlush, so a flush reaching here is not a straight.
        bool isFlush = tempHand.Any(e => (int)e.suit != first) == false;

        if (isFlush == false)
            return null;

        // All five ranks are stored in descending order, and CompareFlush reads them all.
        return new MGPokerHandsCalculator.Result(MGPokerHandsCalculator.Hands.Flush, (int)tempHand[0].rank, (int)tempHand[1].rank, (int)tempHand[2].rank, (int)tempHand[3].rank, (int)tempHand[4].rank);
    }

    private MGPokerHandsCalculator.Result CheckStraight()
    {
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        // Descending order makes any repeated rank fail the +1 step, so only five distinct
        // consecutive ranks pass. Example: Q-J-10-9-8 in mixed suits has values 10, 9, 8, 7, 6 and
        // gives value1 10, the top card.
        tempHand = tempHand.OrderByDescending(s => (int)s.rank).ToList();

        for (var i = 1; i < 5; i++)
        {
            //if curr value +1 != prev value return null
            if ((int)tempHand[i].rank + 1 != (int) tempHand[i - 1].rank)
                return null;
        }
        return new MGPokerHandsCalculator.Result(MGPokerHandsCalculator.Hands.Straight, (int)tempHand[0].rank);
    }

    private MGPokerHandsCalculator.Result CheckThreeOfAKind()
    {
        MGPokerHandsCalculator.Result result = null;
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        var res = tempHand.GroupBy(c => (int)c.rank);
        // Three groups mean 3-1-1 or 2-2-1; only the 3-1-1 split returns here, and the other falls
        // through.
        if (res.Count() == 3)//check if 3 cards in one group
        {           
            foreach (var group in res)
            {
                if (group.Count() == 3)
                {
                    return new Result(MGPokerHandsCalculator.Hands.ThreeOfAKind, (int)group.ElementAt(0).rank);
                }
            }
        }
        return result;
    }

    private MGPokerHandsCalculator.Result CheckTwoPairs()
    {
        MGPokerHandsCalculator.Result result = null;
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        var res = tempHand.GroupBy(c => (int)c.rank);
        List<int> tempList = new List<int>();
      
        // Relies on CheckThreeOfAKind having already taken the 3-1-1 split, the only other
        // three-group case; here exactly two groups have two cards, so tempList ends with two
        // ranks.
        if (res.Count() == 3)//check if 2 pairs in 3 groups
        {
            foreach (var group in res)
            {
                if (group.Count() == 2)
                {
                    tempList.Add((int)group.ElementAt(0).rank);
                }
            }
            // The higher pair goes first, so CompareTwoPairs checks it before the lower one.
            // Example: 5-5-9-9-K gives tempList 3 and 7, sorted to 7 and 3, so value1 is 7 and
            // value2 is 3.
            tempList = tempList.OrderByDescending(e => e).ToList();
            return new Result(MGPokerHandsCalculator.Hands.TwoPairs, tempList[0], tempList[1]);
        }
        return result;
    }

    private MGPokerHandsCalculator.Result CheckOnePair()
    {
        MGPokerHandsCalculator.Result result = null;
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        var res = tempHand.GroupBy(c => (int)c.rank);

        // Four groups from five cards can only be 2-1-1-1, so one group has two cards and the loop
        // returns its rank.
        if (res.Count() == 4)//check if 2 cards in one group
        {           
            foreach (var group in res)
            {
                if (group.Count() == 2)
                {
                    return new Result(MGPokerHandsCalculator.Hands.OnePair, (int)group.ElementAt(0).rank);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Fallback for five different ranks that form neither a straight nor a flush; it returns a
    /// result for any five-card hand.
    /// </summary>
    private MGPokerHandsCalculator.Result CheckHighCard()
    {
        List<MGPokerCard> tempHand = new List<MGPokerCard>(currentHand);
        tempHand = tempHand.OrderByDescending(s => (int)s.rank).ToList();

        // All five ranks are stored high to low; CompareHighCard uses all five.
        return new MGPokerHandsCalculator.Result(MGPokerHandsCalculator.Hands.HighCard, (int)tempHand[0].rank, (int)tempHand[1].rank, (int)tempHand[2].rank, (int)tempHand[3].rank, (int)tempHand[4].rank);
    }

    #region COMPARE HANDS
    /// <summary>
    /// The top rank decides, since a straight flush's other four ranks follow from its highest;
    /// equal tops give Draw.
    /// </summary>
    private MGPoker.FinalGameResult CompareStraightFlush(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        return MGPoker.FinalGameResult.Draw;     
    }

    /// <summary>
    /// Compares only the rank of the four-card group; equal ranks give Draw.
    /// </summary>
    private MGPoker.FinalGameResult CompareFourOfAKind(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        return MGPoker.FinalGameResult.Draw;
    }

    /// <summary>
    /// The triple rank in value1 decides first, and the pair rank in value2 is compared only when
    /// the triples match. Example: Q-Q-Q-4-4 (10, 2) against 9-9-9-K-K (7, 11) wins on value1
    /// alone, whatever the pairs.
    /// </summary>
    private MGPoker.FinalGameResult CompareFullHouse(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        else   
        {
          
            if (playerResult.value2 > opponentResult.value2)
            {
                return MGPoker.FinalGameResult.Win;
            }
            else if (playerResult.value2 < opponentResult.value2)
            {
                return MGPoker.FinalGameResult.Loss;
            }
        }
        return MGPoker.FinalGameResult.Draw;
    }

    /// <summary>
    /// Compares all five ranks in order, highest first. For example, A-K-9-5-2 beats A-K-8-6-3.
    /// </summary>
    private MGPoker.FinalGameResult CompareFlush(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        
        if (playerResult.value2 > opponentResult.value2)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value2 < opponentResult.value2)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        
        return CompareLowerRanks(playerResult, opponentResult);
    }

    /// <summary>
    /// Compares only value1, the top card, since a straight's other ranks follow from it.
    /// </summary>
    private MGPoker.FinalGameResult CompareStraight(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }

        return MGPoker.FinalGameResult.Draw;
    }

    /// <summary>
    /// Compares only the triple's rank in value1; equal values give Draw.
    /// </summary>
    private MGPoker.FinalGameResult CompareThreeOfAKind(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        
        return MGPoker.FinalGameResult.Draw;
    }

    /// <summary>
    /// Compares the higher pair, then the lower pair. The fifth card is not stored in the Result,
    /// so matching pairs give Draw.
    /// </summary>
    private MGPoker.FinalGameResult CompareTwoPairs(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {

        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        
        if (playerResult.value2 > opponentResult.value2)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value2 < opponentResult.value2)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        
        return MGPoker.FinalGameResult.Draw;
    }

    /// <summary>
    /// Compares all five ranks in order, highest first; a draw only if all of them match.
    /// </summary>
    private MGPoker.FinalGameResult CompareHighCard(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {

        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }

        if (playerResult.value2 > opponentResult.value2)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value2 < opponentResult.value2)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        
        return CompareLowerRanks(playerResult, opponentResult);
    }

    /// <summary>
    /// Ranks three to five, highest first, for the hands that store all five; a draw only if all
    /// of them match.
    /// </summary>
    private MGPoker.FinalGameResult CompareLowerRanks(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {
        // Packing the ranks into arrays lets one loop walk value3 to value5 in order and stop at
        // the first unequal rank.
        int[] player = { playerResult.value3, playerResult.value4, playerResult.value5 };
        int[] opponent = { opponentResult.value3, opponentResult.value4, opponentResult.value5 };
        for (int i = 0; i < player.Length; i++)
        {
            if (player[i] > opponent[i])
            {
                return MGPoker.FinalGameResult.Win;
            }
            else if (player[i] < opponent[i])
            {
                return MGPoker.FinalGameResult.Loss;
            }
        }

        return MGPoker.FinalGameResult.Draw;
    }

    /// <summary>
    /// Only value1, the pair's rank, is stored and compared, so equal pairs give Draw.
    /// </summary>
    private MGPoker.FinalGameResult CompareOnePair(MGPokerHandsCalculator.Result playerResult, MGPokerHandsCalculator.Result opponentResult)
    {

        if (playerResult.value1 > opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Win;
        }
        else if (playerResult.value1 < opponentResult.value1)
        {
            return MGPoker.FinalGameResult.Loss;
        }
        return MGPoker.FinalGameResult.Draw;
    }

    #endregion

}
