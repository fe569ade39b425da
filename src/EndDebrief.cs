/*
 * Ends the debrief scene when either the left or the right mouse button is pressed.
 */
using UnityEngine;

public class EndDebrief : MonoBehaviour {

    public Debrief sceneLogic;
	
	void Update () {
		if(Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1)) {
            sceneLogic.EndScene();
        }
	}
}
