/*
 * Runs a trunk-search minigame on a grid of blocks: trunk elements are placed at preset cells for
 * the chosen difficulty, and a hidden item is placed one cell below the first element.
 * ExtractElementTypes and CreateSnapPoints must run before Restart, because placement reads the
 * type dictionary and the snap points. Behaviour tasks count each move through IncrementMoves and
 * then call CheckEndGameConditions, which compares the hidden item's collider with every element's
 * collider to pick an outcome. GameOver runs a coroutine that plays animations and applies rewards
 * or penalties, then either restarts (standalone) or interrupts the player's active behaviour
 * task, clears the board and hides the minigame.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Behaviours = BehaviorDesigner.Runtime;
using Sequences = DG.Tweening.DOTween;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// MGTrunk - trunk metagame mechanics.
/// 
/// There is a grid of blocks.
/// There are trunk elements that are located somewhere in the grid.
/// Occuping this blocks.
///
/// But there is a hidden element!
/// It must be uncovered to bring success.
///
/// Also there are some ways how to guide a player to success:
/// 1. Limit of moves
/// 2. Limit of time
/// 
/// </summary>
public class MGTrunk : MiniGame {

    /// <summary>
    /// Backing field for the singleton; Awake assigns it, and a second assignment logs an error but
    /// still replaces the earlier instance.
    /// </summary>
    private static MGTrunk _instance;
    public static MGTrunk Instance {
        get { return _instance; }
        private set
        {
            if (_instance != null)
            {
                Debug.LogError("[MGTrunk] Singleton already set");
            }
            _instance = value;
        }
    }

    /// <summary>
    /// Joined with the searched car's contraband id and compared, ignoring case, with the hidden
    /// prefab names, so id "gun" matches a prefab named "Contraband_Gun".
    /// </summary>
    private const string CONTRABAND_PREFIX = "Contraband_";
    /// <summary>
    /// The hidden item's tag, not its name, decides whether full uncovering counts as a legal find
    /// or a contraband find.
    /// </summary>
    private const string TAG_LEGAL_ITEM = "MGTrunkLegalItem";
    private const string TAG_CONTRABAND_ITEM = "MGTrunkContrabandItem";

    /////////// Standalone scene codespace

    public TextMeshProUGUI movesLeftText;

    /// <summary>
    /// Each prefab's MGTrunkElement.presetElementType becomes a key in elementsWithTypes, so two
    /// prefabs with the same type make Dictionary.Add throw.
    /// </summary>
    public List<GameObject> trunkElements;
    public List<GameObject> hiddenElementPrefabs;
    public GameObject container;
    /// <summary>
    /// With the defaults, snap points span x 0..192 and y 0..-128 in anchored pixels.
    /// </summary>
    public int cellSize = 32; // in px
    public int width = 7; // in cells
    public int height = 5; // in cells

    /// <summary>
    /// Result overlays, turned off by Clear and turned on by ShowGameOverSequence.
    /// </summary>
    public GameObject bingo, fail;

    /// <summary>
    /// Any overlap with these colliders makes IsElementIntersecting report a collision, which keeps
    /// elements inside the trunk area.
    /// </summary>
    public List<BoxCollider2D> boundColliders;

    [HideInInspector]
    public Behaviours.Tasks.Task currentTask;

    /// <summary>
    /// Filled column by column by CreateSnapPoints and searched linearly by FindNearestSnapPoint.
    /// </summary>
    public List<SnapPoint> snapPoints { get; private set; }

    /// <summary>
    /// Elements now on the board; index 0 is the element the hidden item is placed under.
    /// </summary>
    private List<MGTrunkElement> currentElements;

    /// <summary>
    /// Hidden item state, set at placement; its snap point and size in cells are what
    /// IsItemPartiallyUncovered compares against.
    /// </summary>
    private GameObject hiddenElement;
    private int hiddenElementWidthInCells;
    private int hiddenElementHeightInCells;
    private RectTransform hiddenElementRect;
    private SnapPoint hiddenElementSnapPoint;

    // This class calculates approximated local minimum moves count
    // based on elements locations.
    private MGTrunkRandomizer randomizer;

    // The range of moves that must be done to find hidden element by player.
    private MGTrunkPresets presets;
    /// <summary>
    /// Null until InitElemenetsUsingPresets runs, and UpdateText does nothing while it is null.
    /// </summary>
    private DifficultyLevelInfo difficultLevelInfo;

    // elementsWithTypes are used for puzzle generation
    private Dictionary<string, GameObject> elementsWithTypes;

    /// <summary>
    /// minMoves selects the preset layout, and maxMoves is the move budget shown and enforced;
    /// GetDifficultyInfo never sets level.
    /// </summary>
    public class DifficultyLevelInfo {
        public int level;
        public int minMoves;
        public int maxMoves;
        public int timeInSeconds;
    }

    /// <summary>
    /// A grid cell; position is in anchored pixels, with y growing negative downward, so column 2
    /// row 1 sits at (64, -32).
    /// </summary>
    public class SnapPoint {

        // точка сетки, которая может содержать предметы

        public int column;
        public int row;
        public Vector2 position;

        public SnapPoint(int column, int row, Vector2 position) {
            this.column = column;
            this.row = row;
            this.position = position;
        }
    }

    /// <summary>
    /// Setting Moves, including resets to zero, refreshes the moves-left label.
    /// </summary>
    private int moves;
    public int Moves {
        get { return moves; }
        set {
            moves = value;
            UpdateText();
        }
    }

    // used externally via behaviour tasks
    public void IncrementMoves() {
        // With maxMoves 6, the half-way line fires once when Moves reaches 3 (6/2), and the
        // last-chance line fires at 6. Integer division makes maxMoves 9 fire the half-way line at
        // 4. When Moves equals maxMoves, only the first branch runs.
        Moves++;
        if (Moves == difficultLevelInfo.maxMoves) {
            Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_LAST_CHANCE"));
        } else if (Moves >= (difficultLevelInfo.maxMoves / 2) && isOneThird == false) {
            Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_ONE_THIRD"));
            isOneThird = true;
        }
    }

    /// <summary>
    /// Shows maxMoves minus moves, for example 6 - 2 = 4. The in-game text uses a localized format
    /// string, and the standalone text is built in plain English.
    /// </summary>
    private void UpdateText() {
        if (difficultLevelInfo == null) {
            return;
        }
        if (isStandalone == false) {
            movesLeftText.text = string.Format(Strings.GetCodeString("M_SEARCH_MOVES_LEFT"), (difficultLevelInfo.maxMoves - moves));
        } else {
            movesLeftText.text = "MOVES LEFT: " + (difficultLevelInfo.maxMoves - moves).ToString();
        }
    }

    /// <summary>
    /// The order sets priority: a full uncovering is checked before the move and time limits, so a
    /// last move that reveals the item counts as a find, not as running out of moves. The
    /// partial-uncovering line and vibration play only once per round.
    /// </summary>
    public override void CheckEndGameConditions() {
        base.CheckEndGameConditions();

        if (IsContrabandItemUncovered()) {
            GameOver(ResultType.TrunkContrabandFound);
            Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_SUCCEED"));
            VibrationSystem.VibrationManager.Vibrate(VibrationSystem.VibrationType.Success);
        }
        else if (IsLegalItemUncovered()) {
            GameOver(ResultType.TrunkLegalItemFound);
        }
        else if (IsMovesLimitReached()) {
            GameOver(ResultType.TrunkNoMoreMoves);
            Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_FAILED"));
        }
        else if (IsTimeUp()) {
            GameOver(ResultType.TimeIsUp);
            Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_FAILED"));
        }
        else if (IsItemPartiallyUncovered()) {
            if (isPartiallyUncovered == false) {
                Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_UNCOVERED"));
                VibrationSystem.VibrationManager.Vibrate(VibrationSystem.VibrationType.Penalty);
                isPartiallyUncovered = true;
            }
        }
    }

    /// <summary>
    /// A duration of zero means unlimited time; otherwise the time is up only once currentTime is
    /// strictly greater than duration.
    /// </summary>
    private bool IsTimeUp() {

        // inifinity time
        if (duration == 0) { return false; }
        if (currentTime > duration) {
            return true;
        }
        return false;
    }
    private bool IsMovesLimitReached() {
        // This is the same as moves >= maxMoves; with maxMoves 6, the limit is hit right after the
        // sixth move.
        if (moves > difficultLevelInfo.maxMoves - 1) {
            return true;
        }
        return false;
    }

    // simply check if item uncovered up to 50% - up or right side 
    public bool IsItemPartiallyUncovered() {

        // Returns true at the first overlapping element that leaves any side of the hidden item
        // exposed. It returns false if no element overlaps or every overlapping element covers the
        // whole span. Each element is judged alone.
        BoxCollider2D bc = hiddenElement.GetComponent<BoxCollider2D>();

        foreach (MGTrunkElement el in currentElements) {

            // is intersecting?
            if (bc.bounds.Intersects(el.coll.bounds)) {

                // left 50%
                if (el.currentSnapPoint.column > hiddenElementSnapPoint.column) {
                    return true;
                }

                // top 50%
                if (el.currentSnapPoint.row > hiddenElementSnapPoint.row) {
                    return true;
                }

                // more detailed searching if element is 50% uncovered

                int elXRight = el.currentSnapPoint.column + el.elementWidthInCells;
                // Example: hidden item at column 1, width 2, gives a right edge of 3; an
                // overlapping element at column 1, width 1, ends at 2, so the right column shows.
                int heXRight = hiddenElementSnapPoint.column + hiddenElementWidthInCells;
                // right 50%
                if (elXRight < heXRight) {
                    return true;
                }

                int elYBottom = el.currentSnapPoint.row + el.elementHeightInCells;
                int heYBottom = hiddenElementSnapPoint.row + hiddenElementHeightInCells;
                // bottom 50%
                if (elYBottom < heYBottom) {
                    return true;
                }
            }
        }

        return false;
    }

    // simply check no elements intersect hidden one
    public bool IsContrabandItemUncovered() {

        // Fully uncovered means no element's bounds intersect the hidden item's bounds; only then
        // does the tag decide the result.
        BoxCollider2D bc = hiddenElement.GetComponent<BoxCollider2D>();

        foreach (MGTrunkElement el in currentElements) {

            // is intersecting?
            if (bc.bounds.Intersects(el.coll.bounds)) {
                return false;
            }
        }
        if (bc.gameObject.tag == TAG_CONTRABAND_ITEM) {
            return true;
        }
        return false;
    }

    // simply check no elements intersect hidden one
    public bool IsLegalItemUncovered() {

        // Same coverage test as the contraband check, so for a given tag at most one of the two
        // can return true.
        BoxCollider2D bc = hiddenElement.GetComponent<BoxCollider2D>();

        foreach (MGTrunkElement el in currentElements) {

            // is intersecting?
            if (bc.bounds.Intersects(el.coll.bounds)) {
                return false;
            }
        }
        if (bc.gameObject.tag == TAG_LEGAL_ITEM) {
            return true;
        }
        return false;
    }

    private void Awake() {
        // Registers the singleton before Start or Init run, because placement code reads
        // MGTrunk.Instance.
        Instance = this;
    }

    void EndDayHandler() {
        // At the end of the day, an open search is torn down without any result sequence.
        Clear();
        MiniGamesManager.Instance.HideMiniGame();
    }

    void Start() {
        // Unsubscribing first keeps the handler from being added twice if Start runs again.
        GameLevelController.EndDay -= EndDayHandler;
        GameLevelController.EndDay += EndDayHandler;

        // Cached here for the game-over sequence, which plays each animator's state named after
        // its controller.
        bingoAnimator = bingo.GetComponent<Animator>();
        failAnimator = fail.GetComponent<Animator>();

        // In game mode, Init does the setup; Init returns early when standalone, so the setup
        // never runs twice.
        if (isStandalone == false) { return; }

        ExtractElementTypes();
        CreateSnapPoints();
        Restart();
    }

    void ExtractElementTypes() {
        // Rebuilt on every call, so calling it again replaces the old map instead of adding
        // duplicate keys.
        elementsWithTypes = new Dictionary<string, GameObject>();
        foreach (GameObject e in trunkElements) {

            elementsWithTypes.Add(e.GetComponent<MGTrunkElement>().presetElementType, e);
        }
    }

    public override void Init(int difficulty, float duration) {
        if (isStandalone) { return; }
        // Runs the base setup before building the board, so the difficulty later read by
        // GetDifficultyInfo comes from this call.
        base.Init(difficulty, duration);

        ExtractElementTypes();
        CreateSnapPoints();
        Restart();
    }

    // watchout animators
    private Animator bingoAnimator;
    private Animator failAnimator;

    /// <summary>
    /// Per-round guards so the partial-uncovering and half-way messages each play once; Restart
    /// resets both.
    /// </summary>
    private bool isPartiallyUncovered;
    private bool isOneThird;

    public void Restart() {
        // Clear must come before placement, or the new pieces would be destroyed with the old
        // ones. Moves is set after InitElemenetsUsingPresets because its setter calls UpdateText,
        // which needs difficultLevelInfo.
        isBlocked = false;
        Clear();
        InitElemenetsUsingPresets();
        Moves = 0;
        isPartiallyUncovered = false;
        isOneThird = false;
        Game.Instance.conversations.Say(Strings.GetCodeString("M_SEARCH_BEGINS"));
    }

    private void InitElemenetsUsingPresets() {

        difficultLevelInfo = GetDifficultyInfo();
        presets = new MGTrunkPresets();
        // The preset list depends on minMoves. Each preset's elementId must match a
        // presetElementType key, or the lookup below throws KeyNotFoundException.
        var pes = new List<MGTrunkPresets.PresetElement>(presets.GetPresetElements(difficultLevelInfo.minMoves));

        int i = 0;
        currentElements = new List<MGTrunkElement>();
        foreach (MGTrunkPresets.PresetElement pe in pes) {

            GameObject el = Instantiate(elementsWithTypes[pe.elementId.ToString()]);
            el.transform.SetParent(container.transform);

            MGTrunkElement mec = el.GetComponent<MGTrunkElement>();
            mec.parent = this;
            mec.rect.localScale = Vector3.one;

            // Preset cell positions become pixels, with y negated because rows grow downward;
            // preset cell (2,1) with a cellSize of 32 gives anchored position (64, -32).
            var posX = (int)pe.pos.x * cellSize;
            var posY = (int)pe.pos.y * cellSize;
            mec.rect.anchoredPosition = new Vector2(posX, -posY);

            mec.id = i;
            mec.currentSnapPoint = FindNearestSnapPoint(mec.rect.anchoredPosition);
            // Only earlier elements are in currentElements at this point, and an overlap is only
            // logged; the element is still added.
            if (IsElementIntersecting(mec.coll)) {
                Debug.LogError("[MGTrunk] There is something wrong with elements positioning");
            }

            currentElements.Add(mec);
            i++;
        }

        // place hidden object
        // first element must be placed always at zero index of List
        if (hiddenElementPrefabs != null && hiddenElementPrefabs.Count > 0) {
            hiddenElement = null;
            string id = Game.Instance.PC.lastSearchedCar.info.contraband;
            // The id "random" picks any hidden prefab. Any other id must match a prefab name, with
            // a random prefab as the fallback.
            if (id == "random") {
                hiddenElement = Instantiate(hiddenElementPrefabs[UnityEngine.Random.Range(0, hiddenElementPrefabs.Count)]) as GameObject;
            }
            else {
                foreach (GameObject he in hiddenElementPrefabs) {
                    if (String.Equals(he.name, CONTRABAND_PREFIX + id, StringComparison.OrdinalIgnoreCase)) {
                        hiddenElement = Instantiate(he) as GameObject;
                        break;
                    }
                }

                if (hiddenElement == null) {
                    Debug.LogWarning("[MGTrunk] There is no such a hidden element " + id);
                    hiddenElement = Instantiate(hiddenElementPrefabs[UnityEngine.Random.Range(0, hiddenElementPrefabs.Count)]) as GameObject;
                }
            }

            // If no prefab matched, a random hidden prefab was used after the warning.
            hiddenElement.name = "Contraband";
            hiddenElement.transform.SetParent(container.transform);
            hiddenElement.transform.localScale = Vector3.one;

            // place it below the first element
            hiddenElement.transform.position = currentElements[0].transform.position - Vector3.up * cellSize;
            hiddenElementRect = hiddenElement.GetComponent<RectTransform>();
            var anchoredPos = new Vector2(currentElements[0].rect.anchoredPosition.x, currentElements[0].rect.anchoredPosition.y - cellSize);
            hiddenElementSnapPoint = FindNearestSnapPoint(anchoredPos);
            // Size in cells comes from the rect size; a 64x32 rect with a cellSize of 32 gives 2
            // by 1 cells.
            hiddenElementWidthInCells = Mathf.RoundToInt(hiddenElementRect.sizeDelta.x / MGTrunk.Instance.cellSize);
            hiddenElementHeightInCells = Mathf.RoundToInt(hiddenElementRect.sizeDelta.y / MGTrunk.Instance.cellSize);

            // As the first sibling it is drawn before the elements, so it stays behind them until
            // they are moved away.
            hiddenElement.transform.SetAsFirstSibling();
        }
        else {
            Debug.LogError("[MGTrunk] There is no hidden element to discover!");
        }
    }

    /// <summary>
    /// Maps difficulty 0 to 5 onto a move range; for example, difficulty 2 asks presets for a
    /// 6-move layout and allows 8 moves. Any other value leaves every field at zero, so maxMoves is
    /// 0 and the moves-limit check (0 &gt; -1) is already met.
    /// </summary>
    private DifficultyLevelInfo GetDifficultyInfo() {
        var di = new DifficultyLevelInfo();
        switch (difficulty) {
            case 0:
                di.minMoves = 4;
                di.maxMoves = 6;
                di.timeInSeconds = 0;
                break;
            case 1:
                di.minMoves = 5;
                di.maxMoves = 7;
                di.timeInSeconds = 0;
                break;
            case 2:
                di.minMoves = 6;
                di.maxMoves = 8;
                di.timeInSeconds = 0;
                break;
            case 3:
                di.minMoves = 7;
                di.maxMoves = 9;
                di.timeInSeconds = 0;
                break;
            case 4:
                di.minMoves = 8;
                di.maxMoves = 9; // because of first element
                di.timeInSeconds = 0;
                break;
            case 5:
                di.minMoves = 9; // because of first element
                di.maxMoves = 9;
                di.timeInSeconds = 0;
                break;
            default:
                break;
        }
        return di;
    }

    private void CreateSnapPoints() {

        // Width times height points, 35 with the defaults, added column by column, each at
        // (x*cellSize, -y*cellSize).
        snapPoints = new List<SnapPoint>();
        for (int x = 0; x < width; x++) {
            for (int y = 0; y < height; y++) {
                snapPoints.Add(new SnapPoint(x, y, new Vector2(x * cellSize, -y * cellSize)));
            }
        }
    }

    /// <summary>
    /// Linear scan using a strict less-than, so a tie keeps the earlier point in column order; it
    /// returns null when there are no snap points. For example, (70, -40) maps to column 2, row 1.
    /// </summary>
    public SnapPoint FindNearestSnapPoint(Vector2 targetPoint) {

        SnapPoint spTemp = null;
        float nearestTemp = Mathf.Infinity;
        foreach (SnapPoint sp in snapPoints) {
            float dist = Vector2.Distance(targetPoint, sp.position);
            if (dist < nearestTemp) {
                nearestTemp = dist;
                spTemp = sp;
            }
        }
        return spTemp;
    }

    public bool IsElementIntersecting(BoxCollider2D coll) {

        // Bound colliders are checked before other elements, and the element's own collider is
        // skipped by instance id so it never counts as colliding with itself.
        foreach (BoxCollider2D bbc in boundColliders) {
            if (coll.bounds.Intersects(bbc.bounds)) {
                return true;
            }
        }

        foreach (MGTrunkElement el in currentElements) {

            // skip itself
            if (coll.GetInstanceID() == el.coll.GetInstanceID()) {
                continue;
            }

            // is intersecting?
            if (coll.bounds.Intersects(el.coll.bounds)) {
                return true;
            }
        }
        return false;
    }

    public bool IsOverGrid(RectTransform rect) {

        // exceeds the grid area
        if (rect.anchoredPosition.x <= (width - 1) * cellSize) {
            if (rect.anchoredPosition.y >= -(height - 1) * cellSize) {
                if (rect.anchoredPosition.x >= 0) {
                    if (rect.anchoredPosition.y <= 0) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Random placement: one of each trunkElements prefab, then a random hidden prefab under
    /// element 0, then move statistics from MGTrunkRandomizer logged before and after
    /// CalculateMoves.
    /// </summary>
    private void InitAndDrawElements() {

        int i = 0;
        currentElements = new List<MGTrunkElement>();
        foreach (GameObject e in trunkElements) {

            // spawn
            GameObject go = Instantiate(e) as GameObject;
            go.transform.SetParent(container.transform);

            MGTrunkElement el = go.GetComponent<MGTrunkElement>();
            el.parent = this;
            el.rect.localScale = Vector3.one;

            // Range's upper bound is exclusive, so an element two cells wide on a 7-cell grid gets
            // columns 0..5, which keeps it inside the grid.
            int randX = UnityEngine.Random.Range(0, width - Mathf.RoundToInt(el.elementWidth / cellSize) + 1) * cellSize;

            // first element must be close to center
            int randY;
            if (i == 0) {
                randY = cellSize;
            }
            else {
                randY = UnityEngine.Random.Range(0, height - Mathf.RoundToInt(el.elementHeight / cellSize) + 1) * cellSize;
            }
            el.rect.anchoredPosition = new Vector2(randX, -randY);

            el.id = i;
            el.currentSnapPoint = FindNearestSnapPoint(el.rect.anchoredPosition);
            bool isAlreadyIntersecting;
            int tries = 0;
            // Rerolls both coordinates until no collision is found. After 1000 tries, the last
            // position is kept even if it still overlaps.
            do {
                isAlreadyIntersecting = false;
                if (IsElementIntersecting(el.coll) == true) {
                    randX = UnityEngine.Random.Range(0, width - Mathf.RoundToInt(el.elementWidth / cellSize) + 1) * cellSize;
                    randY = UnityEngine.Random.Range(0, height - Mathf.RoundToInt(el.elementHeight / cellSize) + 1) * cellSize;
                    el.rect.anchoredPosition = new Vector2(randX, -randY);

                    el.id = i;
                    el.currentSnapPoint = FindNearestSnapPoint(el.rect.anchoredPosition);
                    isAlreadyIntersecting = true;
                }

                tries++;
            } while (isAlreadyIntersecting == true && tries < 1000);

            currentElements.Add(el);
            i++;
        }

        // place hidden object
        // first element must be placed always at zero index of List
        if (hiddenElementPrefabs != null && hiddenElementPrefabs.Count > 0) {
            hiddenElement = Instantiate(hiddenElementPrefabs[UnityEngine.Random.Range(0, hiddenElementPrefabs.Count)]) as GameObject;
            hiddenElement.name = "Contraband";
            hiddenElement.transform.SetParent(container.transform);
            hiddenElement.transform.localScale = Vector3.one;

            // place it below the first element
            hiddenElement.transform.position = currentElements[0].transform.position - Vector3.up * cellSize;
            hiddenElement.transform.SetAsFirstSibling();
        }

        /////////////////
        // STATS
        Vector2 heTargetPoint = new Vector2(2f, 1f);
        // The snap point is looked up from the hidden item's world position and passed with a
        // fixed target point to the randomizer.
        SnapPoint heTargetSnap = FindNearestSnapPoint((Vector2)hiddenElement.transform.position);
        randomizer = new MGTrunkRandomizer();
        Debug.Log(randomizer.ToString());
        randomizer.CalculateMoves(heTargetSnap, heTargetPoint, currentElements);
        Debug.Log(randomizer.ToString());
    }

    public override void GameOver(ResultType type) {
        // The base result handling runs first, then the coroutine plays the result sequence over
        // the next few seconds.
        base.GameOver(type);
        StartCoroutine(ShowGameOverSequence(type));
    }

    private IEnumerator ShowGameOverSequence(ResultType type) {

        // Set for the whole sequence; Restart clears it again.
        isBlocked = true;

        switch (type) {
            case ResultType.TrunkContrabandFound:
                Animator heAnimator = hiddenElement.GetComponent<Animator>();
                // The hidden item's animator must have a state named after its controller plus
                // "_bingo".
                string heAnimationName = heAnimator.runtimeAnimatorController.name + "_bingo";
                heAnimator.Play(heAnimationName);
                yield return new WaitForSeconds(1f);

                bingo.SetActive(true);
                var bingoAnimationName = bingoAnimator.runtimeAnimatorController.name;
                bingoAnimator.Play(bingoAnimationName);
                yield return new WaitForSeconds(2f);

                // Contraband and legal finds mark the car as searched, running out of moves puts a
                // 15-second cooldown on the search button, and time-up does neither. In every
                // branch, the conversation is skipped when the m_search_silent flag is set.
                Globals.Rewards(Game.Instance.PC.lastSearchedCar.info.searchRewards);
                if (Globals.FlagIsSet("m_search_silent") == false)
                {
                    var convId = "m_search_contraband";
                    Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, convId);
                }
                Game.Instance.PC.lastSearchedCar.isSearched = true;
                break;
            case ResultType.TrunkNoMoreMoves:
                fail.SetActive(true);
                var failAnimationName = failAnimator.runtimeAnimatorController.name;
                failAnimator.Play(failAnimationName);
                yield return new WaitForSeconds(2f);

                Globals.Rewards(Game.Instance.PC.lastSearchedCar.info.searchPenalties);
                if (Globals.FlagIsSet("m_search_silent") == false)
                {
                    var convId = "m_search_nomoremoves";
                    Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, convId);
                }
                Game.Instance.PC.lastParkingSlot.SetSearchBtnCooldown(15f); // sec
                break;

            case ResultType.TrunkLegalItemFound:
                fail.SetActive(true);
                failAnimator.Play(failAnimator.runtimeAnimatorController.name);
                yield return new WaitForSeconds(2f);

                Globals.Rewards(Game.Instance.PC.lastSearchedCar.info.searchPenalties);
                if (Globals.FlagIsSet("m_search_silent") == false)
                {
                    var convId = "m_search_legal";
                    Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, convId);
                }
                Game.Instance.PC.lastSearchedCar.isSearched = true;

                break;
            case ResultType.TimeIsUp:
                fail.SetActive(true);
                failAnimator.Play(failAnimator.runtimeAnimatorController.name);
                yield return new WaitForSeconds(2f);

                Globals.Rewards(Game.Instance.PC.lastSearchedCar.info.searchPenalties);
                if (Globals.FlagIsSet("m_search_silent") == false)
                {
                    var convId = "m_search_timeisup";
                    Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, convId);
                }
                break;
            default:
                break;
        }

        if (isStandalone) {
            Restart();
        }
        else {
            // restart and hide minigame
            Behaviours.BehaviorTree bt = Game.Instance.PC.behaviorTree;
            // Only the first active task of the player's behaviour tree is interrupted.
            var activeTasks = bt.GetActiveTasks();
            if (activeTasks != null && activeTasks.Count > 0) Behaviours.BehaviorManager.instance.Interrupt(activeTasks[0].Owner, activeTasks[0]);

            // Resetting Moves updates the label before the board is cleared and hidden.
            Moves = 0;
            Clear();

            MiniGamesManager.Instance.HideMiniGame();
        }
    }

    private void Clear() {
        // With no container, it returns early, so the overlays stay as they are.
        if (container == null) {
            return;
        }

        // destroy elements
        foreach (Transform t in container.transform) {
            Destroy(t.gameObject);
        }

        if (currentElements != null) {
            currentElements.Clear();
        }

        bingo.SetActive(false);
        fail.SetActive(false);
    }
}
