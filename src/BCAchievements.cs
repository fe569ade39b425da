/*
 * Tracks a fixed table of achievements, unlocks them on the gaming platform and keeps a local copy
 * of their unlocked state. Once TelteVel.GamingPlatformManager reports it is initialized, the
 * component publishes itself as Instance and asks the platform for achievement data. When the
 * Google Play load callback arrives, it copies each achievement's unlocked state into the table.
 * From then on a check runs once a second: each achievement not yet marked achieved is unlocked
 * when its counter in Globals reaches a threshold or when one of its flag keys is set. Enabling
 * and disabling the component starts and stops that periodic check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using LitJson;
using System;
using TelteVel.Interface;

public class BCAchievements : MonoBehaviour {

    /// <summary>
    /// Assigned only after the platform manager reports initialized, so Instance is null before
    /// then.
    /// </summary>
    private static BCAchievements instance;
    public static BCAchievements Instance
    {
        get
        {
            return BCAchievements.instance;
        }
    }

    void Awake()
    {
        OnAwake();
    }

    /// <summary>
    /// Runs setup at once when the platform is already initialized; otherwise WaitForGPM performs
    /// the same steps later. The check is scheduled by method name, first after one second and then
    /// every second.
    /// </summary>
    void OnAwake() {
        if (TelteVel.GamingPlatformManager.Initialized)
        {
            instance = this;
            SetAchievementTypes();
            UpdateAchievements();
            InvokeRepeating("CheckAvailableAchievements", 1f, 1f);
        }
        else
        {
            StartCoroutine(WaitForGPM());
        }
    }

    /// <summary>
    /// Polls the platform manager once a second until it is initialized, then performs the same
    /// setup as OnAwake.
    /// </summary>
    IEnumerator WaitForGPM()
    {
        Debug.Log("GamingPlatformNotInitialized");
        while (!TelteVel.GamingPlatformManager.Initialized)
        {
            yield return new WaitForSeconds(1f);
        }
        instance = this;

        Debug.Log("GamingPlatformInitialized");
        SetAchievementTypes();
        UpdateAchievements();
        InvokeRepeating("CheckAvailableAchievements", 1f, 1f);
    }

    /// <summary>
    /// One table row: name is the id passed to the platform for unlock and unlock queries, typeID
    /// is the enum value as text, and isAchieved is the local copy that stops repeated unlocks.
    /// </summary>
    private class BCAchievement
    {
        public BCAchievements.Type type;
        public string name;
        public string description;
        public bool isAchieved;
        public string typeID;

        public BCAchievement(BCAchievements.Type type, string name, string description)
        {
            this.type = type;
            this.name = name;
            this.description = description;
            this.isAchieved = false;
            typeID = type.ToString();
        }
    }
    /// <summary>
    /// Static table with one entry for each Type value, shared by every instance; entries are found
    /// by scanning, not by indexing with the enum.
    /// </summary>
    private static BCAchievements.BCAchievement[] achievements = new BCAchievements.BCAchievement[]
    {
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_mafia_win, "achievement_made_man", "achievement_mafia_win collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_gang_win, "achievement_og", "achievement_gang_win collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_police, "achievement_born_to_be_wild", "achievement_police collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_mexico, "achievement_while_there_is_still_no_wall", "achievement_mexico collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_cat, "achievement_cat_person", "achievement_cat collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_sesam, "achievement_one_for_the_team", "achievement_sesam collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_igor, "achievement_slav_squat", "achievement_igor collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_fridge, "achievement_ice_ice_baby", "achievement_fridge collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_cockroach_alive, "achievement_la_cucaracha", "achievement_cockroach_alive collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_cockroach_dead, "achievement_someone_should_debug_this_game", "achievement_cockroach_dead collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_mushroom, "achievement_use_the_back_door", "achievement_mushroom collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_canary, "achievement_secret_sauce", "achievement_canary collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_writer, "achievement_fahrenheit_451", "achievement_writer collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_devito, "achievement_raging_bull", "achievement_devito collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_sect, "achievement_no_heaven_for_you", "achievement_sect collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_dirk, "achievement_weapon_of_mass_destruction", "achievement_dirk collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_dog, "achievement_fetch", "achievement_dog collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_argentina, "achievement_adis_muchachos", "achievement_argentina collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_krank, "achievement_...and_justice_for_all", "achievement_krank collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_platoon, "achievement_rated_r", "achievement_platoon collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_topgun, "achievement_sword_fight", "achievement_topgun collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_earhart, "achievement_amelia_earhart", "achievement_earhart collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_end, "achievement_have_a_blast", "achievement_end collected!"),

        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_ticket_1, "achievement_youve_always_wanted_to_do_this", "achievement_ticket_1 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_ticket_2, "achievement_chasing_pavements", "achievement_ticket_2 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_ticket_3, "achievement_compulsive_ticketer", "achievement_ticket_3 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_robber_1, "achievement_run_kelly_run", "achievement_robber_1 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_robber_2, "achievement_among_thieves", "achievement_robber_2 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_robber_3, "achievement_gotta_catchem_all", "achievement_robber_3 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_bribe_1, "achievement_first_time_is_not_a_crime", "achievement_bribe_1 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_bribe_2, "achievement_sticky_fingers", "achievement_bribe_2 collected!"),
        new BCAchievements.BCAchievement(BCAchievements.Type.achievement_bribe_3, "achievement_money_talks", "achievement_bribe_3 collected!")
    };

    /// <summary>
    /// The last nine values are counter tiers that IsMechanicalAchievReady can report ready; the
    /// others return false there and unlock only through flags.
    /// </summary>
    public enum Type
    {
        achievement_mafia_win,
        achievement_gang_win,
        achievement_police,
        achievement_mexico,
        achievement_cat,
        achievement_sesam,
        achievement_igor,
        achievement_fridge,
        achievement_cockroach_alive,
        achievement_cockroach_dead,
        achievement_mushroom,
        achievement_canary,
        achievement_writer,
        achievement_devito,
        achievement_sect,
        achievement_dirk,
        achievement_dog,
        achievement_argentina,
        achievement_krank,
        achievement_platoon,
        achievement_topgun,
        achievement_earhart,
        achievement_end,

        achievement_ticket_1,
        achievement_ticket_2,
        achievement_ticket_3,
        achievement_robber_1,
        achievement_robber_2,
        achievement_robber_3,
        achievement_bribe_1,
        achievement_bribe_2,
        achievement_bribe_3
    }

    /// <summary>
    /// Thresholds for tiers 1, 2 and 3 at indexes 0 to 2; the robber tiers use arrestThresholds
    /// with the achv_arrest counter.
    /// </summary>
    private int[] ticketThresholds = new int[] { 50, 100, 250 };
    private int[] bribeThresholds = new int[] { 10, 20, 50 };
    private int[] arrestThresholds = new int[] { 10, 20, 50 };

    /// <summary>
    /// Subscribes to the Google Play achievements-loaded event, requests achievement data from the
    /// platform, and starts a coroutine that applies the result once the event has fired.
    /// </summary>
    public void UpdateAchievements()
    {
        GooglePlayManager.ActionAchievementsLoaded += OnAchievmentsLoaded;
        TelteVel.GamingPlatformManager.Achievements.RequestForAchievements();
        StartCoroutine(WaitForAchievementRequestCallback());
    }

    /// <summary>
    /// Set true by the load callback; the callback's result is not inspected, so any load
    /// completion counts.
    /// </summary>
    private bool achievementsLoaded = false;
    void OnAchievmentsLoaded(GooglePlayResult result)
    {
        achievementsLoaded = true;
    }

    /// <summary>
    /// Polls every 0.1 seconds until the load callback has fired, then asks the platform whether
    /// each entry's name is unlocked and stores the answer in isAchieved, which can also set an
    /// entry back to false after a reset.
    /// </summary>
    private IEnumerator WaitForAchievementRequestCallback()
    {
        while (!achievementsLoaded)
        {
            yield return new WaitForSeconds(0.1f);
        }

        for (int i = 0; i < achievements.Length; i++)
        {
            BCAchievement check = achievements[i];
            check.isAchieved = TelteVel.GamingPlatformManager.Achievements.IsAchievementUnlocked(check.name);
        }
    }

    /// <summary>
    /// Rewrites each typeID from its enum value, matching what the constructor already set.
    /// </summary>
    private void SetAchievementTypes()
    {
        string achv = string.Empty;
        for (int i = 0; i < achievements.Length; i++)
        {
            achv = achievements[i].type.ToString();
            achievements[i].typeID = achv;
        }
    }
    /// <summary>
    /// Returns true when the Globals counter for a tiered achievement has reached that tier's
    /// threshold; every other type returns false. Example: with achv_ticket at 120, ticket_1 (50)
    /// and ticket_2 (100) are ready and ticket_3 (250) is not; the test is &gt;=, so exactly 50
    /// already qualifies.
    /// </summary>
    private bool IsMechanicalAchievReady(BCAchievements.Type type)
    {
        int val;
        if (type == Type.achievement_ticket_1)
        {
            val = Globals.GetGlobals("achv_ticket");
            if (val >= ticketThresholds[0]) return true;
        }
        else if (type == Type.achievement_ticket_2)
        {
            val = Globals.GetGlobals("achv_ticket");
            if (val >= ticketThresholds[1]) return true;
        }
        else if (type == Type.achievement_ticket_3)
        {
            val = Globals.GetGlobals("achv_ticket");
            if (val >= ticketThresholds[2]) return true;
        }
        else if (type == Type.achievement_bribe_1)
        {
            val = Globals.GetGlobals("achv_bribe");
            if (val >= bribeThresholds[0]) return true;
        }
        else if (type == Type.achievement_bribe_2)
        {
            val = Globals.GetGlobals("achv_bribe");
            if (val >= bribeThresholds[1]) return true;
        }
        else if (type == Type.achievement_bribe_3)
        {
            val = Globals.GetGlobals("achv_bribe");
            if (val >= bribeThresholds[2]) return true;
        }
        else if (type == Type.achievement_robber_1)
        {
            val = Globals.GetGlobals("achv_arrest");
            if (val >= arrestThresholds[0]) return true;
        }
        else if (type == Type.achievement_robber_2)
        {
            val = Globals.GetGlobals("achv_arrest");
            if (val >= arrestThresholds[1]) return true;
        }
        else if (type == Type.achievement_robber_3)
        {
            val = Globals.GetGlobals("achv_arrest");
            if (val >= arrestThresholds[2]) return true;
        }
        return false;
    }
    /// <summary>
    /// Called once a second by InvokeRepeating. Skips entries already marked achieved; an entry is
    /// unlocked when its counter tier is ready or when Globals has a flag under its typeID, its
    /// name or its enum string.
    /// </summary>
    private void CheckAvailableAchievements()
    {
        for (int i = 0; i < achievements.Length; i++)
        {
            BCAchievement achieve = achievements[i];
            if (!achieve.isAchieved)
            {
                if (IsMechanicalAchievReady(achieve.type))
                {
                    UnlockAchievement(achieve);
                }
                if (Globals.FlagIsSet(achieve.typeID) ||
                Globals.FlagIsSet(achieve.name) ||
                Globals.FlagIsSet(achieve.type.ToString()))
                {
                    UnlockAchievement(achieve);
                }
            }
        }
    }
    
    /// <summary>
    /// Marks the entry achieved before calling the platform so later checks skip it.
    /// </summary>
    private void UnlockAchievement(BCAchievement achievement)
    {
        achievement.isAchieved = true;
        TelteVel.GamingPlatformManager.Achievements.UnlockAchievement(achievement.name);
    }

    /// <summary>
    /// Awake runs before OnEnable, so when the platform was already initialized Awake has scheduled
    /// the check; cancelling first keeps a single schedule. When not yet initialized, WaitForGPM
    /// schedules it instead.
    /// </summary>
    void OnEnable()
    {
        if (TelteVel.GamingPlatformManager.Initialized)
        {
            CancelInvoke("CheckAvailableAchievements");
            InvokeRepeating("CheckAvailableAchievements", 1f, 1f);
        }
    }

    /// <summary>
    /// Stops the periodic check; OnEnable restarts it.
    /// </summary>
    void OnDisable()
    {
        CancelInvoke("CheckAvailableAchievements");
    }

    /// <summary>
    /// Clears all achievements on the platform, then reloads their state into the table.
    /// </summary>
    void ResetAllAchievements()
    {
        TelteVel.GamingPlatformManager.Achievements.ResetAllAchievements();
        UpdateAchievements();
    }
}
