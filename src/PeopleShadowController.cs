/*
 * Twice a second, maps the current game time to the skew and scale of a shadow effect, starting
 * 0.1 s after Start.
 */
using UnityEngine;

public class PeopleShadowController : MonoBehaviour
{
    public ShadowEffect shadow;

    private void Start()
    {
        InvokeRepeating("UpdateShadow", 0.1f, 0.5f);
    }

    private void UpdateShadow()
    {
        int currentTime = Game.CurrentGameTime();

        int t = (currentTime - 800) % 100; //current time with 10h jump = OFFSET
        int n = (currentTime - 800) / 100;

        // Example: time 1030 gives t=30 and n=2, so time=0.25. That makes skew about 0.38 and
        // scale about 0.28. At time 800, skew is 0.54 and scale 0.23.
        float time = (float)t / 600.0f + n * 0.1f;

        shadow.horizontalSkew = -0.54f * Mathf.Sin(-Mathf.PI / 2.0f + (time * Mathf.PI));
        shadow.scale = 0.23f + (Mathf.Sin(time * Mathf.PI) * 0.07f);
    }
}
