/*
 * Loads actor definitions and actor groups from two JSON resources in Awake and spawns people from
 * the People pool. Each spawn gets a definition's material, attachment and speed and is registered
 * with InGameSaveManager. Random picks are weighted by each definition's random value, and groups
 * resolve to a random member name. The save structs snapshot a spawned actor's position,
 * definition, index and per-role NPC data. Panic sends nearby simple passersby fleeing to the
 * crowd's far sides.
 */
using UnityEngine;
using DG.Tweening;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Snapshot without an object reference; OT must not be null.
/// </summary>
public struct ActorToSaveStructWithoutGameObject
{
	public Vector3 position;
	public People.ActorDefinition actorDefinition;
	public int actorIndex;
	
	public PassingNPCToSave pNTS;
	public SpectatorNPCToSave sNTS;
	public DriverNPCToSave dNTS;

	public ActorToSaveStructWithoutGameObject(
		Transform OT,
		People.ActorDefinition AD,
		int AI,
		PassingNPCToSave PNTS,
		SpectatorNPCToSave SNTS,
		DriverNPCToSave DNTS)
	{
		position = OT.position;
		actorDefinition = AD;
		actorIndex = AI;
		
		pNTS = PNTS;
		sNTS = SNTS;
		dNTS = DNTS;
	}
}

/// <summary>
/// With a null transform, the position falls back to Vector3.zero.
/// </summary>
public struct ActorToSaveStruct
{
	public GameObject wholeObject;
	public Transform objectTransform;
	public Vector3 position;
	public People.ActorDefinition actorDefinition;
	public int actorIndex;

	public PassingNPCToSave pNTS;
	public SpectatorNPCToSave sNTS;
	public DriverNPCToSave dNTS;

	public ActorToSaveStruct(
		GameObject WO,
		Transform OT,
		People.ActorDefinition AD,
		int AI,
		PassingNPCToSave PNTS,
		SpectatorNPCToSave SNTS,
		DriverNPCToSave DNTS)
	{
		wholeObject = WO;
		objectTransform = OT;
		if (OT != null)
		{
			position = OT.position;
		}
		else
		{
			position = Vector3.zero;
		}
		actorDefinition = AD;
		actorIndex = AI;
		
		pNTS = PNTS;
		sNTS = SNTS;
		dNTS = DNTS;
	}
}

public struct PassingNPCToSave
{
	public Vector3 spawnPos;
	public Vector3 despawnPos;
	public bool isSimplePasserby;
	public bool isPanicked;
	/// <summary>
	/// Marks real data. A default struct and the bool constructor both leave it false, whatever the
	/// argument; GetPerson stores such unused entries.
	/// </summary>
	public bool isUsed;

	public PassingNPCToSave(Vector3 spwn, Vector3 dspwn, bool sSmplPssrby, bool sPnckd)
	{
		spawnPos = spwn;
		despawnPos = dspwn;
		isSimplePasserby = sSmplPssrby;
		isPanicked = sPnckd;
		isUsed = true;
	}

	public PassingNPCToSave(bool notUsed)
	{
		spawnPos = Vector3.zero;
		despawnPos = Vector3.zero;
		isSimplePasserby = false;
		isPanicked = false;
		isUsed = false;
	}
}

public class People : MonoBehaviour
{
	public class ActorDefinition
	{
		public string name;
		public string model;
		public string material;
		public string attachment;
		public bool spectator;
		public bool driver;
		public int random;
		public float speed;
	}

	/// <summary>
	/// Property names match the JSON keys.
	/// </summary>
	private class ActorsRow
	{
		public string NAME { get; set; }
		public string MODEL { get; set; }
		public string MATERIAL { get; set; }
		public string ATTACHMENT { get; set; }
		public float SPEED { get; set; }
		public int RANDOM { get; set; }
	}

	public class ActorGroupsRow
	{
		public string NAME { get; set; }
		public List<string> ACTORS { get; set; }
	}

	private Material GetMaterial(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		// A name ending in "0" gets a random suffix 1 to 6, since the max is exclusive: "coat0"
		// loads one of coat1 to coat6.
		if (name.EndsWith("0"))
		{
			int lvl = UnityEngine.Random.Range(1, 7);
			name = name.Substring(0, name.Length - 1) + lvl;
		}
		
		Material mat = Resources.Load(name) as Material;
		
		if (mat == null)
		{
			Debug.LogError("[People] Material not loaded: " + name);
		}
		
		return mat;
	}

