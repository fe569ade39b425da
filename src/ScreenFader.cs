/*
 * Fades a full-screen RawImage between black and clear. direction is 0 when idle, 1 when fading to
 * clear and -1 when fading to black. progress rises from 0 to 1 at 1/fadeSpeed per second and is
 * shaped with SmoothStep. Start shows black, and IsClear and IsBlack are only true once a fade has
 * finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour
{
    public RawImage faderTexture;

    private int direction;
    private float progress;

    public float fadeSpeed = 1.0f;

    Color color = new Color(0, 0, 0, 0);

    void Start()
    {
        Black();
    }

    public void Black()
    {
        color.a = 1.0f;

        direction = 0;

        faderTexture.color = color;
        // The image stays enabled while black and is disabled by Clear, so a clear screen draws
        // nothing.
        faderTexture.enabled = true;
    }

    public void Clear()
    {
        color.a = 0.0f;

        direction = 0;

        faderTexture.color = color;
        faderTexture.enabled = false;
    }

    public void FadeIn()
    {
        Black();

        direction = 1;
        progress = 0.0f;
    }

    public void FadeOut()
    {
        Clear();

        direction = -1;
        progress = 0.0f;

        // Clear disabled the image, so it is turned back on to make the fade to black visible.
        faderTexture.enabled = true;
    }

    public bool IsClear()
    {
        // An exact compare works because Clear and Black set alpha to exactly 0 and 1.
        return (direction == 0 && faderTexture.color.a == 0.0f);
    }

    public bool IsBlack()
    {
        return (direction == 0 && faderTexture.color.a == 1.0f);
    }

    bool FadeDone()
    {
        // Finishes at 0.98, and the caller then snaps to the final state with Clear or Black.
        if (progress >= 0.98)
        {
            direction = 0;

            progress = 1.0f;

            return true;
        }
        return false;
    }

    void UpdateAlpha(float alpha)
    {
        color.a = alpha;
        faderTexture.color = color;

        // Alpha is applied before progress advances. fadeSpeed is therefore the fade length in
        // seconds: 2 means about 2 s.
        progress = Mathf.Min(1.0f, progress + Time.deltaTime / fadeSpeed);
    }

    void FadeToClear()
    {
        UpdateAlpha(1.0f - Mathf.SmoothStep(0.0f, 1.0f, progress));

        if (FadeDone())
        {
            Clear();
        }
    }

    void FadeToBlack()
    {
        UpdateAlpha(Mathf.SmoothStep(0.0f, 1.0f, progress));

        if (FadeDone())
        {
            Black();
        }
    }

    void Update()
    {
        if (direction > 0)
        {
            FadeToClear();
        }
        else if (direction < 0)
        {
            FadeToBlack();
        }
    }
}
