using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using R = MGPokerDeck.Rank;
using S = MGPokerDeck.Suit;

// Poker at the game scene's casino (a day's talk), the trunk search through MiniGamesManager.
public class MiniGameTests
{
	static void ToMenu()
	{
		World.Start();
		Assert.True(World.RunUntil(() => Game.Instance.sceneManager.GetCurrentState() == GameState.MainMenu));
	}

	// The options bubble, once its first option is this text: that option or the other is taken.
	static void Choose(string first, int option)
	{
		Bubble bubble = null;
		Assert.True(World.RunUntil(() => World.Log.Contains("[Bubble] 1) " + first) && (bubble = NpcTests.Options()) != null, 900));
		bubble.SelectOption(option);
	}

	static void Hand(List<MGPokerCard> hand, params (R, S)[] cards)
	{
		hand.Clear();
		hand.AddRange(cards.Select(c => new MGPokerCard(c.Item1, c.Item2)));
	}

	// Day 3's talk at the game scene's casino takes the stake and deals; the hands are then put as a heart flush for
	// the player and a pair of aces for the croupier, so the call shows his cards, wins and pays the pot of 40.
	[Fact]
	public void ACalledWinningHandAtTheCasinoPaysThePot()
	{
		GameSettings.Load("{ \"CustomLaunchSettings\": true, \"CustomStartDay\": 3, \"CustomStartTime\": 1000, \"SkipBriefing\": true }");
		try
		{
			World.Start();
			InteriorNPC door = null;
			Assert.True(World.RunUntil(() => InteriorsManager.interiors.TryGetValue("casino", out door) && door.attachedEvent != null));
			int money = Globals.Money;
			NpcTests.EnterDoor(door);
			Choose("Deal me in.", 1);
			Assert.True(World.RunUntil(() => World.Log.Contains("[Poker] Deal"), 600));
			Assert.Equal(money - 20, Globals.Money);
			var poker = door.GetComponent<MGPoker>();
			Hand(poker.GetPlayerCards(), (R.Two, S.Hearts), (R.Five, S.Hearts), (R.Nine, S.Hearts), (R.Jack, S.Hearts), (R.King, S.Hearts));
			Hand(poker.GetOpponentCards(), (R.Ace, S.Clubs), (R.Ace, S.Hearts), (R.Jack, S.Spades), (R.Queen, S.Clubs), (R.King, S.Diamonds));
			Choose("Call.", 1);
			Assert.True(World.RunUntil(() => World.Log.Contains("[Poker] Call"), 300));
			// The croupier's cards face up: spades 0-12, clubs 13-25, hearts 26-38, diamonds 39-51, each two to ace.
			var casino = door.GetComponent<InteriorCasino>();
			Assert.Equal(new[] { "card25", "card38", "card9", "card23", "card50" }, casino.opponentCards.Select(r => r.sprite.name));
			Assert.Contains("[Poker] FinalResult: Win Player: Flush Opponent: OnePair", World.Log);
			Assert.True(World.RunUntil(() => Game.Instance.PC.CurrentState == PlayerState.Idle, 1200));
			Assert.Equal(money + 20, Globals.Money);
			Assert.All(casino.playerCards.Concat(casino.opponentCards), r => Assert.False(r.enabled));
		}
		finally { GameSettings.Load(Resources.Load<TextAsset>("GameSettings").text); }
	}

	static Car SearchedCar()
	{
		var car = new GameObject("car").AddComponent<Car>();
		car.info = new CarInfo { contraband = "gun", searchRewards = new List<string> { "money:50" }, searchPenalties = new List<string> { "police:-3" } };
		Game.Instance.PC.lastSearchedCar = car;
		Game.Instance.PC.lastParkingSlot = new GameObject("slot").AddComponent<ParkingSlot>();
		return car;
	}

	// The screen point of a board cell's centre (column, row from the top-left).
	static Vector2 Cell(MGTrunk trunk, int column, int row)
	{
		Transform board = trunk.container.transform;
		return (Vector2)board.position + board.lossyScale.x * trunk.cellSize * new Vector2(column + 0.5f, -row - 0.5f);
	}

	static int CellOf(MGTrunkElement piece)
	{
		return (int)(-piece.rect.anchoredPosition.y / 32) * 7 + (int)(piece.rect.anchoredPosition.x / 32);
	}

	// Seed 3 gives difficulty 4 and the preset p_7_0, the gun one cell below piece 1's top-left; the pieces are
	// dragged as the host drags them, and six drags uncover the gun.
	[Fact]
	public void TrunkIsFilledFromItsPresetsAndTheResultReachesTheCarAndStats()
	{
		ToMenu();
		var manager = World.Live<MiniGamesManager>();
		var car = SearchedCar();
		Random.InitState(3);
		manager.ShowMiniGame(MiniGamesManager.MiniGameName.MGTrunk);
		var trunk = (MGTrunk)manager.currentMiniGame;
		Engine.Frame();
		const string layout = "44070220111022011100061113305000000";
		var pieces = trunk.container.GetComponentsInChildren<MGTrunkElement>().ToDictionary(p => p.presetElementType);
		Assert.Equal(7, pieces.Count);
		Assert.All(pieces.Values, p => Assert.Equal(layout.IndexOf(p.presetElementType[0]), CellOf(p)));
		Assert.Equal("Contraband", trunk.container.transform.GetChild(0).name);

		// A drag from an empty cell, or of piece 1 up into pieces 4 and 7, moves nothing and counts no move.
		Assert.False(Engine.Drag(Cell(trunk, 0, 1), Cell(trunk, 0, 2)));
		Assert.True(Engine.Drag(Cell(trunk, 2, 2), Cell(trunk, 2, 0)));
		Assert.Equal(8, CellOf(pieces["1"]));
		Assert.Equal(0, trunk.Moves);
		Assert.True(Engine.Drag(Cell(trunk, 2, 2), Cell(trunk, 2, 4)));
		Assert.Equal(15, CellOf(pieces["1"]));
		Assert.Equal(1, trunk.Moves);
		Assert.False(trunk.IsContrabandItemUncovered());

		int money = Globals.Money;
		foreach (var (from, to) in new[] { ((4, 3), (5, 3)), ((3, 0), (2, 0)), ((5, 0), (3, 0)), ((5, 3), (5, 1)), ((2, 3), (4, 3)) })
			Engine.Drag(Cell(trunk, from.Item1, from.Item2), Cell(trunk, to.Item1, to.Item2));
		Assert.Equal(6, trunk.Moves);
		Assert.Contains("[Bubble] Not much time left.", World.Log);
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
