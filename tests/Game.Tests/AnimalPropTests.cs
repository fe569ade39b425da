using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// The cat on a ledge, the teleport and the story props on the street of NpcTests.
public partial class NpcTests
{
	static bool Playing(Component c, string anim) { return c.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(anim); }

	// The animal manager puts its pigeons on the ledge; a pigeon's own once-a-second check finds the ledge's cat,
	// which creeps up and catches it (the others fly off) and licks itself; the one landing back on its ledge is caught
	// too; a dead pigeon comes back flying after its 15 s.
	[Fact]
	public void ACatOnItsLedgeCatchesThePigeonsThatSitOnIt()
	{
		Random.InitState(6);
		Street(1, "r_01_wait_lunch");
		err.GetStringBuilder().Clear();
		Cat cat = World.Live<Cat>();
		Ledge ledge = World.Live<Ledge>();
		Assert.Same(cat, ledge.Cat);
		cat.transform.position = new Vector3(-40f, 0f, 0f);
		Pigeon[] pigeons = Object.FindObjectsOfType<Pigeon>();
		Assert.Equal(2, ledge.Pigeons.Count);
		Assert.True(World.RunUntil(() => Playing(cat, "cat_walk_R"), 60));
		Assert.True(World.RunUntil(() => pigeons.Any(p => p.IsDead), 150));
		Pigeon prey = pigeons.First(p => p.IsDead);
		Assert.InRange(Vector2.Distance(cat.transform.position, prey.transform.position), 0f, 2f);
		Assert.True(Playing(cat, "cat_lick"));
		Assert.DoesNotContain(pigeons, p => p != prey && p.IsGrounded);
		Assert.True(World.RunUntil(() => pigeons.All(p => p.IsDead), 10 * 30));
		Assert.True(World.RunUntil(() => !prey.IsDead, 20 * 30));
		Assert.False(prey.IsGrounded);
		Assert.Contains(prey, ledge.Pigeons);
		NoFaults();
	}

	// A teleport reward moves the player to its spawn point behind a fade and gives him back idle; an unknown
	// spawn moves nobody.
	[Fact]
	public void ATeleportRewardMovesThePlayerBehindAFade()
	{
		Street(1, "r_01_wait_lunch");
		err.GetStringBuilder().Clear();
		ScreenFader fader = Game.Instance.screenFader;
		Globals.Rewards(new List<string> { "teleport:nowhere" });
		Assert.Contains("[Player] Teleport - invalid spawn name: nowhere", err.ToString());
		Assert.False(pc.TeleportPlayer);
		Globals.Rewards(new List<string> { "teleport:bus_stop" });
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Teleport, 5));
		Assert.True(World.RunUntil(() => fader.IsBlack(), 120));
		Assert.NotEqual(100f, pc.transform.position.x);
		Assert.True(World.RunUntil(() => pc.transform.position == new Vector3(100f, -60f, 0f), 30));
		Assert.False(fader.IsClear());
		Assert.True(World.RunUntil(() => pc.CurrentState == PlayerState.Idle, 300));
		Assert.True(fader.IsClear());
		Assert.False(pc.TeleportPlayer);
		Assert.Null(Object.FindObjectOfType<TeleportPlayer>());
		Assert.Contains("[Teleport Player] Teleporting...", World.Log);
		NoFaults();
	}

	// The props under the prop master take their PropsDB rows: hidden while no show condition holds, shown when a
	// story flag makes one hold, hidden by that row's hide conditions, each row once.
	[Fact]
	public void StoryPropsFollowTheirRowsConditions()
	{
		Street(1, "r_01_wait_lunch");
		err.GetStringBuilder().Clear();
		SpriteRenderer sign = GameObject.Find("closed_sign").GetComponent<SpriteRenderer>();
		SpriteRenderer tape = GameObject.Find("police_tape").GetComponent<SpriteRenderer>();
		Engine.Frames(10);
		Assert.False(sign.enabled || tape.enabled);
		Globals.Rewards(new List<string> { "flag:fire_out" });
		Assert.True(World.RunUntil(() => sign.enabled, 10));
		Assert.Contains("[Story Prop] Show: closed_sign", World.Log);
		Assert.False(tape.enabled);
		Globals.Rewards(new List<string> { "clear:fire_out" });
		Assert.True(World.RunUntil(() => !sign.enabled, 10));
		Globals.Rewards(new List<string> { "flag:fire_out" });
		Engine.Frames(10);
		Assert.False(sign.enabled);
		NoFaults();
	}
}
