/*
 * Debug overlay toggle: the V key or a frame with three or more touches flips DrawGizmo, and while
 * it is on, OnGUI tints GUI drawing red.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using TelteVel.Interface;

public class SaveOnGuiDebug : MonoBehaviour {

	public static string lastUnlockedAchievement = string.Empty;
	public static string achieved = string.Empty;

	
	bool DrawGizmo = false;
	void Start(){
    }
    public TelteVel.ConnectionState cloudState = TelteVel.ConnectionState.Disconnected;
    public static int nextCall = 0;
    public static List<StoryNPC> StoryNPCs = new List<StoryNPC> ();
    void Update () {
        if (Input.GetKeyDown (KeyCode.V) || Input.touches.Length >= 3) {
			DrawGizmo = !DrawGizmo;
		}
    }

    void OnGUI () {
        if(DrawGizmo){
			GUI.color = Color.red;
        }
    } 
}
