/*
 * Hides the referenced canvas by disabling it when the scene starts.
 */
using UnityEngine;

public class InfoCanvas : MonoBehaviour {

    public Canvas infoCanvas;

	void Start () {
        infoCanvas.enabled = false;
	}
}
