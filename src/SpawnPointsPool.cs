/*
 * Keeps scene-wide registries of spawn points and hands out their Transforms by name, at random,
 * by distance or by weight. Each registry is built in Start from the children of this object,
 * sorted by tag and keyed by lowercased object name. Awake clears the static state and Start fills
 * it, so the getters only find points after that. Start also reads the SpawnsDB JSON table into
 * per-name weights and into consecutive integer ranges that GetRandomSpawn maps a random number
 * onto. The shop and around-position queries filter the random-point registry by distance and fall
 * back to the nearest match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

public class SpawnPointsPool : MonoBehaviour
{
	/// <summary>
	/// One row of the SpawnsDB JSON: NAME is matched, lowercased, against RandomSpawn object names,
	/// and RANDOM is its integer weight.
	/// </summary>
	public class SpawnsRow
	{
		public string NAME { get; set; }

		public int RANDOM { get; set; }
	}

	/// <summary>
	/// Inclusive integer range from StartVal to EndVal, owned by one spawn name; a weight of 0
	/// gives EndVal = StartVal - 1, an empty range that is never picked.
	/// </summary>
	public class RandomSpawnWeight
	{
		public RandomSpawnWeight(string name, int startVal, int endVal)
		{
			Name = name;
			StartVal = startVal;
			EndVal = endVal;
		}

		public string Name { get; private set; }

		public int StartVal { get; private set; }

		public int EndVal { get; private set; }
	}

	public static SpawnPointsPool Instance;

	/// <summary>
	/// RandomSpawn objects by lowercased name; this is the pool for weighted picks and for the shop
	/// and distance queries.
	/// </summary>
	private static Dictionary<string, GameObject> randomPoints;

	/// <summary>
	/// Every point registered in Start, whatever its tag, by lowercased name; a later object with
	/// the same name replaces the earlier one.
	/// </summary>
	private static Dictionary<string, GameObject> spawnPoints;

	/// <summary>
	/// Only objects tagged Spawn; source for the spectator and target lookups.
	/// </summary>
	private static Dictionary<string, GameObject> targetPoints;

	private static Dictionary<string, GameObject> graffitiPoints;

	private static Dictionary<string, GameObject> preacherPoints;

	private static Dictionary<string, GameObject> storyItemPoints;

	private static Dictionary<string, GameObject> attractionPoints;

	/// <summary>
	/// Weight per lowercased name from the JSON table, plus 0 for any scene random point the table
	/// lacks.
	/// </summary>
	private static Dictionary<string, int> spawnWeights;

	/// <summary>
	/// Consecutive ranges in table order, covering 0 to allWeightsSum - 1; null until Start has
	/// loaded the table.
	/// </summary>
	private static RandomSpawnWeight[] randomWieghts;

	private static int allWeightsSum;

	/// <summary>
	/// Points spectators must not use; they are compared by object name, not by reference.
	/// </summary>
	public List<GameObject> SpectatorsForbiddenSpawns;

	/// <summary>
	/// Tags whose objects are checked against the walkmesh in Start; StoryItemSpawn objects are
	/// registered but not checked.
	/// </summary>
	private string[] tags = new string[]
	{
		"Spawn",
		"GraffitiSpawn",
		"PreacherSpawn",
        "RandomSpawn",
        "AttractionSpawn"
    };

	private static StringBuilder strBuilder;

	/// <summary>
	/// Keys in randomPoints that count as shops; boutique appears twice, and the break in
	/// GetRandomShopAroundPosition keeps such a point from being added twice.
	/// </summary>
	public static List<string> shopSpawns = new List<string>
	{
		"boutique",
		"hard_rick",
		"pizza",
		"liquor",
		"xxx",
		"jewelry",
		"adamski",
		"boutique",
		"drugstore",
		"diner",
		"donut",
		"pawnshop",
		"hifi",
		"laundry"
	};

	private static List<GameObject> shopNearPosition;

	private static List<GameObject> spawnsNearPosition;

	private static int totalWeight;

	private static string spawnKey;

	private static List<SpawnsRow> loadedPoints;

	/// <summary>
	/// Gives the statics empty dictionaries so lookups made before any Awake find nothing rather
	/// than null.
	/// </summary>
	static SpawnPointsPool()
	{
		randomPoints = new Dictionary<string, GameObject>();
		spawnPoints = new Dictionary<string, GameObject>();
		targetPoints = new Dictionary<string, GameObject>();
		graffitiPoints = new Dictionary<string, GameObject>();
		preacherPoints = new Dictionary<string, GameObject>();
		storyItemPoints = new Dictionary<string, GameObject>();
		attractionPoints = new Dictionary<string, GameObject>();
		spawnWeights = new Dictionary<string, int>();
		allWeightsSum = 0;
		totalWeight = 0;
		spawnKey = string.Empty;
	}

	/// <summary>
	/// Returns the live dictionary itself, so changes made by a caller affect every later lookup.
	/// </summary>
	public static Dictionary<string, GameObject> randomPointsForSave()
	{
		return randomPoints;
	}

	/// <summary>
	/// Static fields outlive this component, so each new instance clears points left by a previous
	/// one before its own Start registers fresh ones.
	/// </summary>
	private void Awake()
	{
		Instance = this;
		randomPoints = new Dictionary<string, GameObject>();
		spawnPoints = new Dictionary<string, GameObject>();
		targetPoints = new Dictionary<string, GameObject>();
		graffitiPoints = new Dictionary<string, GameObject>();
		preacherPoints = new Dictionary<string, GameObject>();
		storyItemPoints = new Dictionary<string, GameObject>();
		attractionPoints = new Dictionary<string, GameObject>();
		spawnWeights = new Dictionary<string, int>();
		randomWieghts = null;
		allWeightsSum = 0;
		totalWeight = 0;
		spawnKey = string.Empty;
		loadedPoints = null;
	}

	public static Transform GetSpawn(string name)
	{
		// Random.Range with ints excludes the max, so left becomes one of left_1 to left_5.
		if (name == "left" || name == "right")
		{
			int variant = Random.Range(1, 6);
			strBuilder = new StringBuilder(name);
			strBuilder.Append("_" + variant.ToString());
			name = strBuilder.ToString();
		}

		// Keys are lowercased in Start but name is not, so callers must pass lowercase names.
		if (spawnPoints.ContainsKey(name))
		{
			return spawnPoints[name].transform;
		}
		Debug.LogError("[Spawn Points Pool] Spawn point not found: " + name);
		return null;
	}

	public static Transform GetItemSpawn(string name)
	{
		if (storyItemPoints.ContainsKey(name))
		{
			return storyItemPoints[name].transform;
		}
		Debug.LogError("[Spawn Points Pool] Spawn point not found: " + name);
		return null;
	}

	public static Transform GetAttractionSpawn(string name)
	{
		if (attractionPoints.ContainsKey(name))
		{
			return attractionPoints[name].transform;
		}
		Debug.LogError("[Spawn Points Pool] Attraction spawn point not found: " + name);
		return null;
	}

	public static Transform GetSpawn()
	{
		// Needs at least one point: on an empty dictionary Random.Range(0, 0) yields 0 and
		// ElementAt throws.
		return spawnPoints.ElementAt(Random.Range(0, spawnPoints.Count)).Value.transform;
	}

	/// <summary>
	/// Draws target points until one is not in SpectatorsForbiddenSpawns; it returns only if at
	/// least one target point is allowed.
	/// </summary>
	public Transform GetSpectatorSpawn()
	{
		var spawn = targetPoints.ElementAt(Random.Range(0, targetPoints.Count)).Value;
		while (!IsSpectatorSpawnCorrect(spawn))
		{
			spawn = targetPoints.ElementAt(Random.Range(0, targetPoints.Count)).Value;
		}
		return spawn.transform;
	}

	private bool IsSpectatorSpawnCorrect(GameObject obj)
	{
		for (int i = 0; i < SpectatorsForbiddenSpawns.Count; i++)
		{
			if (((Object)obj).name == ((Object)SpectatorsForbiddenSpawns[i]).name)
			{
				return false;
			}
		}
		return true;
	}

	public static Transform GetGraffitiSpawn()
	{
		return graffitiPoints.ElementAt(Random.Range(0, graffitiPoints.Count)).Value.transform;
	}

	public static Transform GetPreacherSpawn()
	{
		return preacherPoints.ElementAt(Random.Range(0, preacherPoints.Count)).Value.transform;
	}

	public static Transform GetPreacherSpawn(string name)
	{
		return preacherPoints[name].transform;
	}

	public static Transform GetTargetSpawn(string name)
	{
		return targetPoints[name].transform;
	}

	/// <summary>
	/// Collects shop points whose planar distance from pos lies within minDistance and maxDistance,
	/// inclusive, and picks one at random; with none in range it falls back to the nearest shop,
	/// which is null if no shop point exists.
	/// </summary>
	public static Transform GetRandomShopAroundPosition(Vector2 pos, float minDistance = 0f, float maxDistance = 150f)
	{
		shopNearPosition = new List<GameObject>();
		foreach (KeyValuePair<string, GameObject> item in randomPoints)
		{
			for (int i = 0; i < shopSpawns.Count; i++)
			{
				if (!(shopSpawns[i] == item.Key))
				{
					continue;
				}
				// The Vector3 position converts to Vector2, so z is ignored.
				float distance = Vector2.Distance(pos, item.Value.transform.position);
				if (distance >= minDistance && distance <= maxDistance)
				{
					shopNearPosition.Add(item.Value);
				}
				// Stops after the first matching shop name, so a key listed twice is added only
				// once.
				break;
			}
		}
		if (shopNearPosition.Count > 0)
		{
			return Globals.RandomElement(shopNearPosition).transform;
		}
		return GetNearestShop(pos);
	}

	public static Transform GetNearestShop(Vector2 pos)
	{
		Transform result = null;
		float nearestDistance = float.PositiveInfinity;
		spawnsNearPosition = new List<GameObject>();
		foreach (KeyValuePair<string, GameObject> item in randomPoints)
		{
			for (int i = 0; i < shopSpawns.Count; i++)
			{
				if (shopSpawns[i] != item.Key)
				{
					continue;
				}
				float distance = Vector2.Distance(pos, item.Value.transform.position);
				// Strict less-than keeps the first point found when two are equally near.
				if (distance < nearestDistance)
				{
					result = item.Value.transform;
					nearestDistance = distance;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Same filtering as the shop query but over all random points, with a default radius of 100.
	/// </summary>
	public static Transform GetRandomSpawnAroundPosition(Vector2 pos, float minDistance = 0f, float maxDistance = 100f)
	{
		spawnsNearPosition = new List<GameObject>();
		foreach (KeyValuePair<string, GameObject> item in randomPoints)
		{
			float distance = Vector2.Distance(pos, item.Value.transform.position);
			if (distance >= minDistance && distance <= maxDistance)
			{
				spawnsNearPosition.Add(item.Value);
			}
		}
		if (spawnsNearPosition.Count > 0)
		{
			return Globals.RandomElement(spawnsNearPosition).transform;
		}
		return GetNearestRandomSpawn(pos);
	}

	public static Transform GetNearestRandomSpawn(Vector2 pos)
	{
		Transform result = null;
		float nearestDistance = float.PositiveInfinity;
		spawnsNearPosition = new List<GameObject>();
		foreach (KeyValuePair<string, GameObject> item in randomPoints)
		{
			float distance = Vector2.Distance(pos, item.Value.transform.position);
			if (distance < nearestDistance)
			{
				result = item.Value.transform;
				nearestDistance = distance;
			}
		}
		return result;
	}
	
	/// <summary>
	/// Maps Random.Range(0, allWeightsSum) onto the ranges built in Start: with weights 3 and 5 the
	/// ranges are 0..2 and 3..7, so a roll of 5 picks the second name. Start must have run first,
	/// because randomWieghts is null before it.
	/// </summary>
	public static Transform GetRandomSpawn()
	{
		int randomNumber = Random.Range(0, allWeightsSum);
		spawnKey = string.Empty;
		for (int i = 0; i < randomWieghts.Length; i++)
		{
			if (randomNumber >= randomWieghts[i].StartVal && randomNumber <= randomWieghts[i].EndVal)
			{
				spawnKey = randomWieghts[i].Name;
				break;
			}
		}
		// Checks spawnWeights and randomPoints before indexing. A table name with no matching scene
		// object logs an error and returns null.
		if (spawnWeights.ContainsKey(spawnKey) && randomPoints.ContainsKey(spawnKey))
		{
			return randomPoints[spawnKey].transform;
		}
		Debug.LogError("[Spawn Target Pool] Missing weight for: " + spawnKey);
		return null;
	}

	/// <summary>
	/// Registers each child by tag, then loads the weight table; Game.Instance.PC.walkmesh must
	/// already exist.
	/// </summary>
	private void Start()
	{
		Transform[] componentsInChildren = GetComponentsInChildren<Transform>();
		foreach (Transform child in componentsInChildren)
		{
			GameObject spawnObject = child.gameObject;
			// Only warns; a point off the walkmesh is still registered below.
			if (tags.Contains(spawnObject.tag) && !Game.Instance.PC.walkmesh.PointIsValid(spawnObject.transform.position))
			{
				Debug.LogWarning("[Spawn Points Pool] Invalid spawn point: " + spawnObject.name);
			}
			if (spawnObject.tag == "Spawn")
			{
				targetPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
				spawnPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
			}
			if (spawnObject.tag == "GraffitiSpawn")
			{
				graffitiPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
				spawnPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
			}
			if (spawnObject.tag == "PreacherSpawn")
			{
				preacherPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
				spawnPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
			}
			if (spawnObject.tag == "StoryItemSpawn")
			{
				storyItemPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
				spawnPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
			}
			if (spawnObject.tag == "AttractionSpawn")
			{
				attractionPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
				spawnPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
			}
			if (spawnObject.tag == "RandomSpawn")
			{
				randomPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
				spawnPoints[((Object)spawnObject).name.ToLower()] = spawnObject;
			}
			
			// This load runs inside the child loop, once for each child, and each pass rebuilds
			// allWeightsSum and randomWieghts from zero.
			TextAsset spawnsData = Resources.Load("Beat Cop Data/SpawnsDB") as TextAsset;
			if (spawnsData == null)
			{
				Debug.LogError("[Spawn Points Pool] Error loading SpawnsDB JSON data");
				// break ends the child loop, so children after this one are not registered.
				break;
			}
			loadedPoints = JsonConvert.DeserializeObject<List<SpawnsRow>>(spawnsData.text);
			randomWieghts = new RandomSpawnWeight[loadedPoints.Count];
			int index = 0;
			string spawnName = string.Empty;
			allWeightsSum = 0;
			foreach (SpawnsRow loadedPoint in loadedPoints)
			{
				spawnName = loadedPoint.NAME.ToLower();
				int weight = loadedPoint.RANDOM;
				spawnWeights[spawnName] = loadedPoint.RANDOM;
				allWeightsSum += loadedPoint.RANDOM;
				// The first range starts at 0 and each later one starts after the previous EndVal,
				// so a weight w spans exactly w values.
				if (index == 0)
				{
					randomWieghts[index] = new RandomSpawnWeight(spawnName, 0, weight - 1);
				}
				else
				{
					int previousIndex = index - 1;
					randomWieghts[index] = new RandomSpawnWeight(spawnName, randomWieghts[previousIndex].EndVal + 1, randomWieghts[previousIndex].EndVal + weight);
				}
				index++;
			}
			// Scene random points missing from the table get weight 0 so later spawnWeights
			// lookups find them; GetRandomSpawn never picks them, since its names come only from
			// the table.
			foreach (KeyValuePair<string, GameObject> pair in randomPoints)
			{
				if (spawnWeights.ContainsKey(pair.Key))
				{
					totalWeight += spawnWeights[pair.Key];
				}
				else
				{
					spawnWeights[pair.Key] = 0;
					Debug.LogWarning("Random weight not defined for: " + pair.Key);
				}
			}
		}
	}
}
