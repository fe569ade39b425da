// Stand-in for PathologicalGames PoolManager: pools spawn (reusing despawned copies) and despawn real objects and send OnSpawned/OnDespawned.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public static class PoolManager
	{
		public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();
	}

	public class SpawnPoolsDict
	{
		private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

		// A pool that no scene built is made on demand, as a root object of the active scene.
		public SpawnPool this[string poolName]
		{
			get
			{
				SpawnPool pool;
				if (pools.TryGetValue(poolName, out pool) && pool != null)
				{
					return pool;
				}
				GameObject go = new GameObject(poolName);
				pool = go.AddComponent<SpawnPool>();
				pool.poolName = poolName;
				pools[poolName] = pool;
				return pool;
			}
		}

		internal void Add(SpawnPool pool)
		{
			pools[pool.poolName] = pool;
		}

		internal void Remove(SpawnPool pool)
		{
			SpawnPool known;
			if (pools.TryGetValue(pool.poolName, out known) && ReferenceEquals(known, pool))
			{
				pools.Remove(pool.poolName);
			}
		}
	}

	public class SpawnPool : MonoBehaviour, IEnumerable<Transform>
	{
		public string poolName = string.Empty;
		// Templates by prefab name; a name not listed here is loaded with Resources.Load<GameObject>.
		public Dictionary<string, Transform> prefabs = new Dictionary<string, Transform>();

		private readonly List<Transform> spawned = new List<Transform>();
		private readonly Dictionary<string, List<Transform>> despawned = new Dictionary<string, List<Transform>>();
		private readonly Dictionary<Transform, string> prefabOf = new Dictionary<Transform, string>();

		public Transform group
		{
			get { return transform; }
		}

		public int Count
		{
			get { return spawned.Count; }
		}

		public Transform this[int index]
		{
			get { return spawned[index]; }
		}

		private void Awake()
		{
			if (string.IsNullOrEmpty(poolName))
			{
				poolName = gameObject.name;
			}
			PoolManager.Pools.Add(this);
		}

		private void OnDestroy()
		{
			PoolManager.Pools.Remove(this);
		}

		public Transform Spawn(string prefabName)
		{
			return Spawn(prefabName, group);
		}

		public Transform Spawn(string prefabName, Transform parent)
		{
			Transform inst = Take(prefabName);
			inst.SetParent(parent, false);
			// A copy taken again faces the way a new one does, whatever turn it had before.
			inst.localRotation = Quaternion.identity;
			return Activate(inst);
		}

		public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
		{
			Transform inst = Take(prefabName);
			inst.SetParent(group, false);
			inst.position = pos;
			inst.rotation = rot;
			return Activate(inst);
		}

		public void Despawn(Transform instance)
		{
			if (!spawned.Remove(instance))
			{
				Debug.LogWarning("[PoolManager] " + poolName + " did not spawn " + (instance != null ? instance.name : "null"));
				return;
			}
			if (instance == null)
			{
				return;
			}
			despawned[prefabOf[instance]].Add(instance);
			instance.gameObject.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
			instance.gameObject.SetActive(false);
		}

		public bool IsSpawned(Transform instance)
		{
			return instance != null && spawned.Contains(instance);
		}

		public void DespawnAll()
		{
			foreach (Transform t in spawned.ToArray())
			{
				Despawn(t);
			}
		}

		public IEnumerator<Transform> GetEnumerator()
		{
			return spawned.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		// A despawned copy of the prefab if one is left, else a new inactive copy of the template.
		private Transform Take(string prefabName)
		{
			List<Transform> free;
			if (!despawned.TryGetValue(prefabName, out free))
			{
				free = new List<Transform>();
				despawned[prefabName] = free;
			}
			free.RemoveAll(t => t == null);
			Transform inst;
			if (free.Count > 0)
			{
				inst = free[free.Count - 1];
				free.RemoveAt(free.Count - 1);
			}
			else
			{
				Transform prefab;
				if (!prefabs.TryGetValue(prefabName, out prefab) || prefab == null)
				{
					GameObject loaded = Resources.Load<GameObject>(prefabName);
					if (loaded == null)
					{
						loaded = new GameObject(prefabName);
						loaded.SetActive(false);
						loaded.transform.SetParent(group, false);
					}
					prefab = loaded.transform;
					prefabs[prefabName] = prefab;
				}
				inst = Instantiate(prefab);
				inst.name = prefabName;
				prefabOf[inst] = prefabName;
				// A prefab's copy wakes as a root object, before the pool takes it under its group.
				inst.gameObject.SetActive(true);
			}
			spawned.Add(inst);
			return inst;
		}

		private Transform Activate(Transform inst)
		{
			inst.gameObject.SetActive(true);
			inst.gameObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			return inst;
		}
	}
}
