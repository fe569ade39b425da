using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

// People and story events on the street: the game scene's spawn points, then the story manager starts
// the event from its row of the day's data.
public partial class NpcTests : System.IDisposable
{
	static StoryManager story;
	static Player pc;

	// The day's rows are loaded as the game loads them; only the row under test is kept, and the clock is put at its time.
	static Story.Event Street(int day, string row, bool crowd = false, bool leftSpawns = true)
	{
		RulesTests.Boot();
		Globals.EndDay = Game.EndDayReasons.None;
		Globals.CurrentDay = day;
		Globals.ProcessingEnabled = true;
		pc = Game.Instance.PC;
		StreetTests.GameScene(crowd);
		if (!leftSpawns) foreach (int n in Enumerable.Range(1, 5)) Object.DestroyImmediate(GameObject.Find("left_" + n));
		Game game = Game.Instance;
		game.ResetTimer(0);
		game.ResetTimer(1800);
		Engine.Frame();
		pc.ChangeState(PlayerState.Idle);
		story = World.Live<StoryManager>();
		Story.Event ev = story.events.Find(e => e.name == row);
		story.events.RemoveAll(e => e != ev);
		game.SkipToTime(Game.MilitaryTimeToSeconds(ev.time, 800));
		return ev;
	}

	// The day is put back for the tests that run after these on the day they found.
	readonly int day = Globals.CurrentDay;
	public NpcTests() { System.Console.SetError(err = new System.IO.StringWriter()); }
	public void Dispose() { System.Console.SetError(System.IO.TextWriter.Null); Globals.CurrentDay = day; }
	static System.IO.StringWriter err;

	static bool Holds(params string[] conditions) { return Globals.CheckConditions(new List<string>(conditions)); }

	// NPC: the person walks to its goal (the tree's tasks), gets ready, talks, and the story manager lets it go.
	[Fact]
	public void AStoryNpcSpawnsTalksAndIsRemovedWithItsDoneRewards()
	{
		Story.Event ev = Street(1, "r_01_lost_kid");
		Assert.True(World.RunUntil(() => ev.component != null, 60));
		StoryNPC kid = (StoryNPC)ev.component;
		Assert.True(kid.enabled && kid.gameObject.activeSelf);
		Assert.Equal(-500f, kid.transform.position.x);
		Assert.Equal(new Vector3(100f, -60f, 0f), kid.tree.GetVariable("goal").GetValue());
		Assert.Contains("[Story Manager] NPC kid_tommy spawned with action: npc_goto_wait_leave", World.Log);

		Assert.True(World.RunUntil(() => kid.IsClickable, 900));
		Assert.True(Vector3.Distance(kid.transform.position, new Vector3(100f, -60f, 0f)) < 15f);
		Assert.True(Holds("active:r_01_lost_kid"));
		kid.EnterConversation();
		kid.ExitConversation();
		Assert.Contains("[Story NPC] Done NPC: kid_tommy for event: r_01_lost_kid", World.Log);
		Assert.True(World.RunUntil(() => !kid.gameObject.activeSelf, 600));
		Assert.Contains("[Story Manager] Removing NPC: kid_tommy for event: r_01_lost_kid", World.Log);
		Assert.True(Holds("flag:kid_found", "daily:r_01_lost_kid", "inactive:r_01_lost_kid"));
		Assert.Contains(ev.no, InGameSaveManager.doneEvents);
	}

	// Without its spawn point the event is dropped and the person goes back to the pool, not left on with no event.
	[Fact]
	public void AStoryNpcWithoutItsSpawnPointIsNotLeftRunning()
	{
		Story.Event ev = Street(1, "r_01_lost_kid", false, false);
		Engine.Frames(30);
		Assert.Contains("[Story Manager] Invalid spawn name: left", err.ToString());
		Assert.Null(ev.component);
		Assert.DoesNotContain(Object.FindObjectsOfType<StoryNPC>(), n => n.enabled);
		Engine.Frames(10);
		Assert.DoesNotContain("Active story without AttachedEvent", err.ToString());
	}

