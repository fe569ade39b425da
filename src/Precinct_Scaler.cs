using UnityEngine;

public class Precinct_Scaler : MonoBehaviour {

	// Use this for initialization
	void Start ()
    {
	}
	
	// Update is called once per frame
	void Update () {
	    // Ratio to 16:9, e.g. 1920x1080 gives 1.0 and 2560x1080 about 1.33; scale follows it every
	    // frame.
	    float currentAspect = (float)Screen.width / (float)Screen.height / (16.0f / 9.0f);
        gameObject.transform.localScale = Vector3.one * currentAspect;
	}
}
