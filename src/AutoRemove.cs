/*
 * Destroys its own GameObject as soon as Awake runs.
 */
using UnityEngine;

public class AutoRemove : MonoBehaviour {

	void Awake () {
        Destroy(gameObject);
	}


}
