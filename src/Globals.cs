/*
 * Holds the game's shared state as static data and drives it from string commands and Lua
 * snippets. Built-in stats live in GameVariables behind clamping properties, while story scripts
 * keep their own integers in GlobalVariables ('$' names) and LocalVariables ('#' names) and their
 * booleans in Flags, Daily and Active. CheckConditions evaluates lists of condition strings
 * against that state, and Rewards sends reward strings through RewardsHandlers into
 * ProcessRewards, which changes it. Save and load serialize the dictionaries to JSON files sorted
 * by name and swap the loaded dictionaries in. Lua snippets must first pass through
 * PrecompileConditions or PrecompileRewards, which turn them into named functions of one shared
 * MoonSharp script.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;

public static class Globals
{
    /// <summary>
    /// Counts for TrackPosition: the total number of samples and how many fell into the left,
    /// center and right thirds since the last ResetTracking.
    /// </summary>
    private static int posSamples;
    private static int lSamples;
    private static int cSamples;
    private static int rSamples;
    /// <summary>
    /// X boundaries between the left/center and center/right thirds of the camera range.
    /// ResetTracking computes them; until then both are 0.
    /// </summary>
    private static float _l;
    private static float _r;

    /// <summary>
    /// Built-in stats and daily counters, keyed by lowercase names. The properties below index it
    /// directly, so every key must exist first; InitializeGameVariables and ResetDailyVariables
    /// create them.
    /// </summary>
    public static Dictionary<string, int> GameVariables = new Dictionary<string, int>();
    /// <summary>
    /// Script variables written as '$name' in conditions and rewards. Both of these dictionaries
    /// are saved, and loading replaces the dictionary objects themselves.
    /// </summary>
    public static Dictionary<string, int> GlobalVariables = new Dictionary<string, int>();
    public static Dictionary<string, int> LocalVariables = new Dictionary<string, int>();
    /// <summary>
    /// Flags persist until cleared. Daily holds flags that ClearDailyFlags wipes in one go.
    /// FlagIsSet treats a key in either dictionary as set.
    /// </summary>
    public static Dictionary<string, bool> Flags = new Dictionary<string, bool>();
    public static Dictionary<string, bool> Daily = new Dictionary<string, bool>();
    
    /// <summary>
    /// Names of the properties that SaveStats and RestoreStats reach by reflection, so each entry
    /// must match a public static int property of this class exactly.
    /// </summary>
    private static List<string> statsNames = new List<string>() {"Money", "Police", "People", "Mafia", "Gang"};

    /// <summary>
    /// Two snapshot slots for SaveStats and RestoreStats. Only indexes 0 and 1 are valid.
    /// </summary>
    private static Dictionary<string, int>[] prevStats = new Dictionary<string, int>[2] { new Dictionary<string, int>(), new Dictionary<string, int>() };
    public static Dictionary<string, int> Goals = new Dictionary<string, int>();
    public static Dictionary<string, int> Tickets = new Dictionary<string, int>();
    /// <summary>
    /// Tints for the floating text that ProcessSingleMatch and SetFlag queue, one per stat kind.
    /// </summary>
    public static Color POLICE_COLOR = new Color(0.08627451f, 0.39215687f, 0.54509807f, 1f);
    public static Color PEOPLE_COLOR = new Color(0.16078432f, 0.4392157f, 0.16470589f, 1f);
    public static Color MAFIA_COLOR = new Color(0.6745098f, 0.039215688f, 0.039215688f, 1f);
    public static Color GANG_COLOR = new Color(0.8392157f, 0.4509804f, 0.03529412f, 1f);
    public static Color STORY_COLOR = new Color(0.08627451f, 0.39215687f, 0.54509807f, 1f);
    public static Color TICKET_COLOR = new Color(0.09411765f, 0.09411765f, 0.09411765f, 1f);
    public static Color STAMINA_COLOR = new Color(0.654902f, 0.79607844f, 0.9529412f, 1f);
    public static Color MONEY_COLOR = new Color(0.101960786f, 0.69411767f, 0.29411766f, 1f);
    public static Color NOTE_COLOR = new Color(0.0f, 0.0f, 0.0f, 1f);

    /// <summary>
    /// Names of events currently marked active by SetActive. The "active:" and "inactive:"
    /// conditions and the Lua active table read it.
    /// </summary>
    public static Dictionary<string, bool> Active = new Dictionary<string, bool>();
    
    private const int SAVE_GAME_VERSION = 18;
   
    /// <summary>
    /// A shared empty argument array, passed when precompiled Lua condition functions are called
    /// with no parameters.
    /// </summary>
    private static DynValue[] emptyArgs = new DynValue[0];

    private static DynValue luaResult;

    /// <summary>
    /// Caches one regex Match per distinct condition string, so each string is matched once.
    /// Entries are added and never removed.
    /// </summary>
    private static Dictionary<string, Match> matchDict = new Dictionary<string, Match>();
    private static Match match;
    private static BoolExpression expr = null;
    /// <summary>
    /// Captures an operand, optional spaces, an operator and a second operand, for example "$gold
    /// &gt;= 10". Listing "==", "!=", "&gt;=" and "&lt;=" before "&gt;" and "&lt;" makes
    /// two-character operators win. Names allow only letters and underscores, and a right operand
    /// made only of '+', '-' and digits is taken as a number.
    /// </summary>
    private static Regex expressionRegEx = new Regex(@"([#\$]?[a-z_]+)(\s*)(==|!=|>=|<=|>|<)(\s*)([\+\-\d]+|[#\$]?[a-z_]+)", RegexOptions.IgnoreCase);
    /// <summary>
    /// Read-only values that conditions and the Lua game table can name without a prefix. Keys are
    /// lowercase and the lookup is case-sensitive, even though the expression regex ignores case.
    /// Each entry is a delegate, so the value is read at evaluation time.
    /// </summary>
    private static Dictionary<string, System.Func<int>> predefinedVariables = new Dictionary<string, System.Func<int>>()
    {
        {"police", () => { return Police; }},
        {"people", () => { return People; }},
        {"mafia", () => { return Mafia; }},
        {"gang", () => { return Gang; }},
        {"stamina", () => { return Stamina; }},
        {"money", () => { return Money; }},
        {"day", () => { return CurrentDay; }},
        {"time", () => { return Game.CurrentGameTime(); }},
        {"left", () => { return Left; }},
        {"center", () => { return Center; }},
        {"right", () => { return Right; }},
        {"tickets", () => { return TicketsIssued; }},
        {"quota", () => { return TicketsRequired; }},
        {"valid", () => { return TicketsValid; }},
        {"invalid", () => { return TicketsIssued - TicketsValid; }},
        {"random", () => { return Random(); }},
        {"thieves", () => { return ThievesSpawned; }},
        {"caught", () => { return ThievesSpawned - ThievesMissed; }},
        {"poker", () => { return GetPokerResult(); }},
        {"suspect", () => { return Suspect; }},
        {"towed", () => { return Towed; }},
        {"bribes", () => { return Bribes; }},
        { "parked", () => { return GetParkedCars(); } }
    };

    /// <summary>
    /// Operator table for parsed expressions. Its keys are exactly the operators expressionRegEx
    /// can capture, so indexing it with a parsed comparison always finds an entry.
    /// </summary>
    private static Dictionary<string, System.Func<int, int, bool>> comparisons = new Dictionary<string, System.Func<int, int, bool>>()
    {
        {">", (int l, int r) => l > r},
        {"<", (int l, int r) => l < r},
        {">=",(int l, int r) => l >= r},
        {"<=", (int l, int r) => l <= r},
        {"==", (int l, int r) => l == r},
        {"!=", (int l, int r) => l != r},
    };

    /// <summary>
    /// Reward command patterns. None is anchored, so each matches anywhere inside a reward string
    /// and captures everything after its colon. One reward string can therefore hit several
    /// patterns at once.
    /// </summary>
    public static Regex flagRegEx = new Regex(@"flag:(.+)", RegexOptions.IgnoreCase);
    public static Regex clearRegEx = new Regex(@"clear:(.+)", RegexOptions.IgnoreCase);
    public static Regex volatileRegEx = new Regex(@"volatile:(.+)", RegexOptions.IgnoreCase);
    public static Regex dailyRegEx = new Regex(@"daily:(.+)", RegexOptions.IgnoreCase);
    public static Regex policeRegEx = new Regex(@"police:(.+)", RegexOptions.IgnoreCase);
    public static Regex peopleRegEx = new Regex(@"people:(.+)", RegexOptions.IgnoreCase);
    public static Regex mafiaRegEx = new Regex(@"mafia:(.+)", RegexOptions.IgnoreCase);
    public static Regex gangRegEx = new Regex(@"gang:(.+)", RegexOptions.IgnoreCase);
    public static Regex storyRegEx = new Regex(@"story:(.+)", RegexOptions.IgnoreCase);
    public static Regex staminaRegEx = new Regex(@"stamina:(.+)", RegexOptions.IgnoreCase);
    public static Regex moneyRegEx = new Regex(@"money:(.+)", RegexOptions.IgnoreCase);
    public static Regex bribesRegEx = new Regex(@"bribes:(.+)", RegexOptions.IgnoreCase);
    public static Regex sleepRegEx = new Regex(@"sleep:(.+)", RegexOptions.IgnoreCase);
    public static Regex showactorRegEx = new Regex(@"showactor:(.+)", RegexOptions.IgnoreCase);
    public static Regex hideactorRegEx = new Regex(@"hideactor:(.+)", RegexOptions.IgnoreCase);
    public static Regex disableNewcomersRegEx = new Regex(@"disablenewcomers:(.+)", RegexOptions.IgnoreCase);
    public static Regex enableNewcomersRegEx = new Regex(@"enablenewcomers:(.+)", RegexOptions.IgnoreCase);
    public static Regex disablePatronsRegEx = new Regex(@"disablepatrons:(.+)", RegexOptions.IgnoreCase);
    public static Regex enablePatronsRegEx = new Regex(@"enablepatrons:(.+)", RegexOptions.IgnoreCase);
    public static Regex noteRegEx = new Regex(@"note:(.+)", RegexOptions.IgnoreCase);
    public static Regex doneRegEx = new Regex(@"done:(.+)", RegexOptions.IgnoreCase);
    public static Regex cutsceneRegEx = new Regex(@"cutscene:(.+)", RegexOptions.IgnoreCase);
    public static Regex garbageRegEx = new Regex(@"garbage:(.+)", RegexOptions.IgnoreCase);
    public static Regex parkingRegEx = new Regex(@"parking:(.+)", RegexOptions.IgnoreCase);
    public static Regex gameoverRegEx = new Regex(@"gameover:(.+)", RegexOptions.IgnoreCase);
    public static Regex timeRegEx = new Regex(@"time:(.+)", RegexOptions.IgnoreCase);
    public static Regex skipRegEx = new Regex(@"skip:(.+)", RegexOptions.IgnoreCase);
    public static Regex gotoRegEx = new Regex(@"goto:(.+)", RegexOptions.IgnoreCase);
    public static Regex arrestRegEx = new Regex(@"arrest:(.+)", RegexOptions.IgnoreCase);
    public static Regex parkRegEx = new Regex(@"park:(.+)", RegexOptions.IgnoreCase);
    public static Regex reserveslotRegEx = new Regex(@"reserveslot:(.+)", RegexOptions.IgnoreCase);
    public static Regex unreserveslotRegEx = new Regex(@"unreserveslot:(.+)", RegexOptions.IgnoreCase);
    public static Regex enableticketsRegEx = new Regex(@"enabletickets:(.+)", RegexOptions.IgnoreCase);
    public static Regex disableticketsRegEx = new Regex(@"disabletickets:(.+)", RegexOptions.IgnoreCase);
    public static Regex towingRegEx = new Regex(@"towing:(.+)", RegexOptions.IgnoreCase);
    public static Regex teleportRegEx = new Regex(@"teleport:(.+)", RegexOptions.IgnoreCase);
    public static Regex wwiseRegEx = new Regex(@"wwise:(.+)", RegexOptions.IgnoreCase);
    /// <summary>
    /// Greedy, so the name runs up to the last colon. "a:b:5" gives the name "a:b" and the value
    /// "5".
    /// </summary>
    public static Regex varRegEx = new Regex(@"(.+):(.+)", RegexOptions.IgnoreCase);
    
    /// <summary>
    /// Multicast reward pipeline. The static constructor subscribes HandleGlobalRewards, and both
    /// Rewards and Penalties invoke every subscriber with the same list.
    /// </summary>
    [HideInInspector]
    public static System.Action<List<string>> RewardsHandlers;

    /// <summary>
    /// Money is not clamped. The setter logs and notifies before storing, so the logged delta is
    /// taken against the old value.
    /// </summary>
    public static int Money
    {
        get { return GameVariables["money"]; }
        set
        {
            if (GameVariables["money"] != value)
            {
                // The format "+#;-#" prints the delta with its sign, for example +5 or -3.
                Debug.LogFormat("[Globals] MONEY: {0} ({1:+#;-#})", value, value - GameVariables["money"]);
                Notebook.StatsUpdated();
            }
            
            GameVariables["money"] = value;
        }
    }

    /// <summary>
    /// Stamina is stored clamped to -10..10.
    /// </summary>
    public static int Stamina
    {
        get { return GameVariables["stamina"]; }
        set
        {
            int prevStamina = GameVariables["stamina"];
            GameVariables["stamina"] = Mathf.Clamp(value, -10, 10);
            // This compares the old stored value with the requested, unclamped value. With stamina
            // at 10, setting 12 stores 10 but still logs and notifies.
            if (prevStamina != value)
            {
                Debug.LogFormat("[Globals] STAMINA: {0} ({1:+#;-#})", value, value - GameVariables["stamina"]);
                Notebook.StatsUpdated();
            }
        }
    }

    /// <summary>
    /// Police, People, Mafia and Gang share one pattern: clamp to -100..100 first, then log and
    /// notify only if the clamped value differs. Setting 105 while already at 100 does nothing
    /// visible.
    /// </summary>
    public static int Police
    {
        get { return GameVariables["police"]; }
        set
        {
            value = Mathf.Clamp(value, -100, 100);
            if (GameVariables["police"] != value)
            {
                Debug.LogFormat("[Globals] POLICE: {0} ({1:+#;-#})", value, value - GameVariables["police"]);
                Notebook.StatsUpdated();
            }
            
            GameVariables["police"] = value;
        }
    }

    public static int People
    {
        get { return GameVariables["people"]; }
        set
        {
            value = Mathf.Clamp(value, -100, 100);
            if (GameVariables["people"] != value)
            {
                Debug.LogFormat("[Globals] PEOPLE: {0} ({1:+#;-#})", value, value - GameVariables["people"]);
                Notebook.StatsUpdated();
            }
            
            GameVariables["people"] = value;
        }
    }

    public static int Mafia
    {
        get { return GameVariables["mafia"]; }
        set
        {
            value = Mathf.Clamp(value, -100, 100);
            if (GameVariables["mafia"] != value)
            {
                Debug.LogFormat("[Globals] MAFIA: {0} ({1:+#;-#})", value, value - GameVariables["mafia"]);
                Notebook.StatsUpdated();
            }
            
            GameVariables["mafia"] = value;
        }
    }

    public static int Gang
    {
        get { return GameVariables["gang"]; }
        set
        {
            value = Mathf.Clamp(value, -100, 100);
            if (GameVariables["gang"] != value)
            {
                Debug.LogFormat("[Globals] GANG: {0} ({1:+#;-#})", value, value - GameVariables["gang"]);
                Notebook.StatsUpdated();
            }
            
            GameVariables["gang"] = value;
        }
    }

    /// <summary>
    /// Bribes has no clamping and sends no notification.
    /// </summary>
    public static int Bribes
    {
        get { return GameVariables["bribes"]; }
        set
        {
            GameVariables["bribes"] = value;
        }
    }

    /// <summary>
    /// Tears down whatever the current scene has running: coroutines, notebook, menus, cutscene and
    /// interior. It then puts the player back to Idle with time running. Stopping coroutines comes
    /// first so none of them can act on the state being reset below.
    /// </summary>
    public static void ClearCurrentScene()
    {
        Game.Instance.StopAllCoroutines();

        Debug.Log("[Globals] ClearCurrentScene");

        Notebook.ForceClearTab(Notebook.Tabs.APB);
        Notebook.Clear();
        Notebook.Hide();

        Belt.Instance.CloseMobileRadioMenu();

        BriefingNotebook.Hide();
        
        Game.Instance.gameCamera.ResetCamera(GameCamera.Scenes.Last);

        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        if (Game.Instance.cutsceneManager)
        {
            Game.Instance.cutsceneManager.ForceQuit();
        }

        // Leaving an interior is forced only while the player is in it. Afterwards the player is
        // put in Idle regardless of the previous state.
        if (Game.Instance.PC.CurrentState == PlayerState.Interior)
        {
            Game.Instance.PC.ForceInteriorQuit();
        }

        Game.Instance.PauseTime(false);
        Game.Instance.PC.ChangeState(PlayerState.Idle);

        if (Game.Instance.storyManager != null)
        {
            Game.Instance.storyManager.DisableUpdate();
        }

        Game.Instance.PC.IntercomAbort();
        Game.Instance.PC.HideAllLights();
        Game.Instance.PC.HideAllPlates();
        Game.Instance.PC.HideAllTires();
        Game.Instance.PC.ApproachTarget = null;
        Game.Instance.PC.IsAutoApproachEnabled = false;
    }

    /// <summary>
    /// Counts tickets written today. Notebook.StatsUpdated fires only when the count actually
    /// changes.
    /// </summary>
    public static int TicketsIssued
    {
        get { return GameVariables["tickets"]; }
        set
        {
            if (GameVariables["tickets"] != value)
            {
                Debug.LogFormat("[Globals] TICKETS: {0}", value);
                Notebook.StatsUpdated();
            }

            GameVariables["tickets"] = value;
        }
    }

    /// <summary>
    /// Day counter. InitializeGameVariables starts it at 1, and SaveGame uses it as the two-digit
    /// number in save file names. Its setter sends no notification.
    /// </summary>
    public static int CurrentDay
    {
        get { return GameVariables["day"]; }
        set
        {
            Debug.Log("Jak to zadzialalo to wisze Tomkowi czteropak piwa. \n\t\t\tJan Kowalski ");
            GameVariables["day"] = value;
        }
    }

    public static int TicketsValid
    {
        get { return GameVariables["ticketsValid"]; }
        set { GameVariables["ticketsValid"] = value; }
    }

    public static int TicketsRequired
    {
        get { return GameVariables["ticketsRequired"]; }
        set { GameVariables["ticketsRequired"] = value; }
    }

    /// <summary>
    /// Setting Towed also writes the same value into Tickets["tow"], keeping the two in step.
    /// </summary>
    public static int Towed
    {
        get { return GameVariables["towed"]; }
        set
        {
            GameVariables["towed"] = value;
            Tickets["tow"] = value;
        }
    }

    public static int ThievesSpawned
    {
        get { return GameVariables["thievesSpawned"]; }
        set { GameVariables["thievesSpawned"] = value; }
    }

    public static int ThievesMissed
    {
        get { return GameVariables["thievesMissed"]; }
        set { GameVariables["thievesMissed"] = value; }
    }

    /// <summary>
    /// Percentages of tracked positions that fell in each third of the camera range. TrackPosition
    /// recomputes them on every sample.
    /// </summary>
    public static int Left
    {
        get { return GameVariables["left"]; }
        set { GameVariables["left"] = value; }
    }

    public static int Center
    {
        get { return GameVariables["center"]; }
        set { GameVariables["center"] = value; }
    }

    public static int Right
    {
        get { return GameVariables["right"]; }
        set { GameVariables["right"] = value; }
    }

    public static int Suspect
    {
        get { return GameVariables["suspect"]; }
        set { GameVariables["suspect"] = value; }
    }

    /// <summary>
    /// Creates every GameVariables key the properties rely on: stats and money at 0, day at 1, plus
    /// the daily counters. It writes the dictionary directly, so no stat notifications fire.
    /// </summary>
    private static void InitializeGameVariables()
    {
        GameVariables["gang"] = 0;
        GameVariables["mafia"] = 0;
        GameVariables["people"] = 0;
        GameVariables["police"] = 0;
        GameVariables["stamina"] = 0;
        GameVariables["money"] = 0;
        GameVariables["day"] = 1;
        ResetDailyVariables();
    }

    /// <summary>
    /// Zeroes the per-day counters but leaves stats, money and day untouched. The key set here must
    /// stay in step with the properties above, because a missing key makes a getter throw.
    /// </summary>
    public static void ResetDailyVariables()
    {
        GameVariables["ticketsValid"] = 0;
        GameVariables["ticketsRequired"] = 0;
        GameVariables["towed"] = 0;
        GameVariables["thievesSpawned"] = 0;
        GameVariables["thievesMissed"] = 0;
        GameVariables["left"] = 0;
        GameVariables["center"] = 0;
        GameVariables["right"] = 0;
        GameVariables["tickets"] = 0;
        GameVariables["suspect"] = 0;
        GameVariables["bribes"] = 0;
    }

    /// <summary>
    /// These are set by ProcessRewards from reward strings: gameover and end set EndDay, sleep sets
    /// Sleep, goto sets GoTo, and showactor/hideactor set the actor names.
    /// </summary>
    public static Game.EndDayReasons EndDay { get; set; }
    public static string GameOverReason { get; set; }
    public static bool TeleportationEnabled { get; set; }
    public static int Sleep { get; set; }
    public static string GoTo { get; set; }

    public static string ActorToHide { get; set; }
    public static string ActorToShow { get; set; }

    public static bool ActualGame { get; set; }
    public static bool ProcessingEnabled { get; set; }

    public static bool WwiseShown { get; set; }

    /// <summary>
    /// Restarts position tracking and splits the camera range into thirds. With borders at 0 and
    /// 30, each segment is 10 wide, so _l becomes 10 and _r becomes 20.
    /// </summary>
    public static void ResetTracking()
    {
        posSamples = 0;
        lSamples = 0;
        cSamples = 0;
        rSamples = 0;
        Left = 0;
        Center = 0;
        Right = 0;
        float segment = (Game.Instance.gameCamera.rightBorder - Game.Instance.gameCamera.leftBorder) / 3f;
        _l = Game.Instance.gameCamera.leftBorder + segment;
        _r = Game.Instance.gameCamera.leftBorder + segment * 2;
    }

    /// <summary>
    /// Puts one sample into a third and recomputes the three shares with integer math. With _l=10
    /// and _r=20, the samples 5, 15, 25 and 25 give Left 25, Center 25 and Right 50. posSamples is
    /// incremented before dividing, so the divisor is at least 1.
    /// </summary>
    public static void TrackPosition(Vector3 position)
    {
        posSamples ++;
        if (position.x < _l)
        {
            lSamples ++;
        }
        else if (position.x > _r)
        {
            rSamples ++;
        }
        else
        {
            cSamples ++;
        }

        // Each share is truncated separately, so the three can add up to less than 100. One sample
        // in each third gives 33, 33 and 33.
        Left = lSamples * 100 / posSamples;
        Right = rSamples * 100 / posSamples;
        Center = cSamples* 100 / posSamples;
    }

    /// <summary>
    /// UnityEngine.Random.Range with int bounds excludes the upper bound, so any index 0..Count-1
    /// can come out. An empty list returns index 0, and reading it throws.
    /// </summary>
    public static T RandomElement<T>(IList<T> coll)
    {
        return coll[UnityEngine.Random.Range(0, coll.Count)];
    }

    /// <summary>
    /// Copies the current value of each stat in statsNames into snapshot slot index by reading the
    /// property through reflection. A name without a matching property is skipped silently.
    /// </summary>
    public static void SaveStats(int index = 1)
    {
        foreach (string statName in statsNames)
        {
            var myType = System.Type.GetType("Globals");
            PropertyInfo prop = myType.GetProperty(statName);
            if (prop != null)
            {
                var val = (int)prop.GetValue(null, null);
                prevStats[index][statName] = val;
            }
        }
    }

    /// <summary>
    /// Writes a snapshot back through the property setters, so clamping and StatsUpdated
    /// notifications apply just as for normal changes.
    /// </summary>
    public static void RestoreStats(int index = 1)
    {
        var stats = GetSavedStats(index);
        foreach (string statName in stats.Keys)
        {
            var myType = System.Type.GetType("Globals");
            PropertyInfo prop = myType.GetProperty(statName);
            if (prop != null)
            {
                prop.SetValue(null, stats[statName], null);
            }
        }
    }

    /// <summary>
    /// Returns the live snapshot dictionary, not a copy, so changes by the caller change the
    /// snapshot.
    /// </summary>
    public static Dictionary<string, int> GetSavedStats(int index = 1)
    {
        return prevStats[index];
    }

    /// <summary>
    /// GetProperty returns null for an unknown name, and calling GetValue on that null throws a
    /// NullReferenceException.
    /// </summary>
    public static object GetPropValue(object src, string propName)
    {
        return src.GetType().GetProperty(propName).GetValue(src, null);
    }

    /// <summary>
    /// Sets a persistent flag. When GameSettings.EmitFlags is on, the flag is also shown as
    /// floating text.
    /// </summary>
    public static void SetFlag(string flag)
    {
        Debug.Log("[Globals] Flag set: " + flag);
        Flags[flag] = true;
        if (GameSettings.EmitFlags)
        {
            TextEmitter.QueueEmit(string.Format("FLAG: {0}", flag), NOTE_COLOR, false);
        }
    }
    
    /// <summary>
    /// Removes the key from both Flags and Daily, so one call clears a flag whichever way it was
    /// set. Missing keys are ignored.
    /// </summary>
    public static void ClearFlag(string flag)
    {
        if (Flags.ContainsKey(flag))
        {
            Flags.Remove(flag);
            Debug.Log("[Globals] Flag cleared: " + flag);
        }
        if (Daily.ContainsKey(flag))
        {
            Daily.Remove(flag);
            Debug.Log("[Globals] Daily cleared: " + flag);
        }
    }
    
    public static void SetDailyFlag(string flag)
    {
        Debug.Log("[Globals] Daily flag set: " + flag);
        Daily[flag] = true;
        if (GameSettings.EmitFlags)
        {
            TextEmitter.QueueEmit(string.Format("DAILY: {0}", flag), NOTE_COLOR, false);
        }
    }

    public static void ClearDailyFlags()
    {
        if (Daily.Count > 0)
        {
            Daily.Clear();
        }
    }

    /// <summary>
    /// Logs only the keys of Flags, Daily and Active. The values are always true as written by this
    /// class, so they are not shown.
    /// </summary>
    public static void DumpFlags()
    {
        string str = "[Globals] Flags: ";
        foreach (KeyValuePair<string, bool> pair in Flags)
        {
            str += pair.Key + " ";
        }
        Debug.Log(str);
        
        str = "[Globals] Daily: ";
        foreach (KeyValuePair<string, bool> pair in Daily)
        {
            str += pair.Key + " ";
        }
        Debug.Log(str);
        
        str = "[Globals] Active: ";
        foreach (KeyValuePair<string, bool> pair in Active)
        {
            str += pair.Key + " ";
        }
        Debug.Log(str);
    }

    /// <summary>
    /// Calls every predefined getter, so a dump also draws a random number and queries the poker
    /// result and the traffic manager. The "Daily" heading in the log prints LocalVariables.
    /// </summary>
    public static void DumpGameVariables()
    {
        Debug.Log("[Globals] Game variables dump:");
        foreach (var pair in predefinedVariables)
        {
            Debug.Log("[Globals] " + pair.Key + ": " + pair.Value());
        }
        Debug.Log("[Globals] Globals variables dump:");
        foreach (var pair in GlobalVariables)
        {
            Debug.Log("[Globals] " + pair.Key + ": " + pair.Value);
        }
        Debug.Log("[Globals] Daily variables dump:");
        foreach (var pair in LocalVariables)
        {
            Debug.Log("[Globals] " + pair.Key + ": " + pair.Value);
        }
    }

    /// <summary>
    /// A daily flag counts as set here, so "flag:" and "daily:" conditions are interchangeable
    /// checks.
    /// </summary>
    public static bool FlagIsSet(string flag)
    {
        return Flags.ContainsKey(flag) || Daily.ContainsKey(flag);
    }
    
    /// <summary>
    /// Activating "e_shift_start" starts a save coroutine before the event is recorded. Every other
    /// event is just recorded.
    /// </summary>
    public static void SetActive(string _event)
    {
        if (_event == @"e_shift_start")
        {
            Game.Instance.StartCoroutine(Game.Instance.TryToSave(true));
        }
        Debug.Log("[Globals] Event active: " + _event);
        Active[_event] = true;
    }

    public static void ClearActive(string _event)
    {
        if (Active.ContainsKey(_event))
        {
            Debug.Log("[Globals] Event no longer active: " + _event);
            Active.Remove(_event);
        }
    }
    
    public static void ClearAllFlags()
    {
        Active.Clear();
        Flags.Clear();
        Daily.Clear();
    }

    /// <summary>
    /// Returns true when any entry starts with "auto:". It returns false for null or empty lists.
    /// Null and empty entries are skipped.
    /// </summary>
    public static bool AutoSet(List<string> flags)
    {
        if (flags == null)
        {
            return false;
        }

        bool autoSet = false;
        for (int i = 0; i < flags.Count; i++)
        {
            string flag = flags[i];
            autoSet |= !string.IsNullOrEmpty(flag) && flag.StartsWith("auto:");
        }

        return autoSet;
    }

    /// <summary>
    /// Copies the string's raw UTF-16 code units, two bytes per char, so "AB" becomes 4 bytes.
    /// GetString reverses it. An odd trailing byte would be dropped there by the integer division.
    /// </summary>
    private static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    private static string GetString(byte[] bytes)
    {
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }

    /// <summary>
    /// Replaces each character found in the codec table with the one 39 places further on, wrapping
    /// at 78. Because 39 is half of 78, a second pass maps every shifted character back. Characters
    /// outside the table are left as they are, and null becomes an empty string.
    /// </summary>
    public static string Rot39(string input)
    {
        const string codec = "QDXkW<_(V?cqK.lJ>-*y&zv9prf8biYCFeMxBm6ZnG3H4OuS1UaI5TwtoA#Rs!,7d2@L^gNhj)EP$0";
        var charArray = (input ?? string.Empty).ToCharArray();
        for (var i = 0; i < charArray.Length; i++)
        {
            var index = codec.IndexOf(charArray[i]);
            if (index < 0)
            {
                continue;
            }
            charArray[i] = codec[(index + 39) % 78];
        }
        return new string(charArray);
    }

    /// <summary>
    /// The JSON shape of a save file. Daily flags are stored under the name Volatile, and the Story
    /// notebook tab is stored with them.
    /// </summary>
    public class SavedData
    {
        public Dictionary<string, int> GameVariables;
        public Dictionary<string, int> GlobalVariables;
        public Dictionary<string, int> LocalVariables;
        public Dictionary<string, bool> Flags;
        public Dictionary<string, bool> Volatile;
        public List<Notebook.Entry> StoryNotes;
    }
    
    /// <summary>
    /// Writes the current state as indented UTF-8 JSON to BeatCopSave plus the zero-padded day, so
    /// day 3 becomes BeatCopSave03.json. Saving twice on one day overwrites the file. Custom launch
    /// and expo modes skip saving entirely.
    /// </summary>
    public static void SaveGame()
    {
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Custom Launch - game save skipped");
            return;
        }
        if (GameSettings.ExpoMode)
        {
            Debug.Log("[Globals] Expo Mode - game save skipped");
            return;
        }
        
        // The live dictionaries are referenced rather than copied. They are serialized right away
        // below, so later changes do not reach this file.
        SavedData data = new SavedData()
        {
            GameVariables = Globals.GameVariables,
            GlobalVariables = Globals.GlobalVariables,
            LocalVariables = Globals.LocalVariables,
            Flags = Globals.Flags,
            Volatile = Globals.Daily,
            StoryNotes = Notebook.entries[Notebook.Tabs.Story]
        };

        string filepath = InGameSaveManager.BeatCopSavesPath + Path.DirectorySeparatorChar + @"BeatCopSave" + string.Format("{0:D2}", CurrentDay) + @".json";

        Debug.Log("[Globals] Saving game to: " + filepath);

        if (!Directory.Exists(InGameSaveManager.BeatCopSavesPath))
        {
            Directory.CreateDirectory(InGameSaveManager.BeatCopSavesPath);
        }

        using (Stream saveFile = File.Open(filepath, FileMode.Create))
        {
            string serialized = JsonConvert.SerializeObject(data,Formatting.Indented);
            Encoding utf8 = new UTF8Encoding();
            byte[] bytes = utf8.GetBytes(serialized);
            saveFile.Write(bytes, 0, bytes.Length);
            Debug.Log("[Globals] Game saved " + filepath);
        }

        // After a successful write, the new file is reported to InGameSaveManager so it can update
        // cloud records.
        InGameSaveManager.updateSaveAndProfileInfoOnCloud(InGameSaveManager.CloudChangeMode.Add, new FileInfo(filepath));
    }
    
    /// <summary>
    /// Reads every file in the save folder, in sorted name order, and returns the deserialized
    /// contents without touching the live state. It returns null in custom launch mode, when the
    /// folder or files are gone, or as soon as any file is empty. An empty file therefore discards
    /// everything already read.
    /// </summary>
    public static List<SavedData> LoadAllSaveGames()
    {
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Saved game ignored");
            return null;
        }

        List<SavedData> saveGames = new List<SavedData>();
        
        // GetFiles lists every file in the folder with its full path, so each one is treated as a
        // save.
        int saveGamesCount = UpdateSaveGameList();

        for (int i = 0; i < saveGamesCount; i++)
        {
            string filepath = string.Empty;

            if (!string.IsNullOrEmpty(SaveGameList[i]))
            {
                filepath = SaveGameList[i];
            }

            Debug.Log("[Globals] Loading game from: " + filepath);

            if (!Directory.Exists(InGameSaveManager.BeatCopSavesPath) || !AnySaveGameExist())
            {
                return null;
            }

            using (Stream saveFile = File.Open(filepath, FileMode.Open))
            {

                int typicalSize = (int)saveFile.Length;
                byte[] bytes = new byte[typicalSize];
                int numBytesToRead = (int)saveFile.Length;
                int numBytesRead = 0;
                int n;
                // Read may return fewer bytes than asked for, so the loop keeps filling the
                // buffer, sized to the file length, until Read returns 0.
                while ((n = saveFile.Read(bytes, numBytesRead, numBytesToRead - numBytesRead)) > 0)
                {
                    numBytesRead += n;
                };
                
                Encoding utf8 = new UTF8Encoding();
                string serialized = utf8.GetString(bytes);
                
                if (serialized.Length > 0)
                {
                    SavedData data = JsonConvert.DeserializeObject<SavedData>(serialized);

                    saveGames.Add(data);
                }
                else
                {
                    Debug.LogWarning("[Globals] Saved game could not be loaded");
                    return null;
                }
            }
        }

        return saveGames;
    }

    /// <summary>
    /// Loads the file that sorts last and installs its contents as the live state. It returns null
    /// in custom launch mode, when no save exists, or when the file is empty.
    /// </summary>
    public static SavedData LoadLastSaveGame()
    {
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Saved game ignored");
            return null;
        }

        UpdateSaveGameList();

        string filepath = string.Empty;

        if (!string.IsNullOrEmpty(GetLastSaveGamePath()))
        {
            filepath = GetLastSaveGamePath();
        }

        Debug.Log("[Globals] Loading game from: " + filepath);

        if (!Directory.Exists(InGameSaveManager.BeatCopSavesPath) || !AnySaveGameExist())
        {
            return null;
        }

        using (Stream saveFile = File.Open(filepath, FileMode.Open))
        {

            int typicalSize = (int)saveFile.Length;
            byte[] bytes = new byte[typicalSize];
            int numBytesToRead = (int)saveFile.Length;
            int numBytesRead = 0;
            int n;
            while ((n = saveFile.Read(bytes, numBytesRead, numBytesToRead - numBytesRead)) > 0)
            {
                numBytesRead += n;
            };
            
            Encoding utf8 = new UTF8Encoding();
            string serialized = utf8.GetString(bytes);
            
            if (serialized.Length > 0)
            {
                SavedData data = JsonConvert.DeserializeObject<SavedData>(serialized);

                // The static fields are pointed at the newly deserialized dictionaries. Code
                // holding references to the old dictionary objects keeps seeing the old data.
                GameVariables = data.GameVariables;
                GlobalVariables = data.GlobalVariables;
                LocalVariables = data.LocalVariables;
                Flags = data.Flags;
                Daily = data.Volatile;
                Notebook.entries[Notebook.Tabs.Story] = data.StoryNotes;

                Debug.Log("[Globals] Saved game loaded");
                
                return data;
            }
            else
            {
                Debug.LogWarning("[Globals] Saved game could not be loaded");
                return null;
            }
        }
    }

    /// <summary>
    /// Loads the save at position day in the sorted file list. This is an index, not a day number:
    /// 0 is the first file. By default, files after that index are deleted first, so this save
    /// becomes the latest one.
    /// </summary>
    public static SavedData LoadSpecificSaveGame(int day, bool clearSavedGamesUntillDay = true)
    {
        if (GameSettings.CustomLaunchSettings)
        {
            Debug.Log("[Globals] Saved game ingnored");
            return null;
        }

        UpdateSaveGameList();

        string filepath = GetSpecificSaveGame(day, clearSavedGamesUntillDay);

        Debug.Log("[Globals] Loading specific save game from: " + filepath);

        // This runs after GetSpecificSaveGame may have deleted files, but SaveGameList is not
        // refreshed, so it still counts the deleted paths.
        if (!Directory.Exists(InGameSaveManager.BeatCopSavesPath) || !AnySaveGameExist())
        {
            return null;
        }

        using (Stream saveFile = File.Open(filepath, FileMode.Open))
        {

            int typicalSize = (int)saveFile.Length;
            byte[] bytes = new byte[typicalSize];
            int numBytesToRead = (int)saveFile.Length;
            int numBytesRead = 0;
            int n;
            while ((n = saveFile.Read(bytes, numBytesRead, numBytesToRead - numBytesRead)) > 0)
            {
                numBytesRead += n;
            };
            
            Encoding utf8 = new UTF8Encoding();
            string serialized = utf8.GetString(bytes);
            
            if (serialized.Length > 0)
            {
                SavedData data = JsonConvert.DeserializeObject<SavedData>(serialized);

                GameVariables = data.GameVariables;
                GlobalVariables = data.GlobalVariables;
                LocalVariables = data.LocalVariables;
                Flags = data.Flags;
                Daily = data.Volatile;
                Notebook.entries[Notebook.Tabs.Story] = data.StoryNotes;

                Debug.Log("[Globals] Saved game loaded");
                
                return data;
            }
            else
            {
                Debug.LogWarning("[Globals] Saved game could not be loaded");
                return null;
            }
        }
    }

    /// <summary>
    /// Full paths of the save files, sorted. It is refreshed only by UpdateSaveGameList, so it can
    /// go stale after files are created or deleted.
    /// </summary>
    public static string[] SaveGameList { private set; get; }

    /// <summary>
    /// Rescans the save folder, falling back to an empty list when the folder is missing. It sorts
    /// the paths so that index order follows file name order, and returns the count.
    /// </summary>
    public static int UpdateSaveGameList()
    {
        if (Directory.Exists(InGameSaveManager.BeatCopSavesPath))
        {
            SaveGameList = Directory.GetFiles(InGameSaveManager.BeatCopSavesPath);
        }
        else
        {
            SaveGameList = new string[0];
        }

        System.Array.Sort(SaveGameList);

        return SaveGameList.Length;
    }

    /// <summary>
    /// Returns the path at index value. When the list is empty or the entry is empty it only logs
    /// an error and goes on, so an index outside the list throws on the return line.
    /// </summary>
    public static string GetSpecificSaveGame(int value, bool clearSavedGamesUntillDay = true)
    {
        if (SaveGameList.Length == 0 || string.IsNullOrEmpty(SaveGameList[value]))
            Debug.LogError("[Globals] No such save game file");

        if (clearSavedGamesUntillDay)
            ClearSavedGamesUntillDay(value);

        return SaveGameList[value];
    }

    /// <summary>
    /// Rescans and deletes every file in the save folder, last to first.
    /// </summary>
    public static void ClearSavedGames()
    {
        UpdateSaveGameList();

        int saveGamesCount = SaveGameList.Length;

        for (int i = saveGamesCount - 1; i >= 0; --i)
        {
            File.Delete(SaveGameList[i]);
        }
    }

    /// <summary>
    /// Deletes every listed file whose index is greater than value. With five files and value 2,
    /// indexes 4 and 3 go. The loop stops before index 0, so the first file is never deleted here.
    /// </summary>
    public static void ClearSavedGamesUntillDay(int value)
    {
        int day = value;
        int saveGamesCount = SaveGameList.Length;

        for (int i = saveGamesCount - 1; i > 0; --i)
        {
            if (i > day)
            {
                File.Delete(SaveGameList[i]);
            }
        }
    }

    /// <summary>
    /// Deletes the file that sorts last. With no files, the index is -1 and the call throws.
    /// </summary>
    public static void ClearLastSavedGame()
    {
        UpdateSaveGameList();

        File.Delete(SaveGameList[SaveGameList.Length - 1]);
    }

    public static string GetLastSaveGamePath()
    {
        if (SaveGameList.Length == 0)
        {
            return null;
        }

        return SaveGameList[SaveGameList.Length - 1];
    }

    public static bool AnySaveGameExist()
    {
        if (SaveGameList.Length > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Compares parameter with value using the given operator string. An unrecognized operator
    /// yields false.
    /// </summary>
    private static bool CheckSingle(int parameter, string condition, int value)
    {
        switch (condition) {
            case ">": return (parameter > value);
            case ">=": return (parameter >= value);
            case "==": return (parameter == value);
            case "!=": return (parameter != value);
            case "<=": return (parameter <= value);
            case "<": return (parameter < value);
        }
        return false;
    }

    /// <summary>
    /// Unlike CheckConditions, which passes a null or empty list, an empty fail list counts as not
    /// failed, so nothing fails without an explicit condition.
    /// </summary>
    public static bool CheckFailConditions(List<string> conditions)
    {
        if (conditions == null || conditions.Count == 0)
        {
            return false;
        }

        return CheckConditions(conditions);
    }

    /// <summary>
    /// ANDs every condition in the list. Null and empty entries are skipped, and a null list
    /// passes. There is no short-circuit: every condition runs even after one fails, including
    /// random draws and Lua calls.
    /// </summary>
    public static bool CheckConditions(List<string> conditions)
    {
        bool results = true;
        if (conditions == null)
        {
            return results;
        }
        for (int i = 0; i < conditions.Count; ++i)
        {
            string condition = conditions[i];
            if (string.IsNullOrEmpty(condition))
            {
                continue;
            }
            // Names produced by PrecompileCondition are looked up in luaConditions. A
            // "lua_condition_" string that was never precompiled is not in the dictionary, and the
            // lookup throws.
            if (condition.StartsWith("lua_condition_"))
            {
                luaResult = lua.Call(luaConditions[condition], emptyArgs);
                results &= luaResult.Boolean;
            }
            else if (condition.Contains("trigger:"))
            {
                condition = condition.Substring(8);
                results &= (System.Array.IndexOf(Game.Instance.PC.activeTriggers, condition) >= 0);
            }
            else if (condition.Contains("flag:") || condition.Contains("auto:"))
            {
                condition = condition.Substring(5);
                results &= Globals.FlagIsSet(condition);
            }
            else if (condition.Contains("daily:"))
            {
                condition = condition.Substring(6);
                results &= Globals.FlagIsSet(condition);
            }
            else if (condition.Contains("not:"))
            {
                condition = condition.Substring(4);
                results &= !Globals.FlagIsSet(condition);
            }
            else if (condition.Contains("active:") && !condition.Contains("inactive:"))
            {
                condition = condition.Substring(7);
                results &= Active.ContainsKey(condition);
            }
            else if (condition.Contains("inactive:"))
            {
                condition = condition.Substring(9);
                results &= !Active.ContainsKey(condition);
            }
            else
            {
                BoolExpression expr = ParseExpression(condition);
                if (expr != null)
                {
                    results &= comparisons[expr.comparison](GetLeftValue(expr), GetRightValue(expr));
                }
                else
                {
                    Debug.LogError("[Globals] Invalid condition: " + condition);
                }
            }
        }
        return results;
    }

    /// <summary>
    /// A parsed comparison. The first operand is always named, while the second is either a name or
    /// a literal number.
    /// </summary>
    private class BoolExpression
    {
        public ArgumentType firstType;
        public string firstName;

        public string comparison;

        public ArgumentType secondType;
        public string secondName;
        public int secondValue;
    }

    private enum ArgumentType {Number, LocalVariable, GlobalVariable, Predefined}

    /// <summary>
    /// Builds a fresh BoolExpression from the cached Match. For "$gold&gt;=10" it gives a
    /// GlobalVariable named gold, the operator "&gt;=" and the number 10. A missing left-hand '$'
    /// or '#' variable is created as 0 with a warning. A missing right-hand variable or an unknown
    /// predefined name returns null instead.
    /// </summary>
    private static BoolExpression ParseExpression(string expression)
    {
        if (!matchDict.ContainsKey(expression))
        {
            match = expressionRegEx.Match(expression);
            matchDict.Add(expression, match);
        }
        else
        {
            match = matchDict[expression];
        }
        expr = null;
        // Groups.Count is 6 because group 0 is the whole match and the pattern has five capturing
        // groups.
        if (match.Success && match.Groups.Count == 6)
        {
            expr = new BoolExpression();

            string firstValue = match.Groups[1].Value;
            if (firstValue.StartsWith("$"))
            {
                expr.firstName = firstValue.Substring(1);
                expr.firstType = ArgumentType.GlobalVariable;
                if (!GlobalVariables.ContainsKey(expr.firstName))
                {
                    GlobalVariables[expr.firstName] = 0;
                    InvalidGlobal(firstValue, expression);
                }
            }
            else if (firstValue.StartsWith("#"))
            {
                expr.firstName = firstValue.Substring(1);
                expr.firstType = ArgumentType.LocalVariable;
                if (!LocalVariables.ContainsKey(expr.firstName))
                {
                    LocalVariables[expr.firstName] = 0;
                    InvalidLocal(firstValue, expression);
                }
            }
            else
            {
                if (!predefinedVariables.ContainsKey(firstValue))
                {
                    InvalidPredefined(firstValue, expression);
                    return null;
                }
                else
                {
                    expr.firstName = firstValue;
                    expr.firstType = ArgumentType.Predefined;
                }
            }

            expr.comparison = match.Groups[3].Value;

            string secondValue = match.Groups[5].Value;
            // TryParse accepts forms like "+5" and "-3". A right operand of only signs, such as
            // "+-", fails to parse and falls through to the name checks, where it is rejected.
            if (int.TryParse(secondValue, out expr.secondValue))
            {
                expr.secondType = ArgumentType.Number;
            }
            else
            {
                if (secondValue.StartsWith("$"))
                {
                    expr.secondName = secondValue.Substring(1);
                    expr.secondType = ArgumentType.GlobalVariable;
                    if (!GlobalVariables.ContainsKey(expr.secondName))
                    {
                        InvalidGlobal(secondValue, expression);
                        return null;
                    }
                }
                else if (secondValue.StartsWith("#"))
                {
                    expr.secondName = secondValue.Substring(1);
                    expr.secondType = ArgumentType.LocalVariable;
                    if (!LocalVariables.ContainsKey(expr.secondName))
                    {
                        InvalidLocal(secondValue, expression);
                        return null;
                    }
                }
                else
                {
                    if (!predefinedVariables.ContainsKey(secondValue))
                    {
                        InvalidPredefined(secondValue, expression);
                        return null;
                    }
                    else
                    {
                        expr.secondName = secondValue;
                        expr.secondType = ArgumentType.Predefined;
                    }
                }
            }
        }
        return expr;
    }

    /// <summary>
    /// UnityEngine.Random.Range with int bounds excludes the upper bound, so the result is 1..100
    /// inclusive.
    /// </summary>
    public static int Random()
    {
        return UnityEngine.Random.Range(0, 100) + 1;
    }

    /// <summary>
    /// Values are read when the condition is evaluated, not when it is parsed, so the current stat
    /// or variable value is used. Reading a '$' or '#' variable removed after parsing would throw.
    /// </summary>
    private static int GetLeftValue(BoolExpression expression)
    {
        if (expression.firstType == ArgumentType.Predefined)
        {
            return predefinedVariables[expression.firstName]();
        }
        else if (expression.firstType == ArgumentType.LocalVariable)
        {
            return LocalVariables[expression.firstName];
        }
        else if (expression.firstType == ArgumentType.GlobalVariable)
        {
            return GlobalVariables[expression.firstName];
        }
        return 0;
    }

    private static int GetRightValue(BoolExpression expression)
    {
        if (expression.secondType == ArgumentType.Predefined)
        {
            return predefinedVariables[expression.secondName]();
        }
        else if (expression.secondType == ArgumentType.LocalVariable)
        {
            return LocalVariables[expression.secondName];
        }
        else if (expression.secondType == ArgumentType.GlobalVariable)
        {
            return GlobalVariables[expression.secondName];
        }
        else if (expression.secondType == ArgumentType.Number)
        {
            return expression.secondValue;
        }
        return 0;
    }
        
    /// <summary>
    /// Reads the number of used slots from the traffic manager, which must exist when a "parked"
    /// condition is evaluated.
    /// </summary>
    private static int GetParkedCars()
    {
        Debug.Log("[Globals] Parked Cars: " + Game.Instance.trafficManager.GetUsedSlots());
        return Game.Instance.trafficManager.GetUsedSlots();
    }
        
    private static int GetPokerResult()
    {
        return MGPoker.GetFinalResult();
    }

    private static void InvalidPredefined(string name, string expression)
    {
        Debug.LogWarningFormat("[Globals] Invalid predefined variable: {0} in expression: {1}", name, expression);
    }

    private static void InvalidLocal(string name, string expression)
    {
        Debug.LogWarningFormat("[Globals] Undefined local variable: {0} in expression: {1}", name, expression);
    }

    private static void InvalidGlobal(string name, string expression)
    {
        Debug.LogWarningFormat("[Globals] Undefined global variable: {0} in expression: {1}", name, expression);
    }

    /// <summary>
    /// Removes spaces and tabs so that "money : +5" becomes "money:+5". Strings beginning with
    /// "lua" are kept as they are, because Lua code needs its spaces between tokens.
    /// </summary>
    public static string CleanSingle(string data)
    {
        if (data.StartsWith("lua"))
        {
            return data;
        }
        return data.Replace(" ", string.Empty).Replace("\t", string.Empty);
    }
        
    public static List<string> CleanData(List<string> data)
    {
        List<string> cleanedData = new List<string>();
        foreach (string datum in data)
        {
            cleanedData.Add(CleanSingle(datum));
        }
        return cleanedData;
    }
        
    /// <summary>
    /// Parses the captured number of a stat reward and queues floating text in the matching color.
    /// It returns the amount to add, or 0 when the pattern did not match or the value is not an
    /// integer. That 0 lets callers apply += to every stat unconditionally.
    /// </summary>
    public static int ProcessSingleMatch(Match match, string info)
    {
        if (match.Success && match.Groups.Count == 2)
        {
            int value;
            bool stray = false;
            if (int.TryParse(match.Groups[1].Value, out value))
            {
                Color color = Color.cyan;
                string text = string.Empty;
                switch (info)
                {
                    case "POLICE":
                        color = POLICE_COLOR;
                        text = "M_FLOAT_POLICE";
                        break;
                    case "PEOPLE":
                        color = PEOPLE_COLOR;
                        // The people stat shows only the sign of the change. The other stats show
                        // the number itself.
                        stray = true;
                        text = "M_FLOAT_PEOPLE";
                        break;
                    case "MAFIA":
                        color = MAFIA_COLOR;
                        text = "M_FLOAT_MAFIA";
                        break;
                    case "GANG":
                        color = GANG_COLOR;
                        text = "M_FLOAT_GANG";
                        break;
                    case "STAMINA":
                        color = STAMINA_COLOR;
                        text = "M_FLOAT_STAMINA";
                        break;
                    case "MONEY":
                        color = MONEY_COLOR;
                        text = "M_FLOAT_MONEY";
                        break;
                }

                // An empty info, which is what the bribes reward passes, skips the floating text
                // but still returns the parsed value.
                if (info != string.Empty)
                {
                    if (stray)
                    {
                        string sign = "+";
                        if (value < 0)
                        {
                            sign = "-";
                        }

                        TextEmitter.QueueEmit(string.Format(Strings.GetCodeString(text), sign, info), color, false);
                    }
                    else
                    {
                        TextEmitter.QueueEmit(string.Format(Strings.GetCodeString(text), value, info), color, false);
                    }
                }

                return value;
            }
			else
			{
				Debug.LogWarning(string.Format("[Rewards Processor] Invalid value for {1}: {0}", match.Groups[1].Value, info));
			}
        }

        return 0;
    }

    /// <summary>
    /// Any reward starting with "note" or "done" gets the generic note float, in addition to its
    /// own notebook handling.
    /// </summary>
    private static void OtherEmitters(string reward)
    {
        if (reward.StartsWith("note") || reward.StartsWith("done"))
        {
            TextEmitter.QueueEmit(Strings.GetCodeString("M_FLOAT_NOTE"), NOTE_COLOR, true);
        }
    }

    /// <summary>
    /// Applies each reward string in order. Every pattern below is tried against every string, so
    /// one string can trigger several effects. Only Lua rewards stop further processing of their
    /// string.
    /// </summary>
    private static void ProcessRewards(List<string> rewards)
    {
        for (int i = 0; i < rewards.Count; ++i)
        {
            string reward = rewards[i];
            if (reward.StartsWith("lua_reward_"))
            {
                lua.Call(lua.Globals[reward]);
                continue;
            }
            // Death rewards change the player state and then fall through, so the rest of the
            // string is still checked.
            if (reward == "die")
            {
                Game.Instance.PC.ChangeState(PlayerState.Die);
            }
            if (reward == "alleydie")
            {
                Game.Instance.PC.ChangeState(PlayerState.AlleyDead);
            }

            // Each stat adds the parsed delta through its property, so clamping and notifications
            // apply. "police:+5" raises police by 5, and any string not mentioning police adds 0.
            Police += Globals.ProcessSingleMatch(policeRegEx.Match(reward), "POLICE");
            People += Globals.ProcessSingleMatch(peopleRegEx.Match(reward), "PEOPLE");
            Mafia += Globals.ProcessSingleMatch(mafiaRegEx.Match(reward), "MAFIA");
            Gang += Globals.ProcessSingleMatch(gangRegEx.Match(reward), "GANG");
            Stamina += Globals.ProcessSingleMatch(staminaRegEx.Match(reward), "STAMINA");
            Money += Globals.ProcessSingleMatch(moneyRegEx.Match(reward), "MONEY");

            Bribes += Globals.ProcessSingleMatch(bribesRegEx.Match(reward), string.Empty);

            OtherEmitters(reward);
            
            Match match = flagRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string flag = match.Groups[1].Value;
                Globals.SetFlag(flag);
            }

            match = volatileRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string flag = match.Groups[1].Value;
                Globals.SetDailyFlag(flag);
            }

            match = dailyRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string flag = match.Groups[1].Value;
                Globals.SetDailyFlag(flag);
            }
            
            match = clearRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string flag = match.Groups[1].Value;
                Globals.ClearFlag(flag);
            }

            match = noteRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string text = match.Groups[1].Value;
                Notebook.AddEntry(text);
            }

            match = doneRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string id = match.Groups[1].Value;
                Notebook.DoneEntry(id);
            }

            match = cutsceneRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                Game.Instance.CreateCutscene(match.Groups[1].Value);
                Debug.Log("[Globals] Cut scene: " + match.Groups[1].Value);
            }

            match = garbageRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                if (match.Groups[1].Value == "enable")
                {
                    GarbageManager.IsActive = true;
                }
                else if (match.Groups[1].Value == "disable")
                {
                    GarbageManager.IsActive = false;
                }

                Debug.Log("[Globals] Garbage: " + match.Groups[1].Value);
            }

            match = parkingRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                if (match.Groups[1].Value == "enable")
                {
                    TrafficManager.Instance.IsParkingDisallowed = false;
                }
                else if (match.Groups[1].Value == "disable")
                {
                    TrafficManager.Instance.IsParkingDisallowed = true;
                }

                Debug.Log("[Globals] Parking allowed: " + match.Groups[1].Value);
            }
            
            match = gameoverRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                EndDay = Game.EndDayReasons.GameOver;
                GameOverReason = match.Groups[1].Value;
                Debug.Log("[Globals] Game over: " + GameOverReason);
            }
                
            // Only a positive sleep value is stored. Zero, negative and non-numeric values leave
            // Sleep as it was.
            match = sleepRegEx.Match(reward);
            int sleep;
            if (match.Success && match.Groups.Count == 2)
            {
                if (int.TryParse(match.Groups[1].Value, out sleep))
                {
                    if (sleep > 0)
                    {
                        Sleep = sleep;
                    }
                }
            }
                
            match = disableNewcomersRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                InteriorsManager.Instance.EnableInteriorNewcomers(false, match.Groups[1].Value);
            }
            
            match = enableNewcomersRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                InteriorsManager.Instance.EnableInteriorNewcomers(true, match.Groups[1].Value);
            }

            match = enablePatronsRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                InteriorsManager.Instance.EnableInteriorPatrons(true, match.Groups[1].Value);
            }

            match = disablePatronsRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                InteriorsManager.Instance.EnableInteriorPatrons(false, match.Groups[1].Value);
            }

            match = showactorRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                ActorToShow = match.Groups[1].Value;
            }

            match = hideactorRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                ActorToHide = match.Groups[1].Value;
            }

            match = skipRegEx.Match(reward);
            int skipMinutes;
            // A skip of 1 to 799 minutes is accepted. Values outside that range, or non-numeric
            // ones, are ignored.
            if (match.Success && match.Groups.Count == 2 && int.TryParse(match.Groups[1].Value, out skipMinutes) && skipMinutes > 0 && skipMinutes < 800)
            {
                Game.Instance.storyManager.SkipTime(skipMinutes);
            }

            match = gotoRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                GoTo = match.Groups[1].Value;
                Debug.Log("[Globals] Go to conversation: " + GoTo);
            }

            match = arrestRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string arrestee = match.Groups[1].Value;
                // The arrest takes effect only during an NPC conversation, where the NPC is also
                // removed, or inside an interior. In any other state it is just logged.
                if (Game.Instance.PC.CurrentState == PlayerState.Talk)
                {
                    Debug.Log("[Globals] Arresting NPC: " + arrestee);
                    Game.Instance.PC.Arrestee = arrestee;
                    Game.Instance.storyManager.RemoveNPC(arrestee);
                }
                else if (Game.Instance.PC.CurrentState == PlayerState.Interior)
                {
                    Debug.Log("[Globals] Arresting Interior NPC: " + arrestee);
                    Game.Instance.PC.Arrestee = arrestee;
                }
                else
                {
                    Debug.LogWarning("[Globals] Arrest reward only works with NPC conversations or interiors");
                }
            }

            match = unreserveslotRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                int slotNumber;
                // A non-numeric slot leaves slotNumber at 0, and 0 is then passed on as it is.
                int.TryParse(match.Groups[1].Value, out slotNumber);
                if (Game.Instance.trafficManager != null)
                {
                    if (Game.Instance.trafficManager.UnReserveSlotForEventCars(slotNumber))
                    {
                        Debug.LogFormat("[Globals] Unreserve slot {0} for event car", slotNumber);
                    }
                    else
                    {
                        Debug.LogFormat("[Globals] Cannot unreserve slot {0} for event car", slotNumber);
                    }
                }
            }

            match = reserveslotRegEx.Match(reward);
            // "unreserveslot:N" contains "reserveslot:N", so this match is required to cover the
            // whole reward. Otherwise an unreserve command would also reserve.
            if (match.Success && match.Value.Length == reward.Length && match.Groups.Count == 2)
            {
                int slotNumber;
                int.TryParse(match.Groups[1].Value, out slotNumber);
                if (Game.Instance.trafficManager != null)
                {
                    Game.Instance.trafficManager.ReserveSlotForEventCars(slotNumber);
                    Debug.LogFormat("[Globals] Try Reserve slot {0} for event car", slotNumber);
                }
            }
            
            match = enableticketsRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                int slotNumber;
                int.TryParse(match.Groups[1].Value, out slotNumber);
                if (Game.Instance.trafficManager != null)
                {
                    if (Game.Instance.trafficManager.EnableTicketsForSlot(slotNumber))
                    {
                        Debug.LogFormat("[Globals] Enable tickets for slot: {0}", slotNumber);
                    }
                    else
                    {
                        Debug.LogFormat("[Globals] Cannot enable tickets for slot: {0}", slotNumber);
                    }
                }
            }

            match = disableticketsRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                int slotNumber;
                int.TryParse(match.Groups[1].Value, out slotNumber);
                if (Game.Instance.trafficManager != null)
                {
                    if (Game.Instance.trafficManager.DisableTicketsForSlot(slotNumber))
                    {
                        Debug.LogFormat("[Globals] Disable tickets for slot: {0}", slotNumber);
                    }
                    else
                    {
                        Debug.LogFormat("[Globals] Cannot disable tickets for slot: {0}", slotNumber);
                    }
                }
            }

            match = towingRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                if (match.Groups[1].Value == "enable")
                {
                    Game.Instance.trafficManager.IsTowingAllowed = true;
                }
                else if (match.Groups[1].Value == "disable")
                {
                    Game.Instance.trafficManager.IsTowingAllowed = false;
                }

                Debug.Log("[Globals] Towing: " + match.Groups[1].Value);
            }

            match = parkRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string ticketType = match.Groups[1].Value;
                if (Game.Instance.trafficManager != null)
                {
                    Game.Instance.trafficManager.AddSpecificEventCar(ticketType);
                }
            }
                
            match = timeRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string timeState = match.Groups[1].Value;
                if (timeState == "stop")
                {
                    Game.Instance.PauseTime(true);
                    Debug.Log("[Globals] Time stopped");
                }
                else if (timeState == "start")
                {
                    Game.Instance.PauseTime(false);
                    Debug.Log("[Globals] Time started");
                }
            }
                
            match = teleportRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                string teleportDestination = match.Groups[1].Value;

                Game.Instance.PC.PrepareTeleport(teleportDestination);
            }
               
            match = wwiseRegEx.Match(reward);
            if (match.Success && match.Groups.Count == 2)
            {
                var eventToPost = match.Groups[1].Value;
                Debug.Log("[Globals] Wwise global event: " + eventToPost);
                Sounds.PostEvent(eventToPost, null);
            }

            // Abort
            if (reward == "end")
            {
                EndDay = Game.EndDayReasons.AbortNoFadeOut;
            }

            // Global variables
            if (reward.StartsWith("$"))
            {
                reward = reward.Substring(1);
                UpdateVariables(GlobalVariables, reward);
            }

            // Local variables
            if (reward.StartsWith("#"))
            {
                reward = reward.Substring(1);
                UpdateVariables(LocalVariables, reward);
            }
        }
    }

    public static void SetLocalVariable(string name, int value)
    {
        LocalVariables[name] = value;
    }
        
    public static void ClearLocalVariables()
    {
        LocalVariables.Clear();
    }
    public static void ClearGlobalVariables()
    {
        GlobalVariables.Clear();
    }
    
    
    
    public static void ClearGameVariables()
    {
        InitializeGameVariables();
    }
    
    public static void SetGlobalVariable(string name, int value)
    {
        GlobalVariables[name] = value;
    }

    public static int GetGlobalVariable(string variable)
    {
        return GetGlobals(variable);
    }

    /// <summary>
    /// Splits "name:value". A value starting with '+' or '-' is added, and any other value replaces
    /// the variable. With coins at 2, "coins:+5" gives 7, "coins:-3" gives -1, and "coins:4" gives
    /// 4. A missing name starts at 0.
    /// </summary>
    private static void UpdateVariables(Dictionary<string, int> variables, string reward)
    {
        Match match = varRegEx.Match(reward);
        if (match.Success && match.Groups.Count == 3)
        {
            bool add = match.Groups[2].Value.StartsWith("+") || match.Groups[2].Value.StartsWith("-");
            string name = match.Groups[1].Value;
            int value;
            if (int.TryParse(match.Groups[2].Value, out value))
            {
                if (!variables.ContainsKey(name))
                {
                    variables[name] = 0;
                }
                if (add)
                {
                    variables[name] += value;
                }
                else
                {
                    variables[name] = value;
                }
            }
            else
            {
                Debug.LogWarningFormat("[Globals] Invalid value for variable: {0}", reward);
            }
        }
        else
        {
            Debug.LogWarningFormat("[Globals] Invalid format for variable : {0}", reward);
        }
    }

    /// <summary>
    /// The default subscriber of RewardsHandlers. Empty lists are skipped.
    /// </summary>
    private static void HandleGlobalRewards(List<string> arguments)
    {
        if (arguments.Count == 0)
        {
            return;
        }
        ProcessRewards(arguments);
    }

    /// <summary>
    /// Rewards and Penalties go through the same handlers, so a penalty is just a reward list with
    /// negative values.
    /// </summary>
    public static void Rewards(List<string> arguments)
    {
        RewardsHandlers(arguments);
    }
        
    public static void Penalties(List<string> arguments)
    {
        RewardsHandlers(arguments);
    }

    /// <summary>
    /// Defines Lua proxy tables. Reading or writing a key calls back into C#: flags.x goes to
    /// GetFlag, and flags.x = false goes to SetFlag and clears the flag. The triggers and active
    /// tables ignore writes. The daily table maps to LocalVariables, not to daily flags.
    /// </summary>
    private static string initLua = @"

flags = {}
flagsmt = {}
setmetatable(flags, flagsmt)
flagsmt.__index = function (table, key)
  return GetFlag(key)
end
flagsmt.__newindex = function (table, key, value)
  SetFlag(key, value)
end

daily = {}
dailymt = {}
setmetatable(daily, dailymt)
dailymt.__index = function (table, key)
  return GetDaily(key)
end
dailymt.__newindex = function (table, key, value)
  SetDaily(key, value)
end

globals = {}
globalsmt = {}
setmetatable(globals, globalsmt)
globalsmt.__index = function (table, key)
  return GetGlobals(key)
end
globalsmt.__newindex = function (table, key, value)
  SetGlobals(key, value)
end

game = {}
gamemt = {}
setmetatable(game, gamemt)
gamemt.__index = function (table, key)
  return GetGame(key)
end
gamemt.__newindex = function (table, key, value)
  SetGame(key, value)
end

triggers = {}
triggersmt = {}
setmetatable(triggers, triggersmt)
triggersmt.__index = function (table, key)
  return IsTrigger(key)
end
triggersmt.__newindex = function (table, key, value)
end

active = {}
activemt = {}
setmetatable(active, activemt)
activemt.__index = function (table, key)
  return GetActive(key)
end
activemt.__newindex = function (table, key, value)
end

tickets = {}
ticketsmt = {}
setmetatable(tickets, ticketsmt)
ticketsmt.__index = function (table, key)
  return GetTickets(key)
end
ticketsmt.__newindex = function (table, key, value)
  SetTickets(key, value)
end

goals = {}
goalsmt = {}
setmetatable(goals, goalsmt)
goalsmt.__index = function (table, key)
  return GetGoals(key)
end
goalsmt.__newindex = function (table, key, value)
  SetGoals(key, value)
end
";

    /// <summary>
    /// One interpreter shared by the initLua proxies and every precompiled condition and reward, so
    /// all functions live in one global namespace.
    /// </summary>
    private static Script lua = new Script();
    /// <summary>
    /// Exposed to Lua as random(max). It returns 1..max inclusive, and 1 when max is 0.
    /// </summary>
    public static int LuaRandom(int max)
    {
        return UnityEngine.Random.Range(0, max) + 1;
    }

    /// <summary>
    /// The constant true lets this be and-ed into a Lua condition without changing its result. The
    /// radio functions below return true for the same reason.
    /// </summary>
    public static bool RepeatEvent()
    {
        if (Game.Instance != null && Game.Instance.storyManager != null)
        {
            Game.Instance.storyManager.repeatEvent = true;
        }
        return true;
    }

    /// <summary>
    /// RadioStarted guards both functions, so repeated start or stop calls play their animation
    /// only once per transition.
    /// </summary>
    public static bool StartRadioAnim()
    {
        if (!Conversations.Instance.RadioStarted)
        {
            Conversations.Instance.RadioStarted = true;
            Game.Instance.PC.PlayAnimation(Player.Animations.RadioStart, 1.0f);
        }
        return true;
    }

    public static bool StopRadioAnim()
    {
        if (Conversations.Instance.RadioStarted)
        {
            Game.Instance.PC.PlayAnimation(Player.Animations.RadioStop, 1.0f);
            Conversations.Instance.RadioStarted = false;
        }
        return true;
    }

    private static bool GetFlag(string flag)
    {
        return Flags.ContainsKey(flag) || Daily.ContainsKey(flag);
    }

    private static bool GetActive(string flag)
    {
        return Active.ContainsKey(flag);
    }

    /// <summary>
    /// Only names in predefinedVariables are valid. Any other key throws KeyNotFoundException.
    /// </summary>
    private static int GetGame(string variable)
    {
        return predefinedVariables[variable]();
    }

    /// <summary>
    /// Backs the Lua daily table. Reading an unknown name creates it as 0 in LocalVariables.
    /// </summary>
    private static int GetDaily(string variable)
    {
        if (!LocalVariables.ContainsKey(variable))
        {
            LocalVariables[variable] = 0;
        }
        return LocalVariables[variable];
    }

    public static int GetGlobals(string variable)
    {
        if (!GlobalVariables.ContainsKey(variable))
        {
            GlobalVariables[variable] = 0;
        }
        return GlobalVariables[variable];
    }

    /// <summary>
    /// Only the five listed goal names are read, and those keys must already exist in Goals. Other
    /// names return 0.
    /// </summary>
    private static int GetGoals(string variable)
    {
        switch (variable)
        {
            case "any":
                return Goals["any"];
            case "parking":
                return Goals["parking"];
            case "tires":
                return Goals["tires"];
            case "lights":
                return Goals["lights"];
            case "tow":
                return Goals["tow"];
            default:
                return 0;
        }
    }

    private static void SetGoals(string variable, int value)
    {
        SetTickets(variable, value);
    }
        
    /// <summary>
    /// "issued" and "any" both return TicketsIssued. "tow" returns Towed, which the Towed setter
    /// mirrors into Tickets["tow"]. The parking, tires and lights keys must already exist in
    /// Tickets.
    /// </summary>
    private static int GetTickets(string variable)
    {
        switch (variable)
        {
            case "issued":
                return TicketsIssued;
            case "quota":
                return TicketsRequired;
            case "valid":
                return TicketsValid;
            case "invalid":
                return TicketsIssued - TicketsValid;
            case "any":
                return TicketsIssued;
            case "parking":
                return Tickets["parking"];
            case "tires":
                return Tickets["tires"];
            case "lights":
                return Tickets["lights"];
            case "tow":
                return Towed;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Despite its name, this writes a goal and then recomputes TicketsRequired. A positive "any"
    /// goal wins. Otherwise the required count is the sum of parking, tires and lights, so 3, 2 and
    /// 1 give 6. The tow goal never adds to the count. All five Goals keys are read, so they must
    /// exist.
    /// </summary>
    private static void SetTickets(string variable, int value)
    {
        switch (variable)
        {
            case "any":
                Goals["any"] = value;
                break;
            case "parking":
                Goals["parking"] = value;
                break;
            case "tires":
                Goals["tires"] = value;
                break;
            case "lights":
                Goals["lights"] = value;
                break;
            case "tow":
                Goals["tow"] = value;
                break;
        }

        if (Goals["any"] > 0)
        {
            TicketsRequired = Goals["any"];
        }
        else
        {
            TicketsRequired = Goals["parking"] + Goals["tires"] + Goals["lights"];
        }

        // Invoking Notebook.OnAdd with null lets notebook listeners refresh after the goals
        // change.
        if (Notebook.OnAdd != null)
        {
            Notebook.OnAdd(null);
        }

        Debug.LogFormat("[Globals] Goals any: {0}, parking: {1}, tires: {2}, lights: {3}, required: {4}", Goals["any"], Goals["parking"], Goals["tires"], Goals["lights"], TicketsRequired);
        Debug.LogFormat("[Globals] Cars to tow: {0}", Goals["tow"]);

        if (Goals["any"] > 0)
        {
            if (Goals["parking"] > 0 || Goals["tires"] > 0 || Goals["lights"] > 0)
            {
                Debug.LogWarning("[Globals] Do not combine 'any' with specific ticket type goals");
            }
        }
    }

    /// <summary>
    /// The Lua flags table assigns booleans through this overload: true sets a persistent flag, and
    /// false clears the key from both Flags and Daily.
    /// </summary>
    private static void SetFlag(string key, bool value)
    {
        if (value)
        {
            SetFlag(key);
        }
        else
        {
            ClearFlag(key);
        }
    }

    /// <summary>
    /// Only the seven listed stats are writable from Lua, through their clamping properties. Other
    /// keys are ignored silently.
    /// </summary>
    private static void SetGame(string key, int value)
    {
        switch (key)
        {
            case "police":
                Police = value;
                break;
            case "people":
                People = value;
                break;
            case "mafia":
                Mafia = value;
                break;
            case "gang":
                Gang = value;
                break;
            case "stamina":
                Stamina = value;
                break;
            case "money":
                Money = value;
                break;
            case "suspect":
                Suspect = value;
                break;
        }
    }

    private static void SetGlobals(string key, int value)
    {
        SetGlobalVariable(key, value);
    }

    private static void SetDaily(string key, int value)
    {
        SetLocalVariable(key, value);
    }

    /// <summary>
    /// Linear search of the player's active trigger array.
    /// </summary>
    private static bool IsTrigger(string key)
    {
        return System.Array.IndexOf(Game.Instance.PC.activeTriggers, key) >= 0;
    }

    /// <summary>
    /// Runs before the first use of Globals. It creates the stat keys, subscribes the built-in
    /// reward handler, and registers the C# functions that initLua's metatables and Lua snippets
    /// call. The registered names must match the names used in initLua.
    /// </summary>
    static Globals() {
        InitializeGameVariables();
        RewardsHandlers += HandleGlobalRewards;

        TeleportationEnabled = false;

        lua.Globals["GetFlag"] = (System.Func<string, bool>)GetFlag;
        lua.Globals["GetGame"] = (System.Func<string, int>)GetGame;
        lua.Globals["GetDaily"] = (System.Func<string, int>)GetDaily;
        lua.Globals["GetGlobals"] = (System.Func<string, int>)GetGlobals;
        lua.Globals["IsTrigger"] = (System.Func<string, bool>)IsTrigger;
        lua.Globals["GetActive"] = (System.Func<string, bool>)GetActive;
        lua.Globals["GetTickets"] = (System.Func<string, int>)GetTickets;
        lua.Globals["GetGoals"] = (System.Func<string, int>)GetGoals;
        lua.Globals["SetFlag"] = (System.Action<string, bool>)SetFlag;
        lua.Globals["SetGame"] = (System.Action<string, int>)SetGame;
        lua.Globals["SetDaily"] = (System.Action<string, int>)SetDaily;
        lua.Globals["SetGlobals"] = (System.Action<string, int>)SetGlobals;
        lua.Globals["SetTickets"] = (System.Action<string, int>)SetTickets;
        lua.Globals["SetGoals"] = (System.Action<string, int>)SetGoals;
        lua.Globals["random"] = (System.Func<int, int>)LuaRandom;
        lua.Globals["slot"] = (System.Func<int, int>)SlotState;
        lua.Globals["radio_start"] = (System.Func<bool>)StartRadioAnim;
        lua.Globals["radio_end"] = (System.Func<bool>)StopRadioAnim;
        lua.Globals["repeat_event"] = (System.Func<bool>)RepeatEvent;
        lua.DoString(initLua);
    }

    /// <summary>
    /// Counts of spawned cars and their defects. Dump prints the defects as integer percentages: 8
    /// spawned with 2 bad tires gives 25%.
    /// </summary>
    public static class CarStats
    {
        public static int spawned;
        public static int badTires;
        public static int badLights;

        public static void Dump()
        {
            // The check on spawned avoids dividing by zero before any car is counted.
            if (spawned != 0)
            {
                Debug.LogFormat("[Car Stats] Spawned: {0} {1}% bad tires {2}% bad lights", spawned, badTires * 100 / spawned, badLights * 100 / spawned);
            }
        }

        public static void Reset()
        {
            spawned = 0;
            badTires = 0;
            badLights = 0;
        }
    }

    /// <summary>
    /// Exposed to Lua as slot(n) with a 1-based slot number, so slot(1) reads index 0. It returns 1
    /// for full and 0 for free. An out-of-range number logs a warning and returns 1.
    /// </summary>
    private static int SlotState(int slot)
    {
        if (slot <= 0 || slot > TrafficManager.Instance.slots.Count)
        {
            Debug.LogWarning("[Globals] Getting state of invalid slot");
            return 1;
        }

        slot--;
        return TrafficManager.Instance.slots[slot].IsFull ? 1 : 0;
    }

    /// <summary>
    /// Folds each char into a 64-bit value by adding and multiplying, wrapping on overflow in C#'s
    /// default unchecked context. It prints the result as uppercase hex. Identical snippets get the
    /// same name, so compiling one twice just redefines the same function.
    /// </summary>
    private static string HashLua(string code)
    {
        ulong val = 3074457345618258791ul;
        for (int i = 0; i < code.Length; i++) {
            val += code[i];
            val *= 3074457345618258799ul;
        }

        return string.Format("{0:X}", val);
    }

    private static Dictionary<string, DynValue> luaConditions = new Dictionary<string, DynValue>();

    /// <summary>
    /// Replaces each "lua:" entry, in place, with the name of a generated function and returns the
    /// same list. This must run before CheckConditions sees the list, because CheckConditions
    /// recognizes only the generated names.
    /// </summary>
    public static List<string> PrecompileConditions(List<string> conditions)
    {
        for (int i = 0; i < conditions.Count; ++i)
        {
            if (conditions[i].StartsWith("lua:"))
            {
                conditions[i] = PrecompileCondition(conditions[i].Substring(4));
            }
        }
        return conditions;
    }

    public static List<string> PrecompileRewards(List<string> rewards)
    {
        for (int i = 0; i < rewards.Count; ++i)
        {
            if (rewards[i].StartsWith("lua:"))
            {
                rewards[i] = PrecompileReward(rewards[i].Substring(4));
            }
        }
        return rewards;
    }

    /// <summary>
    /// Wraps the snippet as "function NAME ()\nreturn SNIPPET\nend". For example, "flags.met and
    /// money &gt; 5" becomes a function returning that expression.
    /// </summary>
    private static string PrecompileCondition(string condition)
    {
        StringBuilder name = new StringBuilder("lua_condition_");
        StringBuilder code = new StringBuilder("function ");
        name.Append(HashLua(condition));
        code.Append(name);
        code.Append(" ()");
        code.Append("\nreturn ");
        code.Append(condition);
        code.Append("\nend");
        string functionName = name.ToString();
        try
        {
            lua.DoString(code.ToString());
            // The condition is executed once here to check that it yields a boolean, so any side
            // effects happen at precompile time too. A non-boolean result is only logged, and the
            // function is still stored.
            DynValue result = lua.Call(lua.Globals[functionName]);
            if (result.Type != DataType.Boolean)
            {
                Debug.LogError("[Globals] Not boolean expression: " + condition);
            }
            // Snippets that fail to compile or run are stored as a function returning false. The
            // generated name is returned either way, and CheckConditions indexes luaConditions with it.
            luaConditions[functionName] = lua.Globals.Get(functionName);
        }
        catch (MoonSharp.Interpreter.InterpreterException)
        {
            Debug.LogError("[Globals] Condition Lua error in: " + condition);
            luaConditions[functionName] = DynValue.NewCallback((ctx, args) => DynValue.False);
        }
        return functionName;
    }

    /// <summary>
    /// Wraps the snippet as the body of "function NAME ()" without a return and only compiles it.
    /// The code runs later, when ProcessRewards meets the returned name. A compile error is logged,
    /// and the name is returned anyway.
    /// </summary>
    private static string PrecompileReward(string reward)
    {
        StringBuilder name = new StringBuilder("lua_reward_");
        name.Append(HashLua(reward));
        StringBuilder code = new StringBuilder("function ");
        code.Append(name);
        code.Append(" ()");
        code.Append("\n");
        code.Append(reward);
        code.Append("\nend");
        string functionName = name.ToString();
        try
        {
            lua.DoString(code.ToString());
        }
        catch (MoonSharp.Interpreter.InterpreterException)
        {
            Debug.LogError("[Globals] Reward Lua error in: " + reward);
        }
        return functionName;
    }
}
