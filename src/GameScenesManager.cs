/*
 * Runs the top-level flow between scenes as a state machine over GameState: each state's Enter
 * loads its scene through the scenes map and sets the camera mode and in-game menu, while
 * Initialization and Splash use Tick to wait before moving on. Other code moves the flow by
 * calling ChangeState. Briefing_Enter is the hub for starting a day: it reads the one-shot flags
 * on Game or a restart reason, restores or resets global data and the current day, then sets up
 * the day and either loads the precinct or goes straight to Game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using System.Collections.Generic;
using Prime31.StateKitLite;

public enum GameState
{
    None,
    Initialization,
    Splash,
    MainMenu,
    Intro,
    Briefing,
    Game,
    Debriefing,
    GameOver,
    Credits
}

public class GameScenesManager : StateKitLite<GameState>
{
    /// <summary>
    /// While true, Initialization_Tick returns early each frame, holding the flow until the
    /// language is ready.
    /// </summary>
    public static bool waitForLanguage = false; 
    /// <summary>
    /// Maps scene ids used in code to scene names to load; every pair here is identical.
    /// </summary>
    public Dictionary<string, string> scenes = new Dictionary<string, string>()
    {
        { "intro", "intro" },
        { "splash", "splash" },
        { "menu", "menu" },
        { "precinct", "precinct" },
        { "game", "game" },
        { "debrief", "debrief" },
        { "gameover", "gameover" },
        { "credits", "credits" }
    };

    protected override void Awake()
    {
        base.Awake();
        // Starts idle; nothing happens until ChangeState moves the flow.
        initialState = GameState.None;
    }

    void LoadScene(string sceneid)
    {
        // An unknown id only logs an error and leaves the current scene loaded.
        if (scenes.ContainsKey(sceneid))
        {
            Debug.Log("[Scene Manager] Loading scene: " + sceneid + " [" + scenes[sceneid] + "]");
            SceneManager.LoadScene(scenes[sceneid]);
        }
        else
        {
            Debug.LogError("[Scene Manager] Scene: " + sceneid + "not defined in scene set");
        }
    }

    public GameState GetCurrentState()
    {
        return currentState;
    }

    public void ChangeState(GameState state)
    {
        Debug.Log(string.Format("[Scene Manager] State: {0}", state));
        currentState = state;
    }

    void Initialization_Tick()
    {
        if(waitForLanguage)
        {
            Debug.Log("[Strings]Initialization_Tick() waitForLanguage");
            return;
        }
        Debug.Log("[GameScenesManager]Initialization_Tick() LocaleID: " + GameSettings.LocaleID);
        Strings.ChangeLanguage(Strings.CodeToLanguage(GameSettings.LocaleID));



        #region ANALYTICS

        Analytics.CustomEvent("App Started", new Dictionary<string, object>
                    {
                        { "Version", Build.Version.VersionString },
                        { "ExpoMode", GameSettings.ExpoMode },
                        { "DemoDays", GameSettings.DemoDays },
                    });

        #endregion

        if (GameSettings.MuteSounds)
        {
            Sounds.PostEvent("Mute_All", null);
            Debug.Log("[Scene Manager] Sounds muted");
        }


        // Custom launch settings go straight to the briefing without refreshing the save list;
        // otherwise the splash runs unless skipped or in expo mode.
        if (GameSettings.CustomLaunchSettings)
        {
            ChangeState(GameState.Briefing);
        }
        else
        {
            Globals.UpdateSaveGameList();

            if (GameSettings.SkipSplash || GameSettings.ExpoMode)
            {
                ChangeState(GameState.MainMenu);
            }
            else
            {
                ChangeState(GameState.Splash);
            }

        }
    }

    void Splash_Enter()
    {
        Debug.Log("[Scene Manager] Splash_Enter");
        LoadScene("splash");
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Normal);
        Menus.EnableInGameMenu(false);
    }

    void Splash_Tick()
    {
        if (SplashScreens.Done)
        {
            ChangeState(GameState.MainMenu);
        }
    }

    void MainMenu_Enter()
    {
        Debug.Log("[Scene Manager] MainMenu_Enter");
        LoadScene("menu");
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Menu);
        // Entering the menu wipes all flags and variables, so no state from a previous session
        // reaches the next one.
        Globals.ClearAllFlags();
        Globals.ClearLocalVariables();
        Globals.ClearGlobalVariables();
        Globals.ClearGameVariables();
    }

    void Intro_Enter()
    {
        Debug.Log("[Scene Manager] Intro_Enter");
        Analytics.CustomEvent("New Game");
        LoadScene("intro");
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Normal);
        Menus.EnableInGameMenu(false);
    }

    void Credits_Enter()
    {
        Debug.Log("[Scene Manager] Credits_Enter");
        Sounds.PostEvent("Stop_All", null);
        LoadScene("credits");
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Normal);
        Menus.EnableInGameMenu(false);
    }

    void Briefing_Enter()
    {
        Debug.Log("[Scene Manager] Briefing_Enter");

        // Only the first matching branch runs, and each one-shot flag is cleared after use so the
        // next briefing doesn't repeat it; continue loads the last save, falling back to day 1 if
        // there is none, and a specific-day load then overrides the day number.
        if (Game.IsContinueGame || Game.IsLoadSpecificDay)
        {
            RestoreDefaultData();
            if (Globals.LoadLastSaveGame() == null)
            {
                Globals.CurrentDay = 1;
            }
            if (Game.IsLoadSpecificDay)
            {
                Globals.CurrentDay = MainMenu.dayToLoad;
            }

            InGameSaveManager.RemoveUnneededSaves(Globals.CurrentDay.ToString(), "700");

            #region ANALYTICS
            Analytics.CustomEvent("Continue Game", new Dictionary<string, object>
                { 
                    { "Day", Globals.CurrentDay }
                });
            #endregion

            Game.IsContinueGame = false;
            Game.IsLoadSpecificDay = false;
        }
        else if (Game.IsRewindDay)
        {
            // Rewind prunes saves, clears data and loads the save at RewindTimeIndex, falling back
            // to day 1 when that load returns null.
            InGameSaveManager.RemoveUnneededSaves((Game.RewindTimeIndex + 2).ToString(), "700");

            RestoreDefaultData();

            #region ANALYTICS
            Analytics.CustomEvent("Rewind Time", new Dictionary<string, object>
            {
                { "Day From", Globals.CurrentDay },
                { "Day To", Game.RewindTimeIndex }
            });
            #endregion
            if (Globals.LoadSpecificSaveGame(Game.RewindTimeIndex, false) == null)
            {
                Globals.CurrentDay = 1;
            }
            Game.IsRewindDay = false;
        }
        else if (Game.IsNewGame)
        {
            // A new game wipes all saved games and starts at day 1.
            InGameSaveManager.RemoveUnneededSaves("1", "700");

            RestoreDefaultData();
            Globals.ClearSavedGames();
            Globals.CurrentDay = 1;
            Game.IsNewGame = false;
        }
        else if (Game.IsLoadGame)
        {
            Debug.LogError("That shouldnt happen");
            InGameSaveManager.RemoveUnneededSaves(Game.Instance.dayToLoad.ToString(), "700");
            Globals.LoadSpecificSaveGame(Game.Instance.dayToLoad, true);
            Game.IsLoadGame = false;
        }

        else if (Globals.EndDay == Game.EndDayReasons.Restart)
        {
            // A restart on day 1 wipes saves and clears the story tab; on a later day the last
            // save is reloaded, and the current day number is kept if no save exists.
            InGameSaveManager.RemoveUnneededSaves(Globals.CurrentDay.ToString(), "700");
            if (Globals.CurrentDay == 1)
            {
                Notebook.ForceClearTab(Notebook.Tabs.Story);
                RestoreDefaultData();
                Globals.ClearSavedGames();
                Globals.CurrentDay = 1;
            }
            else
            {
                int currentDay = Globals.CurrentDay;
                RestoreDefaultData();
                if (Globals.LoadLastSaveGame() == null)
                {
                    Globals.CurrentDay = currentDay;
                }
            }
            
        }

        // Runs after every branch, and also when none matched, before the day is set up.
        Globals.ResetDailyVariables();
        DaysHandler.SetupDay();

        Notes.LoadNotes();
        Notebook.Clear();

        Sounds.PostEvent("Stop_All", null);

        // Skipping the briefing changes state from inside Enter, so Game_Enter loads the game
        // scene directly and the precinct is never loaded.
        if (GameSettings.SkipBriefing)
        {
            Debug.Log("[Scene Manager] Skipping briefing");
            ChangeState(GameState.Game);
        }
        else
        {
            LoadScene("precinct");
            Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Precinct);
        }
    }

    void Briefing_Exit()
    {
        // Runs on any exit from Briefing, including the skip above.
        BriefingNotebook.Hide();
    }

    /// <summary>
    /// Clears the same four stores as MainMenu_Enter.
    /// </summary>
    private void RestoreDefaultData()
    {
        Globals.ClearAllFlags();
        Globals.ClearLocalVariables();
        Globals.ClearGlobalVariables();
        Globals.ClearGameVariables();
    }

    void Game_Enter()
    {
        Debug.Log("[Scene Manager] Game_Enter");
        LoadScene("game");
        Sounds.PostEvent("Set_State_Exterior", null);
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Game, GameCamera.Scenes.Game);
        Globals.ClearDailyFlags();
        Globals.ClearLocalVariables();

        // Day 1 zeroes the bribe and achievement counters, which are kept as global variables
        // across later days.
        if (Globals.CurrentDay == 1)
        {
            Globals.SetGlobalVariable("bribes", 0);
            Globals.SetGlobalVariable("achv_bribe", 0);
            Globals.SetGlobalVariable("achv_ticket", 0);
            Globals.SetGlobalVariable("achv_arrest", 0);
        }
    }

    void Game_Exit()
    {
        Debug.Log("[Scene Manager] Game_Exit");
        HardwareFX.CarLightsOff();
        // Cleared on leaving the game scene, whichever state comes next.
        Globals.ActualGame = false;
        CustomCursor.Instance.SetDefaultCursor(CustomCursor.Cursors.Arrow);
    }

    void Debriefing_Enter()
    {
        Debug.Log("[Scene Manager] Debriefing_Enter");
        LoadScene("debrief");
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.Debriefing);
        Menus.EnableInGameMenu(true);
    }

    void GameOver_Enter()
    {
        Debug.Log("[Scene Manager] GameOver_Enter");
        LoadScene("gameover");
        Game.Instance.gameCamera.ChangeMode(GameCamera.Modes.Fixed, GameCamera.Scenes.GameOver);
    }
}
