using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Because of "persistent flag" in game object, pools are not destroyed after scene change.
/// This task is done by this script to clean them between scenes.
/// </summary>
public class PoolCleaner : MonoBehaviour {

    private SpawnPool[] pools;

    private void Start() {
        // Only SpawnPool components on this same GameObject are cleared.
        pools = GetComponents<SpawnPool>();

        // The handler is registered once in Start and never removed.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)  {
        if (pools.Length > 0) {
            Debug.Log("[Pool Cleaner] Cleaning pools");

            for (int i = 0; i < pools.Length; i++) {
                // DespawnAll returns the items to their pools, so they are not left active after
                // the scene loads.
                pools[i].DespawnAll();
            }
        }
    }
}
