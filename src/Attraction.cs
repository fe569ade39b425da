/*
 * Turns passersby near a story event's spawn point into spectators and, from time to time, has one
 * of them speak a line when the player is near. Init reads the event's spawn and aux values, then
 * starts a scan every 2 seconds (AttractPeople) and a chat loop that reschedules itself
 * (InvokeChat). AttractPeople adds an AttractedNPC component to the NPCs it picks and records them
 * in spectators, which RemoveAttractedNPC lets outside code shrink. Update checks the event's
 * leave conditions and, once they hold, releases every spectator and destroys this object.
 */
using UnityEngine;
using System.Collections.Generic;

public class Attraction : MonoBehaviour
{
    private Story.Event storyEvent;
    private GameObject spawn;
    private float minDistance;
    private float maxDistance;
    private float attractChance;
    private float minAttractDuration;
    private float maxAttractDuration;
    /// <summary>
    /// Limit on the player's distance, as returned by GetDistanceToPC, within which a spectator may
    /// start a chat.
    /// </summary>
    private float minDistanceToChat = 400f;

    private List<Collider2D> colliders = null;
    private List<AttractedNPC> spectators = null;

    bool isReadyToDestroy = false;

    /// <summary>
    /// Expects aux to hold at least five values: [0] inner radius, [1] scan radius, [2] attract
    /// chance in percent, and [3] and [4], which go to each AttractedNPC's Init.
    /// </summary>
    public void Init(Story.Event storyEvent)
    {
        this.storyEvent = storyEvent;

        if (this.storyEvent.spawns.Count == 0)
        {
            Debug.LogError("[Attraction] Require field 'spawn' is undefined");
        }
        if (this.storyEvent.aux.Count == 0)
        {
            Debug.LogError("[Attraction] Require field 'aux' is undefined");
        }
        if (this.storyEvent.conversations.Count == 0)
        {
            Debug.LogError("[Attraction] Require field 'conversations' is undefined");
        }

        spawn = SpawnPointsPool.GetAttractionSpawn(storyEvent.spawns[0]).gameObject;
        minDistance = storyEvent.aux[0];
        maxDistance = storyEvent.aux[1];
        attractChance = storyEvent.aux[2];
        spectators = new List<AttractedNPC>();
        // The first scan runs at once and repeats every 2 s. The first chat waits a random 1 to 3
        // s.
        InvokeRepeating("AttractPeople", 0f, 2f);
        Invoke("InvokeChat", Random.Range(1f, 3f));
    }

    private void AttractPeople()
    {
        // Takes every collider within maxDistance of the spawn. The filters below narrow these to
        // NPC feet.
        colliders = new List<Collider2D>(Physics2D.OverlapCircleAll(spawn.transform.position, maxDistance));
        foreach (Collider2D c in colliders)
        {
            // Read after the name filter, and only for colliders that have a parent.
            if (c.transform.name != "Feet" || c.transform.parent == null)
                continue;

            // The NPC is the object that owns the Feet collider.
            GameObject npc = c.transform.parent.gameObject;

            // Skips an NPC that has the same name as this object.
            if (gameObject.name == npc.name)
                continue;

            // NPCs inside minDistance are skipped, so only those in the ring between aux[0] and
            // aux[1] can be attracted.
            if (Vector2.Distance(npc.transform.position, spawn.transform.position) < minDistance)
                continue;

            PassingNPC passingNPC = npc.GetComponent<PassingNPC>();

            // Needs a PassingNPC that is still a simple passerby. Clearing that flag below keeps
            // an NPC from being attracted again on later scans.
            if (!passingNPC || !passingNPC.isSimplePasserby)
                continue;

            // aux[2] is a percentage: a value of 25 gives each eligible NPC a 0.25 chance on every
            // scan.
            if (Random.value < attractChance * 0.01f)
            {
                passingNPC.agent.Stop();
                passingNPC.isSimplePasserby = false;

                AttractedNPC attractedNpc = npc.AddComponent<AttractedNPC>();
                attractedNpc.passingNPC   = passingNPC;
                attractedNpc.spawn        = spawn;
                attractedNpc.parent       = this;
                attractedNpc.Init(storyEvent.aux[3], storyEvent.aux[4]);
                spectators.Add(attractedNpc);
            }
        }
    }

    /// <summary>
    /// Both schedules are cancelled first, so no new spectator or chat appears while the current
    /// ones are released. The backward loop keeps indices valid even if entries are removed during
    /// it.
    /// </summary>
    private void UnattractPeople()
    {
        CancelInvoke("AttractPeople");
        CancelInvoke("InvokeChat");
        for (int i = spectators.Count - 1; i >= 0; i--)
        {
            spectators[i].ForceGoAway();
        }

        spectators.Clear();
    }

    public void RemoveAttractedNPC(AttractedNPC npc)
    {
        spectators.Remove(npc);
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound, so the index runs from 0 to count-1. The
    /// next call is always scheduled 5 to 10 s later, whether or not a chat happened.
    /// </summary>
    private void InvokeChat()
    {
        int spectatorsCount   = spectators.Count;
        int conversationCount = storyEvent.conversations.Count;
        if (spectatorsCount > 0)
        {
            GameObject spectator = spectators[Random.Range(0, spectatorsCount)].gameObject;
            if (Game.Instance.PC.GetDistanceToPC(spectator.transform.position) < minDistanceToChat)
            {
                Game.Instance.conversations.Chat(spectator, storyEvent.conversations[Random.Range(0, conversationCount)]);
            }
        }
        Invoke("InvokeChat", Random.Range(5f, 10f));
    }

    private void Update()
    {
        // Destroy takes effect at the end of the frame. This flag stops teardown from running
        // twice before then.
        if (isReadyToDestroy)
            return;
        if (Globals.CheckConditions(storyEvent.conditionsLeave))
        {
            isReadyToDestroy = true;
            UnattractPeople();
            Destroy(gameObject);
        }
    }
}
