using UnityEngine;
using PathologicalGames;

// Pooled crowd person that walks from its spawn to a spot, watches for a while and walks on to its
// despawn (the second half of its walk), where it goes back to the "People" pool. Every pooled
// passer-by carries one, disabled until the crowd or an attraction makes it a spectator.
[RequireComponent(typeof(PolyNavAgent))]
public class SpectatorNPC : MonoBehaviour
{
	private const float WATCH_TIME_MIN = 5f;
	private const float WATCH_TIME_MAX = 15f;

	[HideInInspector] public Transform spawn;
	[HideInInspector] public Transform despawn;
	[HideInInspector] public Transform destination;
	[HideInInspector] public bool onSecondHalf;

	public PolyNavAgent agent { get; private set; }

	private Actor actor;
	private AutoAnimate autoAnimate;
	private Animator animator;

	private void Awake()
	{
		agent = GetComponent<PolyNavAgent>();
		actor = GetComponent<Actor>();
		autoAnimate = GetComponent<AutoAnimate>();
		animator = GetComponent<Animator>();
	}

	// Starts (or, from a save, resumes) the walk. A person without a spawn is no spectator, so
	// restored passers-by are left to their PassingNPC.
	public void Init()
	{
		if (spawn == null)
		{
			return;
		}
		enabled = true;
		if (despawn == null)
		{
			despawn = OtherSpawn(spawn);
		}
		if (onSecondHalf)
		{
			GoAway();
			return;
		}
		if (destination == null)
		{
			destination = OtherSpawn(spawn);
		}
		WalkTo(destination.position);
	}

	// A passer-by drawn to a spot on its way: it watches there, then carries on to its despawn.
	public void Init(Vector3 spot)
	{
		enabled = true;
		onSecondHalf = false;
		if (despawn == null)
		{
			PassingNPC passingNPC = GetComponent<PassingNPC>();
			despawn = passingNPC != null && passingNPC.despawn != null ? passingNPC.despawn : SpawnPointsPool.GetRandomSpawn();
		}
		WalkTo(spot);
	}

	private Transform OtherSpawn(Transform from)
	{
		// A pool with one spawn point gives the same one back after a few tries.
		Transform other = SpawnPointsPool.GetRandomSpawn();
		for (int i = 0; i < 10 && other == from; i++)
		{
			other = SpawnPointsPool.GetRandomSpawn();
		}
		return other;
	}

	private void WalkTo(Vector3 position)
	{
		agent.enabled = true;
		agent.maxSpeed = actor != null ? actor.speed : agent.maxSpeed;
		if (!agent.SetDestination(position, SpotReached))
		{
			Debug.LogWarning("[SpectatorNPC] Destination is invalid");
		}
	}

	private void SpotReached(bool isReached)
	{
		agent.Stop();
		if (autoAnimate != null)
		{
			autoAnimate.enabled = false;
		}
		if (animator != null)
		{
			animator.Play("stand_back", -1, 0);
		}
		Invoke("GoAway", Random.Range(WATCH_TIME_MIN, WATCH_TIME_MAX));
	}

	private void GoAway()
	{
		if (autoAnimate != null)
		{
			autoAnimate.enabled = true;
		}
		onSecondHalf = true;
		agent.enabled = true;
		if (!agent.SetDestination(despawn.position, DespawnReached))
		{
			Debug.LogWarning("[SpectatorNPC] Destination is invalid");
		}
	}

	private void DespawnReached(bool isReached)
	{
		Game.Instance.crowdGenerator.peopleNow--;
		StoryManager.RemoveFromCrowd(gameObject);
		if (PoolManager.Pools["People"].IsSpawned(transform))
		{
			PoolManager.Pools["People"].Despawn(transform);
		}
	}

	private void OnDespawned()
	{
		CancelInvoke("GoAway");
		spawn = null;
		despawn = null;
		destination = null;
		onSecondHalf = false;
		enabled = false;
	}
}
