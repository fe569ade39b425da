/*
 * Keeps a text panel pinned over this object's screen position and fades it out. OnEnable restarts
 * the timer and restores full text opacity and the panel's transparency. Update then tracks the
 * object, holds steady for sustainTime, fades over decayTime and deactivates. panel, text and
 * canvas must be assigned before the object is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FlyingText : MonoBehaviour {
    
	[HideInInspector]
	public TextMeshProUGUI text;

    public float sustainTime = 1;
    public float decayTime = 1;
    public float transparency = 0.75f;

    [HideInInspector]
    public Image panel;

    [HideInInspector]
    public Canvas canvas;
    private RectTransform rtransform;

    float totalTime;
    float startTime;

    void OnEnable() {
        totalTime = sustainTime + decayTime;
        startTime = Time.time;
        panel.gameObject.SetActive(true);
        rtransform = panel.GetComponent<RectTransform>();
        Color c = text.color;
        c.a = 1.0f;
        text.color = c;
        c = panel.color;
        c.a = transparency;
        panel.color = c;
        // The panel starts off-screen to the right until Update positions it.
        rtransform.anchoredPosition = new Vector2(Screen.width + 500, 0);
    }

    void Update() {
        // Converts the world position to a pixel-snapped screen point through the main camera;
        // SetAnchoredPosition then divides it by the display scale.
        Vector2 p = RectTransformUtility.PixelAdjustPoint(RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position), transform, canvas);
        GUIHelpers.SetAnchoredPosition(rtransform, p);

        float t = Time.time - startTime;
        // Both objects are deactivated here, but the fade block below still runs on this frame.
        if (t> totalTime) {
            panel.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
        }

        if (t>sustainTime){
            // The fade fraction runs from 1 down to 0; with the defaults, at t = 1.5 it is 0.5,
            // giving a panel alpha of 0.375 and a text alpha of 0.5.
            float a = Mathf.Lerp(0, transparency, (totalTime - t) / decayTime);
            Color cc = panel.color;
            cc.a = a;
            panel.color = cc;
            cc = text.color;
            float a2 = Mathf.Lerp(0, 1f, (totalTime - t) / decayTime);
            cc.a = a2;
            text.color = cc;
        }
    }

}
