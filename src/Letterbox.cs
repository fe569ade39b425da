using UnityEngine;

public class Letterbox : MonoBehaviour
{
    RectTransform rt;
    public RectTransform canvasRectTransform;
    // Use this for initialization
    void Start()
    {
        rt = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the width follows the canvas; the height set in the editor is kept.
        Vector2 size = rt.sizeDelta;
        size.x = canvasRectTransform.sizeDelta.x;
        rt.sizeDelta = size; ;
    }
}
