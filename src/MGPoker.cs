/*
 * Runs one round of a five-card showdown between the player and an opponent. Init creates the
 * deck, both competitors and the hand calculator, and must run first. DealOutCards then draws two
 * five-card hands from one freshly reset deck. CalculateFinalResult scores both hands and stores
 * the outcome in the static finalResult, which GetFinalResult turns into 1 or 0 for callers that
 * hold no instance.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviorDesigner.Runtime.Tasks.Unity.UnityTime;
using DG.Tweening;
using UnityEngine;


public class MGPoker: MonoBehaviour
{
    public enum FinalGameResult { Win, Loss, Draw }
    /// <summary>
    /// Static, so the last outcome is shared by every instance and stays until the next
    /// CalculateFinalResult overwrites it.
    /// </summary>
    public static FinalGameResult finalResult;
    private MGPokerDeck deck;
    private MGPokerPlayer player;
    private MGPokerOpponent opponent;
    private MGPokerHandsCalculator calculator;
    
    private MGPokerHandsCalculator.Result playerResult;
    private MGPokerHandsCalculator.Result opponentResult;


    /// <summary>
    /// Returns 1 when the player won or drew and 0 on a loss, so a draw counts the same as a win
    /// here.
    /// </summary>
    public static int GetFinalResult()
    {
        if (finalResult == FinalGameResult.Win || finalResult == FinalGameResult.Draw)
            return 1;
        
        return 0;
    }
    
    public void Init()
    {
        deck = new MGPokerDeck();
        player = new MGPokerPlayer();
        opponent = new MGPokerOpponent();
        calculator = new MGPokerHandsCalculator();
    }

    public List<MGPokerCard> GetPlayerCards()
    {
        return player.cards;
    }

    public List<MGPokerCard> GetOpponentCards()
    {
        return opponent.cards;
    }

    public void DealOutCards()
    {
        deck.Reset();
        // Both hands come from the same deck, and DrawCard removes each card it deals, so the two
        // hands never share a card.
        player.cards = new List<MGPokerCard>(DrawHand());
        opponent.cards = new List<MGPokerCard>(DrawHand());
        // Sorting ascending by rank means GetPlayerCards and GetOpponentCards return hands low to
        // high; the calculator's rank-order checks sort their own copies and do not rely on this.
        player.cards = player.cards.OrderBy(s => (int)s.rank).ToList();
        opponent.cards = opponent.cards.OrderBy(s => (int)s.rank).ToList();
        Debug.Log($"[Poker] Player's Hand: {player.cards[0].rank}-{player.cards[0].suit} {player.cards[1].rank}-{player.cards[1].suit} {player.cards[2].rank}-{player.cards[2].suit} {player.cards[3].rank}-{player.cards[3].suit} {player.cards[4].rank}-{player.cards[4].suit}");
        Debug.Log($"[Poker] Opponent's Hand: {opponent.cards[0].rank}-{opponent.cards[0].suit} {opponent.cards[1].rank}-{opponent.cards[1].suit} {opponent.cards[2].rank}-{opponent.cards[2].suit} {opponent.cards[3].rank}-{opponent.cards[3].suit} {opponent.cards[4].rank}-{opponent.cards[4].suit}");
    }

    public void CalculateFinalResult()
    {
        playerResult = calculator.CalculateHand(player.cards);
        opponentResult = calculator.CalculateHand(opponent.cards);
        CompareResults(playerResult, opponentResult);
    }

    void CompareResults(MGPokerHandsCalculator.Result pResult, MGPokerHandsCalculator.Result oResult)
    {
        // Category values follow the Hands enum order, so a higher category wins outright, and
        // only equal categories go to the tiebreak, e.g. two Flush hands are compared rank by
        // rank.
        if (pResult.hands == oResult.hands)
        {
            finalResult = calculator.CompareSimilarHands(pResult, oResult);
        }
        else if (pResult.hands > oResult.hands)
        {
            finalResult = FinalGameResult.Win;
        }
        else
        {
            finalResult = FinalGameResult.Loss;
        }
        Debug.Log($"[Poker] FinalResult: {finalResult.ToString()} Player: {pResult.hands} Opponent: {oResult.hands}");
    }

    private List<MGPokerCard> DrawHand()
    {
        List<MGPokerCard> hand = new List<MGPokerCard>();
        for (var i = 0; i < 5; i++)
        {
            hand.Add(deck.DrawCard());           
        }

        return hand;        
    }
}
