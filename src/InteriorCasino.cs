/*
 * Drives the card visuals of a poker table from reward-argument strings. HandlePokerRewards,
 * subscribed to Globals.RewardsHandlers, maps "poker:deal", "call", "fold", "start" and "clear" to
 * methods. Deal has the MGPoker component deal, shows the player's faces and makes both hands
 * visible, with the opponent's cards face-down. Call reveals the opponent's faces and asks MGPoker
 * for the final result. Flags make deal, call and fold act once until start or clear resets them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteriorCasino : MonoBehaviour, IOptionalInterior
{
	public Sprite reverseCard;

	public List<Sprite> allCards;

	public List<SpriteRenderer> playerCards;

	public List<SpriteRenderer> opponentCards;

	private MGPoker mgPoker;

	private bool isCalled;

	private bool isFolded;

	private bool isDealed;

	private void Awake()
	{
		// Removing before adding leaves exactly one subscription even if Awake runs again.
		// OnDestroy removes it.
		Globals.RewardsHandlers -= new Action<List<string>>(this.HandlePokerRewards);
		Globals.RewardsHandlers += new Action<List<string>>(this.HandlePokerRewards);
	}

	private void OnEnable()
	{
		this.ResetCards();
		// Requires an MGPoker on the same GameObject. It is re-initialised on every enable, after
		// which all cards are face-down and hidden until a deal.
		this.mgPoker = base.GetComponent<MGPoker>();
		this.mgPoker.Init();
		this.ResetCards();
		this.HideCards(this.playerCards);
		this.HideCards(this.opponentCards);
	}

	private void OnDisable()
	{
		this.ResetCards();
	}

	private void OnDestroy()
	{
		Globals.RewardsHandlers -= new Action<List<string>>(this.HandlePokerRewards);
	}

	private void ResetCards()
	{
		foreach (SpriteRenderer spriteRenderer in this.playerCards)
		{
			spriteRenderer.sprite = this.reverseCard;
		}
		foreach (SpriteRenderer spriteRenderer2 in this.opponentCards)
		{
			spriteRenderer2.sprite = this.reverseCard;
		}
	}

	private void HideCards(List<SpriteRenderer> cards)
	{
		foreach (SpriteRenderer spriteRenderer in cards)
		{
			spriteRenderer.GetComponent<SpriteRenderer>().enabled = false;
		}
	}

	private void ShowCards(List<SpriteRenderer> cards)
	{
		foreach (SpriteRenderer spriteRenderer in cards)
		{
			spriteRenderer.GetComponent<SpriteRenderer>().enabled = true;
		}
	}

	private void HandlePokerRewards(List<string> arguments)
	{
		// Matches each argument exactly and ignores unknown strings. Several commands in one list
		// run in list order.
		foreach (string a in arguments)
		{
			if (!(a == "poker:deal"))
			{
				if (!(a == "poker:fold"))
				{
					if (!(a == "poker:call"))
					{
						if (!(a == "poker:start"))
						{
							if (a == "poker:clear")
							{
								this.Clear();
								UnityEngine.Debug.Log("[Poker] Start");
							}
						}
						else
						{
							this.Begin();
							UnityEngine.Debug.Log("[Poker] Start");
						}
					}
					else
					{
						this.Call();
						UnityEngine.Debug.Log("[Poker] Call");
					}
				}
				else
				{
					this.Fold();
					UnityEngine.Debug.Log("[Poker] Fold");
				}
			}
			else
			{
				this.Deal();
				UnityEngine.Debug.Log("[Poker] Deal");
			}
		}
	}

	private void Clear()
	{
		this.isCalled = false;
		this.isDealed = false;
		this.isFolded = false;
		this.ResetCards();
		this.HideCards(this.playerCards);
		this.HideCards(this.opponentCards);
	}

	/// <summary>
	/// Unlike Clear, Begin flips cards face-down but leaves their renderers as they were.
	/// </summary>
	private void Begin()
	{
		this.isCalled = false;
		this.isDealed = false;
		this.isFolded = false;
		this.ResetCards();
	}

	private void Call()
	{
		if (this.isCalled)
		{
			return;
		}
		this.ShowOpponentCards(false);
		this.mgPoker.CalculateFinalResult();
		this.isCalled = true;
	}

	private void Fold()
	{
		if (this.isFolded)
		{
			return;
		}
		this.isFolded = true;
	}

	/// <summary>
	/// MGPoker must deal before ShowPlayerCards reads the hand. The opponent's renderers are
	/// enabled but keep the reverse sprite until Call.
	/// </summary>
	private void Deal()
	{
		if (this.isDealed)
		{
			return;
		}
		this.mgPoker.DealOutCards();
		this.ShowPlayerCards(false);
		this.ShowCards(this.playerCards);
		this.ShowCards(this.opponentCards);
		this.isDealed = true;
	}

	private void ShowPlayerCards(bool reversed = false)
	{
		// Card i from MGPoker goes to renderer i, so there must be at least as many renderers as
		// cards or the indexing throws.
		int index = 0;
		foreach (MGPokerCard mgpokerCard in this.mgPoker.GetPlayerCards())
		{
			this.playerCards[index].sprite = this.GetCardSprite(mgpokerCard.rank, mgpokerCard.suit);
			index++;
		}
	}

	private void ShowOpponentCards(bool reversed = false)
	{
		int index = 0;
		foreach (MGPokerCard mgpokerCard in this.mgPoker.GetOpponentCards())
		{
			this.opponentCards[index].sprite = this.GetCardSprite(mgpokerCard.rank, mgpokerCard.suit);
			index++;
		}
	}

	private Sprite GetCardSprite(MGPokerDeck.Rank rank, MGPokerDeck.Suit suit)
	{
		// Index is the rank's enum value plus a suit offset: spades +0, clubs +13, hearts +26,
		// diamonds +39. For example, rank value 3 of hearts gives allCards[29]. Any other suit
		// value adds nothing.
		int spriteIndex = (int)rank;
		switch (suit)
		{
		case MGPokerDeck.Suit.Clubs:
			spriteIndex += 13;
			break;
		case MGPokerDeck.Suit.Diamonds:
			spriteIndex += 39;
			break;
		case MGPokerDeck.Suit.Hearts:
			spriteIndex += 26;
			break;
		case MGPokerDeck.Suit.Spades:
			spriteIndex += 0;
			break;
		}
		return this.allCards[spriteIndex];
	}

	public void SetActive(bool isActive)
	{
	}
}
