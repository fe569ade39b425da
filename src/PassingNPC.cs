/*
 * A crowd passerby that walks toward a destination on the crowd walkmesh and, on arrival, lowers
 * its generator's count, leaves the crowd and despawns to the People pool. Pool spawn and despawn
 * hooks reset its position, cached actor and flags so reused instances start clean.
 */
using UnityEngine;

[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(AutoAnimate))]
public class PassingNPC : MonoBehaviour
{
	[HideInInspector] public CrowdGenerator generator;
	[HideInInspector] public PolyNavAgent agent;
	public Transform spawn, despawn;
	public bool isSimplePasserby;
	public bool isPanicked;

	public Actor actor;

	void Awake()
	{
		agent = GetComponent<PolyNavAgent>();
	}

	public void ChangeDestination(Vector3 destination, float speedMultiplier = 1.5f, bool dontDespawn = false)
	{
		// Destinations off the walkmesh are ignored, leaving the current path untouched.
		if (Game.Instance.crowdGenerator.walkmesh.PointIsValid(destination))
		{
			agent.enabled = true;

			// Without a callback, the person stays spawned after arriving.
			if (dontDespawn)
				agent.SetDestination(destination, null);
			else
				agent.SetDestination(destination, DestinationCallback);
			
			// Max speed is random between speed and speed × multiplier: speed 2 with multiplier 3
			// gives 2 to 6.
			agent.maxSpeed = Random.Range(actor.speed, actor.speed * speedMultiplier);
		}
	}

	/// <summary>
	/// Runs whether or not the target was reached; generator must be set.
	/// </summary>
	public void DestinationCallback(bool reached)
	{
		generator.peopleNow--;
		StoryManager.RemoveFromCrowd(gameObject);
		PathologicalGames.PoolManager.Pools["People"].Despawn(transform);
	}

	void OnSpawned()
	{
		transform.localPosition = Vector3.zero;
		actor = GetComponent<Actor>();
	}

	void OnDespawned()
	{
		transform.localPosition = Vector3.zero;
		agent.enabled = false;

		// Flags are cleared so a reused instance can panic again.
		isSimplePasserby = false;
		isPanicked = false;
	}
}
