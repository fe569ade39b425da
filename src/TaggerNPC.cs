/*
 * Runs one graffiti-tagger NPC as a state machine: it spawns near the player, walks to a graffiti
 * spot and paints there while checking once a second how close the player is. When painting ends
 * it either walks back out or finishes on the spot. If the player comes close while no other
 * arrestable is active, it flees and a chaser NPC follows it. Arrest arrives through the
 * IArrestable methods, which move it to WaitForPoliceman and then GoToPoliceCar. Done pays rewards
 * or penalties based on isDetained. Init must run before anything else, since it sets the spawn,
 * actor definition and story event that later states read.
 */
using UnityEngine;
using Prime31.StateKitLite;
using System;
using System.Collections.Generic;
using SWS;
using UnityEngine.UI;
using BehaviorDesigner.Runtime;
using static People;
using PathologicalGames;

public enum TaggerNPCState {
    None,
    Initialized,
    Leave,
    FindWall,
    Paint,
    Flee,
    Done,
    WaitForPoliceman,
    GoToPoliceCar
}

/// <summary>
/// The StateKitLite base calls methods named after a state with _Enter, _Tick or _Exit when
/// currentState changes or each frame, so renaming one of these methods unhooks it.
/// </summary>
public class TaggerNPC : StateKitLite<TaggerNPCState>, IArrestable {
    [HideInInspector]
    public bool isDetectable;
    public PolyNavAgent agent { get; private set; }
    public GameObject arrestableObject { get; set; }

    /// <summary>
    /// Used only when the event has no despawns: within this distance the tagger runs away from the
    /// player, and beyond it it may turn back once.
    /// </summary>
    private const float CHANGE_DIR_RANGE = 200;

    /// <summary>
    /// Bounds for the random walking speed picked in FindWall_Enter.
    /// </summary>
    private float minSpeed = 15;
    private float maxSpeed = 25;
    private float minDestinationDistToPlayer = 100;
    /// <summary>
    /// LookForPoliceman ignores the player beyond this distance.
    /// </summary>
    private float runawayDistanceToPlayer = 175;
    private float paintingTime = 30;
    /// <summary>
    /// Shared countdown: Paint_Tick uses it for painting time, and NotifyPublic then reuses
    /// whatever is left as the delay before the chaser's first line.
    /// </summary>
    private float cooldown;

    private GameObject destinationSpawn;
    private Vector2 destinationPos;

    //actor def for speed
    private People.ActorDefinition actorDef;

    private bool isDetained;
    private Car policeCar;

    private Story.Event attachedEvent;

    private BehaviorTree tree;
    private Dictionary<string, ExternalBehaviorTree> trees;
    private BoxCollider2D collider2d;

    private GameObject destination;
    private GameObject chaser;

    private Vector3 startPos;
    private GameObject spawn;
    private float maxActorSpeed;
    /// <summary>
    /// Fleeing speed is actorDef.speed times this, e.g. speed 20 gives 30; the same factor is
    /// passed to the chaser when it is sent back.
    /// </summary>
    private const float ACTOR_SPEED_MOD = 1.5f;

    /// <summary>
    /// Threshold for Random.value in Paint_Tick: above 0.5 goes to Leave, otherwise Done.
    /// </summary>
    private float leaveAreaAfterPaintChance = .5f;

    /// <summary>
    /// Maps graffiti spot names to the daily flag set when painting starts there; spots not listed
    /// set no flag.
    /// </summary>
    private Dictionary<string, string> places = new Dictionary<string, string>
    {
        {"603_graffiti", "m_tagger_603"},
        {"605_graffiti", "m_tagger_605" },
        {"609_graffiti", "m_tagger_609"},
        {"613_graffiti", "m_tagger_613" },
        {"matthias_graffiti", "m_tagger_matthias" },
        {"621_graffiti", "m_tagger_621" },
        {"diner_graffiti", "m_tagger_diner" },
        {"631_graffiti_1", "m_tagger_631_1" },
        {"631_graffiti_2", "m_tagger_631_2" },
    };

