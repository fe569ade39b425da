using UnityEngine;
using Xunit;

// Story events that need another event or a threshold first: the hitman the mafia sends and the passers-by's
// chat (everyday rows of day 0, taken on a working day: on day 0 itself they are listed twice), and the guide who leads
// on from where an earlier event left him waiting.
public partial class NpcTests
{
	// Hitman: at mafia -60 he comes from an edge of the street, walks up to the player and shoots; the player
	// dies and the day is ended as a game over for the row's reason (go_terminated). The street has no level controller,
	// so the newspaper that follows is DayTests' part.
	[Fact]
	public void AHitmanComesAtMafiaMinusSixtyAndEndsTheGame()
	{
		Random.InitState(6);
		Story.Event ev = Street(1, "r_00_hitman");
		pc.transform.position = new Vector3(200f, 0f, 0f);
		err.GetStringBuilder().Clear();
		Engine.Frames(30);
		Assert.Null(ev.component);
		Globals.Mafia = -60;
		Assert.True(World.RunUntil(() => ev.component != null, 60));
		HitmanNPC hitman = (HitmanNPC)ev.component;
		Assert.Equal(500f, Mathf.Abs(hitman.transform.position.x));
		Assert.True(Holds("daily:r_00_hitman"));
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Terminated || pc.CurrentState == PlayerState.Dead, 1800));
		Assert.Contains("[Hitman NPC] Terminating player", World.Log);
		Assert.Equal("go_terminated", Globals.GameOverReason);
		Assert.True(World.RunUntil(() => Globals.EndDay == Game.EndDayReasons.GameOver, 600));
		Assert.Equal(PlayerState.Dead, pc.CurrentState);
		NoFaults();
		Globals.EndDay = Game.EndDayReasons.None;
	}

	// Chat: at its time a passer-by of the row's group near the player talks to him, the next chat comes 30-49
	// minutes later, and after the row's three chats the event is over.
	[Fact]
	public void AChatTalksToNearPassersByUntilItsCountIsDone()
	{
		Story.Event ev = Street(1, "r_00_chatter", true);
		Random.InitState(7);
		World.Live<CrowdGenerator>().maxPeople = 6;
		err.GetStringBuilder().Clear();
		Conversations talk = Game.Instance.conversations;
		for (int left = 2; left >= 0; left--)
		{
			// The player stands by a pedestrian of the group until the chat starts.
			Assert.True(World.RunUntil(() =>
			{
				Transform near = StoryManager.GetCrowd().Find(t => t.name.StartsWith("pedestrian_"));
				if (near != null) pc.transform.position = near.position + new Vector3(10f, 0f, 0f);
				return !talk.CanChat;
			}, 3000));
			Assert.Equal(left, ev.aux[1]);
			Assert.InRange(ev.time - Game.CurrentGameTime(), 30, 49);
			Assert.True(World.RunUntil(() => talk.CanChat, 600));
		}
		Assert.DoesNotContain(ev, story.events);
		Assert.Contains(ev.no, InGameSaveManager.doneEvents);
		NoFaults();
	}

	// Guide: the person the meeting left waiting (parked for reuse) leads the player to the row's goal, the diner,
	// once the meeting's answer has set daily:guide_ready; there the player goes in and the guide is let go.
	[Fact]
	public void AGuideLeadsThePlayerFromTheMeetingIntoTheDiner()
	{
		Random.InitState(8);
		Story.Event meet = Street(2, "r_02_guide_meet");
		Story.Event ev = World.Live<Story>().GetStories().Find(e => e.name == "r_02_guide");
		story.events.Add(ev);
		err.GetStringBuilder().Clear();
		Assert.True(World.RunUntil(() => meet.component != null, 60));
		StoryNPC ed = (StoryNPC)meet.component;
		Engine.Frames(30);
		Assert.Null(ev.component);
		Assert.True(World.RunUntil(() => ed.IsClickable, 900));
		ed.EnterConversation();
		// The player's answer in the meeting gives daily:guide_ready (the talk is not clicked through here).
		Globals.SetDailyFlag("guide_ready");
		ed.ExitConversation();
		Assert.True(World.RunUntil(() => ev.component != null, 120));
		Assert.Contains("[Story Manager] Storing for reuse: guide_ed", World.Log);
		Assert.Same(ed.gameObject, ev.component.gameObject);
		Assert.Contains("[Guide NPC] Guiding to interior: diner", World.Log);
		Assert.Equal(PlayerState.Approach, pc.CurrentState);
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Interior, 1800));
		Assert.Empty(story.reusable);
		NoFaults();
	}
}
