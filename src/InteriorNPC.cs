/*
 * Runs a door into an interior: it holds the attached event, places the player and up to two
 * pooled people on three named nodes inside the interior, and puts everything back afterwards.
 * Start must run first. It fills the level list and builds the nodes, and the nodes are given
 * bubble placements by their x order. InitInteriorActors records each occupant's previous parent
 * so that RemoveInteriorActors can restore it. ShowInterior toggles the interior's visibility and
 * shadow occluding. EnterConversation and ExitConversation set and clear the global flags for the
 * event. Update drives the tap highlight and closes the door half a second after OpenDoor.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;

public class InteriorNPC : InterfaceBase, IClickable, ITalkable
{
	/// <summary>
	/// All three nodes stay null when interiorObject is unassigned, because FindInteriorsInChildren
	/// returns early.
	/// </summary>
	public InteriorNode playerNode { get; private set; }
	public InteriorNode middleNode { get; private set; }
	public InteriorNode actorNode { get; private set; }
	/// <summary>
	/// When true, the player avatar is not switched on and each spawned occupant's SpriteRenderer
	/// is disabled, though the occupants are still placed and tracked.
	/// </summary>
	public bool isEmpty;
	public GameObject doorHighlight;
	public Animator doorAnimator;
	public Transform spawn;
	public SpriteRenderer phoneBoothRenderer;
	public Transform interiorObject;
	public Patrons patrons;
	/// <summary>
	/// Applied to interiorObject at the end of InitInteriorActors; ShowInterior resets the scale to
	/// one.
	/// </summary>
	public float interiorScale = 2.55f;

	public string doorSound;
	public bool isLockedForNewcomers;
	public bool isLockedForPatrons;

	public bool collider2denabled
	{
		get { return collider2d.enabled; }
		// The setter does nothing when Start found no BoxCollider2D.
		set { if (collider2d != null) collider2d.enabled = value; }
	}

	public bool IsClickable
	{
		get { return attachedEvent != null; }
	}

	/// <summary>
	/// Snapshot of one occupant. RemoveInteriorActors uses lastParent to reparent it, and type
	/// ("player", "actor" or "middle") is the key GetInteriorActor searches by.
	/// </summary>
	public class InteriorActor
	{
		public GameObject go;
		public Actor actor;
		public Transform lastParent;
		public string type;
		public InteriorActor(GameObject go, Actor actor, Transform lastParent, string type)
		{
			this.go = go;
			this.actor = actor;
			this.lastParent = lastParent;
			this.type = type;
		}
	}

	/// <summary>
	/// One standing spot inside the interior, with the speech bubble placement that
	/// SetNodesPlacement assigns to it.
	/// </summary>
	public class InteriorNode
	{
		public Transform transform;
		public Bubble.Placement placement;
	}
	
	/// <summary>
	/// Occupants other than the player; rebuilt on each InitInteriorActors.
	/// </summary>
	private List<GameObject> currentActors;
	private List<InteriorActor> interiorActors;

	private bool doorOpen;
	/// <summary>
	/// Seconds left before Update closes a door that OpenDoor opened.
	/// </summary>
	private float doorOpenCooldown;

	private BoxCollider2D collider2d;
	/// <summary>
	/// Set by OnMouseDown and consumed by the next mouse-button-down check in Update.
	/// </summary>
	private bool highlight;

	/// <summary>
	/// Builds the levels list as this object followed by children tagged Level in name order. For
	/// example, children named L2 and L1 give [self, L1, L2]. GetActorObject indexes this list with
	/// the event level.
	/// </summary>
	void Start()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.tag == "Level")
				levels.Add(child.gameObject);
		}
		levels.Sort((x, y) => x.name.CompareTo(y.name));
		levels.Insert(0, gameObject);

		// Nodes must exist before SetNodesPlacement reads their transforms.
		FindInteriorsInChildren();
		SetNodesPlacement();

		collider2d = GetComponent<BoxCollider2D>();
		if (doorHighlight != null)
			doorHighlight.SetActive(false);
	}

	private void SetNodesPlacement()
	{
		if (interiorObject == null) return;

		List<InteriorNode> nodeList = new List<InteriorNode>();
		nodeList.Add(playerNode);
		nodeList.Add(middleNode);
		nodeList.Add(actorNode);
		
		// Roles are ignored here; only world x matters. The leftmost node gets BottomRight, the
		// next Bottom, the rightmost BottomLeft. A missing child node leaves a null transform,
		// which throws at this line.
		nodeList = nodeList.OrderBy(p => p.transform.position.x).ToList();

		nodeList[0].placement = Bubble.Placement.BottomRight;
		nodeList[1].placement = Bubble.Placement.Bottom;
		nodeList[2].placement = Bubble.Placement.BottomLeft;
	}

	private void FindInteriorsInChildren()
	{
		if (interiorObject == null) return;
		
		// Find only searches direct children of interiorObject by name. Bottom is a default until
		// SetNodesPlacement runs.
		playerNode = new InteriorNode { transform = interiorObject.Find("player"), placement = Bubble.Placement.Bottom };
		middleNode = new InteriorNode { transform = interiorObject.Find("middle"), placement = Bubble.Placement.Bottom };
		actorNode = new InteriorNode { transform = interiorObject.Find("actor"), placement = Bubble.Placement.Bottom };
	}

	public Vector3 GetDestination(PolyNav2D walkmesh)
	{
		// The destination is always this object's own position.
		return transform.position;
	}

	public PlayerState GetState()
	{
		// Requires attachedEvent and an interiorDefaults entry for its interior; the intercom flag
		// picks the Intercom state over Interior.
		return InteriorsManager.interiorDefaults[attachedEvent.interior].intercom ? PlayerState.Intercom : PlayerState.Interior;
	}

	public GameObject GetActorObject()
	{
		// Clamps the level to the last entry. For example, level 5 with three entries returns
		// index 2. With no event attached, the object itself is returned.
		if (attachedEvent != null)
			return levels[Mathf.Min(attachedEvent.level, levels.Count - 1)];

		return gameObject;
	}

	public void SetOptionalInteriorScript(bool enabled)
	{
		IOptionalInterior optionalInterior = GetComponent<IOptionalInterior>();
		
		if (optionalInterior != null)
			optionalInterior.SetActive(enabled);
	}
	
	public void ShowInterior(bool isVisible)
	{
		if (interiorObject != null)
		{
			// Scale is reset before toggling; InitInteriorActors later applies interiorScale.
			interiorObject.localScale = Vector3.one;
			
			if (patrons != null)
			{
				// Patrons appear with a 0.5 chance unless the interior is locked for them, in
				// which case the chance is 0.
				if (!isLockedForPatrons)
					patrons.chance = 0.5f;
				else
					patrons.chance = 0f;
			}

			interiorObject.gameObject.SetActive(isVisible);

			if (isVisible)
			{
				if (!string.IsNullOrEmpty(doorSound))
					Sounds.PostEvent(doorSound, gameObject);
				
				Game.Instance.gameCamera.AddShadowOccluder(interiorObject.gameObject);
			}
			else
			{
				Game.Instance.gameCamera.RemoveShadowOccluder(interiorObject.gameObject);
			}

			// The positioner, when present, is told about every show and hide.
			if (interiorObject.GetComponent<InteriorPositioner>() != null)
			{
				if (isVisible)
					interiorObject.GetComponent<InteriorPositioner>().OnShowInterior();
				else
					interiorObject.GetComponent<InteriorPositioner>().OnHideInterior();
			}
		}
	}
	
	/// <summary>
	/// Requires interiorObject, the nodes and attachedEvent, which is read even when the list names
	/// no roles. The player is always recorded first. Each record captures the current parent
	/// before SetParent moves the object onto its node.
	/// </summary>
	public void InitInteriorActors(List<string> actors)
	{
		if (interiorObject != null)
		{
			People people = Game.Instance.people;
			
			currentActors = new List<GameObject>();
			interiorActors = new List<InteriorActor>();

			GameObject actorGO = null;

			Game.Instance.PC.transform.position = playerNode.transform.position;

			InteriorActor interiorActor;
			
			interiorActor = new InteriorActor(
				Game.Instance.PC.gameObject, 
				Game.Instance.PC.actor,
				Game.Instance.PC.transform.parent,
				"player"
			);
			
			AddInteriorActor(interiorActor);
			
			Game.Instance.PC.transform.SetParent(playerNode.transform);
			
			if(!isEmpty)
				Game.Instance.PC.avatar.SetActive(true);
			
			SwitchLayer.Layer(Game.Instance.PC.avatar, "Top");

			// Maps each node to the transform standing on it. For the player this is the avatar
			// transform, not the root object.
			Actors[playerNode.transform] = Game.Instance.PC.AvatarTransform;

			// The actor slot is filled when requested or when the event names an actor. The
			// event's actor wins, then the interiorDefaults entry keyed by this object's name,
			// then a random weighted person.
			if (actors.Contains("actor") || !string.IsNullOrEmpty(attachedEvent.actor))
			{
				actorGO = null;

				if (string.IsNullOrEmpty(attachedEvent.actor))
				{
					if (InteriorsManager.interiorDefaults.ContainsKey(name))
						actorGO = people.GetPerson(people.GetActor(InteriorsManager.interiorDefaults[name].actor));
				}
				else
				{
					actorGO = people.GetPerson(people.GetActor(attachedEvent.actor));
				}

				if (actorGO == null)
					actorGO = people.GetRandomPerson();

				Debug.Log("[Interior NPC] Actor: " + actorGO.name);
				
				interiorActor = new InteriorActor(
					actorGO, 
					actorGO.GetComponent<Actor>(),
					actorGO.transform.parent,
					"actor"
				);

				AddInteriorActor(interiorActor);
				
				actorGO.transform.SetParent(actorNode.transform);
				// Position is set after reparenting so the person lands exactly on the node.
				actorGO.transform.position = actorNode.transform.position;
				Actors[actorNode.transform] = actorGO.transform;

				if (isEmpty)
					actorGO.GetComponent<SpriteRenderer>().enabled = false;
				
				currentActors.Add(actorGO);
				SwitchLayer.Layer(actorGO, "Top");
			}

			if (actors.Contains("middle") || !string.IsNullOrEmpty(attachedEvent.middle))
			{
				actorGO = null;

				// The middle slot uses the event's middle name, else a random person;
				// interiorDefaults is not consulted.
				if (!string.IsNullOrEmpty(attachedEvent.middle))
					actorGO = people.GetPerson(people.GetActor(attachedEvent.middle));
				
				if (actorGO == null)
					actorGO = people.GetRandomPerson();
				
				Debug.Log("[Interior NPC] Middle: " + actorGO.name);
				
				interiorActor = new InteriorActor(
					actorGO, 
					actorGO.GetComponent<Actor>(),
					actorGO.transform.parent,
					"middle"
				);

				AddInteriorActor(interiorActor);
				
				actorGO.transform.SetParent(middleNode.transform);
				actorGO.transform.position = middleNode.transform.position;
				Actors[middleNode.transform] = actorGO.transform;

				if (isEmpty)
					actorGO.GetComponent<SpriteRenderer>().enabled = false;
				
				currentActors.Add(actorGO);
				SwitchLayer.Layer(actorGO, "Top");
			}

			// Scaled last, so everyone already parented to the nodes scales with the interior.
			interiorObject.localScale = Vector3.one * interiorScale;
		}
	}

	private void AddInteriorActor(InteriorActor ia)
	{
		ia.actor.isInterior = true;
		interiorActors.Add(ia);
	}

	/// <summary>
	/// Returns the first record of that type, or null. Needs InitInteriorActors to have run so the
	/// list exists.
	/// </summary>
	public InteriorActor GetInteriorActor(string type)
	{
		for (int i = 0; i < interiorActors.Count; i++)
		{
			if (interiorActors[i].type == type)
			{
				return interiorActors[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Undoes InitInteriorActors for every record: clears the interior flag, reparents, returns
	/// pooled people to the pool and restores the Actors sorting layer. The Actors map and
	/// currentActors are left as they are.
	/// </summary>
	public void RemoveInteriorActors()
	{
		if (interiorObject != null)
		{
			if (interiorActors == null) return;
			
			for (int i = 0; i < interiorActors.Count; i++)
			{
				InteriorActor ia = interiorActors[i];
				ia.actor.isInterior = false;
				
				ia.go.transform.SetParent(ia.lastParent);
				// Scale reset undoes the scale picked up under the scaled interior.
				ia.go.transform.localScale = Vector3.one;

				if (PathologicalGames.PoolManager.Pools["People"].IsSpawned(ia.go.transform))
					PathologicalGames.PoolManager.Pools["People"].Despawn(ia.go.transform);
				
				SwitchLayer.Layer(ia.go, "Actors");
			}

			interiorActors.Clear();
		}
	}

	private void OnMouseEnter()
	{
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			// Highlights whenever the game is not paused, or when the event is clickable and the
			// player is free.
			if ((IsClickable && Game.Instance.PC.NotBusy) || !Game.IsPaused)
			{
				if (doorHighlight != null)
					doorHighlight.SetActive(true);
			}
		}
	}

	private void OnMouseExit()
	{
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			if (doorHighlight != null)
				doorHighlight.SetActive(false);
		}
	}

	private void OnMouseDown()
	{
		highlight = true;
	}

	public static int lastRandom = 0;

	/// <summary>
	/// Avoids repeating the previous pick: with 3 conversations and lastRandom 1, a roll of 1
	/// becomes 2. lastRandom is static and so shared by all doors. With one conversation the result
	/// is always 0.
	/// </summary>
	public string GetConversation()
	{
		int rnd = Random.Range(0, attachedEvent.conversations.Count);
		if (rnd == lastRandom)
		{
			rnd++;
			rnd = rnd % attachedEvent.conversations.Count;
		}
		lastRandom = rnd;
		
		string conv = attachedEvent.conversations[rnd];
		Debug.Log("[Interior NPC] Selected conversation: " + conv);
		return conv;
	}

	public void EnterConversation()
	{
		// Sleep grows with level: level 2 gives 300 + 200 = 500.
		Globals.Sleep = 300 + attachedEvent.level * 100;
		
		Globals.SetDailyFlag(attachedEvent.name);
		Globals.SetActive(attachedEvent.name);
		Globals.SetDailyFlag(attachedEvent.interior);
		interacting = true;

		// The collider stays off for the conversation; ExitConversation turns it back on only for
		// events marked multiple.
		SetCollider(false);
	}

	public void ExitConversation()
	{
		SwitchLayer.Layer(Game.Instance.PC.avatar, "Actors");
		
		if (attachedEvent != null)
		{
			// A single-use event is closed by setting endTime to startTime, both on this event and
			// on every event with the same no across all InteriorsManager lists.
			if (!attachedEvent.multiple)
			{
				attachedEvent.endTime = attachedEvent.startTime;
				foreach (string ev in InteriorsManager.Instance.events.Keys)
				{
					foreach (InteriorsManager.InteriorEvent ie in InteriorsManager.Instance.events[ev])
					{
						if (ie.no == attachedEvent.no)
							ie.endTime = ie.startTime;
					}
				}
			}
			else
			{
				collider2d.enabled = true;
			}
		}

		Globals.ClearActive(attachedEvent.name);

		Globals.Rewards(attachedEvent.rewards);

		interacting = false;
	}

	public void SetCollider(bool value)
	{
		collider2d.enabled = value;
	}
	
	public void OpenDoor()
	{
		if (doorAnimator == null) return;
		
		doorOpenCooldown = 0.5f;
		doorOpen = true;
		
		// Animator state names are the controller name plus "_open" or "_closed"; the 0.5 s
		// cooldown is counted down in Update.
		string doorOpenState = doorAnimator.runtimeAnimatorController.name + "_open";
		doorAnimator.Play(doorOpenState);
	}

	public void CloseDoor()
	{
		string doorCloseState = doorAnimator.runtimeAnimatorController.name + "_closed";
		doorAnimator.Play(doorCloseState);
	}

	void Update()
	{
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			// On TV platforms, membership in the emulator's outline list replaces real hover each
			// frame.
			if (MouseEmulatorScript.instance.listOfOutliners.Contains(this))
			{
				OnMouseEnter();
			}
			else
			{
				OnMouseExit();
			}
		}

		// A click on this door (flagged by OnMouseDown) shows the highlight if allowed; a click
		// anywhere else hides it.
		if (Input.GetMouseButtonDown(0))
		{
			if (highlight)
			{
				if ((IsClickable && Game.Instance.PC.NotBusy) || !Game.IsPaused)
				{
					if (doorHighlight != null)
						doorHighlight.SetActive(true);
				}
				highlight = false;
			}
			else if(doorHighlight != null)
				doorHighlight.SetActive(false);
		}

		// Once the cooldown runs out, the door is closed and the flag cleared, so CloseDoor runs
		// only once per OpenDoor.
		if (doorOpen)
		{
			if (doorOpenCooldown > 0)
			{
				doorOpenCooldown -= Time.deltaTime;
			}
			else
			{
				CloseDoor();
				doorOpen = false;
			}
		}
	}

	[HideInInspector] public InteriorsManager.InteriorEvent attachedEvent;

	/// <summary>
	/// Node transform to occupant transform; entries are overwritten per node on each
	/// InitInteriorActors.
	/// </summary>
	public Dictionary<Transform, Transform> Actors = new Dictionary<Transform, Transform>();
	[HideInInspector] public bool interacting;

	/// <summary>
	/// Filled in Start; index 0 is this object.
	/// </summary>
	private List<GameObject> levels = new List<GameObject>();
}
