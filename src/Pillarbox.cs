/*
 * Each frame, makes this side bar as tall as the canvas. When resize is set, its width fills the
 * space from its offset to the canvas edge.
 */
using UnityEngine;

public class Pillarbox : MonoBehaviour {

    public RectTransform canvasRectTransform;
    public bool resize;

    RectTransform rt;
    
	void Start () {
        rt = GetComponent<RectTransform>();
	}
	
	void Update () {
        Vector2 size = rt.sizeDelta;

        if (resize)
        {
            // Example: canvas width 1000 with anchoredPosition.x of -400 gives a width of 100.
            size.x = canvasRectTransform.sizeDelta.x / 2.0f - Mathf.Abs(rt.anchoredPosition.x);
        }

        size.y = canvasRectTransform.sizeDelta.y;

        rt.sizeDelta = size;
	}
}
