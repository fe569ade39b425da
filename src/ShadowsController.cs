/*
 * Every half second, picks which of five shadow sprites shows for the current game time. It
 * cross-fades neighbouring sprites in windows from 945 to 1015, 1145 to 1215, 1345 to 1415 and
 * 1545 to 1615. Start requires exactly five sprites; otherwise it logs and disables the component.
 * A random start delay of up to 0.5 s staggers several controllers.
 */
using UnityEngine;

public class ShadowsController : MonoBehaviour
{

    public SpriteRenderer[] shadows;

    private void Start()
    {
        // An empty array logs here, then falls through to the count check, which logs again and
        // returns.
        if (shadows.Length == 0)
        {
            Debug.LogError("[Shadows Controller] Shadows not attached for: " + name);
            enabled = false;
        }


        if (shadows.Length != 5)
        {
            Debug.LogError("[Shadows Controller] Exactly 5 shadow sprites needed for: " + name);
            enabled = false;
            return;
        }

        InvokeRepeating("UpdateShadows", Random.Range(0f, 0.5f), 0.5f);
    }

    private void UpdateShadows()
    {
        //zero out all

        for (int i = 0; i < shadows.Length; i++)
        {
            SpriteRenderer shadow = shadows[i];

            Color color = shadow.color;
            color.a = 0.0f;

            shadow.color = color;
        }

        int time = Game.CurrentGameTime();
        bool isFading = false;
        float alpha = 1.0f;
        int index = 0;
        int nextIndex = 0;

        if (time < 945) //4am
        {
            index = 0;
        }
        // Boundaries such as 945 and 1015 belong to the fade windows. The hold ranges use strict
        // comparisons.
        if (time >= 945 && time <= 1015) //4am  - 4pm
        {
            // Example: time 1010 gives 10/30+0.5, about 0.83, so sprite 0 ends at 0.17 and sprite
            // 1 at 0.83.
            alpha = time < 1000 ? (time - 945) / 30.0f : ((time - 1000) / 30.0f) + 0.5f;
            index = 0;
            nextIndex = 1;
            isFading = true;
        }
        if (time > 1015 && time < 1145) //4pm
        {
            index = 1;
        }
        if (time >= 1145 && time <= 1215) // 4pm - 8pm
        {
            alpha = time < 1200 ? (time - 1145) / 30.0f : ((time - 1200) / 30.0f) + 0.5f;
            index = 1;
            nextIndex = 2;
            isFading = true;
        }
        if (time > 1215 && time < 1345) //8pm
        {
            index = 2;
        }
        if (time >= 1345 && time <= 1415) // 8pm - 12pm
        {
            alpha = time < 1400 ? (time - 1345) / 30.0f : ((time - 1400) / 30.0f) + 0.5f;
            index = 2;
            nextIndex = 3;
            isFading = true;
        }
        if (time > 1415 && time < 1545) //12pm
        {
            index = 3;
        }
        if (time >= 1545 && time <= 1615) // 12pm - 4am
        {
            alpha = time < 1600 ? (time - 1545) / 30.0f : ((time - 1600) / 30.0f) + 0.5f;
            index = 3;
            nextIndex = 4;
            isFading = true;
        }
        if (time > 1615) // 4am
        {
            index = 4;
        }

        // During a fade the outgoing sprite gets 1-alpha and the incoming one gets alpha.
        // Otherwise one sprite is fully opaque.
        if (isFading)
        {
            Color current = shadows[index].color;
            current.a = 1.0f - alpha;
            shadows[index].color = current;

            current = shadows[nextIndex].color;
            current.a = alpha;
            shadows[nextIndex].color = current;
        }
        else
        {
            Color current = shadows[index].color;
            current.a = 1.0f;
            shadows[index].color = current;
        }
    }
}
