/*
 * Drives one in-game day through a state machine: Initialize blacks out the screen and
 * fast-forwards the simulation while parking slots and saved actors are set up, WaitForFadeIn
 * waits for the fader to clear, PlayGame runs the day with hourly save attempts and watches for
 * its end, WaitForFadeOut waits for black, and Finish tears the scene down and picks Game's next
 * state. The StateKitLite base calls the State_Enter, State_Tick and State_Exit methods by name,
 * so each step advances by assigning currentState. Menus request an exit through the three
 * ForceFade methods, which only raise flags that PlayGame_Tick acts on. The static IsSpeedUpScale
 * flag and EndDay event let other code see the fast-forward and the day's end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections.Generic;
using Prime31.StateKitLite;
using DG.Tweening;

public enum GameLevelControllerState
{
    None,
    Initialize,
    WaitForFadeIn,
    PlayGame,
    WaitForFadeOut,
    Finish
}

public class GameLevelController : StateKitLite<GameLevelControllerState>
{
    /// <summary>
    /// Overwritten by each Awake, so it points at the most recently woken controller.
    /// </summary>
    public static GameLevelController Instance = null;
    /// <summary>
    /// True only while Initialize runs the simulation at SPEED_UP_SCALE.
    /// </summary>
    public static bool IsSpeedUpScale = false;

    private TrafficManager trafficManager;

    [Space(10)]
    private Game game;
    private bool noFadeout = false;
    /// <summary>
    /// Real-time stamp taken in Initialize_Enter; the fast-forward ends SPEED_UP_TIME real seconds
    /// after it.
    /// </summary>
    private float start;
    private const float TITLE_SHOW_TIME = 0.5f;
    /// <summary>
    /// realtimeSinceStartup ignores timeScale, so 2 real seconds at scale 15 advance scaled game
    /// time by about 30 seconds.
    /// </summary>
    private const float SPEED_UP_TIME = 2.0f;
    public const float SPEED_UP_SCALE = 15.0f;
    public static event System.Action EndDay;

    # region DEBUG STUFF (TEMP)
    /// <summary>
    /// Makes Initialize_Tick populate the scene only on its first tick; reset in Initialize_Enter.
    /// </summary>
    private bool first = true;
    /// <summary>
    /// Last value of game time divided by 100 seen in PlayGame; any rise above it triggers a save
    /// attempt.
    /// </summary>
    private int lasth;
    #endregion

    #region TEMP

    /// <summary>
    /// Set by the ForceFade methods and read on the next PlayGame tick; LoadingFromGame is read
    /// again in Finish_Enter to choose loading a save.
    /// </summary>
    private bool LoadingFromGame = false;
    private bool PayWallSet = false;
    private bool BackToMainMenu = false;

    #endregion

    protected override void Awake()
    {
        base.Awake();

        Instance = this;

        // Without a Game there is nothing to drive, so the component is disabled and Unity calls
        // neither Start nor Update on it, leaving the machine idle.
        if (Game.Instance == null)
        {
            enabled = false;
        }
    }

    public GameLevelControllerState GetCurrentState()
    {
        return currentState;
    }

	private void Start ()
    {
        game = Game.Instance;
        // Assigning initialState starts the machine in Initialize.
        initialState = GameLevelControllerState.Initialize;
	}

    private void Initialize_Enter()
    {
        Debug.Log("[Game Level Controller] Initialization (speed up)");
        trafficManager = FindObjectOfType<TrafficManager>();
        game.screenFader.Black();
        // Cleared so a reason left from the previous day doesn't end this one at once.
        Globals.EndDay = Game.EndDayReasons.None;

        // A fresh day starts stamina at zero; a loaded day keeps the value restored from the save.
        if (!InGameSaveManager.tryToLoad)
        {
            Globals.Stamina = 0;
        }
        Globals.SaveStats(1);

        if (Globals.CurrentDay == 1)
            Globals.SaveStats(0);

        // All setup below runs at 15x speed behind the black screen.
        IsSpeedUpScale = true;
        Time.timeScale = SPEED_UP_SCALE;
        start = Time.realtimeSinceStartup;
        first = true;

        #region ANALYTICS

        Analytics.CustomEvent("Gameplay Started", new Dictionary<string, object>
                    {
                        { "Day", Globals.CurrentDay }
                    });

        #endregion
    }
    
    private void Initialize_Tick()
    {
        if (first)
        {
            Globals.CarStats.Reset();
            first = false;

            // A fresh day fills the parking slots anew; a load rebuilds them from the save and
            // then restores actors and the special event.
            if (!InGameSaveManager.tryToLoad)
            {
                trafficManager.PopulateParkingSlots();
            }
            else
            {
                trafficManager.PopulateParkingSlotsFromSave();
                InGameSaveManager.LoadActors();
                InGameSaveManager.LoadSpecialEvent();
            }
        }

        // Real time is used because scaled time runs 15x faster; the state moves on once
        // SPEED_UP_TIME real seconds have passed.
        if (Time.realtimeSinceStartup >= start + SPEED_UP_TIME)
        {
            currentState = GameLevelControllerState.WaitForFadeIn;
        }
    }

    private void Initialize_Exit()
    {
        Robbery.IsActive = false;
        Belt.Instance.SetGlow(Belt.BeltElement.Revolver, false);
        Belt.Instance.revolver.GetComponent<Animator>().Play("Disabled");
        Debug.Log("[Game Level Controller] Initialization done (normal speed)");
        // Normal speed is restored before the fade-in reveals the scene.
        Time.timeScale = 1.0f;
        IsSpeedUpScale = false;

        // A loaded day keeps its saved clock and restores the parking-disallowed flag; a fresh day
        // resets the timer to the day's length and skips ahead to the configured start time.
        if (InGameSaveManager.tryToLoad)
        {
            Debug.LogFormat("[Game Level Controller] Day {0} time: {1}", Globals.CurrentDay, DaysHandler.GetDayTime());
            TrafficManager.Instance.IsParkingDisallowed = InGameSaveManager.DataToSave.IPD;
            
        }
        else
        {
            game.ResetTimer(0);
            game.ResetTimer(DaysHandler.GetDayTime());
            
            Debug.LogFormat("[Game Level Controller] Day {0} time: {1}", Globals.CurrentDay, DaysHandler.GetDayTime());
            game.SkipToTime(Game.MilitaryTimeToSeconds(GameSettings.CustomStartTime, 800));
        }

        game.screenFader.FadeIn();

        Globals.ProcessingEnabled = true;
    }

    private void WaitForFadeIn_Tick()
    {
        if (game.screenFader.IsClear())
        {
            currentState = GameLevelControllerState.PlayGame;
        }
    }

    private void PlayGame_Enter()
    {
        // The load request is consumed here, so a later pass through Initialize starts a fresh
        // day.
        InGameSaveManager.tryToLoad = false;

        // When a special event paused time, the pause is kept and only its flag is cleared;
        // otherwise time is unpaused.
        if (InGameSaveManager.eventPausedTime)
        {
            InGameSaveManager.eventPausedTime = false;
        }
        else
        {
            Game.Instance.PauseTime(false);
        }


        game.lastTimeSave = Game.CurrentGameTime();
        // Seeding lasth with the current value means the first save waits for the next rise:
        // entering at 845 gives 8, and the save fires once the time reaches 900.
        lasth = Game.CurrentGameTime() / 100;

        Debug.Log("[Game Level Controller] PlayGame_Enter");
        // A forced pause consumes its flag and leaves the parking lane stopped; otherwise the lane
        // resumes.
        if (CutsceneManager.ForcedLinePauseAsHell)
        {
            CutsceneManager.ForcedLinePauseAsHell = false;
        }
        else
        {
            trafficManager.IsParkingLaneStopped = false;
        }
        Menus.EnableInGameMenu(true);
    }

    private void PlayGame_Tick()
    {

        // Each rise of the time divided by 100 triggers one save attempt, run as a coroutine on
        // Game so it outlives this tick.
        if(Game.CurrentGameTime() / 100 > lasth)
        {
            // When the value just left is 17, every active story NPC is flagged dontSave before
            // that save is attempted.
            if(lasth == 17)
            {
                foreach (var item in Game.Instance.storyManager.ActiveEventsToSave)
                {
                    if (item.component.GetComponent<StoryNPC>() != null)
                    {
                        item.component.GetComponent<StoryNPC>().dontSave = true;
                    }
                }
            }
            Debug.Log("jest godzina " + Game.CurrentGameTime() + " wiec probuje zrobic save'a");
            Game.Instance.StartCoroutine(Game.Instance.TryToSave(true));
            
            lasth = Game.CurrentGameTime() / 100;
        }


        #region PROPER CODE
        // The day ends when the timer reaches zero or any end reason is set; only AbortNoFadeOut
        // skips the fade and goes straight to Finish.
        if (game.GetTime() == 0 || Globals.EndDay != Game.EndDayReasons.None)
        {
            noFadeout = false;
            
            switch (Globals.EndDay)
            {
                case Game.EndDayReasons.GameOver:
                    Debug.Log("[Game Level Controller] Game Over");
                    break;

                case Game.EndDayReasons.Abort:
                    Debug.Log("[Game Level Controller] Game aborted - finishing day");
                    break;

                case Game.EndDayReasons.AbortNoFadeOut:
                    Debug.Log("[Game Level Controller] Game aborted without fade out - finishing day");
                    noFadeout = true;
                    break;

                case Game.EndDayReasons.Restart:
                    Debug.Log("[Game Level Controller] Restarting day");
                    break;
            }

            if (game.GetTime() == 0)
            {
                Debug.Log("[Game Level Controller] Regular end of day - time is out");
            }

            // Subscribers are told before the state switch; with none, the event is null and the
            // call is skipped.
            if (EndDay != null)
            {
                EndDay();
            }

            if (!noFadeout)
            {
                currentState = GameLevelControllerState.WaitForFadeOut;
                game.screenFader.FadeOut();
            }
            else
            {
                currentState = GameLevelControllerState.Finish;
            }
        }

        // These checks run after the end-of-day test, so in a tick where several apply the last
        // one sets the state and FadeOut may be called more than once.
        if (LoadingFromGame)
        {
            currentState = GameLevelControllerState.WaitForFadeOut;
            game.screenFader.FadeOut();
        }

        // The paywall is shown once and its flag cleared, without leaving PlayGame.
        if (PayWallSet)
        {
            PayWall.Instance.ShowPayWall();
            PayWallSet = false;
        }

        if (BackToMainMenu)
        {
            currentState = GameLevelControllerState.WaitForFadeOut;
            game.screenFader.FadeOut();
        }
        #endregion
    }

    /// <summary>
    /// Takes effect only while PlayGame is ticking, since only PlayGame_Tick reads these flags.
    /// </summary>
    public void LoadForceFade()
    {
        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        LoadGameMenu.Instance.gameObject.SetActive(false);
        LoadGameMenu.Instance.confirmationWindow.Hide();
        LoadGameMenu.Instance.ClearContent();
        LoadingFromGame = true;
    }

    public void MainMenuForceFade()
    {
        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        BackToMainMenu = true;
    }

    public void PayWallForceFade()
    {
        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        PayWallSet = true;
    }


    private void PlayGame_Exit()
    {
        Menus.EnableInGameMenu(false);
        // Stops Game's coroutines, including any TryToSave still running from the hourly check.
        Game.Instance.StopAllCoroutines();
        Debug.Log("[Game Level Controller] PlayGame_Exit");
    }

    private void WaitForFadeOut_Tick()
    {
        if (game.screenFader.IsBlack())
        {
            currentState = GameLevelControllerState.Finish;
        }
    }

    private void Finish_Enter()
    {
        Debug.Log("[Game Level Controller] Finish_Enter");

        Globals.ClearCurrentScene();
        HardwareFX.CarLightsOff();
        Game.Instance.PC.AvatarTransform.gameObject.SetActive(false);
        Game.Instance.PC.ChangeState(PlayerState.Idle);

        if (NPCMarker.storyMarkers.Count > 0)
        {
            Debug.LogWarningFormat("[Game Level Controller] There's {0} undisposed marker(s) - purging", NPCMarker.storyMarkers.Count);
        }

        // Accidental cleanup in case of badly designed scene
        NPCMarker.storyMarkers.Clear();

        Globals.CarStats.Dump();

        // A pending load wins over every end reason: this object is deactivated, saves are pruned
        // using two fixed-position slices of the chosen save name, that file is loaded and any
        // running cutscene is force-quit; an empty save name does nothing further.
        if(LoadingFromGame)
        {
            LoadingFromGame = false;
            if(LoadGameMenu.saveName != string.Empty)
            {
                gameObject.SetActive(false);
                InGameSaveManager.RemoveUnneededSaves(LoadGameMenu.saveName.Substring(16, 2), LoadGameMenu.saveName.Substring(LoadGameMenu.saveName.Length - 9, 4));
                InGameSaveManager.LoadGameOnDemand(LoadGameMenu.savePath);
                if (Game.Instance.cutsceneManager && CutsceneManager.IsActive)
                {
                    Game.Instance.cutsceneManager.ForceQuit();
                }
            }
        }
        else if (Globals.EndDay == Game.EndDayReasons.Restart)
        {
            game.CurrentState = GameState.Briefing;
        }
        else if (Globals.EndDay == Game.EndDayReasons.GameOver)
        {
            game.CurrentState = GameState.GameOver;
        }
        else if (Globals.EndDay == Game.EndDayReasons.MainMenu)
        {
            game.CurrentState = GameState.MainMenu;
        }
        else
        {
            #region ANALYTICS
            // Time-out, Abort, AbortNoFadeOut and any other reason not matched above end here in
            // the debriefing, the only path that logs Gameplay Ended.
            Analytics.CustomEvent("Gameplay Ended", new Dictionary<string, object>
                    {
                        { "Day", Globals.CurrentDay }
                    });
            #endregion
        
            game.CurrentState = GameState.Debriefing;
        }
    }

    private void Finish_Tick()
    {
        // Finish does its work on entry; the next tick parks the machine in None, which has no
        // handlers here.
        currentState = GameLevelControllerState.None;
    }
}
