/*
 * Pulses the sprite's alpha between 0.2 and 1.0 with a cosine, restarting at full opacity each
 * time the object is enabled.
 */
using UnityEngine;

public class GotoMarker : MonoBehaviour {

    SpriteRenderer ren;
    Color color;
    float stime;

    void Start() {
        ren = GetComponent<SpriteRenderer>();
        color = new Color(1, 1, 1, 1);
        ren.color = color;
    }

    private void OnEnable() {
        stime = Time.time;
    }

    void Update() {
        color.a = (Mathf.Cos((Time.time - stime) * 6.0f) + 1) * 0.5f * 0.8f + 0.2f;
        ren.color = color;
    }
}