	/// <summary>
	/// Weighted pick: with weights [3, 0, 2] in that order, total 5 and roll 4, the first is
	/// skipped (4 − 3 = 1), the zero weight is skipped, and 1 &lt; 2 selects the third. With total
	/// 0, nothing is chosen and GetPerson returns null.
	/// </summary>
	public GameObject GetRandomPerson()
	{
		ActorDefinition person = null;
		int rnd = UnityEngine.Random.Range(0, totalRandom);
		foreach (KeyValuePair<string, ActorDefinition> pair in actors)
		{
			if(pair.Value.random != 0 && rnd < pair.Value.random)
			{
				person = pair.Value;
				break;
			}

			rnd -= pair.Value.random;
		}
		
		return GetPerson(person);
	}

	public GameObject GetRandomDriver()
	{
		return GetRandomGroupActor("drivers");
	}

	public GameObject GetRandomSpectator()
	{
		return GetRandomGroupActor("spectators");
	}

	public ActorDefinition GetActor(string name)
	{
		// A group name is first swapped for a random member. Keys are lowercase, so names must be
		// too.
		if(IsGroup(name))
			name = Globals.RandomElement(groups[name]);

		if (actors.ContainsKey(name))
			return actors[name];

		Debug.LogError("[People] Actor not found: " + name);
		return null;
	}

	public GameObject GetRandomGroupActor(string group)
	{
		if (groups.ContainsKey(group))
		{
			string actor = Globals.RandomElement(groups[group]);
			return GetPerson(GetActor(actor));
		}

		Debug.LogError("[People] Invalid group name: " + group);
		return null;
	}

	public bool InGroup(string group, string name)
	{
		// Throws when the group is unknown.
		return groups[group].Contains(name);
	}

	public bool IsGroup(string group)
	{
		return groups.ContainsKey(group);
	}

	public void Panic(Vector3 panicPos, float panicRadius)
	{
		Collider2D[] colliders = Physics2D.OverlapCircleAll(panicPos, panicRadius);
		for (int i = 0; i < colliders.Length; i++)
		{
			Collider2D cc = colliders[i];

			// Only "Feet" colliders whose parent has a PassingNPC that is a simple passerby and
			// not already panicked are affected.
			if (cc.transform.name != "Feet")
				continue;

			PassingNPC pne = cc.transform.parent.GetComponent<PassingNPC>();
			
			if (!pne || !pne.isSimplePasserby)
				continue;
			
			if (pne.isPanicked)
				continue;

			// Flees to the side away from panicPos at up to 3× speed. The person is marked
			// panicked even if ChangeDestination ignored the destination, so it is skipped on
			// later calls.
			if (pne.transform.position.x > panicPos.x)
				pne.ChangeDestination(Game.Instance.crowdGenerator.right.position, 3f);
			else
				pne.ChangeDestination(Game.Instance.crowdGenerator.left.position, 3f);

			pne.isPanicked = true;
		}
	}
	
	public GameObject GetPerson(ActorDefinition actorDefinition, bool isSpecialEvent = false)
	{
		if (actorDefinition == null)
		{
			Debug.LogError("[People] Actor definition is null in GetPerson()");
			return null;
		}
		
		// Spawns the pool prefab named by the model.
		GameObject person = PathologicalGames.PoolManager.Pools["People"].Spawn(actorDefinition.model).gameObject;
		Material mat = GetMaterial(actorDefinition.material);
		SpriteRenderer sr = person.GetComponent<SpriteRenderer>();
		
		if (mat != null)
			sr.material = mat;
		
		sr.sortingLayerName = "Actors";

		person.name = actorDefinition.name;

		for (int i = 0; i < person.transform.childCount; i++)
		{
			Transform tt = person.transform.GetChild(i);
			if (tt.gameObject.tag == "Attachment")
			{
				// With no attachment, a shared flag alternates attachments on and off across all
				// spawns, starting on. "+" always shows them, and any other value hides them.
				if (String.IsNullOrEmpty(actorDefinition.attachment))
				{
					tt.gameObject.SetActive(briefcase);
					briefcase = !briefcase;
				}
				else if (actorDefinition.attachment == "+")
				{
					tt.gameObject.SetActive(true);
				}
				else
				{
					tt.gameObject.SetActive(false);
				}
			}
		}

		if (person.GetComponent<SpriteRenderer>() != null)
			person.GetComponent<SpriteRenderer>().enabled = true;

		Actor a = person.GetComponent<Actor>();
		a.speed = actorDefinition.speed;

		// Models containing this string sort one below the player avatar.
		if (actorDefinition.model.Contains("krank_bomb"))
		{
			person.GetComponent<SpriteRenderer>().sortingOrder = Game.Instance.PC.avatar.GetComponent<SpriteRenderer>().sortingOrder - 1;
		}

		// The index is always assigned, but special-event spawns are not registered for saving.
		a.actorIndex = InGameSaveManager.actorIndex;
		if (!isSpecialEvent)
		{
			InGameSaveManager.AddActor(new ActorToSaveStruct(
				person,
				person.transform,
				actorDefinition,
				InGameSaveManager.actorIndex,
				new PassingNPCToSave(),
				new SpectatorNPCToSave(),
				new DriverNPCToSave()
			));
		}
		
		return person;
	}

