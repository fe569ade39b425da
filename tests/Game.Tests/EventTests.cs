using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using PathologicalGames;
using UnityEngine;
using Xunit;

// Story events with more than one person (G6, G7, G18-G20): arrests, the robbery, spectators, interiors, the fire. The
// street of NpcTests plus the traffic lanes and the middle slot the police, robbers and firemen park at.
public partial class NpcTests
{
	static readonly string[] Traffic = { "CarManager", "TrafficManager", "@TrafficLanes/SlowLeftLane/Waypoint 0", "@TrafficLanes/SlowLeftLane/Waypoint 1",
		"@TrafficLanes/FastLeftLane/Waypoint 0", "@TrafficLanes/FastLeftLane/Waypoint 1", "@TrafficLanes/FastRightLane/Waypoint 0", "@TrafficLanes/FastRightLane/Waypoint 1" };

	// What the authored prefabs and trees hold and the host does not: the officer's and firemen's components on their
	// pooled people, AutoAnimate and the People layer on every person, the variables the arrest and fireman trees declare; the arrest cloud's sprite; one middle slot.
	static void Lanes()
	{
		Game.Instance.gameCamera.viewportLeft = -600f;
		Game.Instance.gameCamera.viewportRight = 600f;
		foreach (string lane in new[] { "SlowLeftLane", "FastLeftLane", "FastRightLane" })
		{
			GameObject.Find("TrafficLanes/" + lane + "/Waypoint 0").transform.position = new Vector3(800f, -100f, 0f);
			GameObject.Find("TrafficLanes/" + lane + "/Waypoint 1").transform.position = new Vector3(-800f, -100f, 0f);
		}
		GameObject slot = new GameObject("Slot 09");
		slot.transform.position = new Vector3(0f, -100f, 0f);
		TrafficManager.Instance.middleSlots = new List<GameObject> { slot };
		if (pc.arrestCloudPrefab.GetComponent<SpriteRenderer>() == null) pc.arrestCloudPrefab.AddComponent<SpriteRenderer>();
		SpawnPool people = PoolManager.Pools["People"];
		foreach (Transform prefab in people.prefabs.Values)
		{
			prefab.gameObject.layer = LayerMask.NameToLayer("People");
			if (prefab.GetComponent<AutoAnimate>() == null) prefab.gameObject.AddComponent<AutoAnimate>().enabled = false;
		}
		if (people.prefabs["policewoman1"].GetComponent<PolicemanNPC>() == null) people.prefabs["policewoman1"].gameObject.AddComponent<PolicemanNPC>();
		if (people.prefabs["fireman"].GetComponent<FiremanNPC>() == null) Engine.Wire(people.prefabs["fireman"].gameObject.AddComponent<FiremanNPC>());
		foreach (ExternalBehaviorTree tree in Game.Instance.trees.trees.Values)
		{
			BehaviorSource source = tree.GetBehaviorSource();
			source.SetVariable("path", new SharedObject());
			source.SetVariable("destination", new SharedVector3());
			source.SetVariable("driver", new SharedGameObject());
		}
	}

	// G6: the fleeing shoplifter is highlighted near the player, detained with the handcuffs, the squad car comes, the
	// officer walks the prisoner to it and drives off; the thief counts as caught and the event's rewards are given.
	[Fact]
	public void AFleeingShoplifterIsArrestedAndTakenToThePoliceCar()
	{
		Random.InitState(3);
		Street(2, "r_02_shoplifter", false, true, Traffic);
		Lanes();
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
		Assert.DoesNotContain("Exception", err.ToString());
	}
}
