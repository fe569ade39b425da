using PathologicalGames;
using UnityEngine;
using Xunit;

// Story people and calls that end by their own conditions: walker and preacher on their path, the tagger who
// gets away, the radio call and the comment that end with their conversation.
public partial class NpcTests
{
	// A walker walks to its goal, stays hidden there, and leaves of itself; a preacher walks between his spots and
	// leaves once the player comes within his distance, which gives the row's rewards.
	[Fact]
	public void AWalkerAndAPreacherWalkTheirPathAndLeave()
	{
		Random.InitState(4);
		Story.Event ev = Street(2, "r_02_walker");
		err.GetStringBuilder().Clear();
		Assert.True(World.RunUntil(() => ev.component != null, 60));
		WalkerNPC walker = (WalkerNPC)ev.component;
		GameObject mary = walker.gameObject;
		Assert.True(Holds("daily:r_02_walker"));
		Assert.Contains(walker, story.ActiveWalkersToSave);
		Assert.True(World.RunUntil(() => walker.GetWalkerToSave().state == WalkerNPCStates.Stay, 1800));
		Assert.InRange(mary.transform.position.x, -215f, -185f);
		Assert.True(World.RunUntil(() => walker == null, 3000));
		Assert.False(PoolManager.Pools["People"].IsSpawned(mary.transform));
		Assert.Empty(story.ActiveWalkersToSave);
		NoFaults();

		ev = Street(2, "r_02_preacher");
		pc.transform.position = new Vector3(400f, 0f, 0f);
		err.GetStringBuilder().Clear();
		int people = Globals.People;
		Assert.True(World.RunUntil(() => ev.component != null, 60));
		PreacherNPC preacher = (PreacherNPC)ev.component;
		Assert.Contains(ev.no, InGameSaveManager.doneEvents);
		Assert.True(World.RunUntil(() => Mathf.Abs(preacher.transform.position.x + 100f) < 15f, 1800));
		Assert.Equal(people, Globals.People);
		pc.transform.position = new Vector3(-50f, 0f, 0f);
		Assert.True(World.RunUntil(() => preacher == null, 3000));
		Assert.Contains("[PreacherNPC] End of Preacher: r_02_preacher", World.Log);
		Assert.Equal(people - 1, Globals.People);
		NoFaults();
	}

	// Tagger: he appears near the player, walks to a wall out of the player's sight and paints; the player coming
	// near makes him flee to the row's despawn (an arrestable while he runs) and, not detained, the row's penalties are
	// given. Unseen, he paints his time out and goes of himself with the same penalties.
	[Fact]
	public void ATaggerPaintsAndGetsAwayWithThePenalties()
	{
		foreach (bool seen in new[] { true, false })
		{
			Random.InitState(5);
			Story.Event ev = Street(2, "r_02_tagger");
			pc.transform.position = new Vector3(100f, 0f, 0f);
			err.GetStringBuilder().Clear();
			int gang = Globals.Gang;
			Assert.True(World.RunUntil(() => ev.component != null, 60));
			TaggerNPC tagger = (TaggerNPC)ev.component;
			Assert.InRange(tagger.transform.position.x, 0f, 200f);
			Assert.Contains("[Graffiti NPC] Approaching wall: diner_graffiti", World.Log);
			Assert.True(World.RunUntil(() => World.Log.Contains("[Graffiti NPC] Paint Enter"), 1800));
			Assert.True(Holds("daily:m_tagger_diner", "daily:r_02_tagger"));
			Assert.Empty(story.activeArrestableList);
			if (seen)
			{
				pc.transform.position = new Vector3(-250f, 0f, 0f);
				Assert.True(World.RunUntil(() => story.activeArrestableList.Contains(tagger.gameObject), 60));
			}
			Assert.Equal(gang, Globals.Gang);
			Assert.True(World.RunUntil(() => tagger == null, 3000));
			Assert.Equal(gang + 1, Globals.Gang);
			Assert.Empty(story.activeArrestableList);
			NoFaults();
		}
	}

	// Radio and comment: the call comes on the player's radio; the conversation held, the story manager lets the
	// radio go with the row's done rewards, and the next call may come.
	[Fact]
	public void ARadioCallAndACommentEndWhenTheirConversationIsOver()
	{
		foreach (string row in new[] { "r_01_dispatch", "r_01_weather" })
		{
			Story.Event ev = Street(1, row);
			err.GetStringBuilder().Clear();
			Assert.True(World.RunUntil(() => ev.component != null, 60));
			StoryNPC radio = (StoryNPC)ev.component;
			Assert.Equal(PlayerState.EventRadioCalled, pc.CurrentState);
			Assert.Contains(ev, story.ActiveEventsToSave);
			Assert.True(story.radioInUse);
			radio.EnterConversation();
			radio.ExitConversation();
			Assert.True(World.RunUntil(() => World.Log.Contains("[Story Manager] Removing NPC: radio npc for event: " + row), 60));
			Assert.DoesNotContain(ev, story.ActiveEventsToSave);
			Assert.False(story.radioInUse);
			Assert.Equal(row == "r_01_dispatch", Holds("flag:dispatch_heard"));
			NoFaults();
		}
	}
}
