/*
 * Logs each Unity lifecycle callback as it runs, which shows the order in which they fire; Update
 * logs only its first call.
 */
using UnityEngine;

public class ActivityTest : MonoBehaviour {

    private bool _update = true;

    void OnEnable()
    {
        Debug.Log("[Activity Test] OnEnable()");
    }

    void OnDisable()
    {
        Debug.Log("[Activity Test] OnDisable()");
    }

    void Awake()
    {
        Debug.Log("[Activity Test] Awake()");
    }

	// Use this for initialization
	void Start () {
        Debug.Log("[Activity Test] Start()");
    }

    // Update is called once per frame
    void Update () {
        if (_update)
        {
            Debug.Log("[Activity Test] Update()");
            // Cleared after one log so Update does not write to the console every frame.
            _update = false;
        }    
    }
}
