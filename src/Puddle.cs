/*
 * Fades a puddle sprite in over showDuration by tweening AlphaValue, holds it for duration, fades
 * it out over hideDuration, then destroys it. Update copies AlphaValue into the sprite colour
 * while dirty is set.
 */
using UnityEngine;
using DG.Tweening;

public class Puddle : MonoBehaviour
{
    public float AlphaValue { get; set; }

    public SpriteRenderer sRenderer;

    private bool dirty;
    private float duration;
    private float hideDuration;

    public void Init(float showDuration = 10f, float duration = 60f, float hideDuration = 30f)
    {
        this.duration = duration;
        this.hideDuration = hideDuration;
        AlphaValue = 0f;
        // The tween writes the property by its name "AlphaValue", so renaming the property breaks
        // it.
        Go.to(this, showDuration, new GoTweenConfig().floatProp("AlphaValue", 1.0f, false).onComplete((c) => { ShowComplete(); }));

        dirty = true;
    }

    private void ShowComplete()
    {
        Invoke("BeginHide", duration);
    }

    private void BeginHide()
    {
        Go.to(this, hideDuration, new GoTweenConfig().floatProp("AlphaValue", 0.0f, false).onComplete((c) => { Destroy(); }));

    }

    private void Destroy ()
    {
        dirty = false;
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Cancels the pending BeginHide so it cannot run on a destroyed puddle.
        CancelInvoke("BeginHide");

        dirty = false;

        Destroy(gameObject);
    }

    private void Update()
    {
        if (!dirty)
        {
            return;
        }

        sRenderer.color = new Color(1f, 1f, 1f, AlphaValue);
    }
}
