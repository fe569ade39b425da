/*
 * Drives the player character as a state machine over PlayerState: each state has optional
 * State_Enter, State_Tick and State_Exit methods that the StateKitLite base runs by name, and
 * ChangeState switches between them. Clicks or TV submit presses are turned into a destination
 * plus a follow-up state (stateWhenReached), the PolyNavAgent walks there, and arrival enters that
 * state. Parked-car checks, ticketing, towing, talks, interiors, arrests and a robbery shootout
 * are each a group of states. These states share Other, lastParkingSlot, destination,
 * stateWhenReached, behaviorTree and the run/stamina counters. Awake caches components and must
 * run before OnSceneLoaded, which places the player and moves it through Initialize to Idle.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using SWS;
using System.Collections;
using UnityEngine.SceneManagement;
using Prime31.StateKitLite;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using System.Linq;

/// <summary>
/// Unity adds these components when the script is attached; Awake reads MoveVector and PolyNavAgent
/// from this object, but reads Animator and ParkedSort from the avatar child.
/// </summary>
[RequireComponent(typeof(MoveVector))]
[RequireComponent(typeof(PolyNavAgent))]
[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(ParkedSort))]
public class Player : StateKitLite<PlayerState>
{
    /// <summary>
    /// Caches components and animation hashes, tunes the navigation agent and indexes the tire and
    /// plate children. It then starts the state machine in Idle while the behavior tree stays off
    /// until a parked-car task needs it.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Each enum member is hashed by its own name, so Animations.WalkLeft maps to the hash of
        // "WalkLeft"; PlayAnimation compares these hashes with the animator's shortNameHash, so
        // animator states must be named exactly like the enum members.
        foreach (Animations anim in System.Enum.GetValues(typeof(Animations)))
            animations[anim] = Animator.StringToHash(anim.ToString());
        game = Game.Instance;
        agent = GetComponent<PolyNavAgent>();
        // Agent tuning: stopping and slowing both begin 10 units from the target, with fast
        // acceleration (10) and slow deceleration (1).
        agent.stoppingDistance = 10f;
        agent.slowingDistance = 10f;
        agent.accelerationRate = 10f;
        agent.decelerationRate = 1f;
        agent.lookAheadDistance = 1f; // lookAhead
        moveVector = GetComponent<MoveVector>();
        actor = avatar.GetComponent<Actor>();
        AvatarTransform = avatar.transform;
        avatarRenderer = avatar.GetComponent<SpriteRenderer>();
        animator = avatar.GetComponent<Animator>();
        parkedSort = avatar.GetComponent<ParkedSort>();
        autoSort = avatar.GetComponent<Autosort>();
        PlayerTransform = transform;
        AvatarTransform.localPosition = Vector3.zero;
        runIndicatorRT = runIndicator.GetComponent<RectTransform>();
        // Inactive is declared as the initial state and Idle is entered at once; OnSceneLoaded
        // later moves to Initialize or back to Inactive depending on the scene.
        initialState = PlayerState.Inactive;
        ChangeState(PlayerState.Idle);
        conversations = game.conversations;
        trees = Game.Instance.trees.trees;
        behaviorTree = GetComponent<BehaviorTree>();
        // The tree is kept off here; ParkedCarTaskEnter assigns an external tree, fills its
        // variables and only then enables it.
        behaviorTree.DisableBehavior();

        // check shadows
        foreach (Transform transf in tiresRefs)
        {
            // Tires are keyed by transform name, so two refs with the same name leave only the
            // later one in the dictionary; each tire is also registered with the game camera as a
            // shadow occluder.
            tires[transf.name] = transf;
            Game.Instance.gameCamera.AddShadowOccluder(transf.gameObject);
        }

        // check plates refs
        for (int i = 0; i < registrationsParent.childCount; i++)
        {
            // Every plate child goes into both the list and the by-name dictionary; duplicate
            // names keep both in the list but only the last one in the dictionary.
            Transform tr = registrationsParent.GetChild(i);
            registrationRefs.Add(tr);
            registrations[tr.name] = tr;
        }
    }

    /// <summary>
    /// Walks the live children of registrationsParent rather than registrationRefs, so plates added
    /// after Awake are hidden too.
    /// </summary>
    public void HideAllPlates()
    {
        for (int i = 0; i < registrationsParent.childCount; i++)
        {
            Transform tr = registrationsParent.GetChild(i);
            tr.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Iterates the tires dictionary of Game.Instance.PC, the player registered on the game, not
    /// necessarily this instance's own dictionary.
    /// </summary>
    public void HideAllTires()
    {
        foreach (KeyValuePair<string, Transform> transf in Game.Instance.PC.tires)
        {
            transf.Value.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns off all four light indicator objects (front and rear, good and bad) of every light
    /// set; CheckLights_Exit does the same inline.
    /// </summary>
    public void HideAllLights()
    {
        foreach (KeyValuePair<string, CarLights.LightRef> set in carLights.lightSets)
        {
            set.Value.frontBad.SetActive(false);
            set.Value.frontGood.SetActive(false);
            set.Value.rearBad.SetActive(false);
            set.Value.rearGood.SetActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes itself first so it runs only once per subscription, then stops every coroutine
    /// on this component, including the stuck check and any pending tow or police call. Repeats
    /// started with InvokeRepeating, such as SearchForNearestArrestable and Track, are not
    /// coroutines and keep running.
    /// </summary>
    private void EndDayHandler()
    {
        GameLevelController.EndDay -= EndDayHandler;
        StopAllCoroutines();
    }

    private void Start()
    {
        // The stuck check runs for the component's lifetime and only acts while the state is Move.
        StartCoroutine(checkMoveDistance());
        StoryManager.OnReusableChanged += HandlerOnReusableChanged;
        // Scans for arrestable people once a second, starting five seconds after Start.
        InvokeRepeating("SearchForNearestArrestable", 5f, 1f);
        // Starting the cooldown at its full length puts RunUpdate straight into its recovered
        // branch, so running is allowed from the first frame.
        runtimeCooldown = GetAdjustedRunCooldown();
        // Removing before adding keeps at most one subscription of EndDayHandler, which removes
        // itself when it fires.
        GameLevelController.EndDay -= EndDayHandler;
        GameLevelController.EndDay += EndDayHandler;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }


    /// <summary>
    /// The Actor component on the avatar child, cached in Awake.
    /// </summary>
    public Actor actor { get; private set; }
    private Transform PlayerTransform { get; set; }
    public Transform AvatarTransform { get; private set; }
    /// <summary>
    /// Enabled in playable scenes and disabled while a behavior tree drives a parked-car task, so
    /// the tree and the agent never move the player at the same time.
    /// </summary>
    [HideInInspector]
    public PolyNavAgent agent;  // How player travels
    [HideInInspector]
    public Animator animator;
    [HideInInspector]
    public BehaviorTree behaviorTree;
    /// <summary>
    /// External behavior trees keyed by name, such as "player_check_plates"; ParkedCarTaskEnter
    /// indexes it directly, so an unknown name throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, ExternalBehaviorTree> trees;
    private ParkedSort parkedSort;
    private Autosort autoSort;
    private Conversations conversations;
    private Game game;
    private MoveVector moveVector;
    private RectTransform runIndicatorRT;
    /// <summary>
    /// Avatar sorting order saved in Interior_Enter before it is raised over a phone booth, and
    /// restored by Interior_Exit and ForceInteriorQuit.
    /// </summary>
    private int lastSortingOrder;
    private SpriteRenderer avatarRenderer;
    [HideInInspector]
    public Vector3 destination;
    public Transform gotoMarker;
    public GameObject avatar;
    public GameObject slotMenu;
    public GameObject meter;
    public GameObject carTicketMenu;
    public Button ticketButton;
    public Button ticketSpecialButton;
    public Ticket ticket;
    public RectTransform radioSpeakerBelt;
    public RectTransform radioSpeakerShown;
    [HideInInspector]
    public PolyNav2D walkmesh;
    public Slider runIndicator;
    public Image runIndicatorFill;
    public GameObject interiorShadow;
    /// <summary>
    /// Base walking speed; UpdateSpeed scales it by stamina and doubles it while running.
    /// </summary>
    [Range(20, 70)]
    public float playerSpeed = 50f;
    [Range(0, 1)]
    public float speedUpFactor = 0.3f;
    [Range(0, 1)]
    public float slowDownFactor = 0.6f;
    [Range(0, 2)]
    public float animationSpeed = 1f;
    /// <summary>
    /// Result of UpdateSpeed; MovementAnimationsUpdate treats anything above 75 as running, so with
    /// the default 50 only the doubled running speed (100) selects run animations.
    /// </summary>
    public float currentSpeed;
    public Transform[] tiresRefs;
    public CarLights carLights;
    public Dictionary<string, Transform> tires = new Dictionary<string, Transform>();
    [HideInInspector]
    public List<Transform> registrationRefs = new List<Transform>();
    public Transform registrationsParent;
    public Dictionary<string, Transform> registrations = new Dictionary<string, Transform>();
    /// <summary>
    /// Refreshed from the story manager each time CanTalk is read.
    /// </summary>
    private List<GameObject> activeArrestables = new List<GameObject>();
    public const int MAX_TRIGGERS = 16;
    /// <summary>
    /// Names of the trigger colliders under the player, refilled every Update by DetectTriggers;
    /// unused slots are null.
    /// </summary>
    public string[] activeTriggers = new string[MAX_TRIGGERS];
    /// <summary>
    /// GetApproachVector adds entry 1 when the target is to the right of or level with the player
    /// and entry 0 otherwise.
    /// </summary>
    private Vector3[] approachVectors = new Vector3[] { new Vector3(14f, 0f, 0f), new Vector3(14f, 0f, 0f) };

    /// <summary>
    /// Result of the last HitIt call, shared by the input handlers and DetectTriggers, so each
    /// reader must call HitIt for its own point before reading it.
    /// </summary>
    private UnderCursor underCursor = new UnderCursor();
    /// <summary>
    /// Time of the previous accepted click; a second click within 0.5 seconds while moving starts a
    /// run.
    /// </summary>
    private float lastClickTime;
    /// <summary>
    /// Set when the click hit a trigger tagged TimeStopper; Move_Enter then pauses time through
    /// Game.
    /// </summary>
    private bool timeStopper;
    private Vector3 mousePressPosition;
    [HideInInspector]
    public bool dontMove;
    /// <summary>
    /// Forces the TV input path on other platforms when true.
    /// </summary>
    private bool testIOSTV;
    private Color orange = new Color(1f, 0.76f, 0.3f, 1f);
    /// <summary>
    /// Stuck-detection state for checkMoveDistance: distance covered in the last 0.2 second sample,
    /// the position at that sample, the count of short samples, and the minimum distance (5) a
    /// sample must cover.
    /// </summary>
    private float lastDistance;
    private Vector3 lastPosition = Vector3.zero;
    private int smallDistanceCount;
    private float distanceYouNeedToMake = 5f;
    private GameObject _other;
    private GameObject _approachTarget;

    /// <summary>
    /// Holds the point passed to HitIt and every collider overlapping that point.
    /// </summary>
    class UnderCursor
    {
        public RaycastHit2D[] hits;
        public Vector2 cursor;
    };

    /// <summary>
    /// Animation clip names; Awake hashes each member name, so renaming a member requires renaming
    /// the matching animator state.
    /// </summary>
    public enum Animations
    {
        RunLeft,
        RunRight,
        WalkLeft,
        WalkRight,
        RunBack,
        RunFront,
        WalkBack,
        WalkFront,
        Idle,
        WriteTicket,
        WindedLeft,
        WindedRight,
        RadioStart,
        RadioStop,
        DrawLeft,
        DrawRight,
        ShootLeft,
        ShootRight,
        ReloadLeft,
        ReloadRight,
        Dying,
        Dead,
        AlleyDead,
        BatonLeft,
        BatonRight,
        BatonUp,
        BatonDown,
    };

    public GameObject arrestCloudPrefab;

    /// <summary>
    /// Plays the clip only when it is not already the current state on layer 0, so per-frame calls
    /// do not restart it. The speed is applied only on that switch; later calls with a different
    /// speed for the same clip are ignored.
    /// </summary>
    public void PlayAnimation(Animations animation, float speed = 1f)
    {
        int hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        int next = animations[animation];
        if (next != hash)
        {
            animator.speed = speed;
            animator.Play(next);
        }
    }

    /// <summary>
    /// A scene with an object tagged StartPoint is playable: the player is placed at the saved
    /// position when a save is being loaded, otherwise at the start point, and is then enabled,
    /// given the scene's walkmesh and intercom, and sent through Initialize. Scenes without it park
    /// the player at the origin, hide it and set Inactive.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("[Player] Level load detected: " + scene.name);
        GameObject go = GameObject.FindGameObjectWithTag("StartPoint");
        if (go)
        {
            if (InGameSaveManager.tryToLoad)
            {
                PlayerTransform.position = InGameSaveManager.DataToSave.PTP;
                Camera.main.GetComponent<GameCamera>().ResetCamera(GameCamera.Scenes.Game);
            }
            else
            {
                PlayerTransform.position = go.transform.position;
            }
            avatar.SetActive(true);
            agent.enabled = true;
            walkmesh = FindObjectOfType<PolyNav2D>();
            intercom = FindObjectOfType<Intercom>();
            Debug.Log("[Player] Placed at staring point");

            foreach (GameObject canvas in game.gameCanvases)
                canvas.SetActive(true);
            InitMenus();
            Globals.ActualGame = true;
            Globals.ResetTracking();
            // Reports the player position to Globals once a second while in a playable scene.
            InvokeRepeating("Track", 1f, 1f);
            ChangeState(PlayerState.Initialize);
        }
        else
        {
            PlayerTransform.position = Vector3.zero;
            if (avatar)
                avatar.SetActive(false);
            if (agent)
                agent.enabled = false;
            ChangeState(PlayerState.Inactive);
            Debug.Log("[Player] Nonplayable level detected");
        }
    }

    private void Track()
    {
        Globals.TrackPosition(PlayerTransform.position);
    }

    /// <summary>
    /// Hides the slot and ticket menus; slot buttons are reset only for a fresh start, so a loaded
    /// save keeps its button state. The slot menu's first child is cached as slotMenuTransform.
    /// </summary>
    private void InitMenus()
    {
        slotMenu.SetActive(false);
        if (!InGameSaveManager.tryToLoad)
        {
            ParkingSlotMenu.EnableButtons();
        }
        carTicketMenu.SetActive(false);
        slotMenuTransform = slotMenu.transform.GetChild(0).GetComponent<RectTransform>();
    }

    /// <summary>
    /// Enum value to animator state hash, filled for every member in Awake.
    /// </summary>
    private Dictionary<Animations, int> animations = new Dictionary<Animations, int>();

    /// <summary>
    /// Smooths the movement heading; MovementAnimationsUpdate picks the four-way clip from the
    /// damped angle and the left/right facing from the direct angle.
    /// </summary>
    private DampedAngle _dampedHeading = new DampedAngle{Tolerance = 3f};
    private bool areHandcuffsGlowed = false;
	/// <summary>
	/// Nearest person that could be arrested at the last scan, or null; Detain arrests it when
	/// close enough.
	/// </summary>
	private IArrestable lastNearestArrestable;
    private Animations currentWindedAnim;
    /// <summary>
    /// Maps the slot menu's button ids to the states they start; SetMenuSelection ignores any other
    /// id.
    /// </summary>
    private Dictionary<string, PlayerState> menuEvents = new Dictionary<string, PlayerState>()
    {
        { "meter", PlayerState.CheckMeter },
        { "plates", PlayerState.CheckPlates },
        { "search", PlayerState.SearchCar },
        { "tires", PlayerState.CheckTires },
        { "lights", PlayerState.CheckLights },
        { "ticket", PlayerState.FillOutTicket}
    };

    public ParkingSlot lastParkingSlot;
    /// <summary>
    /// Slot picked in the report or tow flow; CallTowCar reads its rewards from this field.
    /// </summary>
    private ParkingSlot towParkingSlot;
    private RectTransform slotMenuTransform;
    private ParkingMeterDisplay parkingMeterDisplay;
    /// <summary>
    /// Set by SkipCheckBtnHandler so that leaving CheckTires or CheckLights for the return walk
    /// does not run ParkedCarTaskExit, which would re-enable the agent mid-task.
    /// </summary>
    private bool _stayInParkedTask = false;
    /// <summary>
    /// Guards SearchCar_Tick so the trunk mini-game is shown once per search.
    /// </summary>
    private bool isMGTrunkOn;
    /// <summary>
    /// Ticket writing time: FillOutTicket_Enter resets the counter to this maximum and
    /// FillOutTicket_Tick counts it down.
    /// </summary>
    private float maxTicketCooldownValue = 60f;
    private float ticketCooldownValue;

    public Intercom intercom;
    /// <summary>
    /// Interior currently entered; static, so it is shared by every Player and exposed through
    /// Interior.
    /// </summary>
    private static InteriorNPC interior;
    /// <summary>
    /// Position before entering an interior, restored when it is left.
    /// </summary>
    private Vector3 storedPosition;
    /// <summary>
    /// Set once the interior conversation has ended and the delay before leaving has started.
    /// </summary>
    private bool isInteriorHidden = false;

    private ITalkable talker;

    //used for non-event actors radio calls
    public string nonEventRadioConversationId;

    [HideInInspector]
    public PlayerState stateWhenReached = PlayerState.Idle; // what state after destination reached

    private Vector3 currentDestination; // what player destination is currently set (might not be equal to destination)

    /// <summary>
    /// Records that Move_Enter paused time, so Move_Exit makes the matching PauseTime call only
    /// then.
    /// </summary>
    private bool timeStopped = false;

    //have current object which can be selected implementing Selectable interface
    private ISelectable currentSelectable;

    /// <summary>
    /// When true, MovementAnimationsUpdate does nothing so states can control the animator
    /// themselves.
    /// </summary>
    public bool stopAutoAnimate = false;

    /// <summary>
    /// Base run length and cooldown in seconds, both adjusted by stamina in GetAdjustedRunTime and
    /// GetAdjustedRunCooldown.
    /// </summary>
    private const float RUN_TIME = 4f;
    private const float RUN_COOLDOWN = 1f;
    /// <summary>
    /// Seconds of running left; RunUpdate counts it down while running and refills it during
    /// cooldown.
    /// </summary>
    private float runTime = RUN_TIME;
    public bool run = false;
    /// <summary>
    /// Cleared when the run time is used up and set again only after a full cooldown; a double
    /// click cannot start a run while false.
    /// </summary>
    private bool canRun = true;
    /// <summary>
    /// Animator playback speed computed by MovementAnimationsUpdate.
    /// </summary>
    private float speed = 1f;
    /// <summary>
    /// While positive, RunUpdate holds the player in Winded.
    /// </summary>
    private float windedCooldown;

    private Animations lastAnimState; // last animation player was idle
    public MoveDirection lastHorizontalDir = MoveDirection.Left;

    /// <summary>
    /// Fraction of the run left (0 to 1) when running stopped, so the cooldown refill and the next
    /// run resume from that point.
    /// </summary>
    private float runIndicatorPctValue = 1f; // running stopped at running indicator value - continue where we left when not finished
    /// <summary>
    /// Seconds of cooldown already recovered, kept in proportion to runIndicatorPctValue so both
    /// phases share one gauge.
    /// </summary>
    private float runtimeCooldown;
    public bool isRunIndicatorHidden;

    /// <summary>
    /// Run gauge value shown above the player; written only through RunIndicatorValue, which clamps
    /// it to 0 to 1.
    /// </summary>
    private float runIndicatorValue = 1f;

	public WantedNPC wanted;

    /// <summary>
    /// Added to this object on the first GetRevolver call and reused afterwards.
    /// </summary>
    private Gun gun;
    private Robbery robbery;
    private ArmedNPC currentArmedNPC;
    private bool aimLeft;
    private bool isShotSucceeded;
    private Vector3 bulletTargetPos;
    /// <summary>
    /// Seconds Reload_Tick waits before refilling the gun.
    /// </summary>
    private float reloadTime = 1.5f;
    private float reloadTimeCurrVal;

    public GameObject underArrest;

    /// <summary>
    /// Search radii for arrestable people: the short one is used for the scan and highlighting.
    /// </summary>
    [HideInInspector]
    public const float ARREST_RANGE_SHORT = 50f;
    [HideInInspector]
    public const float ARREST_RANGE_LONG = 200f;
    private IArrestable currentArrestable;
    private bool interiorArrest;
    /// <summary>
    /// Scale for the baton lunge, recomputed in WaitForPoliceman_Enter from the distance to the
    /// arrestee.
    /// </summary>
    private float batonAnimMod = 0.65f;

    [HideInInspector]
    public Car chosenCar;

    /// <summary>
    /// Clamped gauge value; for example a computed 1.2 is stored as 1 and -0.1 as 0.
    /// </summary>
    private float RunIndicatorValue
    {
        get { return runIndicatorValue; }
        set { runIndicatorValue = Mathf.Clamp(value, 0f, 1f); }
    }

    /// <summary>
    /// Runs once a second through InvokeRepeating. It skips while aiming, while an arrest is under
    /// way and outside GameState.Game. When the story has active arrestables, all highlights are
    /// cleared and the nearest person within the short range is highlighted with a green handcuff
    /// icon and a glowing belt element if they can be arrested.
    /// </summary>
    private void SearchForNearestArrestable()
    {
        if (CurrentState == PlayerState.Aim)
            return;
        if (CurrentState == PlayerState.WaitForPoliceman)
            return;
        if (Game.Instance.CurrentState != GameState.Game)
            return;

        if (Game.Instance.storyManager != null && Game.Instance.storyManager.activeArrestableList.Count > 0)
        {
            // Clearing every highlight first means a person who is no longer nearest, or no longer
            // arrestable, loses the highlight on this scan.
            UnHighlightArrestables();
            lastNearestArrestable = null;
            IArrestable nearest = GetNearestArrestable(0f, ARREST_RANGE_SHORT);
            if (nearest == null)
            {
                Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, false);
                return;
            }
            if (nearest.CanBeArrested())
            {
                nearest.arrestableObject.GetComponent<Actor>().Highlight();
                nearest.SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Green);
                Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, true);
                areHandcuffsGlowed = true;
                lastNearestArrestable = nearest;
                if (Game.isTvOS || Game.IsAndroidTV)
                    Game.Instance.PC.Detain();
                return;
            }
            Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, false);
            areHandcuffsGlowed = false;
        }
        else if (areHandcuffsGlowed)
        {
            Belt.Instance.SetGlow(Belt.BeltElement.Handcuffs, false);
            areHandcuffsGlowed = false;
        }
    }

    /// <summary>
    /// Collects colliders within maxRange of the player, drops those closer than minRange, without
    /// an IArrestable component or not on the "People" layer, and keeps the closest one. For
    /// example, arrestable people at 20 and 35 units return the one at 20; with no match the result
    /// is null.
    /// </summary>
    private IArrestable GetNearestArrestable(float minRange = 0f, float maxRange = 50f)
    {
        float nearestDist = float.PositiveInfinity;
        IArrestable nearest = null;
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, maxRange);
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider2D col = colliders[i];
            float dist = Vector2.Distance(transform.position, col.transform.position);
            if (dist < minRange)
                continue;
            IArrestable arrestable = col.gameObject.GetComponent<IArrestable>();
            if (arrestable == null)
                continue;
            if (LayerMask.LayerToName(col.gameObject.layer) == "People" && dist < nearestDist)
            {
                nearestDist = dist;
                nearest = arrestable;
            }
        }
        return nearest;
    }

    /// <summary>
    /// Same filter as GetNearestArrestable but returns every match, in the order OverlapCircleAll
    /// reports them; empty when none qualify.
    /// </summary>
    private List<IArrestable> GetNearestArrestables(float minRange = 0f, float maxRange = 50f)
    {
        List<IArrestable> result = new List<IArrestable>();
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, maxRange);
        for (int i = 0; i < colliders.Length; i++)
        {
            Collider2D col = colliders[i];
            if (Vector2.Distance(transform.position, col.transform.position) < minRange)
                continue;
            IArrestable arrestable = col.gameObject.GetComponent<IArrestable>();
            if (arrestable == null)
                continue;
            if (LayerMask.LayerToName(col.gameObject.layer) == "People")
                result.Add(arrestable);
        }
        return result;
    }

    /// <summary>
    /// Distance in the XY plane from the player registered on Game, not from this instance.
    /// </summary>
    public float GetDistanceToPC(Vector2 position)
    {
        return Vector2.Distance(position, Game.Instance.PC.transform.position);
    }

    /// <summary>
    /// The Vector3 is converted to Vector2, so depth is ignored as in the other overload.
    /// </summary>
    public float GetDistanceToPC(Vector3 position)
    {
        return Vector2.Distance(position, Game.Instance.PC.transform.position);
    }

    /// <summary>
    /// Picks a walk, run or idle clip from the agent's move vector and sets animator speed in
    /// proportion to movement speed. Running halves the playback factor, so with playerSpeed 50 and
    /// animationSpeed 1 a run at 100 plays at 1 and a walk at 65 plays at 1.3.
    /// </summary>
    private void MovementAnimationsUpdate()
    {
        if (stopAutoAnimate)
            return;
        Vector3 playerMoveVector = moveVector.GetMoveVector;
        speed = 1f;
        //run
        if (playerMoveVector.magnitude > 0)
        {
            // Local flag that hides the run field: the clip choice depends on the actual speed,
            // not on the run request.
            bool run = currentSpeed > 75f;
            speed = currentSpeed / playerSpeed * animationSpeed / (run ? 2 : 1);
            _dampedHeading.SetDirect(Mathf.Atan2(playerMoveVector.y, playerMoveVector.x) * Mathf.Rad2Deg);
            float angle = _dampedHeading.Damped;
            // Atan2 gives -180 to 180 degrees with 0 pointing right. Below -135 or from 135 up is
            // left, -135 to -45 front, -45 to 45 right, and 45 to 135 back. For example, moving
            // straight down gives -90, which selects the front clip.
            if (angle < -135f)
                lastAnimState = run ? Animations.RunLeft : Animations.WalkLeft;
            else if (angle < -45f)
                lastAnimState = run ? Animations.RunFront : Animations.WalkFront;
            else if (angle < 45f)
                lastAnimState = run ? Animations.RunRight : Animations.WalkRight;
            else if (angle < 135f)
                lastAnimState = run ? Animations.RunBack : Animations.WalkBack;
            else
                lastAnimState = run ? Animations.RunLeft : Animations.WalkLeft;

            // Facing uses the undamped angle and splits at plus and minus 90 degrees; straight
            // down (-90) is not below -90, so it counts as right.
            float angle2 = _dampedHeading.Direct;
            if (angle2 < -90f)
                this.lastHorizontalDir = MoveDirection.Left;
            else if (angle2 < 90f)
                this.lastHorizontalDir = MoveDirection.Right;
            else
                this.lastHorizontalDir = MoveDirection.Left;
        }
        else
        {
            lastAnimState = Animations.Idle;
        }
        
        // Only switches clips on a change; the speed is written after PlayAnimation because that
        // call sets the default speed of 1.
        int hash = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        if(animations[lastAnimState] != hash)
        {
            PlayAnimation(lastAnimState);
            animator.speed = speed;
        }
    }

    /// <summary>
    /// Run length grows 0.2 seconds per stamina point with a floor of 2 seconds: stamina 5 gives 5
    /// seconds, stamina -15 gives -1, raised to 2.
    /// </summary>
    private float GetAdjustedRunTime()
    {
        return Mathf.Max(RUN_TIME + 0.2f * Globals.Stamina, 2f);
    }

    /// <summary>
    /// Cooldown shrinks 0.2 seconds per stamina point, clamped to 0.2 to 2 seconds: stamina 5 gives
    /// 0.2, stamina -3 gives 1.6.
    /// </summary>
    private float GetAdjustedRunCooldown()
    {
        return Mathf.Clamp(RUN_COOLDOWN - 0.2f * Globals.Stamina, 0.2f, 2f);
    }

    /// <summary>
    /// Runs the stamina gauge in three phases: counting run time down while running, refilling in
    /// proportion during cooldown, and re-enabling running once full. With stamina 0 (4 seconds
    /// run, 1 second cooldown), running for 2 seconds leaves a fraction of 0.5 and 0.5 seconds of
    /// cooldown credit, so stopping refills the rest in 0.5 seconds.
    /// </summary>
    private void RunUpdate()
    {
        if (run)
        {
            // The Mathf.Max below clamps at zero, so this exact comparison is reached once the run
            // time is spent.
            if (runTime == 0f)
            {
                // Exhaustion: run time is reset, the player becomes winded for half the cooldown
                // and running is disabled until the gauge is full again. The cooldown restarts
                // from zero because the fraction was already 0.
                runTime = GetAdjustedRunTime();
                windedCooldown = GetAdjustedRunCooldown() * 0.5f;
                runtimeCooldown = runIndicatorPctValue * GetAdjustedRunCooldown();
                SetSpeed();
                run = false;
                canRun = false;
            }
            else
            {
                runTime = Mathf.Max(0f, runTime - Time.deltaTime);
                runIndicatorPctValue = runTime / GetAdjustedRunTime();
                // The cooldown credit follows the remaining fraction, so a run stopped early keeps
                // that much of the gauge when recovery begins.
                runtimeCooldown = runIndicatorPctValue * GetAdjustedRunCooldown();
                RunIndicatorValue = 1f * (runTime / GetAdjustedRunTime());
            }
        }
        else if(runtimeCooldown < GetAdjustedRunCooldown())
        {
            runtimeCooldown += Time.deltaTime;
            RunIndicatorValue = 1f * (runtimeCooldown / GetAdjustedRunCooldown());
            runIndicatorPctValue = runtimeCooldown / GetAdjustedRunCooldown();
            // Run time is rebuilt from the same fraction, so stopping and restarting never gains
            // time beyond what the gauge shows.
            runTime = runIndicatorPctValue * GetAdjustedRunTime();
        }
        else
        {
            runTime = runIndicatorPctValue * GetAdjustedRunTime();
            RunIndicatorValue = 1f;
            canRun = true;
        }
        // Entering Winded is requested every frame while the cooldown lasts; once it is over, only
        // a player still in Winded is returned to Idle.
        if(windedCooldown > 0f)
        {
            windedCooldown -= Time.deltaTime;
            ChangeState(PlayerState.Winded);
        }
        else if(CurrentState == PlayerState.Winded)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Looks up the spawn point by name, logs an error and does nothing when it is unknown, and
    /// otherwise creates a new object carrying a TeleportPlayer component aimed at that point.
    /// Setting the flag makes Idle_Tick or Item_Tick switch to Teleport; Teleport_Tick returns to
    /// Idle once the flag is cleared again.
    /// </summary>
    public void PrepareTeleport(string spawnName)
    {
        Debug.Log("[Player] About to teleport to: " + spawnName);

        Transform spawnPoint = SpawnPointsPool.GetSpawn(spawnName);
        if (spawnPoint == null)
        {
            Debug.LogError("[Player] Teleport - invalid spawn name: " + spawnName);
            return;
        }

        GameObject go = new GameObject();
        TeleportPlayer tp = go.AddComponent<TeleportPlayer>();
        tp.target = spawnPoint.position;
        TeleportPlayer = true;
    }

    /// <summary>
    /// Polled by Idle_Tick, Item_Tick and Teleport_Tick.
    /// </summary>
    public bool TeleportPlayer { get; set; }

    private void Teleport_Enter()
    {
        Debug.Log("[Player] Teleporting...");
    }

    private void Teleport_Tick()
    {
        if (!TeleportPlayer)
            ChangeState(PlayerState.Idle);
    }

    private void Teleport_Exit()
    {
        Debug.Log("[Player] Teleported");
    }

    /// <summary>
    /// Restores normal time scale and faces the winded clip the way the player last moved
    /// horizontally.
    /// </summary>
    private void Winded_Enter()
    {
        Time.timeScale = 1f;
        if (lastHorizontalDir == MoveDirection.Left)
            currentWindedAnim = Animations.WindedLeft;
        else
            currentWindedAnim = Animations.WindedRight;
    }

    private void Winded_Tick()
    {
        PlayAnimation(currentWindedAnim);
        // The belt is disabled on every tick, so nothing can re-enable it during the winded spell.
        Belt.Instance.IsActive = false;
    }

    private void Winded_Exit()
    {
        // Leaving Winded requests Move, and the belt is re-enabled.
        ChangeState(PlayerState.Move);
        Belt.Instance.IsActive = true;
    }

    /// <summary>
    /// Runs for a single tick after a playable scene loads: the avatar renderer is registered as a
    /// shadow caster, then the player goes Idle.
    /// </summary>
    private void Initialize_Tick()
    {
        Game.Instance.gameCamera.AddShadowCaster(avatarRenderer);
        ChangeState(PlayerState.Idle);
    }

    private void Idle_Enter() {
        PlayAnimation(Animations.Idle);
    }

    /// <summary>
    /// Handles pending teleports and click input. It also re-plays the idle clip whenever the
    /// animator has moved to another state, for example after a clip started by another system.
    /// </summary>
    private void Idle_Tick()
    {
        if(TeleportPlayer)
            ChangeState(PlayerState.Teleport);
        CheckForInput();
        if(animations[Animations.Idle] != animator.GetCurrentAnimatorStateInfo(0).shortNameHash)
            PlayAnimation(Animations.Idle);
    }

    private void Item_Enter()
    {
        PlayAnimation(Animations.Idle);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
    }

    /// <summary>
    /// The busy cursor is re-applied every tick in case something else changed it while an item is
    /// in use.
    /// </summary>
    private void Item_Tick()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
        //if some cutscene has been triggered during walking use this to break character
        if (TeleportPlayer)
            ChangeState(PlayerState.Teleport);
    }

    private void Item_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
    }

    /// <summary>
    /// Opens the menu for the clicked parking slot when it holds a car whose driver is not inside.
    /// Disabled tickets, a missing slot object, a returning driver or a driver sitting in the car
    /// each set a flag or start a talk and go back to Idle. Otherwise the menu's buttons are
    /// configured from the car and the slot.
    /// </summary>
    private void ShowSlotMenu_Enter()
    {
        bool forceTicketsActivationTrue = true;
        run = false;
        UpdateSpeed();
        PlayAnimation(Animations.Idle);
        //show layout for ticket and tows and reports
       
        if (Globals.FlagIsSet("f_tickets_disabled"))
        {
            // The "f_tickets_disabled" flag replaces the menu with the "c_00_tickets" talk.
            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "c_00_tickets");
            ChangeState(PlayerState.Idle);
        }
        else if (Other == null)
        {
            Debug.LogWarning("[Player] other is null");
            ChangeState(PlayerState.Idle);
        }
        else
        {
            lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
            if (lastParkingSlot.IsFull && !lastParkingSlot.isDriverInside)
            {
                if (lastParkingSlot.driver != null && lastParkingSlot.driver.CurrentState == DriverNPCState.Return)
                {
                    Globals.SetDailyFlag("m_driver_return");
                    ChangeState(PlayerState.Idle);
                }
                else if (lastParkingSlot.driver != null && lastParkingSlot.driver.CurrentState == DriverNPCState.InCar)
                {
                    Globals.SetDailyFlag("m_driver_away");
                    ChangeState(PlayerState.Idle);
                }
                else
                {
                    ParkingSlotMenu slotMenuScript = slotMenu.GetComponent<ParkingSlotMenu>();
                    slotMenuScript.meterButton.SetActive(lastParkingSlot.hasParkingMeter);

                    slotMenu.SetActive(true);
                    ticketSpecialButton.gameObject.SetActive(true);
                    lastParkingSlot.UpdateSearchBtnState("search");

                    lastParkingSlot.parkedCar.SetOutline(false);

                    if (!lastParkingSlot.parkedCar.CanBeTicketed())
                        slotMenuScript.ticketButton.interactable = false;

                    // if we encounter car that should be overriden to have tickets as an activity / e.g. AerialAttack
                    bool? canForceTickets = lastParkingSlot.forceTicketsActivation;
                    // A nullable comparison: the override applies only when the slot explicitly
                    // forces tickets (true); null or false leave the earlier decision.
                    if (canForceTickets == forceTicketsActivationTrue && canForceTickets != null)
                    {
                        slotMenuScript.ticketButton.interactable = true;
                    }

                    // Checked after the override, so a hidden ticket on the belt disables the
                    // button even for forced slots.
                    if (!Belt.Instance.isTicketVisible)
                        slotMenuScript.ticketButton.interactable = false;

					// Each car is announced once; the presented flag lives on the car info, so
					// reopening the menu stays silent.
					if (!lastParkingSlot.parkedCar.info.presented)
					{
						lastParkingSlot.parkedCar.info.presented = true;
						conversations.Say(string.Format(Strings.GetCodeString("M_PRESENT_CAR"), lastParkingSlot.parkedCar.info.model), false);
					}
                    lastParkingSlot.parkedCar.DumpInfo();
                }
            }
            else
                ChangeState(PlayerState.Idle);
        }
    }

    private void ShowSlotMenu_Exit()
    {
        slotMenu.SetActive(false);
        ticketSpecialButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Static and initially true, so the first CloseSlotMenu call in the session only clears it;
    /// later calls close the menu by returning to Idle.
    /// </summary>
    public static bool dontcloseme = true;
    public void CloseSlotMenu()
    {
        if (dontcloseme)
        {
            dontcloseme = false;
        }
        else
        {
            ChangeState(PlayerState.Idle);
        }
    }

    public Car lastSearchedCar { get; set; }

    /// <summary>
    /// Only reachable from the slot menu or the meter view; other states ignore the button.
    /// </summary>
    public void SpecialTicketButtonPressed()
    {
        if(currentState == PlayerState.ShowSlotMenu || currentState == PlayerState.CheckMeter)
            ChangeState(PlayerState.ChooseCarForTicket);
    }

    /// <summary>
    /// For example "tires" starts CheckTires and "ticket" starts FillOutTicket; unknown ids do
    /// nothing.
    /// </summary>
    public void SetMenuSelection(string selection)
    {
        if (menuEvents.ContainsKey(selection))
            ChangeState(menuEvents[selection]);
    }

    /// <summary>
    /// Binds the meter display to the current slot before showing it; the special ticket button
    /// stays visible while the meter is open.
    /// </summary>
    private void CheckMeter_Enter()
    {
        parkingMeterDisplay = meter.GetComponent<ParkingMeterDisplay>();
        parkingMeterDisplay.slot = lastParkingSlot.GetComponent<ParkingSlot>();

        // show this button after all
        ticketSpecialButton.gameObject.SetActive(true);

        meter.SetActive(true);
    }

    private void CheckMeter_Tick()
    {
        // The meter's own UI hides it when closed, which ends this state.
        if (!meter.activeInHierarchy)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    private void CheckMeter_Exit()
    {
        ticketSpecialButton.gameObject.SetActive(false);
        parkingMeterDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// True only while the player is in one of the listed slot states and the slot is the one last
    /// interacted with; a null lastParkingSlot or any other state gives false.
    /// </summary>
    public bool SlotInUse(ParkingSlot slot)
    {
        bool scriptedAction = currentState == PlayerState.CheckLights || currentState == PlayerState.CheckTires
            || currentState == PlayerState.CheckPlates || currentState == PlayerState.SearchCar || currentState == PlayerState.PlaceTicket
            || currentState == PlayerState.CheckMeter || currentState == PlayerState.ShowSlotMenu || currentState == PlayerState.Dispute
            || currentState == PlayerState.FillOutTicket;

        if (scriptedAction && lastParkingSlot != null)
            return lastParkingSlot == slot;
        else
            return false;
    }

    public bool WritingTicket
    {
        get 
        {
			return currentState == PlayerState.Dispute || currentState == PlayerState.FillOutTicket;
        }
    }

    /// <summary>
    /// Starts a behavior-tree task on the current parked car. An empty slot, a missing car or a
    /// missing slot falls back to Idle. The tree receives the path, player, animator, slot and wait
    /// time, then the agent and automatic sorting are turned off and parked sorting is set relative
    /// to the car. The calling state's Tick returns to Idle once the tree stops running.
    /// </summary>
    private void ParkedCarTaskEnter(string tree_name, PathManager path, float wait = 2f)
    {
        CancelInvoke("ParkedCarTaskExit");
        // Guards against the car leaving between the click and the task, which would leave the
        // tree without a path or slot.
        if (lastParkingSlot == null || lastParkingSlot.parkedCar == null || !lastParkingSlot.IsFull)
        {
            ChangeState(PlayerState.Idle);
            return;
        }

        lastParkingSlot.trafficCar.ActedUpon();
        behaviorTree.ExternalBehavior = trees[tree_name];
        ((SharedObject)behaviorTree.GetVariable("CurrentPath")).Value = path;
        ((SharedGameObject)behaviorTree.GetVariable("Player")).Value = gameObject;
        ((SharedGameObject)behaviorTree.GetVariable("Animator")).Value = animator.gameObject;
        ((SharedGameObject)behaviorTree.GetVariable("Slot")).Value = lastParkingSlot.gameObject;
        ((SharedFloat)behaviorTree.GetVariable("Wait")).Value = wait;
        // Only trees that declare a "ticket" variable receive the car's ticket object; a missing
        // ticket is logged, and the assignment still happens.
        if (behaviorTree.GetVariable("ticket") != null)
        {
            if(lastParkingSlot.parkedCar.ticket == null)
            {
                Debug.LogError("[Player] Parked car with no ticket object");
            }
            ((SharedGameObject)behaviorTree.GetVariable("ticket")).Value = lastParkingSlot.parkedCar.ticket;
        }
        // The tree moves the player along the path, so the nav agent is off until
        // ParkedCarTaskExit.
        agent.enabled = false;
        autoSort.enabled = false;
        if (!parkedSort.enabled)
        {
            parkedSort.EnableSort(lastParkingSlot.parkedCar.gameObject);
        }
        lastParkingSlot.isInteractingWithPC = true;
        behaviorTree.EnableBehavior();
    }

    /// <summary>
    /// Returns movement to the nav agent at once and restores the arrow cursor; the rest of the
    /// cleanup is left to ParkedCarTaskExitInvoke.
    /// </summary>
    private void ParkedCarTaskExit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        agent.enabled = true;
		// A zero-delay Invoke runs on a later frame, so the slot stays marked as interacting and
		// parked sorting stays on until then.
		Invoke("ParkedCarTaskExitInvoke", 0);
    }

	/// <summary>
	/// Deferred cleanup: releases the slot, turns parked sorting off and gives sorting back to
	/// Autosort.
	/// </summary>
	private void ParkedCarTaskExitInvoke()
	{
		lastParkingSlot.isInteractingWithPC = false;
		parkedSort.DisableSort();
		autoSort.enabled = true;
	}

    [HideInInspector]
    public bool isSkipChecked = false;
    public GameObject skipBtn;

    /// <summary>
    /// Marks the car as checked; ChooseCarForReport_Tick then includes its plate number in the
    /// report text.
    /// </summary>
    private void CheckPlates_Enter()
    {
        ParkedCarTaskEnter("player_check_plates", lastParkingSlot.parkedCar.platesPath);

        lastParkingSlot.parkedCar.isChecked = true;
        stopAutoAnimate = false;
    }

    /// <summary>
    /// Cuts a tire or light walk short. The spline's current point tells whether the first pair is
    /// done: a point index above 3 means the left pair has been passed. A return path is then built
    /// from that point, and the exit cleanup is skipped so the next task keeps control.
    /// </summary>
    public void SkipCheckBtnHandler()
    {
        isSkipChecked = true;
        skipBtn.SetActive(false);
		var splineMove = GetComponent<splineMove>();
		bool leftPairChecked = splineMove.currentPoint > 3; // after this we are on right pair
        Car c = lastParkingSlot.parkedCar;
        if (c.tiresReturnPath != null)
            Destroy(c.tiresReturnPath);
        c.tiresReturnPath = CreateTiresReturnPath(c.tiresPath, splineMove.currentPoint, leftPairChecked);
        _stayInParkedTask = true;

        // Assigning currentState directly has the same effect as ChangeState, so
        // CheckTiresReturn_Enter runs with the new path.
        currentState = PlayerState.CheckTiresReturn;
    }

    /// <summary>
    /// Builds a waypoint path that starts at the player and walks the remaining tire points. If the
    /// left pair is done it continues forward past currentPoint; otherwise it walks back through
    /// the points already visited. With eight points and currentPoint 2 (left pair not done) the
    /// path is player, point 2, point 1, point 0; with currentPoint 5 (done) it is player, point 6,
    /// point 7.
    /// </summary>
    private PathManager CreateTiresReturnPath(PathManager tiresPath, int currentPoint, bool leftPairChecked)
    {
        GameObject tiresReturnPath = new GameObject("TiresReturn");
        var p = tiresReturnPath.AddComponent<PathManager>();
        tiresReturnPath.transform.parent = lastParkingSlot.parkedCar.gameObject.transform.Find("Waypoints");
        Transform[] playerPoint = new[] { transform };
        var remainaingTiresPoints = leftPairChecked ? tiresPath.waypoints.Skip(currentPoint + 1) : tiresPath.waypoints.Take(currentPoint + 1).Reverse();
        int index = 0;
        // Every point is copied into a new child object, so the path keeps the positions of this
        // moment even if the player or the car moves later; ToArray runs the Select at once, so
        // the names are numbered in path order.
        p.waypoints = playerPoint.Concat(remainaingTiresPoints).Select(t =>
        {
            GameObject go = new GameObject(string.Format("Waypoint {0}", index++));
            go.transform.parent = tiresReturnPath.transform;
            go.transform.position = t.position;
            return go.transform;
        }).ToArray();
        return p;
    }

    /// <summary>
    /// Runs the return tree on the path built by SkipCheckBtnHandler.
    /// </summary>
    private void CheckTiresReturn_Enter()
    {
        ParkedCarTaskEnter("player_check_tires_return", lastParkingSlot.parkedCar.tiresReturnPath);
    }

    /// <summary>
    /// The animation is driven from the movement vector while the tree walks the player; when the
    /// tree is no longer running, the state ends.
    /// </summary>
    private void CheckPlates_Tick()
    {
        MovementAnimationsUpdate();
        //check if behaviour is executing
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    private void CheckTiresReturn_Tick()
    {
        MovementAnimationsUpdate();
        //check if behaviour is executing
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Exit runs the cleanup before granting the plate rewards.
    /// </summary>
    private void CheckPlates_Exit()
    {
        ParkedCarTaskExit();
        Globals.Rewards(lastParkingSlot.parkedCar.info.platesRewards);
    }

    private void CheckTiresReturn_Exit()
    {
        ParkedCarTaskExit();
    }

    /// <summary>
    /// Starts the tire walk with a 1 second wait per stop and shows the skip button. When Other is
    /// null the method returns before showing it and before re-reading the slot.
    /// </summary>
    private void CheckTires_Enter()
    {
        Debug.Log("[Player] Tires: " + lastParkingSlot.parkedCar.info.tires);
        ParkedCarTaskEnter("player_check_tires", lastParkingSlot.parkedCar.tiresPath, 1f);
        Conversations.Instance.ChatStop();

        if (Other == null)
            return;

        skipBtn.SetActive(true);
        lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
    }

    private void CheckTires_Tick()
    {
        MovementAnimationsUpdate();
        //check if behaviour is executing
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// When the skip started a return walk, the cleanup is left to CheckTiresReturn_Exit. The skip
    /// state is reset, and the tire rewards are granted on every exit, including skipped ones.
    /// </summary>
    private void CheckTires_Exit()
    {
        if (!_stayInParkedTask)
            ParkedCarTaskExit();
        _stayInParkedTask = false;
        isSkipChecked = false;
        skipBtn.SetActive(false);
        Globals.Rewards(lastParkingSlot.parkedCar.info.tiresRewards);
    }

    /// <summary>
    /// The slot is read from Other before the task starts, so the lights task runs on the clicked
    /// slot.
    /// </summary>
    private void CheckLights_Enter()
    {
        Conversations.Instance.ChatStop();
        lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
        ParkedCarTaskEnter("player_check_lights", lastParkingSlot.parkedCar.lightsPath, 1f);
        skipBtn.SetActive(true);
    }

    private void CheckLights_Tick()
    {
        MovementAnimationsUpdate();
        //check if behaviour is executing
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Same skip handling as CheckTires_Exit, followed by hiding every light indicator before the
    /// light rewards are granted.
    /// </summary>
    private void CheckLights_Exit()
    {
        if (!_stayInParkedTask)
            ParkedCarTaskExit();
        _stayInParkedTask = false;
        isSkipChecked = false;
        skipBtn.SetActive(false);
        foreach (KeyValuePair<string, CarLights.LightRef> set in carLights.lightSets)
        {
            set.Value.frontBad.SetActive(false);
            set.Value.frontGood.SetActive(false);
            set.Value.rearBad.SetActive(false);
            set.Value.rearGood.SetActive(false);
        }
        Globals.Rewards(lastParkingSlot.parkedCar.info.lightsRewards);
    }

    /// <summary>
    /// An infinite wait keeps the tree on its "Wait" task until something else ends it; the
    /// searched car is remembered in lastSearchedCar.
    /// </summary>
    private void SearchCar_Enter()
    {
        ParkedCarTaskEnter("player_search_car", lastParkingSlot.parkedCar.searchPath, float.PositiveInfinity);
        lastSearchedCar = lastParkingSlot.parkedCar;
    }

    private void SearchCar_Tick()
    {
        MovementAnimationsUpdate();
        //check if behaviour is executing
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
        // Once the trunk mini-game is open, the active tasks are no longer scanned.
        if (isMGTrunkOn)
            return;
        // The trunk mini-game opens when the tree reaches a task whose friendly name is "Wait",
        // which is where the infinite wait from SearchCar_Enter sits.
        List<Task> tasks = behaviorTree.GetActiveTasks();
        if (tasks != null)
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                Task t = tasks[i];
                if (t.FriendlyName == "Wait")
                {
                    MiniGamesManager.Instance.ShowMiniGame(MiniGamesManager.MiniGameName.MGTrunk);
                    isMGTrunkOn = true;
                }
            }
        }
    }

    private void SearchCar_Exit()
    {
        isMGTrunkOn = false;
        ParkedCarTaskExit();
    }

    /// <summary>
    /// A driver who is approaching or already disputing turns the ticket into a Dispute; otherwise
    /// the ticket is placed and the car is registered with the traffic manager.
    /// </summary>
    public void IssueTicket()
    {
        if (lastParkingSlot.driver.CurrentState == DriverNPCState.Approach || lastParkingSlot.driver.CurrentState == DriverNPCState.Dispute)
        {
            ChangeState(PlayerState.Dispute);
        }
        else
        {
            ChangeState(PlayerState.PlaceTicket);
            Game.Instance.trafficManager.AddCarWithTicket(lastParkingSlot.parkedCar.gameObject);
        }
    }

    /// <summary>
    /// Opens the ticket form for a slot that still holds a car, shows its formatted plate, and may
    /// call the driver back. The 60 second writing timer starts here.
    /// </summary>
    private void FillOutTicket_Enter()
    {
        if (!lastParkingSlot.IsFull)
        {
            ChangeState(PlayerState.Idle);
            return;
        }
        PlayAnimation(Animations.WriteTicket);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        ticketButton.gameObject.SetActive(false);
        carTicketMenu.SetActive(true);
        ticket.platesNo.text = CarManager.Instance.GetRegistrationNumber(lastParkingSlot.parkedCar.info.registration).ToUpper();
        CancelInvoke("ParkedCarTaskExit");

        if (!lastParkingSlot.isDriverInside)
        {
            // The car's disputeChance is compared against Globals.Random(); a roll at or below it
            // sends the driver to approach, and FillOutTicket's later IssueTicket then becomes a
            // Dispute.
            int chance = Globals.Random();
            if (chance <= lastParkingSlot.parkedCar.info.disputeChance)
                lastParkingSlot.driver.CurrentState = DriverNPCState.Approach;
        }
        ticketCooldownValue = maxTicketCooldownValue;
    }

    /// <summary>
    /// Counts the writing timer down by Time.fixedDeltaTime per tick and updates the form's
    /// progress bar; at zero the ticket is cancelled.
    /// </summary>
    private void FillOutTicket_Tick()
    {
        if (ticketCooldownValue > 0f)
        {
            ticketCooldownValue -= Time.fixedDeltaTime;
            ticket.UpdateProgressBar(ticketCooldownValue, maxTicketCooldownValue);
        }
        else
        {
            CancelTicket();
            // CancelTicket has already requested Idle; this direct assignment sets the same state.
            currentState = PlayerState.Idle;
        }
    }

    private void FillOutTicket_Exit()
    {
        carTicketMenu.SetActive(false);
        ticketButton.gameObject.SetActive(true);
        ticketButton.interactable = true;
    }

    /// <summary>
    /// Sends an approaching or disputing driver back to the car and makes the car wait; the belt is
    /// re-enabled and the player goes Idle.
    /// </summary>
    public void CancelTicket()
    {
        
        if (lastParkingSlot.driver.CurrentState == DriverNPCState.Dispute || lastParkingSlot.driver.CurrentState == DriverNPCState.Approach)
        {
            lastParkingSlot.driver.CurrentState = DriverNPCState.Return;
            lastParkingSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
        }
        Belt.Instance.IsActive = true;
        ChangeState(PlayerState.Idle);
    }

    /// <summary>
    /// Outlines the cars that can be reported and waits for a click on one.
    /// </summary>
    private void ChooseCarForReport_Enter()
    {
        PlayAnimation(Animations.Idle);
        CarManager.Instance.TrySetOutlineOnCarsForReport();
    }

    private void ChooseCarForReport_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
        {
            // TV platforms use the mouse position when the emulator cursor is hidden, and the
            // emulator cursor's screen position otherwise.
            if (Game.IsAndroidTV || Game.isTvOS)
            {
                if (MouseEmulatorScript.hideEmulatorCursor)
                    HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
                else
                    HitIt(Camera.main.ScreenToWorldPoint(MouseEmulatorScript.instance.rTransform.position));
            }
            else
            {
                HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            }
            // Each hit parking slot is processed. A car that cannot be reported ends the state at
            // once. Otherwise the report and tow calls are spoken, the car is flagged as reported,
            // ready for tow and towed, and the tow is requested. Every path with hits ends in
            // Idle.
            if (underCursor.hits.Length > 0)
            {
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    if (element.collider != null
                             && element.collider.tag == "ParkingSlot")
                    {
                        Other = element.collider.gameObject;

                        towParkingSlot = Other.transform.GetComponent<ParkingSlot>();

                        if (!towParkingSlot.parkedCar.CanBeReported())
                        {
                            ChangeState(PlayerState.Idle);
                            return;
                        }

						string s;
						// Checked cars get the plate number and address in the report line,
						// unchecked ones only the address. The same text also fills the tow-call
						// line.
						if (towParkingSlot.parkedCar.isChecked)
						{
							s = String.Format(Strings.GetCodeString("M_REPORT_CAR_FULL"), CarManager.Instance.GetRegistrationNumber(towParkingSlot.parkedCar.info.registration).ToUpper(), towParkingSlot.address);
							conversations.UpdateLine("m_report_car", 1, s);
							conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_report_car");
						}
						else
						{
							s = String.Format(Strings.GetCodeString("M_REPORT_CAR"), towParkingSlot.address);
							conversations.UpdateLine("m_report_car", 1, s);
							conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_report_car");
						}

                        towParkingSlot.parkedCar.isReadyForTow = true;
                        conversations.UpdateLine("m_call_towtrack", 1, s);
                        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_call_towtrack");
                        towParkingSlot.parkedCar.isReported = true;      

                        // Only one tow runs at a time; TowBtnHandler and ReportCarBtnHandler both
                        // refuse while IsTowing is set.
                        TrafficManager.Instance.IsTowing = true;
                        towParkingSlot.parkedCar.isTowed = true;
                        // After 3 seconds the tow is requested, with lane checks repeated every
                        // 0.5 seconds.
                        StartCoroutine(CallTowCar(3f, towParkingSlot, 0.5f));

                        var rewards = new List<string>();
                        rewards.Add("disable:reportcar");
                        Globals.Rewards(rewards);
                        CarManager.Instance.HideOutlines();

                        // A car that is not wanted triggers CarManager.UnparkWantedCar.
                        if (!towParkingSlot.parkedCar.info.wanted)
                        {
                            CarManager.Instance.UnparkWantedCar();
                            ChangeState(PlayerState.Idle);
                        }
                    }
                }

                ChangeState(PlayerState.Idle);
            }
            else
            {
                ChangeState(PlayerState.Idle);
            }
        }
    }

    private void ChooseCarForReport_Exit()
    {
        Game.Instance.guiHelpers.HideMessage();
        CarManager.Instance.HideOutlines();
    }

    /// <summary>
    /// Closes the radio menu and either shows a "tow in progress" message for 2 seconds or starts
    /// choosing a car.
    /// </summary>
    public void TowBtnHandler()
    {
        Belt.Instance.CloseMobileRadioMenu();
        if (TrafficManager.Instance.IsTowing)
        {
            Game.Instance.guiHelpers.ShowMessage(Strings.GetCodeString("M_TOW_IN_PROGRESS"), 2f);
        }
        else
        {
            ChangeState(PlayerState.ChooseCarForTow);
        }
    }

    /// <summary>
    /// Leaves at once when no car can be outlined for towing.
    /// </summary>
    private void ChooseCarForTow_Enter()
    {
        PlayAnimation(Animations.Idle);
        if (!CarManager.Instance.TrySetOutlineOnCarsForTow())
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// The mouse uses Camera.main and a TV submit uses the emulator cursor through the game camera.
    /// A hit slot whose car can be towed and whose driver is not returning gets the tow call and
    /// the tow request. setState is never set to true, so any click with hits ends in Idle.
    /// </summary>
    private void ChooseCarForTow_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
        {
            if (Input.GetMouseButtonDown(0))
            {
                HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
            }
            else if (Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
            {
                HitIt(Game.Instance.gameCamera.Camera.ScreenToWorldPoint(MouseEmulatorScript.instance.rTransform.position));
            }
            if (underCursor.hits.Length > 0)
            {
                bool setState = false;
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    if (element.collider != null
                             && element.collider.tag == "ParkingSlot")
                    {
                        Other = element.collider.gameObject;
                        towParkingSlot = Other.transform.GetComponent<ParkingSlot>();
                        if (!towParkingSlot.parkedCar.CanBeTowed())
                        {
                            ChangeState(PlayerState.Idle);
                            return;
                        }
                        if (towParkingSlot.trafficCar.slot.driver.CurrentState == DriverNPCState.Return)
                        {
                            Globals.SetDailyFlag("m_driver_return");
                            ChangeState(PlayerState.Idle);
                            return;
                        }
                        towParkingSlot.parkedCar.isReadyForTow = true;
                        string s = String.Format(Strings.GetCodeString("M_TOW_NEEDED"), towParkingSlot.address);
                        conversations.UpdateLine("m_call_towtrack", 1, s);
                        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "m_call_towtrack");
                        TrafficManager.Instance.IsTowing = true;
                        towParkingSlot.parkedCar.isTowed = true;
                        StartCoroutine(CallTowCar(3f, towParkingSlot, 0.5f));
                    }
                }

                if (!setState)
                {
                    ChangeState(PlayerState.Idle);
                }
            }
            else
            {
                ChangeState(PlayerState.Idle);
            }
        }
    }

    private void ChooseCarForTow_Exit()
    {
        Game.Instance.guiHelpers.HideMessage();
        CarManager.Instance.HideOutlines();
    }

    /// <summary>
    /// Marks the slot, grants the tow rewards, then waits (polling every repeatRate seconds) until
    /// no other call holds the parking lane. It then stops the lane, disposes of unseen cars, waits
    /// for the lane to empty, waits delay seconds and asks the traffic manager, if it still exists,
    /// to send the tow car. CallPoliceCar uses the same lane lock.
    /// </summary>
    private IEnumerator CallTowCar(float delay, ParkingSlot slot, float repeatRate)
    {
        TrafficManager tm = TrafficManager.Instance;

        slot.isTowCarComing = true;

        // Rewards are read from towParkingSlot, the same slot that the callers pass in.
        Globals.Rewards(towParkingSlot.parkedCar.info.towRewards);
        
        while (tm.IsParkingLaneStopped)
            yield return new WaitForSeconds(repeatRate);

        tm.IsParkingLaneStopped = true;
        tm.DisposeUnseenCars();

        while (!tm.IsParkingLaneEmpty())
            yield return new WaitForSeconds(repeatRate);

        yield return new WaitForSeconds(delay);
        if(TrafficManager.Instance != null)
            TrafficManager.Instance.CallTowCar(slot);
    }

    /// <summary>
    /// A ticket is valid when every ticked box is backed by a violation; unticked boxes always
    /// pass. For example, ticking lights on a car whose lights are "okay" makes the whole ticket
    /// invalid.
    /// </summary>
    private bool TicketValid()
    {
        // The lights and tires tests compare against the literal "okay" in the car info.
        bool lightsValid = ticket.lights.isOn ? lastParkingSlot.parkedCar.info.lights != "okay" : true;
        bool tiresValid = ticket.tires.isOn ? lastParkingSlot.parkedCar.info.tires != "okay" : true;
        // either the player did not check the parking, no meter... or the token has expired
        // (or the flag is set, the more general case)
        // or the parking is marked as questionable (no parking + no meter)
        bool parkingValid = ticket.parking.isOn ? lastParkingSlot.hasParkingMeter ? lastParkingSlot.GetTimeLeftToPaidTimerComplete() == 0 : true : true;
        parkingValid |= lastParkingSlot.noParking;
        parkingValid |= Globals.FlagIsSet("f_no_parking_anywhere");

        bool valid = lightsValid && tiresValid && parkingValid;
        Debug.LogFormat("[Player] Ticket valid: {0} (lights: {1}, tires: {2}, parking: {3})", valid, lightsValid, tiresValid, parkingValid);
        return valid;
    }

    /// <summary>
    /// Releases the intercom when one was found in the scene and returns to Idle.
    /// </summary>
    public void IntercomAbort()
    {
        if (intercom != null)
        {
            intercom.conversing = false;
            intercom.Unblock();
            intercom.Hide();
        }

        ChangeState(PlayerState.Idle);
    }

    /// <summary>
    /// Hides the intercom and enters the interior behind it.
    /// </summary>
    public void IntercomContinue()
    {
        intercom.Hide();
        ChangeState(PlayerState.Interior);
    }

    /// <summary>
    /// Issued and valid totals go up once per ticket, "any" on every ticket, and each category once
    /// per ticked box, so a ticket with two boxes adds 1 to "any" and 1 to each of the two
    /// categories.
    /// </summary>
    private void UpdateTicketsStats()
    {
        bool valid = TicketValid();
        Globals.TicketsIssued++;
        Globals.TicketsValid += valid ? 1 : 0;

        Globals.Tickets["any"]++;
        if (ticket.parking.isOn)
            Globals.Tickets["parking"]++;
        if (ticket.tires.isOn)
            Globals.Tickets["tires"]++;
        if (ticket.lights.isOn)
            Globals.Tickets["lights"]++;
    }

	/// <summary>
	/// Without a driver object the dispute is skipped and the ticket is placed. Otherwise the
	/// "m_ticket" flag is cleared so Dispute_Tick can read the conversation's outcome, and a random
	/// dispute line is picked from the car's valid or invalid list depending on TicketValid.
	/// </summary>
	private void Dispute_Enter()
	{
		Debug.Log("[Player] Dispute Enter");
		if (Other == null)
		{
			Debug.LogWarning("[Player] Other is null");
			ChangeState(PlayerState.PlaceTicket);
            Game.Instance.trafficManager.AddCarWithTicket(lastParkingSlot.parkedCar.gameObject);
        }
		else
		{
			Globals.ClearFlag("m_ticket");
			CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
			string dtalk;
			if (TicketValid())
			{
				dtalk = Globals.RandomElement<string>(lastParkingSlot.parkedCar.info.disputeValid);
			}
			else
			{
				dtalk = Globals.RandomElement<string>(lastParkingSlot.parkedCar.info.disputeInvalid);
				conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, dtalk);
			}
			PlayAnimation(Animations.Idle);
			// When the chosen conversation does not exist, the dispute is dropped: the driver
			// returns and the car waits for them.
			if (conversations.CheckConversation(dtalk))
			{
				conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, dtalk);
			}
			else
			{
				Debug.LogWarning("[Player] Dispute conversation not found: " + dtalk);
				lastParkingSlot.driver.CurrentState = DriverNPCState.Return;
				lastParkingSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
			}
		}
	}

	/// <summary>
	/// Waits for the dispute talk to end. A set "m_ticket" flag means the ticket is placed.
	/// Otherwise the player goes Idle and, unless the "m_ticket_giveup" flag was set (it is cleared
	/// here), the "achv_bribe" counter goes up. In every case the driver returns to the car.
	/// </summary>
	private void Dispute_Tick()
	{
		if (!conversations.TalkInProgress)
		{
			if(Globals.FlagIsSet("m_ticket"))
				ChangeState(PlayerState.PlaceTicket);
			else
			{
				ChangeState(PlayerState.Idle);
				if (!Globals.FlagIsSet("m_ticket_giveup"))
				{
					// The counter is created at 0 on first use so the increment always has an
					// entry.
					if (!Globals.GlobalVariables.ContainsKey("achv_bribe"))
					{
						Globals.SetGlobalVariable("achv_bribe", 0);
					}
					Globals.GlobalVariables["achv_bribe"]++;
				}
				else
				{
					Globals.ClearFlag("m_ticket_giveup");
				}
			}
				
			lastParkingSlot.driver.CurrentState = DriverNPCState.Return;
			lastParkingSlot.trafficCar.CurrentState = TrafficCarState.WaitForDriver;
		}
	}

	private void Dispute_Exit()
	{
		Other = null;
		CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
	}

    /// <summary>
    /// The 0.75 second wait is written after ParkedCarTaskEnter, which would otherwise overwrite it
    /// with its default of 2.
    /// </summary>
    private void PlaceTicket_Enter()
    {
        ParkedCarTaskEnter("player_place_ticket", lastParkingSlot.parkedCar.ticketPath);
        ((SharedFloat)behaviorTree.GetVariable("Wait")).Value = 0.75f;
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
    }

    private void PlaceTicket_Tick()
    {
        MovementAnimationsUpdate();
        //check if behaviour is executing
        if (behaviorTree.ExecutionStatus != TaskStatus.Running)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Counts the ticket for the "achv_ticket" achievement, shows the floating ticket text, marks
    /// the car as ticketed, records the statistics from the form's ticked boxes, grants the ticket
    /// rewards, and then releases the parked-car task.
    /// </summary>
    private void PlaceTicket_Exit()
    {
        if (!Globals.GlobalVariables.ContainsKey("achv_ticket"))
        {
            Globals.SetGlobalVariable("achv_ticket", 0);
        }
        Globals.GlobalVariables["achv_ticket"]++;

        TextEmitter.QueueEmit(Strings.GetCodeString("M_FLOAT_TICKET"), Globals.TICKET_COLOR, false);
        lastParkingSlot.parkedCar.info.ticketed = true;
        UpdateTicketsStats();
        Globals.Rewards(lastParkingSlot.parkedCar.info.ticketRewards);
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);

        ParkedCarTaskExit();

    }

    /// <summary>
    /// Shows the intercom for the clicked interior; the game is saved on demand first. A missing
    /// object or an object without InteriorNPC returns to Idle.
    /// </summary>
    private void Intercom_Enter()
	{
        if (Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.Idle);
        }
        else
        {
            Conversations.Instance.ChatStop();
            InteriorNPC sceneInterior = Other.GetComponent<InteriorNPC>();
            if (sceneInterior != null)
            {
                InGameSaveManager.SaveGameOnDemand(string.Empty, false);
                intercom.Show(sceneInterior);
                PlayAnimation(Animations.Idle);
            }
            else
            {
                Debug.LogWarning("[Player] interior is null");
                ChangeState(PlayerState.Idle);
            }
        }	
	}

    /// <summary>
    /// Interior last entered by any Player, or null before the first one.
    /// </summary>
    public static InteriorNPC Interior
    {
        get { return interior; }
    }
    

    /// <summary>
    /// Enters an interior conversation. Interiors without an attached event are not entered.
    /// Otherwise running, the belt and the run gauge are suspended, the position is stored, the
    /// player is placed next to the talking actor and either shown over a phone booth or hidden.
    /// The interior and its actors are shown, enter rewards are granted and the conversation
    /// starts.
    /// </summary>
    private void Interior_Enter()
	{
        if (Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.Idle);
        }
        else
        {
            interior = Other.GetComponent<InteriorNPC>();
            //if scene interior does not have event script attached, it's not functioning NPC - out!
            if (interior != null && interior.attachedEvent == null)
            {
                ChangeState(PlayerState.Idle);
                return;
            }

            Conversations.Instance.ChatStop();
            Belt.Instance.IsActive = false;
            run = false;
            isRunIndicatorHidden = true;
            Arrestee = null;
            talker = Other.GetComponent<InterfaceBase>() as ITalkable;
            stopAutoAnimate = true;
            PlayAnimation(Animations.Idle);
            storedPosition = transform.position;
            GameObject actor = talker.GetActorObject();
            // The player is put 2 units left of the actor, then shifted by (1, actor height minus
            // avatar height); Translate uses the player's local axes by default. For an actor
            // collider 40 high and an avatar sprite 30 high the shift is (1, 10, 0).
            transform.position = actor.transform.position + new Vector3(-2f, 0f, 0f);
            BoxCollider2D actorCollider = actor.GetComponent<BoxCollider2D>();
            var avatarRendererLocal = avatar.GetComponent<SpriteRenderer>();
            Vector3 boundsAxis;
            if (avatarRendererLocal != null && actorCollider != null)
            {
                Bounds avatarBounds = avatarRendererLocal.sprite.bounds;
                Bounds actorBounds = actorCollider.bounds;
                boundsAxis = new Vector3(1f, actorBounds.size.y - avatarBounds.size.y, 0f);
            }
            else if (avatarRendererLocal != null)
            {
                Bounds avatarBounds = avatarRendererLocal.sprite.bounds;
                boundsAxis = new Vector3(1f, -avatarBounds.size.y, 0f);
            }
            else
            {
                boundsAxis = Vector3.right;
            }

            transform.Translate(boundsAxis);
            if (talker == null)
                ChangeState(PlayerState.Idle);
            else
            {
                CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
                talker.EnterConversation();
                string convName = talker.GetConversation();

                // The avatar's sorting order is saved even when the avatar is then hidden, so the
                // exit paths can always restore it.
                lastSortingOrder = avatarRendererLocal.sortingOrder;
                if (interior.phoneBoothRenderer != null)
                {
                    autoSort.enabled = false;
                    // Over a phone booth the avatar stays visible, sorted one step above the booth
                    // and moved by (2, -4); otherwise the avatar is hidden for the interior view.
                    avatarRendererLocal.sortingOrder = interior.phoneBoothRenderer.sortingOrder + 1;
                    transform.position += new Vector3(2f, -4f, 0f);
                }
                else
                    avatar.SetActive(false);
                if (interior != null)
                {
                    
                    interior.attachedEvent.level = 0;
                    interior.ShowInterior(true);
                    interior.InitInteriorActors(conversations.GetConversationActors(convName));
                    if (InteriorsManager.interiorDefaults.ContainsKey(interior.name) && InteriorsManager.interiorDefaults[interior.name].darken)
                        interiorShadow.SetActive(true);
                    isInteriorHidden = false;

                }

                if (InteriorsManager.interiorDefaults.ContainsKey(interior.name))
                {
                    Globals.Rewards(InteriorsManager.interiorDefaults[interior.name].enterRewards);
                }


                // The interior is passed to the talk only when it has an interior object.
                conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, actor, convName, !interior.interiorObject ? null : interior);

                Notebook.Hide();
                Belt belt = Belt.Instance;
                belt.CloseMobileRadioMenu();
            }
        }
	}

	/// <summary>
	/// Once the talk ends, the interior is marked hidden and, if Globals.Sleep is zero, a delay of
	/// 650 (150 plus 500, because the flag was just set) is started. When Sleep is back to zero the
	/// player returns to Idle, and any pending Arrestee is placed near the player and arrested as
	/// an interior arrest.
	/// </summary>
	private void Interior_Tick()
	{
		if (gotoMarker.gameObject.activeInHierarchy) {
			gotoMarker.gameObject.SetActive(false);
		}
		if (!conversations.TalkInProgress && !isInteriorHidden)
		{
			isInteriorHidden = true;
			if (Globals.Sleep == 0) {
				Globals.Sleep = 150;
				if (isInteriorHidden) {
					Globals.Sleep += 500;
				}
			}
		}
		if (isInteriorHidden && Globals.Sleep == 0) {
			ChangeState (PlayerState.Idle);
			if (!String.IsNullOrEmpty (Arrestee)) {
				People people = Game.Instance.people;
				GameObject person = people.GetPerson (people.GetActor (Arrestee), false);
				person.transform.position = Game.DrawRandomVectorNearToPosition (transform.position, 1f, 1f);
				Arrestee = null;
				Arrest (person, true);
			}
		}
	}

	private void Interior_Exit()
	{
        // Matches Interior_Enter, which leaves eventless interiors before changing anything, so
        // there is nothing to undo for them.
        if (interior != null && interior.attachedEvent == null)
            return;

        // Stops the talk, removes the interior's actors and shadow and grants its exit rewards,
        // then ends the conversation with the talker. The door is opened, the player returns to
        // the stored position and the avatar is shown again with its saved sorting order.
        Game.Instance.conversations.TalkStop();
		interior.RemoveInteriorActors ();
		interior.ShowInterior (false);
		avatar.SetActive (false);
		interiorShadow.SetActive (false);
        if (InteriorsManager.interiorDefaults.ContainsKey(interior.name))
        {
            Globals.Rewards(InteriorsManager.interiorDefaults[interior.name].exitRewards);
        }
        stopAutoAnimate = false;
		Belt.Instance.IsActive = true;
		isInteriorHidden = false;
		isRunIndicatorHidden = false;
		CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }

        interior.OpenDoor();
        transform.position = storedPosition;
        avatar.SetActive(true);
        var renderer = avatar.GetComponent<SpriteRenderer>();
        renderer.sortingOrder = lastSortingOrder;
        autoSort.enabled = true;
	}

    /// <summary>
    /// Runs the same cleanup as Interior_Exit without stopping the talk, opening the door or
    /// changing state; it assumes an interior has been entered.
    /// </summary>
    public void ForceInteriorQuit()
    {
        interior.RemoveInteriorActors();
        interior.ShowInterior(false);
        isInteriorHidden = true;
        avatar.SetActive(false);
        interiorShadow.SetActive(false);
        if (InteriorsManager.interiorDefaults.ContainsKey(interior.name))
        {
            Globals.Rewards(InteriorsManager.interiorDefaults[interior.name].exitRewards);
        }
        stopAutoAnimate = false;
        Belt.Instance.IsActive = true;
        isInteriorHidden = false;
        isRunIndicatorHidden = false;
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }
        transform.position = storedPosition;
        avatar.SetActive(true);
        var renderer = avatar.GetComponent<SpriteRenderer>();
        renderer.sortingOrder = lastSortingOrder;
        autoSort.enabled = true;
    }

    /// <summary>
    /// Starts a conversation with the clicked object. With auto-approach on, a different Other is
    /// replaced by the approach target. An object without a talkable interface returns to Idle.
    /// </summary>
    private void Talk_Enter()
    {
        if(Other == null)
        {
            Debug.LogWarning("[Player] Other is null");
            ChangeState(PlayerState.Idle);
        }
        else
        {
            if (IsAutoApproachEnabled && Other.name != ApproachTarget.name)
            {
                Debug.LogWarningFormat("[Player] Current target is different than approached one.");
                Other = ApproachTarget;
            }

            talker = Other.GetComponent<InterfaceBase>() as ITalkable;
            if (talker == null)
                ChangeState(PlayerState.Idle);
            else
            {
                Arrestee = null;
                CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
                talker.EnterConversation();
                conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, talker.GetConversation());
            }
            PlayAnimation(Animations.Idle);
        }

        Notebook.Hide();
        Belt belt = Belt.Instance;
        belt.CloseMobileRadioMenu();
    }

    /// <summary>
    /// Leaves when the conversation manager reports that no talk is running.
    /// </summary>
    private void Talk_Tick()
    {
        if (!conversations.TalkInProgress)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    /// <summary>
    /// Auto-approach is turned off and the conversation partner is released, whether the talk ended
    /// or was interrupted.
    /// </summary>
    private void Talk_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);

        IsAutoApproachEnabled = false;

        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }
    }

    /// <summary>
    /// Starts the radio conversation of the event on Other; with no talkable partner the player
    /// returns to Idle.
    /// </summary>
    private void EventRadioCalled_Enter()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
        PlayAnimation(Animations.Idle);
        if (Other != null)
        {
            talker = Other.GetComponent<InterfaceBase>() as ITalkable;
        }
        if (talker == null)
            ChangeState(PlayerState.Idle);
        else
        {
            talker.EnterConversation();
            conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, talker.GetConversation());
        }
    }

    private void EventRadioCalled_Tick()
    {
        if(!conversations.TalkInProgress)
        {
            ChangeState(PlayerState.Idle);
        }
    }

    private void EventRadioCalled_Exit()
    {
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);

        if (talker != null)
        {
            talker.ExitConversation();
            talker = null;
        }
    }

	/// <summary>
	/// Uses nonEventRadioConversationId, which must be set before this state is entered.
	/// </summary>
	private void NonEventRadioCalled_Enter()
	{
		CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Busy);
		PlayAnimation(Animations.Idle);
		if (Other == null)
		{
			ChangeState(PlayerState.Idle);
		}
		else
		{
			conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, Other, nonEventRadioConversationId);
		}
	}

	private void NonEventRadioCalled_Tick()
	{
		if (!conversations.TalkInProgress)
		{
			ChangeState(PlayerState.Idle);
		}
	}

	private void NonEventRadioCalled_Exit()
	{
		CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
        Other = null;
	}

    /// <summary>
    /// Enters Talk whether or not the destination was reached.
    /// </summary>
    private void ApproachCallback(bool reached)
    {
        ChangeState(PlayerState.Talk);
    }

    /// <summary>
    /// The approach uses its own callback, so arrival always starts Talk rather than
    /// stateWhenReached.
    /// </summary>
    private void Approach_Enter()
    {
        UpdateSpeed();
        agent.maxSpeed = currentSpeed;
        agent.SetDestination(destination, ApproachCallback);
        currentDestination = destination;
        stopAutoAnimate = false;
    }

    private void Approach_Tick()
    {
        MovementAnimationsUpdate();
    }

    private void Approach_Exit()
    {
        agent.Stop();
    }

    

    /// <summary>
    /// Enters the state chosen by the click, then resets stateWhenReached so a later plain move
    /// ends in Idle.
    /// </summary>
    private void DestinationCallback(bool reached)
    {
        ChangeState(stateWhenReached);
        stateWhenReached = PlayerState.Idle;
    }

    /// <summary>
    /// Running doubles the base speed; otherwise stamina scales it by a tenth of its value times
    /// the speed-up or slow-down factor. With playerSpeed 50: stamina 4 gives 50 × (1 + 0.4 × 0.3)
    /// = 56, stamina -5 gives 50 × (1 - 0.5 × 0.6) = 35, and running gives 100.
    /// </summary>
    public void UpdateSpeed()
    {
        if(run)
        {
            currentSpeed = playerSpeed * 2f;
            return;
        }
        if(Globals.Stamina == 0)
            currentSpeed = playerSpeed;
        else if(Globals.Stamina > 0)
            currentSpeed = playerSpeed * (1f + Globals.Stamina / 10f * speedUpFactor);
        else
            currentSpeed = playerSpeed * (1f + Globals.Stamina / 10f * slowDownFactor);
    }

    /// <summary>
    /// Recomputes the speed and applies it to the agent; called every tick in Move so a run started
    /// mid-walk takes effect at once.
    /// </summary>
    private void SetSpeed()
    {
        UpdateSpeed();
        agent.maxSpeed = currentSpeed;
    }

    /// <summary>
    /// The agent, the recorded target and the goto marker are updated together, so Move_Tick can
    /// tell whether a new click changed the destination.
    /// </summary>
    private void SetDestination()
    {
        agent.SetDestination(destination, DestinationCallback);
        currentDestination = destination;
        gotoMarker.transform.position = destination;
    }

    /// <summary>
    /// The goto marker is hidden in recording mode. A click on a time-stopper trigger pauses time
    /// for the walk, and timeStopped tells Move_Exit to resume it.
    /// </summary>
    private void Move_Enter()
    {
        SetSpeed();
        SetDestination();
        if (!GameSettings.RecordingMode)
            gotoMarker.gameObject.SetActive(true);

        //player stopper
        if (timeStopper)
        {
            timeStopped = true;
            Game.Instance.PauseTime(false);
            Debug.Log("[Player] Time Stopper - time paused");
        }
    }

    /// <summary>
    /// Input is checked during the walk; a new click changes destination, which re-targets the
    /// agent on the same tick.
    /// </summary>
    private void Move_Tick()
    {
        CheckForInput();
        SetSpeed();
        if (destination != currentDestination)
            SetDestination();
        MovementAnimationsUpdate();
    }

    /// <summary>
    /// Running always ends with the walk; resumes time if this walk paused it, hides the marker and
    /// stops the agent.
    /// </summary>
    private void Move_Exit()
    {
        run = false;
        if (timeStopped)
        {
            timeStopped = false;
            Game.Instance.PauseTime(false);
            Debug.Log("[Player] Time resumed");
        }
        gotoMarker.gameObject.SetActive(false);
        agent.Stop();
    }

    /// <summary>
    /// Setting null unselects the current object; setting an object only takes effect when nothing
    /// is selected. Callers therefore assign null first, as the click handlers do, or a second
    /// selection would be ignored.
    /// </summary>
    public ISelectable CurrentSelectable
    {
        get { return currentSelectable; }
        set
        {
            if(value == null)
            {
                if(currentSelectable != null)
                {
                    currentSelectable.UnSelect();
                    currentSelectable = value;
                }
            }
            else
            {
                if(currentSelectable == null)
                {
                    currentSelectable = value;
                    currentSelectable.Select();
                }
            }
        }
    }

    /// <summary>
    /// Only works during an active robbery: the gun is added and initialised on first use, the
    /// shootout starts, people panic around the midpoint between the player and the robbery (radius
    /// 500), and the player starts aiming.
    /// </summary>
    public void GetRevolver()
    {
        if (!Robbery.IsActive)
            return;
        if (gun == null)
        {
            gun = gameObject.AddComponent<Gun>();
            gun.Init(6);
        }
        if (robbery == null)
            robbery = Game.Instance.storyManager.GetComponent<Robbery>();
        robbery.EnterShootout();
        conversations.Say(Strings.GetCodeString("M_FREEZE"), false);
        Game.Instance.people.Panic((transform.position + robbery.transform.position) * 0.5f, 500f);
        ChangeState(PlayerState.Aim);
    }

    private void Aim_Enter()
    {
        if (IsShootLeftDir())
            PlayAnimation(Animations.DrawLeft);
        else
            PlayAnimation(Animations.DrawRight);
        // The player aims left when standing to the right of the robber.
        aimLeft = IsShootLeftDir();
        robbery.CurrentRobber.armedNPC.sight.Show();
    }

    private bool IsShootLeftDir()
    {
        return Game.Instance.PC.transform.position.x > robbery.CurrentRobber.transform.position.x;
    }

    /// <summary>
    /// On a click the robber's IsHit decides the outcome. A miss sends the bullet to the robber's
    /// position offset by the viewport edge on the aimed side and by a random vertical amount from
    /// -40 to 39 (the integer Random.Range excludes its maximum).
    /// </summary>
    private void Aim_Tick()
    {
        if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
        {
            ArmedNPC armedNPC = robbery.CurrentRobber.armedNPC;
            if (armedNPC)
            {
                currentArmedNPC = armedNPC;
                Vector2 hitPosition;
                if (armedNPC.IsHit(out hitPosition))
                {
                    isShotSucceeded = true;
                    bulletTargetPos = hitPosition;
                }
                else
                {
                    isShotSucceeded = false;
                    bulletTargetPos = currentArmedNPC.transform.position + new Vector3(aimLeft ? Game.Instance.gameCamera.viewportLeft : Game.Instance.gameCamera.viewportRight, UnityEngine.Random.Range(-40, 40));
                }
                ChangeState(PlayerState.Shoot);
            }
        }
    }

    private void Shoot_Enter()
    {
        if (aimLeft)
            PlayAnimation(Animations.ShootLeft);
        else
            PlayAnimation(Animations.ShootRight);
        gun.Shoot(bulletTargetPos, aimLeft, ShootCallback, "Play_Magnum");
        Game.Instance.people.Panic((transform.position + robbery.transform.position) * 0.5f, 500f);
    }

    /// <summary>
    /// Called when the bullet arrives. A hit ends the shootout: Idle, the robber takes the hit, and
    /// the gun is destroyed. A miss goes back to aiming while ammunition is left, otherwise to
    /// Reload.
    /// </summary>
    private void ShootCallback(bool isReached)
    {
		if (isShotSucceeded)
		{
			ChangeState(PlayerState.Idle);
			currentArmedNPC.GetHit();
			gun.Destroy();
		}
		else
		{
            if (gun.HasAmmo())
                ChangeState(PlayerState.Aim);
            else
                ChangeState(PlayerState.Reload);
		}
        
    }

    private void WaitForEnemy_Enter()
    {
        if (currentArmedNPC)
            currentArmedNPC.ChangeState(ArmedNPCState.Aim);
    }

    /// <summary>
    /// Hides the robber's sight and starts the 1.5 second reload timer.
    /// </summary>
    private void Reload_Enter()
    {
        if(aimLeft)
            PlayAnimation(Animations.ReloadLeft);
        else
            PlayAnimation(Animations.ReloadRight);
        robbery.CurrentRobber.armedNPC.sight.Hide();
        reloadTimeCurrVal = reloadTime;
    }

    private void Reload_Tick()
    {
        if(reloadTimeCurrVal > 0f)
            reloadTimeCurrVal -= Time.deltaTime;
        else
        {
            gun.Reload();
            ChangeState(PlayerState.Aim);
        }
    }

    /// <summary>
    /// Records the game-over reason, then plays death after 1 second; Dead_Enter ends the day as
    /// game over 10 seconds later.
    /// </summary>
    private void Terminated_Enter()
    {
        Game.Instance.people.Panic(transform.position * 0.5f, 500f);

        Globals.GameOverReason = "go_terminated";
        Invoke("PlayDead", 1f);
    }

    private void PlayDead()
    {
        ChangeState(PlayerState.Dead);
    }

    private void Dead_Enter()
    {
        PlayAnimation(Animations.Dying);
        Invoke("DeadEnd", 10f);
    }

    private void DeadEnd()
    {
        Globals.EndDay = Game.EndDayReasons.GameOver;
    }

    /// <summary>
    /// Deaths triggered by rewards set the "f_player_dead" daily flag after 10 seconds instead of
    /// ending the day directly.
    /// </summary>
    private void AlleyDead_Enter()
    {
        Debug.Log("[Player] Reward triggered death");
        PlayAnimation(Animations.AlleyDead);
        Invoke("DieEnd", 10f);
    }

    private void Die_Enter()
    {
        Debug.Log("[Player] Reward triggered death");
        PlayAnimation(Animations.Dying);
        Invoke("DieEnd", 10f);
    }

    private void DieEnd()
    {
        Globals.SetDailyFlag("f_player_dead");
    }


    /// <summary>
    /// The wanted person is forgotten only after a successful report.
    /// </summary>
    public void ReportPersonBtnHandler()
    {
        Belt.Instance.CloseMobileRadioMenu();
        if (wanted != null && wanted.TryReport())
        {
            wanted = null;
        }
    }

    /// <summary>
    /// Reporting a car is refused while a tow is under way, because the report also calls a tow.
    /// </summary>
    public void ReportCarBtnHandler()
    {
        Belt.Instance.CloseMobileRadioMenu();
        if (!TrafficManager.Instance.IsTowing)
            ChangeState(PlayerState.ChooseCarForReport);
    }

    

    /// <summary>
    /// TV version of CheckForInput: acts on a submit press with the emulator cursor or on a mouse
    /// press when that cursor is hidden, rather than on a mouse release. The checks and the choice
    /// between an object, walkable ground and nothing are the same as in CheckForInput.
    /// </summary>
    private void IOSTVCFI()
    {
        if (Notebook.Instance.gameObject.activeSelf || Belt.Instance.mobileRadioMenu.activeSelf)
        {
            return;
        }
        if (Game.IsPaused)
        {
            return;
        }
        if (CutsceneManager.IsActive)
        {
            return;
        }
            
        // if player moved mouse outside gameCamera viewport then stop updating loop
        Vector3 cp;
        if (MouseEmulatorScript.hideEmulatorCursor)
        {
            cp = Game.Instance.gameCamera.Camera.ScreenToWorldPoint(Input.mousePosition);
        }
        else
        {
            cp = Game.Instance.gameCamera.Camera.ScreenToWorldPoint(MouseEmulatorScript.instance.rTransform.position);
        }
        if (!Game.Instance.gameCamera.IsVectorInsideViewport(cp))
            return;
        bool submitPressed = Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2");
        if (submitPressed && !MouseEmulatorScript.hideEmulatorCursor)
        {
            mousePressPosition = MouseEmulatorScript.instance.transform.position;
        }
        else if (Input.GetMouseButton(0) && MouseEmulatorScript.hideEmulatorCursor)
        {
            mousePressPosition = Input.mousePosition;
        }
        // A pending HideElementDontMove on the belt consumes this press and is cleared.
        if ((submitPressed && !MouseEmulatorScript.hideEmulatorCursor) || (Input.GetMouseButtonDown(0) && MouseEmulatorScript.hideEmulatorCursor))
        {
            if (Belt.Instance != null && Belt.Instance.HideElementDontMove)
            {
                Belt.Instance.HideElementDontMove = false;
                return;
            }
        }
        if ((submitPressed && !MouseEmulatorScript.hideEmulatorCursor) || (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T)) || (MouseEmulatorScript.hideEmulatorCursor && Input.GetMouseButtonDown(0)))
        {
            if (EventSystem.current.IsPointerOverGameObject())
            {
                Debug.Log("[Player] GUI object: " + EventSystem.current.currentSelectedGameObject);
                return;
            }
            //check if the distance in MouseDown event has changed from the MouseUp (dragged): 
            if (MouseEmulatorScript.hideEmulatorCursor)
            {
                // A press more than 150 pixels away from where it began counts as a drag and is
                // ignored.
                if (Vector3.Distance(mousePressPosition, Input.mousePosition) >= 150f)
                    return;
            }
            else
            {
                if (Vector3.Distance(mousePressPosition, MouseEmulatorScript.instance.transform.position) >= 150f)
                    return;
            }
            if (dontMove)
            {
                dontMove = false;
                return;
            }

            RaycastHit2D[] hits;
            if (MouseEmulatorScript.hideEmulatorCursor)
            {
                hits = Physics2D.RaycastAll(Game.Instance.gameCamera.Camera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100f);
            }
            else
            {
                hits = Physics2D.RaycastAll(Game.Instance.gameCamera.Camera.ScreenToWorldPoint(MouseEmulatorScript.instance.rTransform.position), Vector2.zero, 100f);
            }
            if (hits.Length > 0)
            {
                if (hits.Any(element => element.collider.tag == "Street"))
                {
                    if (!hits.Any(element => element.collider.tag == "ParkingSlot"))
                    {
                        Debug.LogError("StreePS");
                        return;
                    }
                }
            }

            if (Time.time - lastClickTime < 0.5f && canRun && currentState == PlayerState.Move)
            {
                run = true;
            }
            else
            {
                run = false;
            }
            lastClickTime = Time.time;

            timeStopper = false;
            HitIt(cp);
            if (underCursor.hits.Length > 0)
            {
                for (int i = 0; i < underCursor.hits.Length; i++)
                {
                    RaycastHit2D element = underCursor.hits[i];
                    //if the hit element is trigger - check it: if it's time stopper (isTrigger = true, tag = TimeStopper)
                    if (element.collider.isTrigger)
                    {
                        if (element.collider.tag == "TimeStopper")
                        {
                            timeStopper = true;
                        }
                    }
                    InterfaceBase mob = element.collider.gameObject.GetComponent<InterfaceBase>();
                    if (mob != null)
                    {
                        IClickable c = mob as IClickable;
                        if (c.IsClickable)
                        {
                            destination = c.GetDestination(walkmesh);
                            stateWhenReached = c.GetState();
                            CurrentSelectable = null;
                            if (c is ISelectable)
                                CurrentSelectable = mob as ISelectable;
                            Other = element.collider.gameObject;

                            float dist = Vector3.Distance(PlayerTransform.position, destination);
                            if (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T))
                            {
                                transform.position = destination;
                                ChangeState(stateWhenReached);
                                stateWhenReached = PlayerState.Idle;
                                return;
                            }
                            if (dist > 5f)
                            {
                                SetMovingState();
                            }
                            else
                            {
                                ChangeState(stateWhenReached);
                                stateWhenReached = PlayerState.Idle;
                            }
                            return;
                            
                        }
                    }
                }
            }
            if (walkmesh.PointIsValid(underCursor.cursor))
            {
                destination = underCursor.cursor;
                Other = null;
                if (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T))
                {
                    transform.position = destination;
                    ChangeState(PlayerState.Idle);
                }
                else
                {
                    stateWhenReached = PlayerState.Idle;
                    float dist = Vector3.Distance(PlayerTransform.position, destination);
                    if (dist > 5f)
                    {
                        SetMovingState();
                    }
                    CurrentSelectable = null;
                }
            }
            else
            {
                run = false;
            }
        }
    }

    /// <summary>
    /// Handles mouse and touch input on a mouse release. Input is ignored while the notebook or
    /// radio menu is open, while paused, during cutscenes, outside the camera viewport, over UI and
    /// after a drag of 150 pixels or more. A release on a clickable object sets destination,
    /// stateWhenReached, the selection and Other; otherwise walkable ground becomes the
    /// destination. Null references raised along the way are logged and the click is dropped.
    /// </summary>
    private void CheckForInput()
    {
        try
        {
            if (testIOSTV || Game.isTvOS || Game.IsAndroidTV)
            {
                IOSTVCFI();
                return;
            }
            if (Notebook.Instance.gameObject.activeSelf || Belt.Instance.mobileRadioMenu.activeSelf)
                return;
            
            if (Game.IsPaused)
                return;

            if (CutsceneManager.IsActive)
                return;

            // if player moved mouse outside gameCamera viewport then stop updating loop
            Vector3 cp = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            if (!Game.Instance.gameCamera.IsVectorInsideViewport(cp))
                return;
            
            if (Input.GetMouseButtonDown(0))
            {
                mousePressPosition = Input.mousePosition;
            }
            bool InvokeTeleportButtonIsPressed = false;

            if (Input.GetMouseButtonUp(0))
            {
                if(Belt.Instance != null && Belt.Instance.HideElementDontMove)
                {
                    Belt.Instance.HideElementDontMove = false;
                    return;
                }
            }

            // A touch that began over UI sets dontMove, which swallows the next release instead of
            // moving the player.
            foreach (Touch t in Input.touches)
            {
                if (EventSystem.current.IsPointerOverGameObject(t.fingerId))
                {
                    Debug.Log("[Player] GUI object: " + EventSystem.current.currentSelectedGameObject);
                    dontMove = true;
                }
            }

            if (Input.GetMouseButtonUp(0) || (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T)) || InvokeTeleportButtonIsPressed)
            {
                if (EventSystem.current.IsPointerOverGameObject())
                {
                    Debug.Log("[Player] GUI object: " + EventSystem.current.currentSelectedGameObject);
                    return;
                }
                //check if the distance in MouseDown event has changed from the MouseUp (dragged): 
                if (Vector3.Distance(mousePressPosition, Input.mousePosition) >= 150f)
                    return;

                if (dontMove)
                {
                    dontMove = false;
                    return;
                }
                
                RaycastHit2D[] hits = Physics2D.RaycastAll(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100f);
                // A click on a street collider is ignored unless a parking slot was hit at the
                // same point.
                if (hits.Length > 0)
                {
                    if (hits.Any(element => element.collider.tag == "Street"))
                    {
                        if (!hits.Any(element => element.collider.tag == "ParkingSlot"))
                        {
                            return;
                        }
                    }
                }

                // A second click within 0.5 seconds while already walking starts a run if the
                // gauge allows it; any other click stops running.
                if (Time.time - lastClickTime < 0.5f && canRun && currentState == PlayerState.Move)
                {
                    run = true;
                }
                else
                {
                    run = false;
                }
                lastClickTime = Time.time;

                timeStopper = false;
                HitIt(cp);
                if (underCursor.hits.Length > 0) 
                {
                    for (int i = 0; i < underCursor.hits.Length; i++)
                    {
                        RaycastHit2D element = underCursor.hits[i];
                        //if the hit element is trigger - check it: if it's time stopper (isTrigger = true, tag = TimeStopper)
                        if (element.collider.isTrigger)
                        {
                            if (element.collider.tag == "TimeStopper")
                            {
                                timeStopper = true;
                            }
                        }
                        // The first hit with a clickable interface wins; later hits are not
                        // examined.
                        InterfaceBase mob = element.collider.gameObject.GetComponent<InterfaceBase>();
                        if (mob != null)
                        {
                            IClickable c = mob as IClickable;
                            if (c.IsClickable)
                            {
                                destination = c.GetDestination(walkmesh);
                                stateWhenReached = c.GetState();
                                CurrentSelectable = null;
                                if (c is ISelectable)
                                    CurrentSelectable = mob as ISelectable;
                                Other = element.collider.gameObject;

                                float dist = Vector3.Distance(PlayerTransform.position, destination);
                                // With teleportation enabled, holding T jumps straight to the
                                // destination and enters its state.
                                if (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T))
                                {
                                    transform.position = destination;
                                    ChangeState(stateWhenReached);
                                    stateWhenReached = PlayerState.Idle;
                                    return;
                                }
                                // Targets more than 5 units away are walked to; closer ones enter
                                // their state at once and reset stateWhenReached.
                                if (dist > 5f)
                                {
                                    SetMovingState();
                                }
                                else
                                {
                                    ChangeState(stateWhenReached);
                                    stateWhenReached = PlayerState.Idle;
                                }
                                return;
                            }
                        }
                    }
                }
                // A click outside the walkmesh stops running but leaves the current movement as it
                // is.
                if (walkmesh.PointIsValid(underCursor.cursor)) {
                    destination = underCursor.cursor;
                    Other = null;
                    if (Globals.TeleportationEnabled && GlobalInput.GetKeyDown(KeyCode.T))
                    {
                        transform.position = destination;
                        ChangeState(PlayerState.Idle);
                    }
                    else
                    {
                        stateWhenReached = PlayerState.Idle;
                        float dist = Vector3.Distance(PlayerTransform.position, destination);
                        if (dist > 5f)
                        {
                            SetMovingState();
                        }
                        CurrentSelectable = null;
                    }
                } else {
                    run = false;

                }
			}
        }
        catch (NullReferenceException e)
        {
            Debug.LogWarning(e.Message);
        }
    }

    public void ActivateTicket()
    {
        ChangeState(PlayerState.ChooseCarForTicket);
    }

    /// <summary>
    /// Outlines ticketable cars and forgets the previously chosen car.
    /// </summary>
    private void ChooseCarForTicket_Enter()
    {
        PlayAnimation(Animations.Idle);
        CarManager.Instance.SetOutlineOnCarsForTicket();
        chosenCar = null;
    }

    /// <summary>
    /// Both branches do the same work from different cursor sources. The first hit slot whose car
    /// can be ticketed and whose driver is not returning becomes the target, with FillOutTicket as
    /// the state on arrival. A slot whose car cannot be ticketed requests Idle, but later hits are
    /// still examined. Without a valid pick the state ends in Idle.
    /// </summary>
    private void ChooseCarForTicket_Tick()
    {
        if (testIOSTV || Game.isTvOS || Game.IsAndroidTV)
        {
            if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
            {
                Vector3 vv;
                if (MouseEmulatorScript.hideEmulatorCursor)
                {
                    vv = Game.Instance.gameCamera.Camera.ScreenToWorldPoint(Input.mousePosition);
                }
                else
                {
                    vv = Game.Instance.gameCamera.Camera.ScreenToWorldPoint(MouseEmulatorScript.instance.rTransform.position);
                }
                HitIt(vv);
                if (underCursor.hits.Length > 0)
                {
                    bool statechanged = false;
                    for (int i = 0; i < underCursor.hits.Length; i++)
                    {
                        RaycastHit2D element = underCursor.hits[i];
                        if (element.collider != null
                                 && element.collider.tag == "ParkingSlot")
                        {
                            IClickable fol = element.collider.gameObject.GetComponent<InterfaceBase>() as IClickable;
                            destination = fol.GetDestination(walkmesh);
                            stateWhenReached = PlayerState.FillOutTicket;
                            Other = element.collider.gameObject;
                            lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
                            if (lastParkingSlot.parkedCar.CanBeTicketed())
                            {
                                if (lastParkingSlot.trafficCar.slot.driver.CurrentState == DriverNPCState.Return)
                                {
                                    Globals.SetDailyFlag("m_driver_return");
                                    ChangeState(PlayerState.Idle);
                                    return;
                                }
                                chosenCar = lastParkingSlot.parkedCar;
                                float dist = Vector3.Distance(PlayerTransform.position, destination);
                                if (dist > 5f)
                                {
                                    SetMovingState();
                                }
                                else
                                {
                                    // When the slot has emptied, the state on arrival is Idle
                                    // instead of the ticket form.
                                    if (!lastParkingSlot.IsFull)
                                        stateWhenReached = PlayerState.Idle;
                                    //if was set to FOT may as well just throw ticket
                                    ChangeState(stateWhenReached);
                                    stateWhenReached = PlayerState.Idle;
                                }
                                statechanged |= true;
                                break;
                            }
                            else
                            {
                                ChangeState(PlayerState.Idle);
                            }
                        }
                    }
                    if (!statechanged)
                    {
                        ChangeState(PlayerState.Idle);
                    }
                }
                else
                {
                    ChangeState(PlayerState.Idle);
                }
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
            {
                HitIt(Camera.main.ScreenToWorldPoint(Input.mousePosition));
                if (underCursor.hits.Length > 0)
                {
                    bool statechanged = false;
                    for (int i = 0; i < underCursor.hits.Length; i++)
                    {
                        RaycastHit2D element = underCursor.hits[i];
                        if (element.collider != null
                                 && element.collider.tag == "ParkingSlot")
                        {
                            IClickable fol = element.collider.gameObject.GetComponent<InterfaceBase>() as IClickable;
                            destination = fol.GetDestination(walkmesh);
                            stateWhenReached = PlayerState.FillOutTicket;
                            Other = element.collider.gameObject;
                            
                            lastParkingSlot = Other.transform.GetComponent<ParkingSlot>();
                            if (lastParkingSlot.parkedCar.CanBeTicketed())
                            {
                                //arrestee or driver in car
                                if (lastParkingSlot.trafficCar.slot.driver.CurrentState == DriverNPCState.Return)
                                {
                                    Globals.SetDailyFlag("m_driver_return");
                                    ChangeState(PlayerState.Idle);
                                    return;
                                }
                                chosenCar = lastParkingSlot.parkedCar;
                                float dist = Vector3.Distance(PlayerTransform.position, destination);
                                if (dist > 5f)
                                {
                                    SetMovingState();
                                }
                                else
                                {
                                    if (!lastParkingSlot.IsFull)
                                        stateWhenReached = PlayerState.Idle;
                                    //if was set to FOT may as well just throw ticket
                                    ChangeState(stateWhenReached);
                                    stateWhenReached = PlayerState.Idle;
                                }
                                statechanged |= true;
                                break;
                            }
                            else
                            {
                                ChangeState(PlayerState.Idle);
                            }
                        }
                    }
                    if (!statechanged)
                    {
                        ChangeState(PlayerState.Idle);
                    }
                }
                else
                {
                    ChangeState(PlayerState.Idle);
                }
            }
        }
    }

    private void ChooseCarForTicket_Exit()
    {
        Game.Instance.guiHelpers.HideMessage();
        CarManager.Instance.HideOutlines();
    }

    /// <summary>
    /// A linecast from the point to itself returns every collider overlapping that point. Depth is
    /// dropped, and the point is stored as the cursor for the walkmesh check.
    /// </summary>
    private void HitIt(Vector3 clickPoint)
    {
        clickPoint.z = 0;
        underCursor.cursor = new Vector2(clickPoint.x, clickPoint.y);
        underCursor.hits = Physics2D.LinecastAll(underCursor.cursor, underCursor.cursor);
    }

    /// <summary>
    /// Only Idle and ChooseCarForTicket switch to Move. In Move itself the new destination is
    /// picked up by Move_Tick; other states keep their state.
    /// </summary>
    private void SetMovingState()
    {
        if (currentState.CompareTo(PlayerState.Idle) == 0 || currentState.CompareTo(PlayerState.ChooseCarForTicket) == 0)
        {
            ChangeState(PlayerState.Move);
        }
    }

    /// <summary>
    /// Clears all 16 slots, then records the names of the trigger colliders at the player's
    /// position in hit order; triggers beyond the 16th are dropped.
    /// </summary>
    private void DetectTriggers()
    {
        HitIt(PlayerTransform.position);
        for (int i = 0; i < MAX_TRIGGERS; i++)
            activeTriggers[i] = null;
        if (underCursor.hits.Length > 0)
        {
            int count = 0;
            for (int i = 0; i < underCursor.hits.Length; i++)
            {
                RaycastHit2D hit = underCursor.hits[i];
                if (count < MAX_TRIGGERS && hit.collider && hit.collider.isTrigger)
                {
                    activeTriggers[count] = hit.collider.name;
                    count++;
                }
            }
        }
    }

    /// <summary>
    /// base.Update runs the current state's tick. While the avatar is visible, the run gauge is
    /// shown only when it is below full and not hidden, triggers are detected, the goto marker
    /// follows the destination and stamina is updated. In an interior with the avatar hidden, only
    /// the stamina update continues. The O key forces Idle in any state.
    /// </summary>
    protected override void Update()
    {
        base.Update();
        if (CurrentState != PlayerState.Inactive)
        {
            if (avatar.activeInHierarchy)
            {
                if (RunIndicatorValue != 1f && !isRunIndicatorHidden)
                {
                    runIndicator.gameObject.SetActive(true);
                    runIndicator.value = RunIndicatorValue;
                }
                else
                {
                    runIndicator.gameObject.SetActive(false);
                }
                if (runIndicator.gameObject.activeInHierarchy)
                {
                    // The gauge sits 30 world units above the player, converted to screen space
                    // each frame.
                    Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(Camera.main, PlayerTransform.position + new Vector3(0f, 30f, 0f));
                    runIndicatorRT.position = screenPoint;
                    // Red while running is locked; above half it is white; below half it blends
                    // from red to orange, so a value of 0.25 gives the midpoint of red and orange.
                    if (!canRun)
                        runIndicatorFill.color = Color.red;
                    else if (runIndicator.value > 0.5f)
                        runIndicatorFill.color = Color.white;
                    else
                        runIndicatorFill.color = Color.Lerp(Color.red, orange, runIndicator.value * 2f);
                }
                if (CurrentState == PlayerState.ShowSlotMenu && lastParkingSlot == null)
                    Debug.LogError("[Player] parkingSlot is null");
                DetectTriggers();
                if (gotoMarker.gameObject.activeInHierarchy)
                    gotoMarker.position = destination;
                RunUpdate();
            }
            else if (currentState == PlayerState.Interior)
            {
                runIndicator.gameObject.SetActive(false);
                RunUpdate();
            }
        }
        if (Input.GetKeyDown(KeyCode.O))
            ChangeState(PlayerState.Idle);
    }

    /// <summary>
    /// Samples the position every 0.2 seconds while in Move. A sample covering less than 5 units
    /// counts as short; ten short samples in a row (about 2 seconds) end the walk in Idle. Outside
    /// Move the count is reset.
    /// </summary>
    private IEnumerator checkMoveDistance()
    {
        while (true)
        {
            if (CurrentState != PlayerState.Move)
            {
                smallDistanceCount = 0;
                lastDistance = 0f;
            }
            else
            {
                lastDistance = Vector3.Distance(lastPosition, transform.position);
                if (lastDistance < distanceYouNeedToMake)
                    smallDistanceCount++;
                else
                    smallDistanceCount = 0;
                if (smallDistanceCount >= 10)
                {
                    Debug.LogWarning("You Stuck");
                    ChangeState(PlayerState.Idle);
                }
            }
            lastPosition = transform.position;
            yield return new WaitForSeconds(0.2f);
        }
    }

    /// <summary>
    /// Object the player last clicked or is interacting with; the slot, talk, interior and radio
    /// states read it on entry, and several exits clear it.
    /// </summary>
    public GameObject Other
    {
        get { return _other; }
        set { _other = value; }
    }

    public GameObject ApproachTarget
    {
        get { return _approachTarget; }
        set { _approachTarget = value; }
    }

    public bool IsAutoApproachEnabled { get; set; }

    public PlayerState CurrentState
    {
        get { return currentState; }
    }

    /// <summary>
    /// The player can talk only when idle or walking, time skipping is off, and no active
    /// arrestable is within 300 units; with no active arrestables the answer is true.
    /// </summary>
    public bool CanTalk
    {
        get
        {
            if (!SkipTime.IsActive && (CurrentState == PlayerState.Idle || CurrentState == PlayerState.Move))
            {
                activeArrestables = Game.Instance.storyManager.activeArrestableList;
                if (activeArrestables.Count == 0)
                    return true;
                for (int i = 0; i < activeArrestables.Count; i++)
                {
                    if (Game.Instance.PC.GetDistanceToPC(activeArrestables[i].transform.position) < 300f)
                        return false;
                }
                return true;
            }
            return false;
        }
    }

    public bool NotBusy
    {
        get { return !SkipTime.IsActive && (CurrentState == PlayerState.Idle || CurrentState == PlayerState.Move); }
    }

    /// <summary>
    /// Name of a person to arrest later, either after an interior scene ends or when the story's
    /// reusable list changes.
    /// </summary>
    public string Arrestee { get; set; }

    /// <summary>
    /// Assigning currentState is what makes the StateKitLite base run the old state's _Exit and the
    /// new state's _Enter.
    /// </summary>
    public void ChangeState(PlayerState state)
    {
        currentState = state;
    }

    /// <summary>
    /// The offset is added to the position of Game.PlayerTransform, the global player transform,
    /// not to the given position.
    /// </summary>
    public Vector3 GetApproachVector(Vector3 position)
    {
        Vector3 playerPosition = Game.PlayerTransform.position;
        if (position.x >= playerPosition.x)
            return playerPosition + approachVectors[1];
        return playerPosition + approachVectors[0];
    }

    /// <summary>
    /// The passed list is not read; the story manager's reusable list is searched by the Arrestee
    /// name. The first match is arrested as an interior arrest and removed, and the loop stops
    /// right after the removal so the modified list is not enumerated further. Arrestee is cleared
    /// whether or not a match was found.
    /// </summary>
    private void HandlerOnReusableChanged(List<GameObject> list)
    {
        if (string.IsNullOrEmpty(Arrestee))
            return;
        foreach (GameObject go in Game.Instance.storyManager.reusable)
        {
            if (go.name == Arrestee)
            {
                Arrest(go, true);
                Game.Instance.storyManager.reusable.Remove(go);
                break;
            }
		}
		Arrestee = null;
    }

    /// <summary>
    /// Arrests the last scanned nearest arrestable only when it is within 75 units, then clears all
    /// highlights.
    /// </summary>
    public  void Detain()
    {
        if (lastNearestArrestable != null)
        {
            if (Vector2.Distance(lastNearestArrestable.arrestableObject.transform.position, transform.position) > 75f)
                return;
            Arrest(lastNearestArrestable.arrestableObject);
			UnHighlightArrestables();
        }
    }

    

    /// <summary>
    /// Highlights every arrestable person within the short range and makes each flee faster. With
    /// none in range the player goes Idle and false is returned.
    /// </summary>
    private bool TryHighlightArrestables()
    {
        List<IArrestable> arrestables = GetNearestArrestables(0f, Player.ARREST_RANGE_SHORT);

        for(int i = 0; i < arrestables.Count; i++)
        {
            IArrestable arrestable = arrestables[i];

            var highlightedActor = arrestable.arrestableObject.GetComponent<Actor>();

            highlightedActor.Highlight();
            arrestable.FleeFaster();
        }

        if (arrestables.Count == 0)
        {
            ChangeState(PlayerState.Idle);
            return false;
        }
        return true; 
    }

    /// <summary>
    /// Works on a copy of Game.highlightedActors, skipping destroyed entries, turns each handcuff
    /// icon red, then clears the shared list.
    /// </summary>
    private void UnHighlightArrestables()
    {
        if (Game.Instance.highlightedActors == null || Game.Instance.highlightedActors.Count == 0)
            return;
        List<Actor> actors = new List<Actor>(Game.Instance.highlightedActors);
        for (int i = 0; i < actors.Count; i++)
        {
            if (actors[i] == null)
                continue;
            Actor actor = actors[i];
            actor.UnHighlight();
            IArrestable arrestable = actor.gameObject.GetComponent<IArrestable>();
            if (arrestable != null)
            {
                actor.gameObject.GetComponent<IArrestable>().SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
            }
        }
        Game.Instance.highlightedActors.Clear();
    }

    private static string[] squadCarConversations = new string[]
    {
        "m_call_squadcar"
    };

    /// <summary>
    /// Runs 2 seconds after an arrest, playing a random squad-car call; the array currently holds
    /// one conversation.
    /// </summary>
    private void ArrestMessages() {
        conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, gameObject, Globals.RandomElement<string>(squadCarConversations));
    }

    /// <summary>
    /// Counts the arrest for the "achv_arrest" achievement and detains the actor. In an interior
    /// arrest, an actor without an IArrestable gets a ShoplifterNPC added and initialised;
    /// elsewhere such an actor is not arrested. A successful arrest shows the arrest message,
    /// schedules the squad-car call and waits for the police.
    /// </summary>
    private void Arrest(GameObject actor, bool isInterior = false)
    {
        if (!Globals.GlobalVariables.ContainsKey("achv_arrest"))
        {
            Globals.SetGlobalVariable("achv_arrest", 0);
        }
        Globals.GlobalVariables["achv_arrest"]++;
        interiorArrest = isInterior;
        PlayAnimation(Animations.Idle);
        currentArrestable = actor.GetComponent<IArrestable>();
        if (currentArrestable == null)
        {
            if (!isInterior)
                return;
            ShoplifterNPC sn = actor.AddComponent<ShoplifterNPC>();
            sn.enabled = true;
            sn.Init();
            currentArrestable = sn;

        }
        currentArrestable.ArrestableDetained();
        underArrest = actor;
        conversations.Say(Strings.GetCodeString("M_UNDER_ARREST"), false);
        Invoke("ArrestMessages", 2f);
        ChangeState(PlayerState.WaitForPoliceman);
    }

    /// <summary>
    /// Lunges at the arrestee. The agent is aimed at the arrestee, a baton clip is chosen from the
    /// direction and sped up for short lunges, and a linear tween moves the player onto them; the
    /// police car is called after 5 seconds while the belt is disabled.
    /// </summary>
    private void WaitForPoliceman_Enter()
    {
        Vector3 underArrestPos = underArrest.transform.position;
        agent.SetDestination(new Vector2(underArrestPos.x, underArrestPos.y));
        stopAutoAnimate = true;
        // Lunge scale is distance over 100 with a floor of 0.3: at 50 units the clip plays at 2
        // times speed and the tween takes 0.4 seconds; at 20 units the scale becomes 0.3, giving
        // about 3.33 times speed and 0.24 seconds.
        batonAnimMod = Vector2.Distance(transform.position, underArrestPos) / 100f;
        if (batonAnimMod < 0.3f)
            batonAnimMod = 0.3f;
        Animations animation = Animations.Idle;
        // 360 minus the rotation from up to the target direction gives the angle clockwise from
        // up: a target directly to the right rotates by 270 degrees, so the angle is 90 and
        // BatonRight is chosen.
        float angle = 360 - Quaternion.FromToRotation(Vector3.up, underArrestPos - transform.position).eulerAngles.z;
        if (angle >= 135 && angle < 225)
        {
            animation = Animations.BatonUp;
        }
        else if (angle >= 45 && angle < 135)
        {
            animation = Animations.BatonRight;
        }
        else if (angle >= 315 && angle < 360)
        {
            animation = Animations.BatonDown;
        }
        else if (angle >= 0 && angle < 45)
        {
            animation = Animations.BatonDown;
        }
        else if (angle >= 225 && angle < 315)
        {
            animation = Animations.BatonLeft;
        }
        PlayAnimation(animation, 1f / batonAnimMod);
        float dist = Vector2.Distance(transform.position, underArrestPos);
        float t = 0.8f * batonAnimMod;
        Go.to(transform, t, new GoTweenConfig()
            .position(new Vector2(underArrestPos.x, underArrestPos.y))
                .onComplete((AbstractGoTween tw) => {
                    ArrestJumpCallback(dist);
                })
                .setEaseType(GoEaseType.Linear));

        GameObject slot = TrafficManager.Instance.FindNearestMiddleSlot(underArrestPos);
        TrafficManager.Instance.IsArresting = true;
        StartCoroutine(CallPoliceCar(5f, slot, 0.5f));
        Belt.Instance.IsActive = false;
    }

    /// <summary>
    /// Called when the lunge tween ends. If the point 6 units below the arrestee is walkable, the
    /// arrestee is moved there and the player steps to a point 5 units up and right of it. Outside
    /// interiors an arrest cloud appears 15 units above the arrestee. A short vibration plays and
    /// the arrestee is detained again.
    /// </summary>
    private void ArrestJumpCallback(float dist)
    {
        Vector2 jumpPos = new Vector2(underArrest.transform.position.x, underArrest.transform.position.y - 6f);
        if (walkmesh.PointIsValid(jumpPos))
        {
            agent.SetDestination(new Vector2(jumpPos.x + 5, jumpPos.y + 5));
            underArrest.transform.position = jumpPos;
            if (!interiorArrest)
            {
                CreateArrestCloud(new Vector2(jumpPos.x, jumpPos.y + 15f));
            }
        }
        else
        {
            if (!interiorArrest)
            {
                CreateArrestCloud(new Vector2(underArrest.transform.position.x, underArrest.transform.position.y + 15f));
            }
        }
        VibrationSystem.VibrationManager.Vibrate(VibrationSystem.VibrationType.ShortPulseWeak);
        currentArrestable.ArrestableDetained();
        PlayAnimation(Animations.Idle);
    }

    /// <summary>
    /// The cloud is parented to the arrestee, scaled by 1.25, sorted 750 above the arrestee's
    /// sprite so it draws on top, plays the arrest sound and is destroyed after 1.5 seconds.
    /// </summary>
    private void CreateArrestCloud(Vector2 position)
    {
        GameObject arrestCloud = Instantiate(arrestCloudPrefab);
        arrestCloud.transform.SetParent(underArrest.transform);
        arrestCloud.transform.localScale = Vector3.one * 1.25f;
        arrestCloud.transform.position = position;
        arrestCloud.GetComponent<SpriteRenderer>().sortingOrder = underArrest.GetComponent<SpriteRenderer>().sortingOrder + 750;
        Sounds.PostEvent("Play_Arrest", this.gameObject);
        Destroy(arrestCloud, 1.5f);
    }

    /// <summary>
    /// The agent's speed keeps following stamina; MovementAnimationsUpdate does nothing here
    /// because WaitForPoliceman_Enter set stopAutoAnimate.
    /// </summary>
    private void WaitForPoliceman_Tick()
    {
        SetSpeed();
        MovementAnimationsUpdate();
    }

    private void WaitForPoliceman_Exit()
    {
        Belt.Instance.IsActive = true;
        stopAutoAnimate = false;
    }

    /// <summary>
    /// Same parking-lane lock as CallTowCar, but here the delay comes before the wait for an empty
    /// lane, and the traffic manager is not checked again before the call.
    /// </summary>
    private IEnumerator CallPoliceCar(float delay, GameObject slot, float repeatRate)
    {
        TrafficManager tm = TrafficManager.Instance;
        
        while (tm.IsParkingLaneStopped)
            yield return new WaitForSeconds(repeatRate);

        tm.IsParkingLaneStopped = true;
        tm.DisposeUnseenCars();

        yield return new WaitForSeconds(delay);

        while (!tm.IsParkingLaneEmpty())
            yield return new WaitForSeconds(repeatRate);
        
        TrafficManager.Instance.CallPoliceCar(slot);
    }
}
