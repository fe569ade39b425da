/*
 * Runs a clickable story item tied to a Story.Event. GetReady either activates the item at once or
 * polls its activate conditions every 0.2 s; activation turns on the collider and starts the
 * outline blinking. A click shows the outline. While the item is selected, Update checks each
 * frame whether PC is within findDistance, and reaching it plays one of the event's conversations
 * before MarkDone applies rewards or penalties and runs the end effect. Leave and fail conditions
 * are polled in Update even before activation and end the item through Leave or Fail. Every ending
 * except the Stay effect despawns through the "StoryItems" pool.
 */
using System.Collections;
using BehaviorDesigner.Runtime.Tasks;
using PathologicalGames;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class StoryItem : InterfaceBase, IClickable, ISelectable
{

    /// <summary>
    /// Read by MarkDone's switch. Stay has no case there and also keeps the event name active, so
    /// the item stays in the scene.
    /// </summary>
    public enum EventEndEffect
    {
        Despawn,
        PlayAnimationAndDespawn,
        PlayAnimationMoveAndDespawn,
        Stay
    }

    [HideInInspector] public bool IsClickable { get; private set; }

    [Tooltip("Range in pixels to mark the item as found when player clicks on it first. Jack will approach the item.")]

    public float findDistance = 25f;
    
    [Tooltip("Additional effect after finding the item: Despawn despawns the item, PlayAnimationAndDespawn plays an animation defined below. PlayAnimationMoveAndDespawn additionally moves the item with the moveVector speed")]
    public EventEndEffect eventEndEffect;

    [Tooltip("Animation to play when PlayAnimationAndDespawn option is chosen")]
    public string animationName;

    [Tooltip("Wait this amount of seconds before despawning the item (used mainly when playing the animation)")]
    public float despawnWaitTime;

    /// <summary>
    /// Square of findDistance, set in GetReady, so the per-frame check can compare squared
    /// distances without a square root; a findDistance of 25 gives 625.
    /// </summary>
    private float findDistanceSqrt;
    private float distanceSqrt;
    /// <summary>
    /// May be null; every animation call checks it first.
    /// </summary>
    private Animator anim;

    public string effectOnLeave;
    public string effectOnFail;

    public bool scaleWhenActive;

    [HideInInspector] public Story.Event AttachedEvent { get; set; }
    
    [HideInInspector] public  System.Collections.Generic.List<string> ConditionsActivate { get; set; }
    [HideInInspector] public  System.Collections.Generic.List<string> ConditionsLeave { get; set; }
    [HideInInspector] public  System.Collections.Generic.List<string> ConditionsFail { get; set; }

    [Tooltip("Moves the item in time before despawning")]
    public Vector3 moveVector = Vector3.zero;

    private BoxCollider2D box;
    /// <summary>
    /// Child whose sprite name is this object's sprite name plus "_outline", found in Awake; null
    /// when no child matches, and every use checks for that.
    /// </summary>
    private GameObject outline;
    /// <summary>
    /// True once SetActive(true) has run; it gates clicks, selection, highlighting and the distance
    /// check, and it ends the activation polling loop.
    /// </summary>
    private bool active = false;
    /// <summary>
    /// Set by Stay and cleared by Activate. While true, clicks and distance checks are ignored, but
    /// leave and fail checks still run.
    /// </summary>
    private bool passive;

    private Coroutine blinkingCoroutine;

    /// <summary>
    /// Set by OnMouseDown and consumed by the next click in Update that passes every gate.
    /// </summary>
    private bool highlight;

    /// <summary>
    /// Ensures that only one of Leave or Fail runs, and only once.
    /// </summary>
    private bool leaving;


    public bool IsSelected { get; set; }


    public GameObject GetActorObject()
    {
        return gameObject;
    }

    /// <summary>
    /// Returns the first fixed offset around the item that lies on the walkmesh, or the item's own
    /// position if none does. With the item at (100,50) and the player at x 120, the right sequence
    /// 2,3,1,0,4 tries (114,50), (110,44), (90,44), (86,50) and then (97,42).
    /// </summary>
    public Vector3 GetDestination(PolyNav2D walkmesh)
    {

        Vector3 center = transform.position;
        Vector3 pc = Game.PlayerTransform.position;

        Vector3 destination = center;

        var seq = pc.x >= center.x ? approachRightSequence : approachLeftSequence;

        for (int i = 0; i < seq.Length; i++)
        {
            Vector3 v = approachVectors[seq[i]];

            destination = center + v;

            if (walkmesh.PointIsValid(destination))
            {
                return destination;
            }
        }

        return center;
    }

    private void Awake()
    {
        // Without a Game instance the component disables itself, so Update never runs for this
        // item.
        if (Game.Instance == null)
        {
            enabled = false;
        }

        box = GetComponent<BoxCollider2D>();

        anim = GetComponent<Animator>();

        // Passing true includes inactive children, so an outline that starts hidden is still
        // found; the first match wins.
        foreach (SpriteRenderer render in transform.GetComponentsInChildren<SpriteRenderer>(true))
        {
            if (render.sprite.name == transform.GetComponent<SpriteRenderer>().sprite.name + "_outline")
            {
                outline = render.gameObject;
                break;
            }
        }

        UnHighlight();
    }

    private void OnDespawned()
    {
        transform.position = Vector3.zero;
    }

    public void Stay()
    {
        passive = true;
    }

    public void Activate()
    {
        passive = false;
    }

    public PlayerState GetState()
    {
        return PlayerState.Item;
    }

    /// <summary>
    /// Switches the collider, IsClickable and active together. Turning on doubles the scale when
    /// scaleWhenActive is set and starts the outline blink; MarkDone undoes both.
    /// </summary>
    private void SetActive(bool isActive)
    {
        box.enabled = isActive;
        IsClickable = active = isActive;

        if (isActive)
        {
            if (scaleWhenActive)
            {
                transform.localScale = Vector3.one * 2f;
            }
            if (outline != null)
            {
                blinkingCoroutine = StartCoroutine(Blinking());
            }
        }
    }

    /// <summary>
    /// Needs AttachedEvent assigned first. The item starts inactive and activates immediately if
    /// the activate list is null or empty or its conditions already hold; otherwise polling starts.
    /// Activation also marks the event name active in Globals.
    /// </summary>
    public void GetReady()
    {
        Debug.Log("[Story Item] GetReady + " + AttachedEvent.name);
        ConditionsActivate = AttachedEvent.conditionsActivate;
        findDistanceSqrt = findDistance * findDistance;
        leaving = false;
        SetActive(false);

        if (ConditionsActivate == null || ConditionsActivate.Count == 0 || Globals.CheckConditions(ConditionsActivate))
        {
            Globals.SetActive(AttachedEvent.name);
            SetActive(true);
        }
        else
        {
            StartCoroutine(CheckActivateConditions());
        }
    }

    /// <summary>
    /// Checks every 0.2 s and stops at the first success; the loop condition also ends it if the
    /// item became active some other way.
    /// </summary>
    IEnumerator CheckActivateConditions()
    {
        while (!active)
        {
            yield return new WaitForSeconds(0.2f);

            if (Globals.CheckConditions(ConditionsActivate))
            {
                Globals.SetActive(AttachedEvent.name);
                SetActive(true);
                break;
            }
        }
    }

    /// <summary>
    /// Repeats a one-second cycle of 0.8 s hidden and 0.2 s shown until MarkDone stops it.
    /// </summary>
    private IEnumerator Blinking()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.8f);
            outline.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            outline.SetActive(false);
        }
    }

    /// <summary>
    /// Runs each frame while the item is selected. Once in range, clearing IsClickable and the
    /// selection keeps it from firing again.
    /// </summary>
    void CheckFindDistance()
    {
        distanceSqrt = Vector3.SqrMagnitude(Game.Instance.PC.transform.position - transform.position);

        if (distanceSqrt <= findDistanceSqrt)
        {
            IsClickable = false;
            UnSelect();
            Debug.Log("[Story Item] In distance to: " + name);
            string conversation = GetConversation();
            Debug.Log("[Story Item] Story Item conversation: " + conversation);
            // A null or empty conversation skips talking and finishes the item in the same frame.
            if (!string.IsNullOrEmpty(conversation))
            {
                Game.Instance.PC.ChangeState(PlayerState.Item);
                Debug.Log("[Story Item] Trying to tell story item conversation: " + conversation);
                Game.Instance.conversations.Talk(
                    Game.Instance.PC.AvatarTransform.gameObject,
                    null,
                    conversation
                );

               
                StartCoroutine(WaitForConversationEnd());
            }

            else
            {
                MarkDone();
            }
        }
    }
    
    /// <summary>
    /// Polls every frame and calls MarkDone once TalkInProgress turns false.
    /// </summary>
    private IEnumerator WaitForConversationEnd()
    {
        while (Game.Instance.conversations.TalkInProgress)
        {
            yield return null;
        }

        MarkDone();
    }

    public void MarkDone()
    {
        if (scaleWhenActive)
        {
            transform.localScale = Vector3.one * 1f;
        }
        if (blinkingCoroutine != null)
        {
            StopCoroutine(blinkingCoroutine);
        }

        // Re-adds the first saved special event that has this event's number, with the number
        // raised by 1000 (7 becomes 1007). The break leaves the loop right after the collection
        // changes, so enumeration does not continue.
        foreach (var PE in InGameSaveManager.specialEvents)
        {
            if (PE._event.no == AttachedEvent.no)
            {
                PersonEvent PE2 = PE;

                InGameSaveManager.specialEvents.Remove(PE);
                PE2._event.no += 1000;
                InGameSaveManager.specialEvents.Add(PE2);
                break;
            }
        }
        
        Game.Instance.PC.ChangeState(PlayerState.Idle);

        // Change event state
        if (eventEndEffect != EventEndEffect.Stay)
        {
            // Only the Stay effect keeps the event name in the active set.
            Globals.ClearActive(AttachedEvent.name);
        }

        // Mark the event done
        if (Globals.CheckFailConditions(ConditionsFail))
        {
            // Exactly one of penalties or rewards is applied, and fail conditions take priority.
            Globals.Penalties(AttachedEvent.penalties);
        }
        else
        {
            Globals.Rewards(AttachedEvent.rewards);
        }

        // The collider goes off before any end effect, so the item cannot be clicked during its
        // animation, movement or despawn wait.
        box.enabled = false;
        IsClickable = false;

        switch (eventEndEffect)
        {
            case EventEndEffect.Despawn:
                StartCoroutine(WaitAndDespawn());
                break;
            
            case EventEndEffect.PlayAnimationAndDespawn:
                PlayAnimationAndDespawn();
                break;
            
            case EventEndEffect.PlayAnimationMoveAndDespawn:
                StartCoroutine(MoveAndDespawn());
                break;
        }
    }

    /// <summary>
    /// Called from Update when leave conditions hold. It spawns the optional effect from the
    /// "StoryFX" pool, clears the active name and despawns after despawnWaitTime, without rewards
    /// or penalties.
    /// </summary>
    public void Leave()
    {
        Debug.Log("EVENT ITEM LEAVE");
        if (!string.IsNullOrEmpty(effectOnLeave))
        {
            var pos = transform.position;
            PoolManager.Pools["StoryFX"].Spawn(effectOnLeave, pos, Quaternion.identity);
        }

        Globals.ClearActive(AttachedEvent.name);
        
        
        box.enabled = false;
        IsClickable = false;
        
        StartCoroutine(WaitAndDespawn());
    }
    
    /// <summary>
    /// Works like Leave but spawns effectOnFail instead.
    /// </summary>
    public void Fail()
    {
        Debug.Log("EVENT ITEM LEAVE");
        if (!string.IsNullOrEmpty(effectOnFail))
        {
            var pos = transform.position;
            PoolManager.Pools["StoryFX"].Spawn(effectOnFail, pos, Quaternion.identity);
        }

        Globals.ClearActive(AttachedEvent.name);
        
        
        box.enabled = false;
        IsClickable = false;
        
        StartCoroutine(WaitAndDespawn());
    }
    
    private void PlayAnimationAndDespawn()
    {
        if (anim != null && !string.IsNullOrEmpty(animationName))
        {
            anim.Play(animationName);
        }
        StartCoroutine(WaitAndDespawn());
    }

    private IEnumerator WaitAndDespawn()
    {
        yield return new WaitForSeconds(despawnWaitTime);
        PoolManager.Pools["StoryItems"].Despawn(transform);
    }

    /// <summary>
    /// Plays the optional animation, then moves the item by moveVector per second for
    /// despawnWaitTime. For example, (20,0,0) over 1.5 s moves it about 30 units to the right.
    /// </summary>
    private IEnumerator MoveAndDespawn()
    {
        var move = GetComponent<MoveVector>();
        
        if (anim != null && !string.IsNullOrEmpty(animationName))
        {
            anim.Play(animationName);
        }
        
        var startTime = Time.time;
        
        
        while (Time.time <= startTime + despawnWaitTime)
        {
            // Yielding first means each step uses the deltaTime of the frame that just began.
            yield return null;
            
            if (move != null)
            {
                Debug.Log(move.moveVector);
            }
            transform.position += moveVector * Time.deltaTime;
        }
        PoolManager.Pools["StoryItems"].Despawn(transform);
    }

    /// <summary>
    /// Offsets from a center point, indexed by the sequences below: 0 and 1 lie to the left, 2 and
    /// 3 to the right, and 4 below.
    /// </summary>
    Vector3[] approachVectors = new []
                                {
                                    new Vector3(-14, 0, 0),
                                    new Vector3(-10, -6, 0),
                                    new Vector3(14, 0, 0),
                                    new Vector3(10, -6, 0),
                                    new Vector3(-3, -8, 0)
                                };

    /// <summary>
    /// Order used when the player is at or right of the item, so right-side spots are tried first.
    /// </summary>
    int[] approachRightSequence = new []
                                  {
                                      2,
                                      3,
                                      1,
                                      0,
                                      4
                                  };

    /// <summary>
    /// Order used when the player is left of the item, so left-side spots are tried first.
    /// </summary>
    int[] approachLeftSequence = new []
                                 {
                                     0,
                                     1,
                                     2,
                                     3,
                                     4
                                 };

    /// <summary>
    /// The start value 999 matches no index, so the first draw is accepted whatever it is.
    /// </summary>
    private int lastConversation = 999;
    /// <summary>
    /// With more than one conversation, draws repeat until the index differs from the previous
    /// pick; with three and a last pick of 1, it redraws until it gets 0 or 2. A single
    /// conversation is always index 0.
    /// </summary>
    public string GetConversation()
    {
        string conv = null;
        if (AttachedEvent.conversations.Count > 1)
        {
            while (true)
            {
                int temp = UnityEngine.Random.Range(0, AttachedEvent.conversations.Count);
                if (temp != lastConversation)
                {
                    lastConversation = temp;

                    conv = AttachedEvent.conversations[temp];
                    break;
                }
            }
        }
        else
        {
            conv = AttachedEvent.conversations[0];
        }
        Debug.Log("[Story Item] Retrieved conversation: " + conv);

        return conv;
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A click shows the outline only if OnMouseDown flagged it and every gate passes. An
            // early return leaves the flag set for a later click.
            if (highlight)
            {
                if (!active)
                {
                    return;
                }

                if (passive)
                {
                    return;
                }

                if (!enabled)
                {
                    return;
                }

                if (Game.Instance.PC.CurrentState == PlayerState.Interior)
                {
                    return;
                }


                if (IsClickable)
                {
                    Highlight();
                }

                highlight = false;
            }

            else
            {
                // A click that did not land on the item hides the outline.
                if (outline != null && outline.activeSelf)
                {
                    outline.SetActive(false);
                }
            }
        }
        
        // Leave is checked before fail, so if both hold in the same frame only Leave runs. Both
        // checks read AttachedEvent's lists directly and run before the active and passive gates.
        if (!leaving && AttachedEvent.conditionsLeave.Count > 0 && Globals.CheckConditions(AttachedEvent.conditionsLeave))
        {
            leaving = true;
            Leave();
        }
        
        if (!leaving && AttachedEvent.conditionsFail.Count > 0 && Globals.CheckConditions(AttachedEvent.conditionsFail))
        {
            leaving = true;
            Fail();
        }
        
        if (!active)
        {
            return;
        }

        if (passive)
        {
            return;
        }

        // Select only sets IsSelected when the item is active, and UnSelect in CheckFindDistance
        // ends these calls.
        if (IsSelected)
        {
            CheckFindDistance();
        }
    }
    
    public void Select()
    {
        if (!active)
        {
            return;
        }
        if (!IsSelected)
        {
            IsSelected = true;
        }
    }

    public void UnSelect()
    {
        if (IsSelected)
        {
            IsSelected = false;
        }
    }

    private void Highlight()
    {
        if (!active)
        {
            return;
        }
        if (outline != null && !outline.activeSelf)
        {
            outline.SetActive(true);
        }
    }

    private void UnHighlight()
    {
        if (outline != null && outline.activeSelf)
        {
            outline.SetActive(false);
        }
    }
    
    /// <summary>
    /// Unity sends this only while the collider is enabled, which SetActive ties to active.
    /// </summary>
    void OnMouseDown()
    {
        highlight = true;
    }

}
