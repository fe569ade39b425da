using UnityEngine;

/// <summary>
/// Objects that are not destroyed after a scene reload.
/// </summary>
public class Persistent : MonoBehaviour {

    private bool persistent;

    void Awake () {
        // The flag is per-instance and starts false, so this check is always true in Awake.
        if (!persistent) {
            DontDestroyOnLoad(transform.gameObject);
            persistent = true;
        }
    }

}