	// Wait: a wait gives its rewards when its minutes are up.
	[Fact]
	public void AWaitEndsWhenItsMinutesAreUp()
	{
		Street(1, "r_01_wait_lunch");
		Assert.True(World.RunUntil(() => World.Log.Contains("[Wait NPC] Waiting from: 1130 till: 1200"), 60));
		Assert.True(World.RunUntil(() => World.Log.Contains("[Wait NPC] Waiting is over"), 31 * 30));
		Assert.True(Holds("daily:r_01_wait_lunch"));
		Assert.Empty(story.ActiveWaitEventsToSave);

	}

	// A shoplifter walks to the shop, steals, flees with the shopkeeper after it, and escapes: a thief missed.
	[Fact]
	public void AShoplifterThatEscapesCountsAsMissed()
	{
		Street(2, "r_02_shoplifter");
		int people = Globals.People;
		Assert.True(World.RunUntil(() => Object.FindObjectOfType<ShoplifterNPC>() != null, 60));
		ShoplifterNPC thief = Object.FindObjectOfType<ShoplifterNPC>();
		Assert.Contains("[ShoplifterNPC] Heading for shop: pizza", World.Log);
		Assert.True(World.RunUntil(() => !thief.CanBeArrested(), 600));
		Assert.True(World.RunUntil(() => World.Log.Contains("[ShoplifterNPC] Fleeing from: pizza"), 700));
		Assert.Equal(1, Globals.ThievesSpawned);
		Assert.Contains(thief.gameObject, story.activeArrestableList);
		Assert.True(World.RunUntil(() => thief == null, 900));
		Assert.Equal(1, Globals.ThievesMissed);
		Assert.True(Holds("caught==0", "thieves==1"));
		Assert.Equal(people - 1, Globals.People);
		Assert.Empty(story.activeArrestableList);
	}

	// Wanted: one who walks off unreported gives the penalties; reported in sight, the rewards.
	[Fact]
	public void AWantedPersonRewardsAReportAndPenalisesAnEscape()
	{
		foreach (bool report in new[] { false, true })
		{
			Street(2, "r_02_wanted");
			int police = Globals.Police;
			Assert.True(World.RunUntil(() => WantedNPC.Instance != null, 60));
			WantedNPC wanted = WantedNPC.Instance;
			Assert.Same(wanted, pc.wanted);
			Assert.Equal(WantedNPCStates.Walk, wanted.WantedState);
			if (report)
			{
				wanted.IN = true;
				Assert.True(wanted.TryReport());
				Assert.False(wanted.TryReport());
			}
			Assert.True(World.RunUntil(() => wanted.WantedState == WantedNPCStates.Stay, 900));
			wanted.SD = 1f;
			Assert.True(World.RunUntil(() => WantedNPC.Instance == null, 900));
			Assert.Equal(police + (report ? 3 : -1), Globals.Police);
			Assert.Null(pc.wanted);
		}
	}

	// Passers-by and spectators come from the People pool into the crowd and go back to it at their despawn.
	[Fact]
	public void TheCrowdSpawnsAndDespawnsThroughThePool()
	{
		Street(1, "r_01_wait_lunch", true);
		Random.InitState(1);
		CrowdGenerator crowd = World.Live<CrowdGenerator>();
		crowd.maxPeople = 6;
		Assert.True(World.RunUntil(() => StoryManager.GetCrowd().Count >= 2, 400));
		Transform passer = StoryManager.GetCrowd().Find(t => t.GetComponent<PassingNPC>().isSimplePasserby);
		Assert.True(PoolManager.Pools["People"].IsSpawned(passer));
		Assert.InRange(crowd.peopleNow, 2, 6);
		Assert.True(World.RunUntil(() => !PoolManager.Pools["People"].IsSpawned(passer), 3600));
	}
}
