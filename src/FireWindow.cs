/*
 * Runs the fire on one window of a burning building. StartFire reads the duration limits from the
 * building's story event, picks a random burn time and starts the particles. Update then counts
 * the time down and fades in the burnt sprite. It fires the heat-up callback once, and when time
 * runs out it stops the particles and reports back with isLast. PutOutFire only shortens the time
 * left, and overrideFromSave rebuilds a saved fire through StartFire.
 */
using UnityEngine;
using System;

public class FireWindow : MonoBehaviour, IFireObject
{
    public int individualNumber;
    public FireBuilding fireBuilding;

    public ParticleSystem PSRoot;
    public ParticleSystem PSSparks;
    public ParticleSystem PSTopFire;
    public ParticleSystem PSSmoke;
    public ParticleSystem PSBottomFire;

    public SpriteRenderer burntWindow;

    ParticleSystemRenderer PSSparksRenderer;
    ParticleSystemRenderer PSTopFireRenderer;
    ParticleSystemRenderer PSSmokeRenderer;
    ParticleSystemRenderer PSBottomFireRenderer;

    [HideInInspector]
    public bool isBurning;
    [HideInInspector]
    public bool isLast;

    Action<bool> OnWindowBurntCallback;
    Action OnWindowHeatUpCallback;

    bool isHeatedUp;

    /// <summary>
    /// fireDuration is the full random burn time and fireDurationLeft counts down from it, so
    /// fireDurationRatio runs from 1 down to 0.
    /// </summary>
    float fireDuration;
    float fireDurationLeft;
    float fireDurationRatio;

    float minFireDuration;
    float maxFireDuration;
    float putOutFireDuration;

    /// <summary>
    /// The heat-up callback fires once the ratio drops below 0.75, after a quarter of the burn:
    /// with a 20 s fire that is at 15 s left.
    /// </summary>
    const float heatUpThreshold = 0.75f;

    public bool IHU
    {
        get { return isHeatedUp; }
        set { isHeatedUp = value; }
    }

    public float FD
    {
        get { return fireDuration; }
        set { fireDuration = value; }
    }

    public float FDL
    {
        get { return fireDurationLeft; }
        set { fireDurationLeft = value; }
    }

    public float FDR
    {
        get { return fireDurationRatio; }
        set { fireDurationRatio = value; }
    }

    /// <summary>
    /// All visuals share the "Fire" layer, and the order draws the burnt sprite (1) under smoke
    /// (2), sparks (3) and both flames (4).
    /// </summary>
    void Start()
    {
        PSSparksRenderer = PSSparks.GetComponent<ParticleSystemRenderer>();
        PSTopFireRenderer = PSTopFire.GetComponent<ParticleSystemRenderer>();
        PSSmokeRenderer = PSSmoke.GetComponent<ParticleSystemRenderer>();
        PSBottomFireRenderer = PSBottomFire.GetComponent<ParticleSystemRenderer>();
        PSSparksRenderer.sortingLayerName = "Fire";
        PSTopFireRenderer.sortingLayerName = "Fire";
        PSSmokeRenderer.sortingLayerName = "Fire";
        PSBottomFireRenderer.sortingLayerName = "Fire";
        burntWindow.sortingLayerName = "Fire";
        PSSparksRenderer.sortingOrder = 3;
        PSTopFireRenderer.sortingOrder = 4;
        PSSmokeRenderer.sortingOrder = 2;
        PSBottomFireRenderer.sortingOrder = 4;
        burntWindow.sortingOrder = 1;
    }

    /// <summary>
    /// A re-enabled window starts with a fully clear burnt overlay.
    /// </summary>
    void OnEnable()
    {
        burntWindow.color = new Color(1f,1f,1f,0f);
    }

    /// <summary>
    /// Update does nothing until this sets isBurning, and fireBuilding.fireManager.storyEvent must
    /// be set before the call. With aux[2]=10 and aux[3]=20 the burn lasts between 10 and 20 s.
    /// </summary>
    public void StartFire(Action OnWindowHeatUpCallback, Action<bool> OnWindowBurntCallback)
    {
        minFireDuration = fireBuilding.fireManager.storyEvent.aux[2];
        maxFireDuration = fireBuilding.fireManager.storyEvent.aux[3];
        putOutFireDuration = fireBuilding.fireManager.storyEvent.aux[4];

        fireDuration = fireDurationLeft = UnityEngine.Random.Range(minFireDuration, maxFireDuration);

        this.OnWindowBurntCallback = OnWindowBurntCallback;
        this.OnWindowHeatUpCallback = OnWindowHeatUpCallback;

        PSRoot.Play(true);

        isBurning = true;
        isHeatedUp = false;
    }

    /// <summary>
    /// Stop(true) also stops the child systems, and the building learns whether this was the last
    /// window.
    /// </summary>
    public void WindowBurnt()
    {
        PSRoot.Stop(true);

        if (OnWindowBurntCallback != null)
        {
            OnWindowBurntCallback(isLast);
        }
    }

    public GameObject GetObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// This only caps the time and does not stop the fire. With putOutFireDuration 3, 12 s left
    /// becomes 3, while 2 s left stays 2.
    /// </summary>
    public void PutOutFire()
    {
        if (fireDurationLeft > putOutFireDuration)
        {
            fireDurationLeft = putOutFireDuration;
        }
    }

    void Update()
    {
        if (isBurning)
        {
            if (fireDurationLeft > 0f)
            {
                fireDurationLeft -= Time.deltaTime;

                // Example: duration 20 and 5 s left give a ratio of 0.25, so the burnt sprite's
                // alpha becomes 0.75.
                fireDurationRatio = fireDurationLeft / fireDuration;

                // isHeatedUp keeps the callback to one call per fire.
                if (fireDurationRatio < heatUpThreshold && !isHeatedUp)
                {
                    if (OnWindowHeatUpCallback != null)
                    {
                        OnWindowHeatUpCallback();
                    }

                    isHeatedUp = true;
                }

                burntWindow.color = new Color(1f,1f,1f,1f - fireDurationRatio);
            }
            else
            {
                // isBurning is cleared first so this branch runs only once. The callbacks are then
                // dropped until a later StartFire sets new ones.
                isBurning = false;

                WindowBurnt();

                OnWindowBurntCallback = null;
                OnWindowHeatUpCallback = null;
            }

        }
    }

    public bool IsBurning()
    {
        return isBurning;
    }

    public void overrideFromSave(FireWindowToSave savedData)
    {
        if (individualNumber == savedData.individualNumber)
        {
            if (savedData.isBurning)
            {
                // StartFire comes first to reload the limits, callbacks and particles. The saved
                // times then replace its random duration.
                StartFire(fireBuilding.OnWindowHeatUp, fireBuilding.OnWindowBurnt);

                fireDuration = savedData.fireDuration;
                fireDurationLeft = savedData.fireDurationLeft;
                fireDurationRatio = savedData.fireDurationRatio;
            }

            isLast = savedData.isLast;
            // This comes after StartFire, which resets isHeatedUp to false. It also applies to
            // windows that are not burning.
            isHeatedUp = savedData.isHeatedUp;
        }
        else
        {
            Debug.LogError("Wrong Window");
        }
    }
}
