/*
 * Destroys its own GameObject the first time Update runs.
 */
using UnityEngine;

public class DestroyItself : MonoBehaviour {

	void Update () {
        Destroy(gameObject);
	}
}