    protected override void Awake() {
        base.Awake();
        initialState = TaggerNPCState.None;
        agent = GetComponent<PolyNavAgent>();
        collider2d = GetComponent<BoxCollider2D>();
        agent.enabled = true;
    }

    /// <summary>
    /// Places the NPC at a random spawn 0 to 100 units from the player and keeps that spawn as the
    /// point Leave returns to. Setting FindWall last starts the walk only after every field is
    /// ready.
    /// </summary>
    public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef) {

        maxActorSpeed = 0;
        maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;


        destination = null;
        spawn = SpawnPointsPool.GetRandomSpawnAroundPosition(Game.Instance.PC.transform.position, 0, 100).gameObject;
        startPos = spawn.transform.position;
        transform.position = startPos;

        tree = GetComponent<BehaviorTree>();
        trees = Game.Instance.trees.trees;

        arrestableObject = gameObject;

        this.actorDef = actorDef;

        this.attachedEvent = attachedEvent;

        currentState = TaggerNPCState.FindWall;
    }

    public void ChangeState(TaggerNPCState state) {
        currentState = state;
    }

    /// <summary>
    /// Path callback for the walk to the wall; if the wall is not reached, the state stays
    /// FindWall.
    /// </summary>
    public void FindWallCallback(bool isReached) {
        if (isReached) {
            currentState = TaggerNPCState.Paint;

            // Spots with no children get no drawing, but painting still runs.
            if (destinationSpawn.transform.childCount > 0) {
                DrawPainting(destinationSpawn.transform);
            }
        }
    }

    /// <summary>
    /// Shows one hidden drawing on top of the others: it finds the highest sortingOrder among child
    /// sprites and the last disabled one. E.g. orders 2, 5, 3 with child 2 disabled gives child 2
    /// enabled at order 6. If every sprite is already visible, nothing changes.
    /// </summary>
    private void DrawPainting(Transform spawn) {
        SpriteRenderer sr;
        int sortingOrder = -1;
        int invisibleSR = -1;

        for (int i = 0; i < spawn.childCount; i++) {
            sr = spawn.GetChild(i).GetComponent<SpriteRenderer>();
            if (!sr) {
                continue;
            }

            if (sortingOrder < sr.sortingOrder) {
                sortingOrder = sr.sortingOrder;
            }

            if (!sr.enabled) {
                invisibleSR = i;
            }
        }

        if (invisibleSR == -1) {
            return;
        }

        spawn.GetChild(invisibleSR).GetComponent<SpriteRenderer>().enabled = true;
        spawn.GetChild(invisibleSR).GetComponent<SpriteRenderer>().sortingOrder = sortingOrder + 1;
    }

    /// <summary>
    /// Redraws graffiti spawns until one is at least minDestinationDistToPlayer from the player,
    /// for at most about 200 retries. After that it returns the last draw even if it is too close.
    /// </summary>
    private GameObject DrawDestinationPoint() {
        GameObject newDestination = SpawnPointsPool.GetGraffitiSpawn().gameObject;

        int safeCounter = 200;
        while (Vector2.Distance(Game.Instance.PC.transform.position, newDestination.transform.position) < minDestinationDistToPlayer) {
            newDestination = SpawnPointsPool.GetGraffitiSpawn().gameObject;
            if (safeCounter > 0) {
                safeCounter--;
            } else {
                break;
            }
        }
        return newDestination;
    }

    private void FindWall_Enter() {
        destinationSpawn = DrawDestinationPoint();
        destinationPos = destinationSpawn.transform.position;

        // Random speed between 15 and 25.
        agent.maxSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
        if (!agent.SetDestination(destinationPos, FindWallCallback)) {
            Debug.LogWarning("[TaggerNPC] Destination is invalid");
        }

        isDetectable = false;
        Debug.Log("[Graffiti NPC] Approaching wall: " + destinationSpawn.name);
    }

    private void Paint_Enter() {
        Debug.Log("[Graffiti NPC] Paint Enter");
        cooldown = paintingTime;
        GetComponent<AutoAnimate>().enabled = false;
        GetComponent<Animator>().Play("Paint");
        // Checks every second, starting now, whether to flee or leave; Paint_Exit cancels it.
        InvokeRepeating("LookForPoliceman", 0, 1);
        if (places.ContainsKey(destinationSpawn.name)) {
            Globals.SetDailyFlag(places[destinationSpawn.name]);
        }

        isDetectable = true;
        // The collider is switched on only once painting starts and is switched off again in
        // Done_Enter.
        collider2d.enabled = true;
    }

    private void Paint_Tick() {
        if (cooldown > 0) {
            cooldown -= Time.deltaTime;
        } else {
            // Leave walks back to the spawn and ends through AreaLeft; Done ends on the spot.
            // Neither sets isDetained, so both lead to penalties.
            currentState = UnityEngine.Random.value > leaveAreaAfterPaintChance ? TaggerNPCState.Leave : TaggerNPCState.Done;
        }
    }

    private void Leave_Enter() {
        agent.enabled = true;
        // Leaves 10% faster than the speed it walked in with.
        agent.maxSpeed *= 1.1f;
        agent.SetDestination(spawn.transform.position, AreaLeft);
    }

    private void Paint_Exit() {
        GetComponent<AutoAnimate>().enabled = true;
        CancelInvoke("LookForPoliceman");
    }

    /// <summary>
    /// Registers the tagger as the active arrestable, shows a red handcuffs icon and starts
    /// checking the flee direction every second, with the first check immediately. The chaser
    /// appears one second later.
    /// </summary>
    private void Flee_Enter() {
        agent.maxSpeed = maxActorSpeed;
        InvokeRepeating("TryChangeFleeDirection", 0, 1);
        isDetectable = true;

        //create it here otherwise wont apear in the player view
        SetHandcuffsIcon(true);
        SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);

        ArrestableSpawned();
        // StartChaser reads destination, which the first TryChangeFleeDirection call has set by
        // the time this delay ends.
        Invoke("StartChaser", 1);
    }

    private void Flee_Tick() {
        NotifyPublic();
    }

    /// <summary>
    /// Spawns the chaser 0 to 50 units from the tagger and sends it as a passerby toward the
    /// tagger's current flee destination, at its own actor speed.
    /// </summary>
    private void StartChaser() {
        ActorDefinition actorDef = Game.Instance.people.GetActor("m_chaser");
        chaser = Game.Instance.people.GetPerson(actorDef);
        chaser.transform.position = SpawnPointsPool.GetRandomSpawnAroundPosition(transform.position, 0, 50).position;
        chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby(chaser, chaser.transform, destination.transform);
        chaserPassingNPC.agent.maxSpeed = actorDef.speed;
    }

    /// <summary>
    /// Stops flee-direction updates and sends the chaser back to the tagger's start position. The
    /// chaser is cleared, so NotifyPublic stops making it talk.
    /// </summary>
    private void ChaserBackToShop() {
        CancelInvoke("TryChangeFleeDirection");

        if (chaser == null) {
            return;
        }

        chaserPassingNPC.ChangeDestination(startPos, ACTOR_SPEED_MOD, false);
        chaser = null;
    }

    /// <summary>
    /// Called every second while fleeing. If the event has despawns, the tagger picks one once and
    /// runs there with the chaser following. Otherwise the chaser is aimed at the tagger's position
    /// and the flee side is recomputed from the player's position.
    /// </summary>
    public void TryChangeFleeDirection() {
        if (attachedEvent.despawns.Count > 0) {
            // After the first pick, later calls in this branch do nothing.
            if (destination == null) {
                destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
                agent.maxSpeed = maxActorSpeed;
                if (!agent.SetDestination(destination.transform.position, AreaLeft)) {
                    Debug.LogWarning("[TaggerNPC] Destination is invalid");
                }

                if (chaserPassingNPC) {
                    chaserPassingNPC.ChangeDestination(destination.transform.position, 1, true);
                }
                return;
            }
        } else {
            if (chaserPassingNPC) {
                chaserPassingNPC.ChangeDestination(transform.position, 1, true);
            }

            float distanceToPlayer = Game.Instance.PC.GetDistanceToPC(transform.position);

            // Far from the player, the tagger turns once toward the player's side; e.g. tagger x
            // 300 and player x 0 at distance 300 gives left. isDirChanged keeps this from
            // happening again.
            if (distanceToPlayer > CHANGE_DIR_RANGE && !isDirChanged) {
                if (transform.position.x > Game.Instance.PC.transform.position.x) {
                    if (fleeDir == -1) {
                        return;
                    }
                    SetFleeDirection(-1);
                    isDirChanged = true;
                } else {
                    if (fleeDir == 1) {
                        return;
                    }

                    SetFleeDirection(1);
                    isDirChanged = true;
                }
                return;
            } else if (distanceToPlayer <= CHANGE_DIR_RANGE) {
                if (transform.position.x > Game.Instance.PC.transform.position.x) {
                    if (fleeDir == 1) {
                        return;
                    }
                    SetFleeDirection(1);
                } else {
                    if (fleeDir == -1) {
                        return;
                    }
                    SetFleeDirection(-1);
                }
            }
        }
    }

    /// <summary>
    /// Any value other than -1 counts as right. Both sides end through AreaLeft.
    /// </summary>
    private void SetFleeDirection(int dir) {
        if (dir == -1) {
            destination = SpawnPointsPool.GetSpawn("left").gameObject;
            fleeDir = -1;
        } else {
            destination = SpawnPointsPool.GetSpawn("right").gameObject;
            fleeDir = 1;
        }
        agent.SetDestination(destination.transform.position, AreaLeft);
    }

    /// <summary>
    /// Runs each Flee tick: the leftover cooldown counts down to exactly 0 through the clamp, then
    /// the chaser says a line when conversations allow it, and the timer rearms to 5 to 10 seconds.
    /// </summary>
    private void NotifyPublic() {
        if (cooldown == 0) {
            if (chaser != null && Game.Instance.conversations.CanChat) {
                Game.Instance.conversations.Chat(chaser, "m_graffiti_a");
                cooldown = UnityEngine.Random.Range(5.0f, 10.0f);
            }
        } else if (cooldown > 0) {
            cooldown = Mathf.Max(0, cooldown - Time.deltaTime);
        }
    }

    /// <summary>
    /// Ignores the reached flag, so any end of the path, reached or not, finishes the tagger.
    /// </summary>
    private void AreaLeft(bool value) {
        currentState = TaggerNPCState.Done;
    }

    public void LeaveCallback(bool isReached) {
        if (isReached) {
            currentState = TaggerNPCState.Done;
        }
    }

    /// <summary>
    /// The tagger stops where it is, and the chaser and icon are removed while the police take
    /// over.
    /// </summary>
    private void WaitForPoliceman_Enter() {
        agent.Stop();
        ChaserBackToShop();
        SetHandcuffsIcon(false);
    }

    /// <summary>
    /// Needs policeCar, set by GoToPoliceCar(Car), and a path with at least one waypoint. The
    /// prisoner tree walks the tagger along it, starting at the first waypoint.
    /// </summary>
    private void GoToPoliceCar_Enter() {
        agent.enabled = true;
        tree.enabled = true;
        tree.StartWhenEnabled = true;
        PathManager path = policeCar.arrestPrisonerPath;
        tree.ExternalBehavior = trees["prisoner_arrest_return"];
        tree.GetVariable("path").SetValue(path);
        tree.GetVariable("driver").SetValue(gameObject);
        tree.GetVariable("destination").SetValue(path.waypoints[0].position);
        tree.EnableBehavior();
    }

    /// <summary>
    /// Whenever the tree stops running, whether it finished or failed, the arrest ends and the
    /// player goes back to Idle.
    /// </summary>
    private void GoToPoliceCar_Tick() {
        if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running) {
            currentState = TaggerNPCState.Done;
            Game.Instance.PC.ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// A detained tagger gives the event rewards and one that got away gives penalties; the done
    /// rewards are given either way.
    /// </summary>
    private void Done_Enter() {
        if (attachedEvent != null) {
            if (!isDetained) {
                Globals.Penalties(attachedEvent.penalties);
            } else {
                Globals.Rewards(attachedEvent.rewards);
            }
            Globals.Rewards(attachedEvent.done);
        }
        collider2d.enabled = false;
        ArrestableDespawned();
        People.DisposePerson(gameObject);
        // DisposePerson handles the GameObject; this line removes only this component.
        Destroy(this);
    }

    private void LookForPoliceman() {
        if (Game.Instance.PC.GetDistanceToPC(transform.position) > runawayDistanceToPlayer) {
            return;
        }

        // Flees only when no other arrestable is active, so one chase happens at a time; otherwise
        // it just walks away.
        if (Game.Instance.storyManager.activeArrestableList.Count == 0) {
            currentState = TaggerNPCState.Flee;
        } else {
            currentState = TaggerNPCState.Leave;
        }
    }

    #region IArrestable

    private HandcuffsIcon handcuffsIcon;

    public void ArrestableSpawned() {
        Game.Instance.storyManager.AddActiveArrestable(this.gameObject);
    }

    public void ArrestableDespawned() {
        Game.Instance.storyManager.RemoveActiveArrestable(this.gameObject);
        SetHandcuffsIcon(false);
    }

    public bool CanBeArrested() {
        // Requires the component to be active and enabled and the tagger to have started painting.
        if (isActiveAndEnabled && isDetectable) {
            return true;
        }
        return false;
    }

    public void FleeFaster() {
        Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
    }

    /// <summary>
    /// Setting isDetained here is what makes Done_Enter give rewards instead of penalties.
    /// </summary>
    public void ArrestableDetained() {
        isDetained = true;
        currentState = TaggerNPCState.WaitForPoliceman;
    }

    public void GoToPoliceCar(Car policeCar) {
        this.policeCar = policeCar;
        currentState = TaggerNPCState.GoToPoliceCar;
    }

    /// <summary>
    /// Creates the icon the first time only, as a child of the tagger, centred and starting Hidden;
    /// callers set its visible state afterwards. Passing false destroys it.
    /// </summary>
    public void SetHandcuffsIcon(bool enabled) {
        if (enabled) {
            if (!handcuffsIcon) {
                UnityEngine.Object historyObject = Resources.Load("Gameplay/HandcuffsIcon");
                GameObject newIcon = (GameObject) Instantiate(historyObject);
                handcuffsIcon = newIcon.GetComponent<HandcuffsIcon>();
                handcuffsIcon.transform.SetParent(transform);
                handcuffsIcon.transform.localScale = Vector2.one;
                handcuffsIcon.transform.localPosition = Vector2.zero;
                handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
            }
        } else {
            if (handcuffsIcon) {
                Destroy(handcuffsIcon.gameObject);
                handcuffsIcon = null;
            }
        }
    }

    public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state) {
        if (handcuffsIcon) {
            handcuffsIcon.SetState(state);
        }
    }

    #endregion


    //Added for flee direction changer
    private short fleeDir;
    /// <summary>
    /// Only set once StartChaser runs, so the flee code checks it before use.
    /// </summary>
    private PassingNPC chaserPassingNPC;
    /// <summary>
    /// Keeps the far-from-player turn in TryChangeFleeDirection to a single occurrence per flee.
    /// </summary>
    private bool isDirChanged;

}
