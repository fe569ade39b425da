using PathologicalGames;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows one blinking marker per screen side, pointing toward the nearest arrestable off that side.
/// </summary>
public class OffscreenMarkers : MonoBehaviour {
    //Targets
    private List<GameObject> targets = new List<GameObject>();

    //Marker going left
    private Transform leftMarker;
    //Marker going right
    private Transform rightMarker;

    //Marker renderers
    private SpriteRenderer leftRenderer;
    private SpriteRenderer rightRenderer;

    //Rendering color
    private Color color;
    //Initial elapsed time, for oscillating marker color
    private float stime;

    //Visibility flag
    private bool areMarkersActive = false;

    // Use this for initialization
    void Start() {
        //setup markers
        leftMarker = PoolManager.Pools["Markers"].Spawn("offscreen_left");
        leftMarker.localScale = Vector2.one * 1.3f;
        leftRenderer = leftMarker.GetComponent<SpriteRenderer>();

        rightMarker = PoolManager.Pools["Markers"].Spawn("offscreen_right");
        rightMarker.localScale = Vector2.one * 1.3f;
        rightRenderer = rightMarker.GetComponent<SpriteRenderer>();

        //setup color
        color = new Color(1, 1, 1, 1);

        stime = Time.time;

        // Keeps a reference to the shared list, so targets added or removed elsewhere are seen
        // without reassigning.
        targets = Game.Instance.storyManager.activeArrestableList;

        leftMarker.gameObject.SetActive(false);
        rightMarker.gameObject.SetActive(false);

        // LateUpdate is switched off while the list is empty. This poll turns it back on within
        // about a second of a target appearing.
        InvokeRepeating("CheckMarkers", 0.0f, 1.0f); //check if markers need to be de-activated every second
    }

    private void OnDestroy() {
        CancelInvoke("CheckMarkers");
    }

    private void CheckMarkers() {
        if(targets.Count == 0) {
            if(areMarkersActive) {
                rightMarker.gameObject.SetActive(false);
                leftMarker.gameObject.SetActive(false);
                areMarkersActive = false;
            }
            // Disabling stops LateUpdate, so the markers stop scanning and blinking.
            enabled = false;
        } else {
            enabled = true;
            areMarkersActive = true;
        }
    }

    private void LateUpdate() {
        // Sentinels assume targets lie within ±2000 on x. Targets beyond that are never picked.
        float leftTempPos = -2000.0f;
        float rightTempPos = 2000.0f;
        Transform leftNearest = null;
        Transform rightNearest = null;

        for(int i = 0; i < targets.Count; i++) { //loop through targets
            if(targets[i] == null) {
                Debug.LogError("[Offscreen Markers] Arrestable doesn't exist.");
            } else {
                if(targets[i].transform.position.x < Game.Instance.gameCamera.viewportLeft) { //ignore the targets that are on the screen
                    // On the left, the largest x is the target closest to the screen edge.
                    if(targets[i].transform.position.x > leftTempPos) { //compare target position to furthermost target location from the left screen edge 
                        leftTempPos = targets[i].transform.position.x;
                        leftNearest = targets[i].transform;
                    }
                }

                if(targets[i].transform.position.x > Game.Instance.gameCamera.viewportRight) {
                    // On the right, the smallest x is the target closest to the edge.
                    if(targets[i].transform.position.x < rightTempPos) { //compare target position to furthermost target location from the right screen edge 
                        rightTempPos = targets[i].transform.position.x;
                        rightNearest = targets[i].transform;
                    }
                }
            }
        }

        if(leftNearest != null) { //turn on left marker if there was a target to its left
            if(!leftMarker.gameObject.activeSelf) {
                leftMarker.gameObject.SetActive(true);
            }
            leftMarker.position = new Vector3(Game.Instance.gameCamera.viewportLeft, leftNearest.position.y, 0);
        } else if(leftMarker.gameObject.activeSelf) {
            leftMarker.gameObject.SetActive(false);
        }

        if(rightNearest != null) { //turn on right marker if there was a target to the right
            if(!rightMarker.gameObject.activeSelf) {
                rightMarker.gameObject.SetActive(true);
            }
            // The right marker sits 10 units higher than its target, while the left marker uses
            // the target's y directly.
            rightMarker.position = new Vector3(Game.Instance.gameCamera.viewportRight, rightNearest.position.y + 10, 0);
        } else if(rightMarker.gameObject.activeSelf) {
            rightMarker.gameObject.SetActive(false);
        }

        // Alpha cycles between 0 and 1 with cos(6t), a period of about 1.05 seconds, counted from
        // Start.
        color.a = (Mathf.Cos((Time.time - stime) * 6) + 1) * 0.5f; //oscillate marker alpha
        leftRenderer.color = color;
        rightRenderer.color = color;
    }
}
