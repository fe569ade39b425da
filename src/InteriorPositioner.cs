/*
 * Shows an interior by moving this object to the world point under the screen centre, raised by
 * moveUp, waking the Autosort components beneath it and stopping the camera from following. Hiding
 * restores the following and the position recorded in Start.
 */
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class InteriorPositioner : MonoBehaviour
{

    Vector3 startWorldPosition;
    public float moveUp = 0f;

	// Use this for initialization
	void Start ()
    {
        startWorldPosition = transform.position;
	}
	
    public void OnShowInterior()
    {
        transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Camera.main.pixelWidth / 2, Camera.main.pixelHeight / 2, 0f));
        // ScreenToWorldPoint at zero depth keeps the camera's own z, so z is reset to 0 here.
        transform.position = new Vector3(transform.position.x, transform.position.y + moveUp, 0f);
        foreach (var autosort in GetComponentsInChildren<Autosort>())
        {
            autosort.enabled = true;
            autosort.doNotUpdate = false;
        }
        ProCamera2D.Instance.FollowHorizontal = false;
        ProCamera2D.Instance.FollowVertical = false;
    }

    public void OnHideInterior()
    {
        ProCamera2D.Instance.FollowHorizontal = true;
        ProCamera2D.Instance.FollowVertical = true;
       	transform.position = startWorldPosition;
    }

	// Update is called once per frame
	void Update () 
    {
	
	}
}
