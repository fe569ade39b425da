/*
 * Keeps the in-game notebook, a singleton panel with APB, Notes, Stats and Story tabs, whose
 * static state lets other code add entries or mark them done even while the panel is hidden.
 * AddEntry, DoneEntry and AutoDone change the static entries lists, flag changes as unseen, update
 * the bookmark markers and call Refresh. Refresh redraws only when the panel is active. Stats are
 * drawn into fixed text and slider fields, and the other tabs are drawn by spawning pooled
 * "Entries" prefabs under contents. Show and Hide toggle the panel and slow or restore
 * Game.Instance.TimeScale, and Awake must run before any of this because most static methods go
 * through Instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using PathologicalGames;

/// <summary>
/// Only one instance may exist, and Awake registers it through the Instance setter.
/// </summary>
public class Notebook : MonoBehaviour {
    //Static singleton instance
    private static Notebook _instance;
    //Static singleton property
    public static Notebook Instance { 
        get { return _instance; } 
        // A second assignment is logged as an error but still replaces the stored instance.
        private set {
            if(_instance != null)
                Debug.LogError("[Notebook] Singleton already set");

            _instance = value;
        }
    }

    //Buttons
    public Button[] buttons;
    //Tabs
    public GameObject[] tabs;

    //Unseen bookmarks
    public GameObject[] unseen;
    /// <summary>
    /// Indexed by (int)Tabs, so slot 2 (Stats) is never set to true.
    /// </summary>
    private static bool[] unseenTabs = new bool[4];
    /// <summary>
    /// Total unseen entries across all listed tabs, recomputed by UpdateUnseenCount. Open checks it
    /// to decide which tab to show.
    /// </summary>
    public static int unseenCount = 0;

    // Entry, used to notify Belttext when entry has been modified
    public class Entry {
        public string name;
        /// <summary>
        /// Selects the list in entries that AddEntry and DoneEntry use. It must not be Tabs.Stats,
        /// which has no list.
        /// </summary>
        public Tabs target;
        /// <summary>
        /// Set by add, done and AutoDone, and cleared when DisplayNotes draws the entry. A done
        /// entry that is also seen is no longer drawn.
        /// </summary>
        public bool unseen;
        public bool done;
        public bool keep;
        public string text;
        /// <summary>
        /// Read by AutoDone, which expects a non-null list. An empty list means the entry is never
        /// auto-completed.
        /// </summary>
        public List<string> conditions;
        /// <summary>
        /// Passed with text to Strings.GetString when the entry is drawn.
        /// </summary>
        public string stringID;
    }

    // Content callback
    public static Action<Entry> OnAdd;

    #region Stats related fields
    //Header text (stats title, goal title etc)
    public TMPro.TextMeshProUGUI title;
    //Stats text
    public TMPro.TextMeshProUGUI statsText;
    //Sliders for different factions
    public Slider[] sliders;
    //Standings texts
    public TMPro.TextMeshProUGUI[] standingsTexts;
    //Faction/value asscociations (ie Police 10)
    public TMPro.TextMeshProUGUI[] factionAndValue;
    //STATS
    private string[] standingTexts = new string[] { 
        "M_STANDING_VERY_BAD", 
        "M_STANDING_BAD", 
        "M_STANDING_TROUBLING", 
        "M_STANDING_NEUTRAL", 
        "M_STANDING_GOOD", 
        "M_STANDING_VERY_GOOD", 
        "M_STANDING_EXCELLENT"
    };
    #endregion

    //Panel to hide/show contents if necessary
    public GameObject scrollPanel;
    public Transform contents;
    public Scrollbar scrollbar;

    /// <summary>
    /// Tab of the most recent add or done change. Open shows it while unseen entries exist.
    /// </summary>
    private static Tabs lastUpdated;
    /// <summary>
    /// Tab that was showing when the notebook was last hidden.
    /// </summary>
    private static Tabs lastOpen;
    public enum Tabs { 
        APB, 
        Notes, 
        Stats, 
        Story
    };
    /// <summary>
    /// Index of the displayed tab, or tabs.Length when the notebook is closed. That value matches
    /// no tab, so the first Switch after Show always runs.
    /// </summary>
    private static int openTab;
    /// <summary>
    /// Title keys indexed by the Tabs value passed to Switch.
    /// </summary>
    private static string[] titles = new string[] { 
        "M_TAB_APB", 
        "M_TAB_NOTES", 
        "M_TAB_STATS", 
        "M_TAB_STORY" 
    };
    /// <summary>
    /// There is no key for Tabs.Stats, so indexing entries with Stats throws.
    /// </summary>
    public static Dictionary<Tabs, List<Entry>> entries = new Dictionary<Tabs, List<Entry>> {
        { Tabs.APB, new List<Entry>() },
        { Tabs.Notes, new List<Entry>() },
        { Tabs.Story, new List<Entry>() },
    };
    
    /// <summary>
    /// The tabs whose entries are counted and auto-completed. Stats is left out because it has no
    /// list.
    /// </summary>
    private static Tabs[] allTabs = new Tabs[] { Tabs.APB, Tabs.Notes, Tabs.Story };//apb and notes only. story is s p e c i a l

    // Initialize singleton
    void Awake() {
        //Singleton
        Instance = this;

        //Set initial notebook values
        lastUpdated = Tabs.APB;
        lastOpen = Tabs.APB;
        // Sets the closed sentinel described at openTab.
        openTab = Instance.tabs.Length;
        // Starts hidden, so the first Show passes its activeInHierarchy check.
        this.gameObject.SetActive(false);
        unseenCount = 0;

        // TV platforms skip the swipe gesture setup.
        if (Game.isTvOS || Game.IsAndroidTV) {
            return;
        }

        // Gesture reco
        TKSwipeRecognizer swipeRecognizer = new TKSwipeRecognizer();
        // Only reacts during normal gameplay with no minigame running.
        swipeRecognizer.gestureRecognizedEvent += (TKSwipeRecognizer r) => {
            if(Game.Instance.CurrentState == GameState.Game && MiniGamesManager.Instance.currentMiniGame == null) {
                // The start and end points must be at least 90 units apart, so short drags are
                // ignored.
                if(Math.Abs(Vector2.Distance(r.startPoint, r.endPoint)) >= 90f) {
                    if(r.completedSwipeDirection == TKSwipeDirection.Down) {
                        Belt.Instance.HideElementDontMove = true;
                        this.Close();
                    } else if (r.completedSwipeDirection == TKSwipeDirection.Up) {
                        // Opening also requires the player to be free and the game unpaused, while
                        // closing has no such checks.
                        Belt.Instance.HideElementDontMove = true;
                        if(Game.Instance.PC.NotBusy && !Game.IsPaused)
                            this.Open();
                    }
                }
            }
        };
        TouchKit.addGestureRecognizer(swipeRecognizer);
    }

    //Opens the notebook (using belttext)
    public void Open() {
        Belt.Instance.CloseMobileRadioMenu();
        // Unseen changes take priority, so a new note opens its own tab instead of the one last
        // viewed.
        if(unseenCount > 0) {
            Show(lastUpdated);
        } else {
            Show(lastOpen);
        }
    }

    //Closes the notebook (using belttext)
    public void Close() {
        Belt.Instance.HideElementDontMove = true;
        Hide();
    }

    //Changes the current displayed notebook tab
    public void Switch(int tab) {
        // Clicking the tab already shown does nothing. This skips a redraw and keeps the scroll
        // position.
        if(tab == openTab) {
            return;
        }

        // tab must be 0–3 for titles, and within tabs and buttons.
        Instance.title.text = Strings.GetCodeString(titles[tab]);
        // Shows only the chosen tab and disables its own button so it cannot be pressed again.
        // Assumes buttons is at least as long as tabs.
        for(int i = 0; i < tabs.Length; i++) {
            tabs[i].SetActive(i == tab);
            buttons[i].interactable = (i != tab);
            if(i == tab)
                openTab = i;
        }
        // Refresh reads openTab, so it must come after the loop that sets it.
        Refresh();
        // Sets the scrollbar to value 1, then forces a canvas rebuild so the layout of newly
        // spawned entries is applied this frame.
        scrollbar.value = 1;
        Canvas.ForceUpdateCanvases();
    }

    //Shows the notebook
    public static void Show(Tabs tab) {
        if(Instance == null) return;
        // Calling Show while the notebook is open does not switch tabs.
        if(!Instance.gameObject.activeInHierarchy) {
            Debug.Log("[Notebook] Show notebook");
            Instance.gameObject.SetActive(true);
            // The object is activated first because Refresh inside Switch draws only when the
            // object is active.
            Instance.Switch((int)tab);
            // Slows the game to a tenth of normal speed while reading. Hide restores it to 1.
            Game.Instance.TimeScale = 0.1f;
        }
    }

    //Hides the notebook
    public static void Hide() {
        if(Instance == null) return;
        if(Instance.gameObject.activeInHierarchy) {
            Game.Instance.TimeScale = 1f;
            Debug.Log("[Notebook] Hide notebook");
            // Pooled entries are returned before deactivation so the next display starts empty.
            Instance.ClearContents();
            Instance.gameObject.SetActive(false);
            // Saves the displayed tab for the next Open, then sets openTab back to the closed
            // sentinel.
            lastOpen = (Tabs)openTab;
            openTab = Instance.tabs.Length;
        }
    }

    //Entry methods
    //Adds a note to the notebook
    public static void AddEntry(string name) {
        // Looks the entry up by name, and unknown names are ignored.
        Entry entry = Notes.GetEntry(name);
        
        if(entry == null) return;
        // Entry does not override Equals, so this is a reference check: the same object cannot be
        // added twice.
        if(!entries[entry.target].Contains(entry)) {
            Debug.LogFormat("[Notebook] Adding entry: {0} to tab: {1}", name, entry.target);
            // A re-added entry is reset to not done and unseen.
            entry.unseen = true;
            entry.done = false;
            entries[entry.target].Add(entry);
            lastUpdated = entry.target;
            if(OnAdd != null) OnAdd(entry);
            UpdateUnseenCount();
            // Makes the notebook's belt element blink so the player notices the change.
            Belt.Instance.Blink(Belt.BeltElement.Notebook);
            Refresh();
        }
    }
    //Sets a note in the notebook to `done`
    public static void DoneEntry(string name) {
        Entry entry = Notes.GetEntry(name);

        // Marks the entry done if this exact object is already in its tab's list.
        if(entry != null && entries[entry.target].Contains(entry)) {
            Debug.LogFormat("[Notebook] Marking entry: {0} done in tab: {1}", name, entry.target);
            entry.unseen = true;
            entry.done = true;
            lastUpdated = entry.target;
            UpdateUnseenCount();
            Belt.Instance.Blink(Belt.BeltElement.Notebook);
            Refresh();
        } else if(entry != null) {
            // Otherwise a list item with the same name is marked instead, for cases where the
            // lookup returned a different object than the one stored.
            foreach(Entry e in entries[entry.target]) {
                if(e.name == name) {
                    Debug.Log("===---===" + e.target + " " + e.name + " ===---===");
                    Debug.LogFormat("[Notebook] Marking entry: {0} done in tab: {1}", name, e.target);
                    e.unseen = true;
                    e.done = true;
                    lastUpdated = e.target;
                    UpdateUnseenCount();
                    Belt.Instance.Blink(Belt.BeltElement.Notebook);
                    Refresh();
                    break;
                }
            }
        }
    }
    //Checks the notebook entries and updates the unseen bookmarks according to the unseen state
    private static void UpdateUnseenCount() {
        // Recounts unseen entries from scratch and records per tab whether any exist. For example,
        // 2 unseen APB entries and 1 unseen Story entry give a count of 3 and light bookmarks 0
        // and 3.
        int c = 0;
        for(int i = 0; i < allTabs.Length; i++) {
            Tabs t = allTabs[i];
            unseenTabs[(int)t] = false;
            foreach(Entry e in entries[t]) {
                if(e.unseen) {
                    c++;
                    unseenTabs[(int)t] = true;
                }
            }
        }
        unseenCount = c;
        // Bookmark i matches Tabs value i, so unseen may have at most four elements.
        for(int i = 0; i < Instance.unseen.Length; i++) {
            Instance.unseen[i].SetActive(unseenTabs[i]);
        }
    }
    //Tells the notebook to update the stats text
    public static void StatsUpdated() {
        // Redraws only if the Stats tab (index 2) is currently showing.
        if(Instance.gameObject.activeInHierarchy && openTab == 2) {
            Instance.DisplayStats();
        }
    }
    //Fills the notebook with stats information (Stats tab)
    private void DisplayStats() {
        // Stats use fixed text fields, so pooled entries are returned and the scroll panel is
        // hidden. DisplayNotes turns it back on.
        if(scrollPanel.gameObject.activeInHierarchy) {
            ClearContents();
            scrollPanel.gameObject.SetActive(false);
        }
        // Rebuilt each call: day, money and stamina, one localized line each.
        statsText.text = string.Empty;
        statsText.text += string.Format(Strings.GetCodeString("M_STATS_DAY"), Globals.CurrentDay) + Environment.NewLine;
        statsText.text += string.Format(Strings.GetCodeString("M_STATS_MONEY"), Globals.Money) + Environment.NewLine;
        statsText.text += string.Format(Strings.GetCodeString("M_STATS_STAMINA"), Globals.Stamina) + Environment.NewLine;

        standingsTexts[1].text = GetPeopleStandingsText();

        //Faction slider values per faction, are either 0 or on the positive side
        sliders[0].value = Globals.Police >= 0 ? Globals.Police : 0;
        // Each faction uses two sliders, one filled for positive values and one for negative. For
        // example, Police −20 gives sliders[0]=0 and sliders[4]=20.
        sliders[4].value = Globals.Police < 0 ? Mathf.Abs(Globals.Police) : 0;
        // The format gives +10 for 10, -10 for −10 and 0 for zero.
        factionAndValue[0].text = Strings.GetCodeString("M_STATS_POLICE") + String.Format(" {0:+#;-#;0}", Globals.Police);
        // Integer division picks one of seven standings with NEUTRAL at 3. For example, 45/30=1
        // gives index 4 (GOOD), and −45/30=−1 gives index 2 (TROUBLING).
        standingsTexts[0].text = Strings.GetCodeString(standingTexts[(Globals.Police / 30) + 3]);

        sliders[2].value = Globals.Mafia >= 0 ? Globals.Mafia : 0;
        sliders[6].value = Globals.Mafia < 0 ? Mathf.Abs(Globals.Mafia) : 0;
        factionAndValue[2].text = Strings.GetCodeString("M_STATS_MAFIA") + String.Format(" {0:+#;-#;0}", Globals.Mafia);
        standingsTexts[2].text = Strings.GetCodeString(standingTexts[(Globals.Mafia / 30) + 3]);

        sliders[3].value = Globals.Gang >= 0 ? Globals.Gang : 0;
        sliders[7].value = Globals.Gang < 0 ? Mathf.Abs(Globals.Gang) : 0;
        factionAndValue[3].text = Strings.GetCodeString("M_STATS_GANG") + String.Format(" {0:+#;-#;0}", Globals.Gang);
        standingsTexts[3].text = Strings.GetCodeString(standingTexts[(Globals.Gang / 30) + 3]);
    }
    //Returns the text for the public opinion stat
    private string GetPeopleStandingsText() {
        // People at 25 or more gives LIKE, −25 or less gives DISLIKE, and anything between gives
        // NEUTRAL.
        string t = Strings.GetCodeString("M_PEOPLE_NEUTRAL");
        if(Globals.People >= 25) t = Strings.GetCodeString("M_PEOPLE_LIKE");
        else if(Globals.People <= -25) t = Strings.GetCodeString("M_PEOPLE_DISLIKE");
        return t;
    }
    //Refreshes the notebook tab content
    public static void Refresh() {
        // Changes made while the notebook is hidden are stored only, and they are drawn on the
        // next Show.
        if(Instance.gameObject.activeInHierarchy) {
            if(openTab == 2) {
                Instance.DisplayStats();
            } else {
                Instance.DisplayNotes((Tabs)openTab);
            }
        }
    }
    //clears notebook contents
    private void ClearContents() {
        // Copies the pool into a list first so despawning does not change the collection being
        // iterated. Each item is reparented to the pool group so it leaves the contents layout.
        Transform g = PoolManager.Pools["Entries"].group;
        List<Transform> li = new List<Transform>(PoolManager.Pools["Entries"]);
        for(int i = 0; i < li.Count; i++) {
            li[i].SetParent(g, false);
            PoolManager.Pools["Entries"].Despawn(li[i]);
        }
    }
    //Displays all notes currently within notebook (Notes and APB tabs)
    private void DisplayNotes(Tabs tab) {
        // A panel that is already visible has old entries to return. A hidden one, after the Stats
        // tab, is simply reactivated.
        if(scrollPanel.gameObject.activeInHierarchy) {
            ClearContents();
        } else {
            scrollPanel.gameObject.SetActive(true);
        }
        // Starts true so the first note drawn gets no separator above it.
        bool noSepa = true;
        //APB tab is tab 0
        if(tab == 0) {
            
            //General ticket tracker
            if(Globals.Goals["any"] > 0) {
                // Shows how many tickets are still needed, or the whole goal struck through once
                // it is met. For example, goal 5 with 3 issued shows 2, and with 5 issued it shows
                // 5 struck through.
                Transform c = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                TMPro.TextMeshProUGUI ct = c.gameObject.GetComponent<TMPro.TextMeshProUGUI>();
                if(Globals.TicketsIssued < Globals.Goals["any"]) {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_ANY"), Globals.Goals["any"] - Globals.TicketsIssued));
                    ct.fontStyle = TMPro.FontStyles.Normal;
                } else {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_ANY"), Globals.Goals["any"]));
                    ct.fontStyle = TMPro.FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            // Same pattern for parking tickets, counted in Globals.Tickets.
            if(Globals.Goals["parking"] > 0) {
                Transform c = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                TMPro.TextMeshProUGUI ct = c.gameObject.GetComponent<TMPro.TextMeshProUGUI>();
                if(Globals.Tickets["parking"] < Globals.Goals["parking"]) {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_PARKING"), (Globals.Goals["parking"]) - (Globals.Tickets["parking"])));
                    ct.fontStyle = TMPro.FontStyles.Normal;
                } else {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_PARKING"), Globals.Goals["parking"]));
                    ct.fontStyle = TMPro.FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if(Globals.Goals["tires"] > 0) {
                Transform c = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                TMPro.TextMeshProUGUI ct = c.gameObject.GetComponent<TMPro.TextMeshProUGUI>();
                if(Globals.Tickets["tires"] < Globals.Goals["tires"]) {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_TIRES"), (Globals.Goals["tires"]) - (Globals.Tickets["tires"])));
                    ct.fontStyle = TMPro.FontStyles.Normal;
                } else {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_TIRES"), Globals.Goals["tires"]));
                    ct.fontStyle = TMPro.FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            if(Globals.Goals["lights"] > 0) {
                Transform c = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                TMPro.TextMeshProUGUI ct = c.gameObject.GetComponent<TMPro.TextMeshProUGUI>();
                if(Globals.Tickets["lights"] < Globals.Goals["lights"]) {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_LIGHTS"), (Globals.Goals["lights"]) - (Globals.Tickets["lights"])));
                    ct.fontStyle = TMPro.FontStyles.Normal;
                } else {
                    ct.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TICKETS_LIGHTS"), Globals.Goals["lights"]));
                    ct.fontStyle = TMPro.FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }

            // Same pattern for towed cars, counted in Globals.Towed.
            if(Globals.Goals["tow"] > 0) {
                Transform tow = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
                TMPro.TextMeshProUGUI towt = tow.gameObject.GetComponent<TMPro.TextMeshProUGUI>();
                if(Globals.Towed < Globals.Goals["tow"]) {
                    towt.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TOWED_CARS"), (Globals.Goals["tow"]) - (Globals.Towed)));
                    towt.fontStyle = TMPro.FontStyles.Normal;
                } else {
                    towt.text = AutoLocalize.RemoveConstantSizesFromString(string.Format(Strings.GetCodeString("M_TOWED_CARS"), Globals.Goals["tow"]));
                    towt.fontStyle = TMPro.FontStyles.Strikethrough;
                }
                PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            }
            if(Globals.Suspect > 0) {
                if(!noSepa) PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
                // The prefab name carries the suspect number, so Suspect 2 spawns
                // "NotebookSuspect2".
                PoolManager.Pools["Entries"].Spawn("NotebookSuspect" + Globals.Suspect, contents);
                noSepa = true;
            }
        }
        //Display the notes (or the APB-only specific ones if on the APB tab, since the APB tab is shared)
        for(int i = 0; i < entries[tab].Count; i++) {
            Entry e = entries[tab][i];
            // Done entries are drawn once, struck through, and after that they are skipped.
            if(e.done && !e.unseen)
                continue;
            if(!noSepa) PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
            Transform c = PoolManager.Pools["Entries"].Spawn("NotebookEntry", contents);
            TMPro.TextMeshProUGUI ct = c.gameObject.GetComponent<TMPro.TextMeshProUGUI>();
            // Drawing an entry counts as seeing it, and the recount at the end clears its
            // bookmark.
            e.unseen = false;
            ct.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetString(e.stringID,e.text));
            ct.fontStyle = e.done ? TMPro.FontStyles.Strikethrough : TMPro.FontStyles.Normal;
            noSepa = false;
        }
        //Special explanation about minimum ticket requirements
        if(tab == 0 && Globals.TicketsRequired > 0) {
            if(Globals.Goals["any"] > 0 || Globals.Goals["tires"] > 0 || Globals.Goals["lights"] > 0) {
                if(!noSepa)
                    PoolManager.Pools["Entries"].Spawn("NotebookSeparator", contents);
                PoolManager.Pools["Entries"].Spawn("NotebookTires", contents);
            }
        }
        // Recounts after the entries drawn above were marked seen.
        UpdateUnseenCount();
    }
    //Removes tab from unseen entries
    public static void ForceClearTab(Tabs tab) {
        if(Instance == null) return;
        if(entries.Count == 0) return;
        // Story is never passed by Clear, and Stats would throw here because it has no list.
        entries[tab].Clear();
    }
    //Clears all tabs
    public static void Clear() {
        if(Instance == null) return;
        ForceClearTab(Tabs.APB);
        ForceClearTab(Tabs.Notes);
        // Story entries are kept but marked seen.
        for(int i = 0; i < entries[Tabs.Story].Count; i++)
            entries[Tabs.Story][i].unseen = false;
        unseenCount = 0;
    }
    //Called by selfupdates:, sets all substories to done if all their conditions are satisfied
    public static void AutoDone() {
        // Set if any entry was completed, so one float text, blink and refresh cover all
        // completions in this pass.
        bool yes = false;
        for(int i = 0; i < allTabs.Length; i++) {
            Tabs t = allTabs[i];
            for(int j = 0; j < entries[t].Count; j++) {
                Entry note = entries[t][j];
                // Completes an open entry when it has conditions and all of them are currently
                // met.
                if(!note.done && note.conditions.Count != 0 && Globals.CheckConditions(note.conditions)) {
                    note.done = true;
                    note.unseen = true;
                    yes = true;
                    lastUpdated = note.target;
                }
            }
        }
        if(yes) {
            TextEmitter.QueueEmit(Strings.GetCodeString("M_FLOAT_NOTE"), Globals.NOTE_COLOR, true);
            UpdateUnseenCount();
            Refresh();
            Belt.Instance.Blink(Belt.BeltElement.Notebook);
        }
    }
    void Update() {
        // Hides the scrollbar when its handle fills the whole track, meaning the content fits
        // without scrolling.
        if(scrollbar.size == 1) {
            scrollbar.gameObject.SetActive(false);
        } else {
            scrollbar.gameObject.SetActive(true);
        }

        if(GameSettings.EnableDebugKeys) {
            // The debug keypad keys raise or lower all four faction and people values by 5.
            if(GlobalInput.GetKeyDown(KeyCode.KeypadPlus)) {
                Globals.Police += 5;
                Globals.People += 5;
                Globals.Mafia += 5;
                Globals.Gang += 5;
            }
            if(GlobalInput.GetKeyDown(KeyCode.KeypadMinus)) {
                Globals.Police -= 5;
                Globals.People -= 5;
                Globals.Mafia -= 5;
                Globals.Gang -= 5;
            }
        }
    }
}