	public static void DisposePerson(GameObject person)
	{
		// The save record is removed by index before despawning, and despawning happens only if
		// the pool still owns the object.
		InGameSaveManager.RemoveActor(
			person.GetComponent<Actor>().actorIndex,
			"[People.DisposePerson()]"
		);
		
		if (PathologicalGames.PoolManager.Pools["People"].IsSpawned(person.transform))
			PathologicalGames.PoolManager.Pools["People"].Despawn(person.transform);
	}

	// Data

	List<ActorsRow> loadedActors;
	List<ActorGroupsRow> loadedGroups;
	private int totalRandom;
	
	private Dictionary<string, ActorDefinition> actors = new Dictionary<string, ActorDefinition>();
	private Dictionary<string, List<string>> groups = new Dictionary<string, List<string>>();
	private bool briefcase = true;

	/// <summary>
	/// If the actors resource is missing, Awake returns before loading groups, leaving both maps
	/// empty.
	/// </summary>
	void Awake()
	{
		totalRandom = 0;

		// Actors DB ===============================================================================
		TextAsset ta = Resources.Load("Beat Cop Data/ActorsDB") as TextAsset;
		if (ta == null)
		{
			Debug.LogError("[People] Error loading ActorsDB JSON data");
			return;
		}
		loadedActors = JsonConvert.DeserializeObject<List<ActorsRow>>(ta.text);

		foreach (var row in loadedActors)
		{
			ActorDefinition actorDefinition = new ActorDefinition();
			// Names, models, materials and attachments are lowercased, so lookups must use
			// lowercase keys; a null name, model or material in the data throws here. Duplicate
			// names overwrite earlier rows but still add their weight to totalRandom.
			actorDefinition.name = row.NAME.ToLower();
			actorDefinition.model = row.MODEL.ToLower();
			actorDefinition.material = row.MATERIAL.ToLower();
			actorDefinition.random = row.RANDOM;
			actorDefinition.speed = row.SPEED;
			actorDefinition.attachment = row.ATTACHMENT == null ? null : row.ATTACHMENT.ToLower();

			totalRandom += actorDefinition.random;

			actors[actorDefinition.name] = actorDefinition;
		}

		// A zero total makes GetRandomPerson return null every time.
		if (totalRandom == 0)
		{
			Debug.LogError("[People] At least one person with random weight != 0 required");
		}

		Debug.LogFormat("[People] {0} actors defined", actors.Count);

		// Actor Groups DB =========================================================================
		ta = Resources.Load("Beat Cop Data/ActorGroupsDB") as TextAsset;
		if (ta == null)
		{
			Debug.LogError("[People] Error loading ActorGroupsDB JSON data");
			return;
		}
		loadedGroups = JsonConvert.DeserializeObject<List<ActorGroupsRow>>(ta.text);

		foreach (var row in loadedGroups)
		{
			// The group map stores this same list instance, which the loop then lowercases in
			// place.
			groups[row.NAME.ToLower()] = row.ACTORS;

			for (int i = 0; i < row.ACTORS.Count; ++i)
			{
				string actorName = row.ACTORS[i].ToLower();
				row.ACTORS[i] = actorName;

				// Unknown names are only warned about; GetActor later logs an error and returns
				// null for them.
				if (!actors.ContainsKey(actorName))
				{
					Debug.LogWarningFormat("[People] Invalid actor name: {0} in group: {1}", actorName, row.NAME);
				}
			}
		}

		Debug.LogFormat("[People] {0} actor groups defined", groups.Count);
	}
}
