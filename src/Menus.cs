/*
 * Runs the in-game pause menu as a StateKitLite state machine keyed by InGameMenuState: assigning
 * currentState runs the matching X_Exit of the old state and X_Enter of the new one, and X_Tick
 * runs each frame. Button handlers either change state directly or open the confirmation window
 * and register accept and cancel callbacks that change state. Each frame, Update handles Shift+R
 * and Escape, then UpdateButtons recomputes the pause, play and back buttons from the menu state,
 * the static inGameEnabled flag and Game's state. The blocker image and the disableBlocker flag
 * are shared by the Options and RewindTime screens and the confirmation callbacks. A single static
 * instance backs Instance and SavingText.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.StateKitLite;
using TMPro;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.Analytics;

public class Menus : StateKitLite<InGameMenuState>
{
	public GameObject menuContainer;
	public GameObject topMenu;
	public GameObject optionsMenu;
	public GameObject mobileOptionsMenu;
	public GameObject rewindTime;
	public RewindTimeMenu rewindTimeMenu;
	public TextMeshProUGUI confirmationText;
	public ConfirmationWindow confirmationWindow;
	public Button pauseButton;
	public Button playButton;
	public Button backToMenu;
	public Replay replayKit;
	public Image blocker;
	/// <summary>
	/// Records whether Restart or Menu opened the confirmation window, so that ConfirmationCancel
	/// can return focus to that button on TV platforms.
	/// </summary>
	private LastPressedButton lastBtn;

	public TextMeshProUGUI savingText;
	
	/// <summary>
	/// Set when a screen turned the blocker on itself, so that RewindTime_Exit and the confirmation
	/// callbacks turn it off only in that case.
	/// </summary>
	public bool disableBlocker = false;

	//=============================================================================================

	static bool inGameEnabled = false;
	static Menus _instance;

	//=============================================================================================

	public static TextMeshProUGUI SavingText
	{
		// Reads through _instance, so it throws a NullReferenceException if no Menus has run Awake
		// yet.
		get => _instance.savingText;
		set => _instance.savingText = value;
	}

	/// <summary>
	/// When false, UpdateButtons hides the pause and play buttons, and neither PauseButtonClicked
	/// nor Escape will open the menu.
	/// </summary>
	public static void EnableInGameMenu(bool enabled)
	{
		inGameEnabled = enabled;
	}

	//=============================================================================================
	// properties

	public InGameMenuState GetCurrentState()
	{
		return currentState;
	}

	//=============================================================================================
	// public static

	public static Menus Instance
	{
		get
		{
			return _instance;
		}
		private set
		{
			// A second Menus only logs an error here; it still replaces the stored instance.
			if ( _instance != null )
			{
				Debug.LogError("[Menus] Singleton already set");
			}
			_instance = value;
		}
	}

	//=============================================================================================
	// StateKitLite overrides
	
	protected override void Awake()
	{
		Instance = this;
		base.Awake();

		// Every button starts hidden; UpdateButtons shows the right ones from the first Update.
		blocker.enabled = false;
		pauseButton.gameObject.SetActive(false);
		playButton.gameObject.SetActive(false);
		backToMenu.gameObject.SetActive(false);
		replayKit.gameObject.SetActive(false);
		// Starts the machine in Initialized, whose enter step clears autosave data and moves
		// straight on to Hidden.
		initialState = InGameMenuState.Initialized;
	}
	
	//=============================================================================================
	// public
	
	public void ChangeState(InGameMenuState state)
	{
		currentState = state;
	}

	//=============================================================================================
	// public

	public void BackToMenuBtnHandler()
	{
		Game.Instance.CurrentState = GameState.MainMenu;
		backToMenu.gameObject.SetActive(false);
	}

	//=============================================================================================
	// private

	void UpdateButtons()
	{
		// The switch sets the buttons from the menu state, and the block below then overrides them
		// by game state.
		if (inGameEnabled)
		{
			switch (currentState)
			{
				case InGameMenuState.Initialized:
					pauseButton.gameObject.SetActive(false);
					backToMenu.gameObject.SetActive(false);
					playButton.gameObject.SetActive(false);
					break;
				case InGameMenuState.Hidden:
					if (Game.Instance.CurrentState == GameState.GameOver)
					{
						pauseButton.gameObject.SetActive(false);
						backToMenu.gameObject.SetActive(true);
					}
					else
					{
						pauseButton.gameObject.SetActive(true);
						backToMenu.gameObject.SetActive(false);
					}
					playButton.gameObject.SetActive(false);
					break;
				case InGameMenuState.TopMenu:
					pauseButton.gameObject.SetActive(false);
					backToMenu.gameObject.SetActive(false);
					playButton.gameObject.SetActive(true);
					break;
				case InGameMenuState.ExitToMainMenu:
					pauseButton.gameObject.SetActive(false);
					backToMenu.gameObject.SetActive(false);
					playButton.gameObject.SetActive(true);
					break;
				default:
					pauseButton.gameObject.SetActive(false);
					backToMenu.gameObject.SetActive(false);
					playButton.gameObject.SetActive(false);
					break;
			}
		}
		else
		{
			pauseButton.gameObject.SetActive(false);
			playButton.gameObject.SetActive(false);
		}
		
		// In Briefing, Debriefing and Game this forces the pause button visible even when
		// inGameEnabled is false or the top menu is open. For example, in TopMenu during Game,
		// both play and pause end up shown.
		if(Game.Instance.CurrentState == GameState.Briefing || Game.Instance.CurrentState == GameState.Debriefing || Game.Instance.CurrentState == GameState.Game || Game.Instance.CurrentState == GameState.GameOver)
		{
			if (Game.Instance.CurrentState == GameState.GameOver)
			{
				// In GameOver, this overrides the Hidden case above: the back button stays only
				// when the reason is "pay_wall".
				if(Globals.GameOverReason == "pay_wall")
				{
					backToMenu.gameObject.SetActive(true);
				}
				else
				{
					backToMenu.gameObject.SetActive(false);
				}
			}
			else
			{
				pauseButton.gameObject.SetActive(true);
			}
		}
	}

	private void Initialized_Enter()
	{
		InGameSaveManager.ClearAutoSaveData();
		
		optionsMenu.GetComponent<OptionsMenu>().Init();
		// HideAllMenus activates the container, so it has to be deactivated again right after.
		HideAllMenus();
		menuContainer.gameObject.SetActive(false);
		ChangeState(InGameMenuState.Hidden);
	}
	
	public void Achievement_Button()
	{
		Debug.LogError("Achievement_Button");
		
		TelteVel.GamingPlatformManager.Achievements.ShowNativeAchievementUi();
	}
	
	public void GooglePlay_Button()
	{
		Debug.LogError("GooglePlay_Button");
		confirmationWindow.Show("M_MAINMENU_RESIGN_TO_GAMING_PLATFORM", true, string.Empty, true);
		// Accepting deletes the TryLogin key and shows a restart notice; cancelling stores 0 under
		// that key instead.
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ResignToGamingPlatform);
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, RejectResigningToGamingPlatform);
	}
	
	public void ResignToGamingPlatform()
	{
		PlayerPrefs.DeleteKey("TryLogin");
		confirmationWindow.Hide();
		
		confirmationWindow.Show("M_MAINMENU_RESTART_INFO", true, string.Empty, false);
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, AcceptInfoPopUp);
	}
	
	public void AcceptInfoPopUp()
	{
		confirmationWindow.Hide();
	}
	
	public void RejectResigningToGamingPlatform()
	{
		PlayerPrefs.SetInt("TryLogin", 0);
		confirmationWindow.Hide();
	}

	private void ExitToMainMenu_Enter()
	{
		// The end-day reason is set before Hidden_Enter unpauses the game. During gameplay the
		// level controller's fade carries out the switch; in other states Game changes to MainMenu
		// at once.
		Globals.EndDay = Game.EndDayReasons.MainMenu;
		ChangeState(InGameMenuState.Hidden);
		Notebook.ForceClearTab(Notebook.Tabs.Notes);
		Notebook.ForceClearTab(Notebook.Tabs.Story);
		Globals.ClearCurrentScene();
		Analytics.CustomEvent("Exit To Main Menu");
		
		if (Game.Instance.CurrentState == GameState.Game)
		{
			GameLevelController.Instance.MainMenuForceFade();
		}
		else
		{
			Game.Instance.CurrentState = GameState.MainMenu;
		}
	}

	private void Hidden_Enter()
	{
		// Every path that closes the menu passes through here, so this is where the game is
		// unpaused.
		Game.Instance.SetPause(false, false);
		menuContainer.gameObject.SetActive(false);

		blocker.enabled = false;
	}

	private void TopMenu_Enter()
	{
		Game.Instance.SetPause(true, false);

		HideAllMenus();
		topMenu.gameObject.SetActive(true);
		
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			// Selects Continue and shows its highlighted sprite, so that controller focus is
			// visible as soon as the menu opens.
			topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Button>().Select();
			topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Image>().overrideSprite = topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Button>().spriteState.highlightedSprite;
		}

		blocker.enabled = true;
	}

	private void TopMenu_Tick()
	{
		// Removes the forced highlight once selection moves off Continue, so that only the button
		// with focus looks highlighted.
		if (topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Button>().gameObject !=
		    EventSystem.current.currentSelectedGameObject)
		{
			topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Image>().overrideSprite = null;
		}
	}

	private void Restart_Enter()
	{
		// Branches on the scene manager's state. In Game, only the end-day reason is set. In
		// Briefing, passing through None makes Briefing's enter step run again.
		if (Game.Instance.sceneManager.GetCurrentState() == GameState.Game)
		{
			Globals.EndDay = Game.EndDayReasons.Restart;
			ChangeState(InGameMenuState.Hidden);
		}
		else if (Game.Instance.sceneManager.GetCurrentState() == GameState.Briefing)
		{
			Notebook.Clear();
			BriefingNotebook.Hide();
			Globals.EndDay = Game.EndDayReasons.Restart;
			Game.Instance.sceneManager.ChangeState(GameState.None);
			Game.Instance.sceneManager.ChangeState(GameState.Briefing);
		}
		else if (Game.Instance.sceneManager.GetCurrentState() == GameState.Debriefing)
		{
			// The day is decremented before EndScene, so the analytics below report the lower
			// value: from day 5 the event sends Day 4.
			Globals.CurrentDay--;
			Globals.ClearLastSavedGame();
			Globals.EndDay = Game.EndDayReasons.Restart;
			Debrief.Instance.EndScene();
		}

		var analyticsKey = "Restart Day";
		var value = new Dictionary<string, object> { {"Day", Globals.CurrentDay} };
		Analytics.CustomEvent(analyticsKey, value);
		
		ChangeState(InGameMenuState.Hidden);
	}

	public void ContinueBtnHandler()
	{
		ChangeState(InGameMenuState.Hidden);
	}

	public void BackToMainMenu()
	{
		lastBtn = LastPressedButton.Menu;
		confirmationWindow.Show("M_MAINMENU_CONFIRMATION_NEW", true, string.Empty, true);
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationBackToMainMenu);
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationCancel);
	}

	public void ConfirmationBackToMainMenu()
	{
		// Undoes the blocker only when the Options or RewindTime screen enabled it, and leaves a
		// blocker the top menu owns alone.
		if (blocker.enabled && disableBlocker)
		{
			blocker.enabled = false;
			disableBlocker = false;
		}
		
		// The belt is deactivated before the exit state runs, just as in ConfirmationRestartDay.
		Belt.Instance.IsActive = false;
		confirmationWindow.Hide();
		ChangeState(InGameMenuState.ExitToMainMenu);
	}

	void ConfirmationCancel()
	{
		if (blocker.enabled && disableBlocker)
		{
			blocker.enabled = false;
			disableBlocker = false;
		}
		
		confirmationWindow.Hide();
		// On TV the cancelled window leaves no selection, so focus goes back to whichever top-menu
		// button opened it.
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			if (lastBtn == LastPressedButton.Restart)
			{
				topMenu.GetComponent<TopMenu>().restartText.transform.parent.GetComponent<Button>().Select();
			}
			else if (lastBtn == LastPressedButton.Menu)
			{
				topMenu.GetComponent<TopMenu>().mainText.transform.parent.GetComponent<Button>().Select();
			}
		}
	}

	/// <summary>
	/// Leaves the container active while closing every sub-screen. Callers that want nothing shown
	/// must deactivate the container afterwards.
	/// </summary>
	public void HideAllMenus()
	{	
		menuContainer.gameObject.SetActive(true);
		topMenu.gameObject.SetActive(false);
		mobileOptionsMenu.gameObject.SetActive(false);
		rewindTime.SetActive(false);
		confirmationWindow.Hide();
	}
	
	public void ExitBtnHandler()
	{
		ChangeState(InGameMenuState.ExitToMainMenu);
	}
	
	public void OptionsBtnHandler()
	{
		ChangeState(InGameMenuState.Options);
	}
	
	public void RewindTimeBtnHandler()
	{
		ChangeState(InGameMenuState.RewindTime);
	}
	
	public void RestartDayBtnHandler()
	{
		lastBtn = LastPressedButton.Restart;
		confirmationWindow.Show("M_RESTARTDAY_CONFIRMATION_NEW", true, "Restart Day", true);
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationRestartDay);
		confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationCancel);
	}

	public void LoadGameBtnHandler()
	{
		if (LoadGameMenu.Instance == null)
		{
			Debug.LogError("Instance");
		}

		if (LoadGameMenu.Instance.gameObject == null)
		{
			Debug.LogError("gameobject");
		}
		// The load screen is activated before entering LoadGame, and Update ignores Escape while
		// in that state.
		LoadGameMenu.Instance.gameObject.SetActive(true);
		ChangeState(InGameMenuState.LoadGame);
	}

	private void ConfirmationRestartDay()
	{
		Belt.Instance.IsActive = false;
		confirmationWindow.gameObject.SetActive(false);
		ChangeState(InGameMenuState.Restart);
	}
	
	private void Options_Enter()
	{
		HideAllMenus();
		// disableBlocker is set only when this screen turned the blocker on. A blocker already on
		// from the top menu stays marked as not owned.
		if(!blocker.enabled)
		{
			blocker.enabled = true;
			disableBlocker = true;
		}
		
		mobileOptionsMenu.gameObject.SetActive(true);
	}

	private void Options_Exit()
	{
		// Unlike the other exits, this turns the blocker off whenever it is on, whatever
		// disableBlocker holds.
		if (blocker.enabled)
		{
			blocker.enabled = false;
			disableBlocker = false;
		}

		// The static delegate may be unassigned, hence the null check.
		if (OptionsMenu.ResetButtonsNavigation != null)
		{
			OptionsMenu.ResetButtonsNavigation();
		}
	}

	private void NewGame_Enter()
	{
		HideAllMenus();
	}

	private void RewindTime_Enter()
	{
		HideAllMenus();
		
		if (!blocker.enabled)
		{
			blocker.enabled = true;
			disableBlocker = true;
		}
		
		rewindTime.gameObject.SetActive(true);
		rewindTimeMenu.Init();
	}

	private void RewindTime_Exit()
	{
		// Turns off only a blocker that RewindTime_Enter switched on itself.
		if (blocker.enabled && disableBlocker)
		{
			blocker.enabled = false;
			disableBlocker = false;
		}
	}

	//=============================================================================================
	// public

	public void LoadDay(int num)
	{
		// The day number and the load flag are stored on Game before the state change, so that
		// LoadDay_Enter's switch to Briefing can pick them up.
		Game.Instance.dayToLoad = num;
		Game.IsLoadGame = true;
		ChangeState(InGameMenuState.LoadDay);
	}

	//=============================================================================================
	// private

	private void LoadDay_Enter()
	{
		Game.Instance.CurrentState = GameState.Briefing;
		ChangeState(InGameMenuState.Hidden);
	}
	
	//=============================================================================================
	// public

	public void ForceQuitToMenu()
	{
		// The current scene is cleared only during gameplay. In expo mode, all saves are wiped and
		// play restarts at day 1.
		if (Game.Instance.CurrentState == GameState.Game)
		{
			Globals.ClearCurrentScene();
		}
		
		if (GameSettings.ExpoMode)
		{
			Globals.ClearSavedGames();
			Globals.CurrentDay = 1;
		}
		Globals.EndDay = Game.EndDayReasons.MainMenu;
		// Entering Hidden first unpauses the game and closes the menu before Game moves to
		// MainMenu.
		ChangeState(InGameMenuState.Hidden);
		Game.Instance.CurrentState = GameState.MainMenu;
	}

	public void PauseButtonClicked()
	{
		// The menu opens only from Initialized or Hidden while the game is unpaused, time skipping
		// is off and beatCat is false.
		if (GetCurrentState() == InGameMenuState.Initialized || GetCurrentState() == InGameMenuState.Hidden)
		{
			if (inGameEnabled && !Game.IsPaused && !SkipTime.IsActive && !Game.Instance.beatCat)
			{
				ChangeState(InGameMenuState.TopMenu);
				
				if (Game.isTvOS || Game.IsAndroidTV)
				{
					topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Button>().Select();
					topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Image>().overrideSprite = topMenu.GetComponent<TopMenu>().continueText.transform.parent.GetComponent<Button>().spriteState.highlightedSprite;
				}
				return;
			}
		}
		
		// When the menu does not open, each condition's result is logged on its own, so the log
		// shows which one blocked it.
		Debug.LogError(GetCurrentState() == InGameMenuState.Initialized);
		Debug.LogError(GetCurrentState() == InGameMenuState.Hidden);
		Debug.LogError(inGameEnabled);
		Debug.LogError(!Game.IsPaused);
		Debug.LogError(!SkipTime.IsActive);
		Debug.LogError(!Game.Instance.beatCat);
	}

	public void PlayButtonClicked()
	{
		ChangeState(InGameMenuState.Hidden);
	}

	protected override void Update()
	{
		base.Update();

		// Shift+R force-quits from any menu state, even LoadGame.
		if (GlobalInput.GetKey(KeyCode.LeftShift) && GlobalInput.GetKeyDown(KeyCode.R))
		{
			ForceQuitToMenu();
		}
		
		if (GetCurrentState() != InGameMenuState.LoadGame)
		{
			if (GlobalInput.GetKeyDown(KeyCode.Escape))
			{
				if (inGameEnabled && !SkipTime.IsActive && !Game.Instance.beatCat)
				{
					if ((GetCurrentState() == InGameMenuState.Initialized || GetCurrentState() == InGameMenuState.Hidden) && !Game.IsPaused)
					{
						// When the menu is already open, or the game is paused, Escape closes the
						// menu and resumes the game instead.
						ChangeState(InGameMenuState.TopMenu); 
					}
					else
					{
						// Any other state, such as Options, RewindTime or TopMenu, or a paused
						// game, goes to Hidden; the screen's exit step runs first, then
						// Hidden_Enter unpauses.
						ChangeState(InGameMenuState.Hidden);
					}
				}
			}
		}
	
		UpdateButtons();
		
		// The arrow cursor is used while any menu screen is up; otherwise the default cursor is
		// restored.
		if (menuContainer.activeInHierarchy)
		{
			CustomCursor.Instance.SetLocalCursor(CustomCursor.Cursors.Arrow);
		}
		else
		{
			CustomCursor.Instance.RestoreDefaultCursor();
		}
	}
}
