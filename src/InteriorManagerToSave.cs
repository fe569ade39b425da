/*
 * Captures the interiors manager's runtime state for saving. For each registered interior it keeps
 * the patron chance, both lock flags, collider state, attached event and interacting flag,
 * alongside the event lists, the intercom conversation table and the shared last random value.
 */
using UnityEngine;
using System.Collections.Generic;

public struct InteriorNPCToSave
{
	public float patronsChance;
    public bool isLockedForNewcomers;
    public bool isLockedForPatrons;
	public bool isCollider2dEnabled;
    public InteriorsManager.InteriorEvent attachedEvent;
    public bool interacting;

	public InteriorNPCToSave (float pC, bool iLFN, bool iLFP, bool iC2dE, InteriorsManager.InteriorEvent aE, bool i)
	{
		patronsChance = pC;
		isLockedForNewcomers = iLFN;
		isLockedForPatrons = iLFP;
		isCollider2dEnabled = iC2dE;
		attachedEvent = aE;
		interacting = i;
	}
}

public struct InteriorManagerStructToSave
{
	public int lastRandom;
	public Dictionary<string, InteriorNPCToSave> interiors;
	public Dictionary<string, List<InteriorsManager.InteriorEvent>> events;
	public Dictionary<string, List<string>[][]> intConversations;

	/// <summary>
	/// Building the struct takes a snapshot of the static state at that moment, so it must run
	/// after InteriorsManager has loaded.
	/// </summary>
	public InteriorManagerStructToSave(bool T = true)
	{
			lastRandom = InteriorNPC.lastRandom;
			interiors = new Dictionary<string, InteriorNPCToSave>();
			// An interior without patrons is stored with a chance of -1f.
			foreach(KeyValuePair<string, InteriorNPC> interiorEvent in InteriorsManager.interiors)
				interiors.Add(interiorEvent.Key, new InteriorNPCToSave((interiorEvent.Value.patrons == null)?-1f:interiorEvent.Value.patrons.chance, interiorEvent.Value.isLockedForNewcomers, interiorEvent.Value.isLockedForPatrons, interiorEvent.Value.collider2denabled, interiorEvent.Value.attachedEvent, interiorEvent.Value.interacting));

			events = new Dictionary<string, List<InteriorsManager.InteriorEvent>>();
			// Only the dictionary is new; the event lists inside it are the same objects the
			// manager holds, so later changes to them show in the snapshot.
			foreach(KeyValuePair<string, List<InteriorsManager.InteriorEvent>> interiorsEvent in InteriorsManager.Instance.eventsToSave)
				events.Add(interiorsEvent.Key, interiorsEvent.Value);
			
			intConversations = new Dictionary<string, List<string>[][]>();
			// As with events, the per-interior arrays are shared with
			// InteriorsManager.intConversations rather than copied.
			foreach(KeyValuePair<string, List<string>[][]> interiorsConversation in InteriorsManager.intConversations)
				intConversations.Add(interiorsConversation.Key, interiorsConversation.Value);
	}
}
