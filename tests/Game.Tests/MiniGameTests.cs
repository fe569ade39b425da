using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using R = MGPokerDeck.Rank;
using S = MGPokerDeck.Suit;

// M1 poker at the casino table (rewards poker:start|deal|call|fold|clear), M2 trunk search through MiniGamesManager.
public class MiniGameTests
{
	static void ToMenu()
	{
		World.Start();
		Assert.True(World.RunUntil(() => Game.Instance.sceneManager.GetCurrentState() == GameState.MainMenu));
	}

	static List<SpriteRenderer> Renderers(GameObject parent, string name)
	{
		return Enumerable.Range(0, 5).Select(i => { var g = new GameObject(name + i); g.transform.SetParent(parent.transform); return g.AddComponent<SpriteRenderer>(); }).ToList();
	}

	static InteriorCasino Casino()
	{
		var go = new GameObject("casino");
		go.SetActive(false);
		go.AddComponent<MGPoker>();
		var casino = go.AddComponent<InteriorCasino>();
		casino.reverseCard = new Sprite { name = "back" };
		casino.allCards = Enumerable.Range(0, 52).Select(i => new Sprite { name = "card" + i }).ToList();
		casino.playerCards = Renderers(go, "player");
		casino.opponentCards = Renderers(go, "opponent");
		go.SetActive(true);
		return casino;
	}

	static string Sprite(MGPokerCard c)
	{
		int suit = c.suit == S.Spades ? 0 : c.suit == S.Clubs ? 13 : c.suit == S.Hearts ? 26 : 39;
		return "card" + ((int)c.rank + suit);
	}

	[Fact]
	public void BetsDealCallAndFoldFollowTheTableRules()
	{
		ToMenu();
		var casino = Casino();
		var poker = casino.GetComponent<MGPoker>();
		Assert.All(casino.playerCards, r => Assert.False(r.enabled));
		int money = Globals.Money;
		Globals.Rewards(new List<string> { "poker:start", "money:-20" });
		Assert.Equal(money - 20, Globals.Money);

		Globals.Rewards(new List<string> { "poker:deal" });
		var dealt = poker.GetPlayerCards();
		Assert.Equal(10, dealt.Concat(poker.GetOpponentCards()).Select(c => c.rank + "" + c.suit).Distinct().Count());
		Assert.Equal(dealt.Select(Sprite), casino.playerCards.Select(r => r.sprite.name));
		Assert.All(casino.opponentCards, r => Assert.True(r.enabled && r.sprite.name == "back"));
		Globals.Rewards(new List<string> { "poker:deal" });
		Assert.Same(dealt, poker.GetPlayerCards());

		Globals.Rewards(new List<string> { "poker:call" });
		Assert.Equal(poker.GetOpponentCards().Select(Sprite), casino.opponentCards.Select(r => r.sprite.name));
		var calc = new MGPokerHandsCalculator();
		var p = calc.CalculateHand(dealt);
		var o = calc.CalculateHand(poker.GetOpponentCards());
		var expected = p.hands > o.hands ? MGPoker.FinalGameResult.Win : p.hands < o.hands ? MGPoker.FinalGameResult.Loss : calc.CompareSimilarHands(p, o);
		Assert.Equal(expected, MGPoker.finalResult);
		Assert.Contains("[Poker] FinalResult: " + expected, World.Log);
		Assert.Equal(expected != MGPoker.FinalGameResult.Loss, Globals.CheckConditions(new List<string> { "poker==1" }));

		Globals.Rewards(new List<string> { "poker:clear" });
		Assert.All(casino.playerCards.Concat(casino.opponentCards), r => Assert.False(r.enabled));
		MGPoker.finalResult = MGPoker.FinalGameResult.Loss;
		Globals.Rewards(new List<string> { "poker:start", "poker:deal", "poker:fold" });
		Assert.All(casino.opponentCards, r => Assert.Equal("back", r.sprite.name));
		Assert.Equal(0, Globals.CheckConditions(new List<string> { "poker==1" }) ? 1 : 0);
		Assert.Contains("[Poker] Fold", World.Log);
	}

	static List<MGPokerCard> Hand(params (R, S)[] cards)
	{
		return cards.Select(c => new MGPokerCard(c.Item1, c.Item2)).ToList();
	}

	static MGPoker.FinalGameResult Play(List<MGPokerCard> player, List<MGPokerCard> opponent)
	{
		var poker = new GameObject("table").AddComponent<MGPoker>();
		poker.Init();
		poker.DealOutCards();
		poker.GetPlayerCards().Clear();
		poker.GetPlayerCards().AddRange(player);
		poker.GetOpponentCards().Clear();
		poker.GetOpponentCards().AddRange(opponent);
		poker.CalculateFinalResult();
		return MGPoker.finalResult;
	}

