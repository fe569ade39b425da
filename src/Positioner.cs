using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class Positioner : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update ()
    {
	}

    public void SetCorrectPosition()
    {
        // Places this UI element at the player's screen position; run again after the camera
        // moves.
        GetComponent<RectTransform>().position = Camera.main.WorldToScreenPoint(Game.Instance.PC.transform.position);
    }
}
