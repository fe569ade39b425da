using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (UnityEngine.UI.CanvasScaler))]
public class GUIScaler : MonoBehaviour {

	private CanvasScaler scaler;

	// Use this for initialization
	void Awake () {
		scaler = GetComponent<CanvasScaler> ();
	}

	// Update is called once per frame
	void Update () {
		// Set every frame so changes to the display scale take effect at once.
		scaler.scaleFactor = Game.DisplayScale;
	}

}