	[Fact]
	public void HandsOfDifferentCategoriesAreComparedByCategory()
	{
		var flush = Hand((R.Two, S.Hearts), (R.Five, S.Hearts), (R.Nine, S.Hearts), (R.Jack, S.Hearts), (R.King, S.Hearts));
		var straight = Hand((R.Nine, S.Clubs), (R.Ten, S.Hearts), (R.Jack, S.Spades), (R.Queen, S.Clubs), (R.King, S.Diamonds));
		var pair = Hand((R.Ace, S.Clubs), (R.Ace, S.Hearts), (R.Jack, S.Spades), (R.Queen, S.Clubs), (R.King, S.Diamonds));
		var twoPairs = Hand((R.Two, S.Clubs), (R.Two, S.Diamonds), (R.Three, S.Spades), (R.Three, S.Clubs), (R.Four, S.Diamonds));
		Assert.Equal(MGPoker.FinalGameResult.Win, Play(flush, straight));
		Assert.Equal(MGPoker.FinalGameResult.Loss, Play(pair, twoPairs));
		Assert.Equal(MGPoker.FinalGameResult.Win, Play(twoPairs, pair));
		Assert.Equal(MGPoker.FinalGameResult.Draw, Play(straight, Hand((R.Nine, S.Hearts), (R.Ten, S.Clubs), (R.Jack, S.Hearts), (R.Queen, S.Spades), (R.King, S.Clubs))));
		Assert.Equal(1, MGPoker.GetFinalResult());
	}

	static Car SearchedCar()
	{
		var car = new GameObject("car").AddComponent<Car>();
		car.info = new CarInfo { contraband = "gun", searchRewards = new List<string> { "money:50" }, searchPenalties = new List<string> { "police:-3" } };
		Game.Instance.PC.lastSearchedCar = car;
		Game.Instance.PC.lastParkingSlot = new GameObject("slot").AddComponent<ParkingSlot>();
		return car;
	}

	[Fact]
	public void TrunkIsFilledFromItsPresetsAndTheResultReachesTheCarAndStats()
	{
		ToMenu();
		var manager = World.Live<MiniGamesManager>();
		var car = SearchedCar();
		manager.ShowMiniGame(MiniGamesManager.MiniGameName.MGTrunk);
		var trunk = (MGTrunk)manager.currentMiniGame;
		Engine.Frame();
		Assert.InRange(trunk.difficulty, 0, 5);
		int group = System.Math.Min(trunk.difficulty + 4, 7);
		var pieces = trunk.container.GetComponentsInChildren<MGTrunkElement>();
		var layouts = new MGTrunkPresets().GetType().GetFields().Where(f => f.Name.StartsWith("p_" + group + "_")).Select(f => (string)f.GetValue(new MGTrunkPresets()));
		Assert.Contains(layouts, layout => pieces.Length == layout.Where(c => c != '0').Distinct().Count() && pieces.All(p =>
			layout.IndexOf(p.presetElementType[0]) == (int)(-p.rect.anchoredPosition.y / 32) * 7 + (int)(p.rect.anchoredPosition.x / 32)));
		Assert.Equal("Contraband", trunk.container.transform.GetChild(0).name);
		Assert.False(trunk.IsContrabandItemUncovered());

		int money = Globals.Money;
		foreach (var p in pieces) p.rect.anchoredPosition += new Vector2(0, -1000);
		trunk.CheckEndGameConditions();
		Assert.True(trunk.isBlocked);
		Assert.True(World.RunUntil(() => manager.currentMiniGame == null, 200));
		Assert.Equal(money + 50, Globals.Money);
		Assert.True(car.isSearched);
		Assert.Contains("[Conversations] Starting talk: m_search_contraband", World.Log);

		car = SearchedCar();
		int police = Globals.Police;
		manager.ShowMiniGame(MiniGamesManager.MiniGameName.MGTrunk);
		trunk = (MGTrunk)manager.currentMiniGame;
		Engine.Frame();
		int maxMoves = trunk.difficulty == 0 ? 6 : System.Math.Min(trunk.difficulty + 6, 9);
		for (int i = 0; i < maxMoves - 1; i++) trunk.IncrementMoves();
		trunk.CheckEndGameConditions();
		Assert.False(trunk.isBlocked);
		trunk.IncrementMoves();
		trunk.CheckEndGameConditions();
		Assert.True(World.RunUntil(() => manager.currentMiniGame == null, 200));
		Assert.Equal(police - 3, Globals.Police);
		Assert.False(car.isSearched);
		Assert.True(Game.Instance.PC.lastParkingSlot.isSearchTicketCooldown);
		Assert.Contains("[Conversations] Starting talk: m_search_nomoremoves", World.Log);
	}
}
