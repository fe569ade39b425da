/*
 * Leads the player to the single goal of a story event: Init finds the goal's spawn point, sends
 * this NPC's nav agent there and puts the player into Approach toward the same point, starting a
 * conversation if the event has one. When the agent reports back, DestinationReached stops the
 * talk, grants the event's rewards and done lists, disposes the person, removes this component and
 * sets the player to Interior or Idle.
 */
using UnityEngine;

public class GuideNPC : MonoBehaviour
{
	public Story.Event AttachedEvent { get; set; }

	private PolyNavAgent agent;

	private GameObject other;

	private bool enterInterior;

	private void DestinationReached(bool isReached)
    {
		if (AttachedEvent.conversations.Count > 0)
        {
			Game.Instance.conversations.TalkStop();
		}
		this.enabled = false;
		Globals.Rewards(AttachedEvent.rewards);
		Globals.Rewards(AttachedEvent.done);
		People.DisposePerson(this.gameObject);
		GameObject.Destroy(this);
		if (this.enterInterior)
		{
			Game.Instance.PC.Other = this.other;
			Game.Instance.PC.ChangeState(PlayerState.Interior);
		} else
		{
			Game.Instance.PC.ChangeState(PlayerState.Idle);
		}
	}

	public void Init(Story.Event _event)
    {
		this.enterInterior = false;
		this.AttachedEvent = _event;
		// Anything but exactly one goal only logs an error and leaves the guide without a
		// destination.
		if (_event.goals.Count != 1)
        {
			Debug.LogErrorFormat("[Guide NPC] Missing goal for event: {0}", new object[]
			{
				_event.name
			});
		}
        else
        {
			var spawnName = _event.goals[0];
			var pos = SpawnPointsPool.GetSpawn(spawnName).gameObject.transform.position;
			if (InteriorsManager.interiors.ContainsKey(spawnName))
			{
				this.enterInterior = true;
				this.other = InteriorsManager.interiors[spawnName].gameObject;
				Debug.Log("[Guide NPC] Guiding to interior: " + spawnName);
			}
			else
			{
				Debug.Log("[Guide NPC] Guiding to: " + spawnName);
			}
			Game.Instance.PC.UpdateSpeed();
			this.agent = GetComponent<PolyNavAgent>();

			if (_event.aux.Count == 0)
			{
				// Without an aux speed the guide moves 6% faster than the player, e.g. a player
				// speed of 100 gives 106; UpdateSpeed above refreshes currentSpeed first.
				this.agent.maxSpeed = Game.Instance.PC.currentSpeed * 1.06f;
			}
			else
			{
				this.agent.maxSpeed = _event.aux[0];
			}

			if (!this.agent.SetDestination(pos, this.DestinationReached))
			{
				Debug.LogWarning("[WalkerNPC] Destination is invalid");
			}
			Game.Instance.PC.destination = pos;
			Game.Instance.PC.ChangeState(PlayerState.Approach);
			if (AttachedEvent.conversations.Count > 0)
			{
				Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, this.gameObject, Globals.RandomElement<string>(AttachedEvent.conversations), null, null);
			}
		}
	}
}
