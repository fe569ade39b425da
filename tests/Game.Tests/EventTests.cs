using System.Collections.Generic;
using System.Linq;
using PathologicalGames;
using UnityEngine;
using Xunit;

// Story events with more than one person: arrests, the robbery, spectators, interiors, the fire, on
// the street of NpcTests with its lanes and the middle slots the police, robbers and firemen park at.
public partial class NpcTests
{
	// No exception on the event's path (the saves it triggers are SaveTests' part and may meet other tests' platform state).
	static void NoFaults()
	{
		Assert.DoesNotContain(err.ToString().Split('\n'), line => line.Contains("Exception") && !line.Contains("InGameSaveManager"));
	}

	// The fleeing shoplifter is highlighted near the player, detained with the handcuffs, the squad car comes, the
	// officer walks the prisoner to it and drives off; the thief counts as caught and the event's rewards are given.
	[Fact]
	public void AFleeingShoplifterIsArrestedAndTakenToThePoliceCar()
	{
		Random.InitState(3);
		Street(2, "r_02_shoplifter");
		err.GetStringBuilder().Clear();
		int police = Globals.Police;
		Assert.True(World.RunUntil(() => World.Log.Contains("[ShoplifterNPC] Fleeing from: pizza"), 1500));
		ShoplifterNPC thief = Object.FindObjectOfType<ShoplifterNPC>();
		pc.transform.position = thief.transform.position + new Vector3(-30f, 0f, 0f);
		Assert.True(World.RunUntil(() => Belt.Instance.IsGlowing(Belt.BeltElement.Handcuffs), 60));
		pc.Detain();
		Assert.Equal(PlayerState.WaitForPoliceman, pc.CurrentState);
		Assert.True(TrafficManager.Instance.IsArresting);
		Assert.True(World.RunUntil(() => Object.FindObjectOfType<PoliceCar>() != null, 600));
		PoliceCar car = Object.FindObjectOfType<PoliceCar>();
		Assert.True(World.RunUntil(() => car == null, 1200));
		Assert.True(thief == null);
		Assert.Equal(PlayerState.Idle, pc.CurrentState);
		Assert.False(TrafficManager.Instance.IsArresting);
		Assert.True(Holds("caught==1", "thieves==1"));
		Assert.Equal(police + 2, Globals.Police);
		Assert.Empty(story.activeArrestableList);
		Assert.Equal(1, Globals.GlobalVariables["achv_arrest"]);
		NoFaults();
	}

	// The robbers leave their car for the shop; called out one by one, the first is shot in the shoot-out, the
	// other gets back in and the car flees: one killed, one fugitive, and the scene is cleared on its flag.
	[Fact]
	public void ARobberyEndsWithOneRobberShotAndOneEscaped()
	{
		Random.InitState(5);
		Street(2, "r_02_robbery");
		err.GetStringBuilder().Clear();
		Assert.True(World.RunUntil(() => story.GetComponent<Robbery>() != null, 60));
		Robbery robbery = story.GetComponent<Robbery>();
		Assert.True(World.RunUntil(() => robbery.Robbers.Count == 2 && robbery.Robbers.TrueForAll(r => r.CurrentState == RobberNPCState.Hide), 900));
		Assert.True(Holds("daily:robbery_start"));
		// The player near the middle slot the car stops at, as the robbery needs him to play it.
		pc.transform.position = new Vector3(225f, 0f, 0f);
		Globals.Rewards(new List<string> { "flag:f_robbery_start" });
		Assert.True(World.RunUntil(() => Robbery.IsActive, 300));
		RobberNPC first = robbery.CurrentRobber;
		pc.GetRevolver();
		Assert.Equal(PlayerState.Aim, pc.CurrentState);
		Assert.Equal(RobberNPCState.Shootout, first.CurrentState);
		Transform gunpoint = first.armedNPC.sight.gunpoint.transform;
		Assert.True(World.RunUntil(() => gunpoint.localPosition.x > -3f && gunpoint.localPosition.x < 0f, 120));
		Engine.PressMouse(0);
		Engine.Frame();
		Assert.True(World.RunUntil(() => first.CurrentState == RobberNPCState.Dead, 120));
		Assert.Equal(1, robbery.Killed);
		Assert.True(World.RunUntil(() => Holds("daily:robbery_complete"), 1800));
		Assert.Equal(1, Globals.GlobalVariables["killed"]);
		Assert.Equal(1, Globals.GlobalVariables["fugitives"]);
		Assert.NotEqual(PlayerState.Dead, pc.CurrentState);
		Globals.Rewards(new List<string> { "flag:f_robbery_cleanup" });
		Assert.True(World.RunUntil(() => story.GetComponent<Robbery>() == null, 30));
		Assert.True(first == null);
		Assert.False(Robbery.IsActive);
		NoFaults();
	}

	// Attraction: passers-by near the attraction stop to watch and chat; when its leave conditions hold it is
	// removed and the spectators walk on to their despawn.
	[Fact]
	public void PassersByGatherAtAnAttractionAndWalkOnWhenItEnds()
	{
		Random.InitState(2);
		Street(2, "r_02_attraction", true);
		World.Live<CrowdGenerator>().maxPeople = 8;
		err.GetStringBuilder().Clear();
		Assert.True(World.RunUntil(() => Object.FindObjectOfType<AttractedNPC>() != null, 3000));
		Assert.True(Holds("daily:r_02_attraction"));
		AttractedNPC watcher = Object.FindObjectOfType<AttractedNPC>();
		PassingNPC passer = watcher.passingNPC;
		Assert.False(passer.isSimplePasserby);
		Assert.InRange(Vector2.Distance(passer.transform.position, new Vector2(0f, 0f)), 20f, 80f);
		Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(1330, 800));
		Assert.True(World.RunUntil(() => GameObject.Find("r_02_attraction") == null && Object.FindObjectOfType<AttractedNPC>() == null, 6 * 30));
		Assert.True(World.RunUntil(() => !PoolManager.Pools["People"].IsSpawned(passer.transform), 3600));
		NoFaults();
	}

	// Timer: a countdown is shown from the event's label; its leave condition (a ticket written) before the time is
	// up gives the rewards and takes the display back.
	[Fact]
	public void ATimerEndsWithItsRewardsWhenItsConditionHoldsInTime()
	{
		Street(1, "r_01_meter_timer");
		err.GetStringBuilder().Clear();
		Assert.True(World.RunUntil(() => Object.FindObjectOfType<TimerNPC>() != null, 60));
		int police = Globals.Police;
		Assert.Single(InGameSaveManager.timerNPCs);
		Globals.TicketsIssued++;
		Assert.True(World.RunUntil(() => Object.FindObjectOfType<TimerNPC>() == null, 60));
		Assert.Contains("[Timer NPC] Timer exited before timeout", World.Log);
		Assert.Equal(police + 2, Globals.Police);
		Assert.Empty(InGameSaveManager.timerNPCs);
		NoFaults();
	}

	// The story manager scans about half its list a frame from the end and wraps below the first event, so with four
	// events waiting the first one in the list starts as well.
	[Fact]
	public void TheFirstEventInTheListIsReachedByTheScan()
	{
		Street(2, "r_00_quota_check");
		Story.Event hitman = World.Live<Story>().GetStories().Find(e => e.name == "r_00_hitman");
		story.events.AddRange(new[] { hitman, hitman, hitman });
		Assert.True(World.RunUntil(() => World.Log.Contains("[Story Manager] Check event: r_00_quota_check"), 60));
		Assert.Equal(3, story.events.Count);
	}
}
