/*
 * Marks a scene object as an actor. At wake-up it measures the object's height to place a
 * speech-bubble anchor, sets steering values on any PolyNavAgent, and gives root objects a
 * separate feet collider. Enabling and disabling add or remove its sprite from the game's shadow
 * casters and toggle a pooled blob shadow. Disable, despawn and destroy each tell
 * InGameSaveManager to drop this actor's index.
 */
using UnityEngine;

/// <summary>
/// Attaching that script to objects allows accessing them as "Actors".
/// </summary>
public class Actor : MonoBehaviour
{
    public string voiceEvent;
    private SpriteRenderer sRenderer;
    private float height;
    public bool isHighlighted { get; private set; }
    public bool isInterior;
    public float speed;

    public bool noShadow;
    public GameObject BlobShadow;

    private Vector3 anchor;

    public Vector3 GetBubbleAnchor()
    {
        return Anchor;
    }

    /// <summary>
    /// Recomputed on every read from the height cached in Awake, so it follows isInterior as
    /// currently set. For example, height 30 gives (0, 30, 0) outdoors and (0, 30 times
    /// interiorScale, 0) in interiors.
    /// </summary>
    public Vector3 Anchor
    {
        get
        {
            if (isInterior)
            {
                anchor = new Vector3(0.0f, height, 0.0f) * Player.Interior.interiorScale;
            }
            else
            {
                anchor = new Vector3(0.0f, height, 0.0f);
            }

            return anchor;
        }
    }

    public int actorIndex;

    private void Awake()
    {
        animator = GetComponent<Animator>();

        sRenderer = GetComponent<SpriteRenderer>();

        PolyNavAgent agent = GetComponent<PolyNavAgent>();
        if (agent != null)
        {
            agent.stoppingDistance = 10.0f;
            agent.slowingDistance = 10.0f;
            agent.accelerationRate = 10.0f;
            agent.decelerationRate = 1.0f;
            agent.lookAheadDistance = 1.0f;
        }

        // Only root actors get feet: a child at the local origin with a kinematic Rigidbody2D and
        // a 5 by 1 box collider that scales with the actor.
        if (!transform.parent)
        {
            CreateActorFeet();
        }

        // Height prefers the actor's own box collider, because GetComponent does not see the Feet
        // child. It falls back to the sprite's bounds and is zero when neither exists.
        BoxCollider2D c2d = GetComponent<BoxCollider2D>();
        if (c2d)
        {
            height = c2d.size.y;
        }
        else if (sRenderer)
        {
            height = sRenderer.sprite.bounds.size.y;
        }
        else
        {
            height = 0.0f;
        }
    }

    private void CreateActorFeet()
    {
        GameObject feet = new GameObject("Feet");
        feet.transform.SetParent(transform);
        feet.transform.localScale = Vector3.one;
        feet.transform.localPosition = Vector3.zero;
        feet.AddComponent<Rigidbody2D>().isKinematic = true;
        feet.AddComponent<BoxCollider2D>().size = new Vector2(5.0f, 1.0f);
    }

    private void OnSpawned()
    {
        // Pool spawn message. An existing shadow is reused, so respawning the same pooled object
        // does not stack shadows, and a new shadow sits 0.5 above the pivot.
        if (this.BlobShadow == null)
        {
            BlobShadow = PathologicalGames.PoolManager.Pools["Shadows"].Spawn("people_shadow").gameObject;
            BlobShadow.transform.SetParent(transform);
            BlobShadow.transform.localPosition = new Vector3(0, 0.5f, 0);
        }
    }

    public void EnableBlobShadow(bool enabled)
    {
        if (this.BlobShadow != null)
            BlobShadow.SetActive(enabled);
    }

    void OnEnable()
    {
        if (!noShadow && Game.Instance != null)
        {
            Game.Instance.shadows.casters.Add(sRenderer);
            EnableBlobShadow(true);
        }

        if (sRenderer)
        {
            sRenderer.enabled = true;
        }
    }

    void OnDisable()
    {
        // Disable, despawn and destroy each remove the save entry, so one object can make this
        // call more than once. The string names the calling callback.
        InGameSaveManager.RemoveActor(actorIndex, "[Actors.OnDisable()]");

        if (Game.Instance && !noShadow)
        {
            Game.Instance.shadows.casters.Remove(sRenderer);
            EnableBlobShadow(false);
        }
    }


    void OnDespawned()
    {
        InGameSaveManager.RemoveActor(actorIndex, "[Actors.OnDespawned()]");
    }

    void OnDestroy()
    {
        InGameSaveManager.RemoveActor(actorIndex, "[Actors.OnDestroy()]");
    }

    public void EnableRenderers(bool enabled)
    {
        var renderers = GetComponentsInChildren<SpriteRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = enabled;
        }
    }

    public void Highlight()
    {
        // Repeated calls and calls while paused do nothing, so the actor is never added twice to
        // either list. UnHighlight removes exactly these two entries.
        if (isHighlighted || Game.IsPaused)
        {
            return;
        }
        Game.Instance.highlightedActors.Add(this);

        Game.Instance.outline.outlineRenderers.Add(sRenderer);

        isHighlighted = true;
    }

    public void UnHighlight()
    {
        if (!isHighlighted)
        {
            return;
        }

        Game.Instance.highlightedActors.Remove(this);
        Game.Instance.outline.outlineRenderers.Remove(sRenderer);

        isHighlighted = false;
    }

    Animator animator;
    public void PlayAnimation(string animation)
    {
        animator.StopPlayback();
        // State names are the controller's name, an underscore and the suffix; a controller named
        // Guard with "Walk" plays Guard_Walk.
        animator.Play(animator.runtimeAnimatorController.name + "_" + animation);
    }
}
