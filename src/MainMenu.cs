/*
 * Runs the game's front-end flow as a state machine. At startup it waits for the in-app purchase
 * service, fades in, may show a demo pop-up, asks about signing in to the gaming platform,
 * synchronizes cloud saves and waits for a tap before the menu buttons appear. Button handlers
 * store a pending FinishActions value and move to WaitForFadeOut; once the screen is black,
 * Finish_Enter carries that action out through Game and InGameSaveManager and parks the machine in
 * None. Every state change in the class goes through CheckButtonsEveryState, which refreshes the
 * Continue, Rewind and Load buttons from the save lists before it sets currentState. Static flags
 * stop the first-run pop-up and sign-in steps from running again when the menu returns later in
 * the same run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Analytics;
using System.Collections.Generic;
using LanleTix;
using TelteVel;
using TMPro;

/// <summary>
/// The StateKitLite base class calls methods named after the current state with _Enter, _Tick and
/// _Exit suffixes, so the state methods below are reached by name, not by direct calls.
/// </summary>
public	class	MainMenu	:	Prime31.StateKitLite.StateKitLite<MainMenuStates>
{
	#region	Singleton
	private	static	MainMenu	_instance;
	/// <summary>
	/// The setter logs an error on a second assignment but still replaces the stored instance, so
	/// the most recently awakened menu wins.
	/// </summary>
	public	static	MainMenu	Instance
	{
		get	{	return	_instance;	}
		private	set
		{
			if(_instance	!=	null)	Debug.LogError("[MainMenu] Singleton already set");
			_instance	=	value;
		}
	}
	#endregion

	public	TMP_InputField	dayField;
	/// <summary>
	/// Static, so the parsed day outlives this object. It is a different field from
	/// Game.Instance.dayToLoad, which DayBtnHandler sets.
	/// </summary>
	public	static	int	dayToLoad;

	public	Button	buyFullGameBtn;

	public	Button	profileBtn;
	public	Button	optionsBtn;
	public	Button	creditsBtn;
	public	Button	continueBtn;
	public	Button	newGameBtn;
	public	Button	loadGameBtn;
	public	Button	rewindBtn;

	public	GameObject	mainMenu;
	public	int	chosenDay;

	public	GameObject	synchronizing;
	public	Image	synchronizingFill;
	public	GameObject	tapToContinue;

	public	GameObject	profilePanel;

	//Buttons for days
	private	Button[]	dayBtns;

	[Tooltip("Obiekty które występują w menu ale nie są ustawiane przez layouty. Referencje, żeby można je było włączać i wyłączać razem z menu")]
	public GameObject[] additionalObjects;

	/// <summary>
	/// The action Finish_Enter carries out once the fade-out completes. Button handlers set it
	/// before they enter WaitForFadeOut.
	/// </summary>
	private enum FinishActions
	{
		NewGame,
		ContinueGame,
		RewindDay,
		Credits,
		Quit,
		LoadGame
	}

	private	FinishActions	finishAction;

	/// <summary>
	/// Taken from Game.Instance in Start. Without a Game instance it stays null.
	/// </summary>
	private	ScreenFader	fader;

	private	Vector3	_lastMousePosition;

	protected	override	void	Awake()
	{
		base.Awake();
		Instance						=		this;

		// None is an idle state. Nothing runs until Start moves the machine to Initialize.
		initialState					=		MainMenuStates.None;
		// The built-in colour transitions are switched off because the class paints the graphics
		// and texts itself with normalColor, disabledColor or the colour bank.
		continueBtn.GetComponent<Button>().transition = Selectable.Transition.None;
		newGameBtn.GetComponent<Button>().transition = Selectable.Transition.None;
		rewindBtn.GetComponent<Button>().transition = Selectable.Transition.None;
		loadGameBtn.GetComponent<Button>().transition = Selectable.Transition.None;
		optionsBtn.GetComponent<Button>().transition = Selectable.Transition.None;
		creditsBtn.GetComponent<Button>().transition = Selectable.Transition.None;
		profileBtn.GetComponent<Button>().transition = Selectable.Transition.None;
	}

	/// <summary>
	/// The single transition point. It refreshes button availability, then assigns the new state.
	/// </summary>
	private void CheckButtonsEveryState(MainMenuStates newState)
	{
		Debug.LogWarning(newState);

		// The save list is read again on every transition, so a save that was created or deleted
		// is reflected at the next state change.
		int howManyGames = Globals.UpdateSaveGameList();

		if (continueBtn != null)
		{
			// Continue needs either a listed save game or an in-game save. Rewind needs only the
			// former, and Load only the latter.
			if (howManyGames > 0 || InGameSaveManager.AreThereSavesToLoad())
			{
				continueBtn.interactable = true;
				continueBtn.targetGraphic.color = normalColor;
			}
			else
			{
				continueBtn.interactable = false;
				continueBtn.targetGraphic.color = disabledColor;
			}
		}

		if (rewindBtn != null)
		{
			if (howManyGames > 0)
			{
				rewindBtn.interactable = true;
				rewindBtn.targetGraphic.color = normalColor;
			}
			else
			{
				rewindBtn.interactable = false;
				rewindBtn.targetGraphic.color = disabledColor;
			}
		}

		if (loadGameBtn != null)
		{
			if (InGameSaveManager.AreThereSavesToLoad())
			{
				loadGameBtn.interactable = true;
				loadGameBtn.targetGraphic.color = normalColor;
			}
			else
			{
				loadGameBtn.interactable = false;
				loadGameBtn.targetGraphic.color = disabledColor;
			}
		}

		// Assigned last, after the buttons are refreshed. This assignment is what makes the base
		// class run the old state's _Exit and the new state's _Enter.
		currentState = newState;
	}

	void	Start()
	{
		if(Game.Instance != null && Game.Instance.screenFader != null)
		{
			fader			=		Game.Instance.screenFader;

			fader.Black();
		}

		// Entering Initialize chains at once into WaitForGooglePlayPurchas, so the startup
		// sequence begins inside this call, before the hiding lines below run.
		CheckButtonsEveryState(MainMenuStates.Initialize);

		// All menu visuals start hidden. The startup states reveal them later.
		if(mainMenu != null)		mainMenu.SetActive(false);
		SetAdditionalObjects(false);
		if(tapToContinue != null) tapToContinue.SetActive(false);
		if (synchronizing != null) synchronizing.SetActive(false);
		if (profilePanel != null) profilePanel.SetActive(false);
	}	

	public void checkButtons()
	{

	}

	public MainMenuStates GetCurrentState()
	{
		return currentState;
	}

	private	void	Initialize_Enter()
	{
		Debug.Log("[Main Menu] Initialization");

		// The transition runs before the Expo and custom-launch overrides below, so the button
		// refresh inside it cannot re-enable Continue and Load at this point.
		CheckButtonsEveryState(MainMenuStates.WaitForGooglePlayPurchas);

		if(GameSettings.ExpoMode)
		{
			continueBtn.interactable = false;
			ColorFixBack(continueBtn.gameObject);
			loadGameBtn.interactable = false;
			ColorFixBack(loadGameBtn.gameObject);
		}

		if(GameSettings.CustomLaunchSettings)
		{
			continueBtn.interactable = false;
			ColorFixBack(continueBtn.gameObject);
			loadGameBtn.interactable = false;
			ColorFixBack(loadGameBtn.gameObject);
		}

		Analytics.CustomEvent("Menu Started");

		Menus.EnableInGameMenu(false);
	}

	/// <summary>
	/// Returns from the profile chooser to ShowMenu and refreshes the buttons.
	/// </summary>
	public void cancelChangeProfile()
	{
		CheckButtonsEveryState(MainMenuStates.ShowMenu);
	}


	#region Color Handling
	/// <summary>
	/// If the object has a MenuButtonsColorBank, its standard colour is applied at once to every
	/// TextMeshPro text under it. Otherwise each text is cross-faded to white over 0.1 seconds,
	/// ignoring time scale and including alpha.
	/// </summary>
	private void ColorFix(GameObject obj)
	{
		if (obj.GetComponent<MenuButtonsColorBank>())
		{
			TextMeshProUGUI[] texts = obj.GetComponentsInChildren<TextMeshProUGUI>();

			for (int i = 0; i < texts.Length; i++)
			{
				texts[i].color = obj.GetComponent<MenuButtonsColorBank>().getStandardColor();
			}
		}
		else
		{
			TextMeshProUGUI[] texts = obj.GetComponentsInChildren<TextMeshProUGUI>();

			for (int i = 0; i < texts.Length; i++)
			{
				texts[i].ForceMeshUpdate();
				texts[i].CrossFadeColor(Color.white, 0.1f, true, true);
			}
		}
	}

	/// <summary>
	/// Same as ColorFix, but with the bank's disabled colour or grey. Initialize_Enter uses it to
	/// grey out Continue and Load.
	/// </summary>
	private void ColorFixBack(GameObject obj)
	{
		if (obj.GetComponent<MenuButtonsColorBank>())
		{
			TextMeshProUGUI[] texts = obj.GetComponentsInChildren<TextMeshProUGUI>();

			for (int i = 0; i < texts.Length; i++)
			{
				texts[i].color = obj.GetComponent<MenuButtonsColorBank>().getDisabledColor();
			}
		}
		else
		{
			TextMeshProUGUI[] texts = obj.GetComponentsInChildren<TextMeshProUGUI>();

			for (int i = 0; i < texts.Length; i++)
			{
				texts[i].ForceMeshUpdate();
				texts[i].CrossFadeColor(Color.grey, 0.1f, true, true);
			}
		}
	}
	#endregion

	/// <summary>
	/// Seconds left for WaitForGooglePlayPurchas. The tick subtracts from this field directly, so
	/// it counts down from the inspector value.
	/// </summary>
	public float WaitForGooglePlayTimeOut = 5f;
	/// <summary>
	/// Seconds the demo pop-up stays up before the tap prompt is offered. It is also decremented in
	/// place.
	/// </summary>
	public float DemoPopUpShowTime = 2f;

	/// <summary>
	/// Creates the platform subsystems and subscribes to both billing callbacks. The state then
	/// waits in its tick.
	/// </summary>
	private void WaitForGooglePlayPurchas_Enter()
	{
		Debug.LogWarning("WaitForGooglePlayPurchas_Enter");

		LanleTix.Singleton<TelteVel.GamingPlatformManager>.Me.InternalImplementation.CreateSubsystems();

		AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += CanCheckInApp;
		AndroidInAppPurchaseManager.ActionBillingSetupFinished += CanSetupBilling;

	}

	/// <summary>
	/// A fallback poll started only after a billing failure. It checks every 0.1 seconds until the
	/// purchase service reports initialized or the timer reaches 3, which takes about 30 polls.
	/// </summary>
	IEnumerator WaitForAsync()
	{
		Debug.Log("WaitForAsync START");

		float timer = 0f;
		while (true)
		{
			yield return new WaitForSeconds(0.1f);
			timer += 0.1f;
			if (TelteVel.GamingPlatformManager.InAppPurchases.Initialized || timer >= 3f)
			{
				// Set on both exits, so the waiting tick moves on whether or not initialization
				// succeeded.
				CantCheckInApp = true;
				break;
			}
		}
		Debug.Log("WaitForAsync EXIT");
	}

	/// <summary>
	/// A successful result needs no action here because the tick reads Initialized directly.
	/// </summary>
	private void CanCheckInApp(BillingResult obj)
	{
		if (obj.IsFailure)
		{
			// Started on Game.Instance, so the coroutine runs on that object, not on this one.
			Game.Instance.StartCoroutine(WaitForAsync());
		}
	}

	private void CanSetupBilling(BillingResult obj)
	{
		if (obj.IsFailure)
		{
			Game.Instance.StartCoroutine(WaitForAsync());
		}
	}


	/// <summary>
	/// Raised by WaitForAsync. It releases WaitForGooglePlayPurchas_Tick.
	/// </summary>
	private bool CantCheckInApp = false;

	private void WaitForGooglePlayPurchas_Tick()
	{
		WaitForGooglePlayTimeOut -= Time.deltaTime;

		// && binds tighter than ||, so this reads as: (service present and initialized) or poll
		// finished or timeout expired. For example, the default 5 seconds at 60 frames per second
		// ends the wait after about 300 frames if nothing else fires first.
		if (TelteVel.GamingPlatformManager.InAppPurchases != null && TelteVel.GamingPlatformManager.InAppPurchases.Initialized || CantCheckInApp || WaitForGooglePlayTimeOut <= 0f)
		{
			// This result later decides between ShowDemoPopUp and the sign-in prompt.
			if (!TelteVel.GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
			{
				showDemoCanvas = true;
			}
			else
			{
				showDemoCanvas = false;
			}

			CheckButtonsEveryState(MainMenuStates.WaitForFadeIn);
		}

	}

	private void WaitForGooglePlayPurchas_Exit()
	{
		Debug.LogWarning("WaitForGooglePlayPurchas_Exit: " + WaitForGooglePlayTimeOut.ToString("0.00"));
	}

	/// <summary>
	/// Static. It turns false after the first fade-in and stays false for the rest of the run, so
	/// later fade-ins go straight to TapToContinue.
	/// </summary>
	static bool firstTimeInWaitForFadeIn = true;

	private void WaitForFadeIn_Enter()
	{
		Debug.Log("[Main Menu] Fade in started");

		// Before the first tap, the canvas is shown when the full game is missing and the purchase
		// check asked for it. Otherwise it is hidden, but only when showDemoCanvas is false.
		if (!StartApp && !TelteVel.GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
		{
			if (!DemoCanvas.activeSelf && showDemoCanvas)
			{
				DemoCanvas.SetActive(true);
			}
		}
		else
		{
			if (DemoCanvas.activeSelf && !showDemoCanvas)
			{
				DemoCanvas.SetActive(false);
			}
		}

		fader.FadeIn();
	}

	/// <summary>
	/// Waits for the fader to report clear. On the first pass it goes to the demo pop-up if the
	/// full game is missing, and to the sign-in prompt if not.
	/// </summary>
	private void WaitForFadeIn_Tick()
	{
		if (fader.IsClear())
		{
			if (firstTimeInWaitForFadeIn)
			{
				if (showDemoCanvas)
				{
					CheckButtonsEveryState(MainMenuStates.ShowDemoPopUp);
				}
				else
				{
					CheckButtonsEveryState(MainMenuStates.SignToGamingPlatform);
				}
			}
			else
			{
				CheckButtonsEveryState(MainMenuStates.TapToContinue);
			}
		}
	}

	private void WaitForFadeIn_Exit()
	{
		firstTimeInWaitForFadeIn = false;
	}

	private void ShowDemoPopUp_Enter()
	{
		if (!DemoCanvas.activeSelf)
		{
			DemoCanvas.SetActive(true);
		}
	}

	/// <summary>
	/// Counts DemoPopUpShowTime down. With the default 2, the pop-up stays about two seconds and
	/// leaves on the first tick after the value goes negative.
	/// </summary>
	private void ShowDemoPopUp_Tick()
	{
		if (DemoPopUpShowTime >= 0)
		{
			DemoPopUpShowTime -= Time.deltaTime;
		}
		else
		{
			CheckButtonsEveryState(MainMenuStates.ShowTapToContinueDemo);
		}
	}

	/// <summary>
	/// Switches the demo canvas to its tap prompt, only if the canvas is still active.
	/// </summary>
	private void ShowDemoPopUp_Exit()
	{
		if(DemoCanvas.activeSelf)
			DemoCanvas.GetComponent<DemoCanvasController>().ShowTapToContinue();
	}

	private void ShowTapToContinueDemo_Enter()
	{
	}

	/// <summary>
	/// Static and false until the first tap in ShowTapToContinueDemo, which sends that tap to
	/// sign-in. After that, taps in this state open the menu directly, and WaitForFadeIn_Enter
	/// stops forcing the demo canvas on.
	/// </summary>
	private static bool StartApp = false;

	private void ShowTapToContinueDemo_Tick()
	{
		if(Input.touchCount > 0 || Input.GetMouseButtonDown(0))
		{
			if (!StartApp)
			{
				StartApp = true;
				CheckButtonsEveryState(MainMenuStates.SignToGamingPlatform);
			}
			else
			{
				mainMenu.SetActive(true);
				// On Apple TV and Android TV a button must hold focus for remote navigation.
				// Credits gets it when fromCredits is set; otherwise Continue gets it.
				if (Game.isTvOS || Game.IsAndroidTV)
				{
					if (fromCredits)
					{
						creditsBtn.Select();
					}
					else
					{
					   continueBtn.Select();
					}
				}
				SetAdditionalObjects(true);
				checkButtons();
				CheckButtonsEveryState(MainMenuStates.ShowMenu);
			}
		}
	}

	private void ShowTapToContinueDemo_Exit()
	{
		DemoCanvas.GetComponent<DemoCanvasController>().Hide();
	}

	private void TapToContinue_Enter()
	{
		tapToContinue.SetActive(true);
	}

	/// <summary>
	/// Accepts mouse, touch or the two tvOS submit inputs, then moves on to ChooseProfile.
	/// </summary>
	private void TapToContinue_Tick()
	{
		if (    Input.GetMouseButtonDown(0) ||
				Input.touchCount > 0		||
				Input.GetButtonDown("IOSTV SUBMIT")	||
				Input.GetButtonDown("IOSTV SUBMIT VOL 2")
		   )
		{
			CheckButtonsEveryState(MainMenuStates.ChooseProfile);
		}
	}

	private void TapToContinue_Exit()
	{
		tapToContinue.SetActive(false);
	}

	//SignToGamingPlatform

	private void SignToGamingPlatform_Enter()
	{
		// "TryLogin" in PlayerPrefs stores the player's earlier choice. If it is missing, or
		// testSignInPopUp is set, a confirmation window asks. A stored 1 signs in without asking;
		// any other stored value rejects.
		if (!PlayerPrefs.HasKey("TryLogin") || testSignInPopUp)
		{
			Menus.Instance.menuContainer.gameObject.SetActive(true);

			waitForSignIn = true;
			Menus.Instance.confirmationWindow.Show("M_MAINMENU_SIGN_TO_GAMING_PLATFORM", true, string.Empty, true);
			Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, SignToGamingPlatform);
			Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, RejectSigningToGamingPlatform);
		}
		else
		{
			if (PlayerPrefs.GetInt("TryLogin") == 1)
			{
				SignToGamingPlatform();
			}
			else
			{
				RejectSigningToGamingPlatform();
			}
		}
	}

	/// <summary>
	/// True while a sign-in prompt or connection attempt is pending. The tick holds the state until
	/// it clears.
	/// </summary>
	private bool waitForSignIn = false;

	/// <summary>
	/// Once the flag clears, moves on to Synchronize. RejectSigningToGamingPlatform has already
	/// switched to TapToContinue before it clears the flag.
	/// </summary>
	private void SignToGamingPlatform_Tick()
	{
		if (waitForSignIn)
		{
			return;
		}
		else
		{
			CheckButtonsEveryState(MainMenuStates.Synchronize);
		}
	}

	private void SignToGamingPlatform_Exit()
	{
	}

	public bool testSignInPopUp = false;

	/// <summary>
	/// Records consent, then relies on the connection callback to clear waitForSignIn.
	/// </summary>
	public void SignToGamingPlatform()
	{
		OptionsMenu.ShowAchievementButton = true;

		Debug.LogWarning("SignToGamingPlatform");

		PlayerPrefs.SetInt("TryLogin", 1);
		waitForSignIn = true;

		// Subscribes before ManuallyInit, so a connection change raised during initialization is
		// still received.
		LanleTix.Singleton<GamingPlatformManager>.Me.ConnectionStateChanged += OnGamingPlatformConnect;
		LanleTix.Singleton<GamingPlatformManager>.Me.ManuallyInit();

		Menus.Instance.confirmationWindow.Hide();

	}

	/// <summary>
	/// Connected and Disconnected both end the wait; Connecting keeps it going. Afterwards the
	/// achievement button follows whether cloud game saves initialized.
	/// </summary>
	private void OnGamingPlatformConnect(ConnectionState obj)
	{
		switch (obj)
		{
			case ConnectionState.Connected:
				waitForSignIn = false;
				break;
			case ConnectionState.Connecting:
				break;
			case ConnectionState.Disconnected:
				waitForSignIn = false;
				break;
			default:
				break;
		}

		OptionsMenu.ShowAchievementButton = TelteVel.GamingPlatformManager.GameSaves.Initialized;
	}

	/// <summary>
	/// Records the refusal and skips Synchronize by going straight to TapToContinue.
	/// </summary>
	public void RejectSigningToGamingPlatform()
	{
		PlayerPrefs.SetInt("TryLogin", 0);

		OptionsMenu.ShowAchievementButton = false;

		Debug.LogWarning("RejectSigningToGamingPlatform");

		CheckButtonsEveryState(MainMenuStates.TapToContinue);
		waitForSignIn = false;

		Menus.Instance.confirmationWindow.Hide();
	}

	public void UpdateSynchronizeText(int done,int todo)
	{
		if(synchronizing != null && synchronizing.GetComponent<TextMeshProUGUI>() != null)
		{
			synchronizingFill.fillAmount = (float)done / (float)(todo + 1);
		}
	}

	private void Synchronize_Enter()
	{
		synchronizing.SetActive(true);
		synchronizingFill.fillAmount = 0f;
		// Starts the cloud save check. The tick waits for InGameSaveManager.Synchronizing to
		// become false, which may already be the case on the first tick.
		InGameSaveManager.CheckCloudSaves();
	}

	private void Synchronize_Tick()
	{
		if (!InGameSaveManager.Synchronizing)
		{
			CheckButtonsEveryState(MainMenuStates.TapToContinue);
		}
	}

	private void Synchronize_Exit()
	{
		synchronizing.SetActive(false);
	}

	/// <summary>
	/// Prepares the profile folders and reads profile info, then marks a profile as chosen at once,
	/// so the next tick leaves for ShowMenu with no user input. The panel is switched on and back
	/// off within this call, so it ends up hidden.
	/// </summary>
	private void ChooseProfile_Enter()
	{
		profilePanel.SetActive(true);
		profilePanel.SetActive(false);
		ProfileChooser.SetStandardFolderStruct();
		InGameSaveManager.ReadProfileInfo();
		checkButtons();
		profileSelected = true;
	}

	public	bool profileSelected = false;

	private void ChooseProfile_Tick()
	{
		if (profileSelected)
		{
			CheckButtonsEveryState(MainMenuStates.ShowMenu);
			profileSelected = false;
		}
	}

	/// <summary>
	/// On this path, leaving this state is what makes the menu visible. New Game gets TV focus.
	/// </summary>
	private void ChooseProfile_Exit()
	{
		mainMenu.SetActive(true);
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			newGameBtn.Select();
		}
		SetAdditionalObjects(true);
		checkButtons();
	}

	//BUTTON HANDLING
	#region Buttons Handling
	public	static	bool	fromCredits	=	false;

	/// <summary>
	/// Credits, Quit, NewGame, RewindTime and LoadForceChangeState share one pattern: store
	/// finishAction, then fade out. Finish_Enter does the real work.
	/// </summary>
	public	void	CreditsBtn()
	{
		Debug.Log("[Main Menu] Credits");

		finishAction								=	FinishActions.Credits;
		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	public	void	ProfileBtn()
	{
		SetAdditionalObjects(false);
		profilePanel.GetComponent<ProfileChooser>().cancelButton.gameObject.SetActive(true);

		CheckButtonsEveryState(MainMenuStates.ChooseProfile);
	}

	/// <summary>
	/// Setting enabled to false on the four main buttons stops them responding while options are
	/// open. HideOptions undoes this.
	/// </summary>
	public	void	ShowOptions()
	{
		Menus.Instance.OptionsBtnHandler();
		EnableButtons(false);
		SetAdditionalObjects(false);
	}

	/// <summary>
	/// The buttons are deactivated here, not just disabled. The LoadGame case in Finish_Enter shows
	/// them again.
	/// </summary>
	public	void	ShowLoadGame()
	{
		Game.StopLogingToFile = true;
		Menus.Instance.LoadGameBtnHandler();
		Instance.HideButtons();
		SetAdditionalObjects(false);
	}

	public	void	HideInDayContinue()
	{
		EnableButtons(true);
		SetAdditionalObjects(false);
	}

	/// <summary>
	/// If selecting the Options button throws, focus falls back to the button that is the parent of
	/// TopMenu's options text.
	/// </summary>
	public	void	HideOptions()
	{
		EnableButtons(true);
		CheckButtonsEveryState(MainMenuStates.ShowMenu);

		SetAdditionalObjects(true);
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			try
			{
				Instance.optionsBtn.Select();
			}
			catch
			{
				Menus.Instance.topMenu.GetComponent<TopMenu>().optionsText.transform.parent.GetComponent<Button>().Select();
			}
		}
	}

	public	void	ShowRewindTime()
	{
		Menus.Instance.RewindTimeBtnHandler();

		EnableButtons(false);
	}

	public	void	HideRewindTime()
	{
		EnableButtons(true);

		if (Game.isTvOS || Game.IsAndroidTV)
		{
		   Instance.loadGameBtn.Select();
		}
	}

	public	void	MainMenuBtn()
	{
		Debug.Log("[Main Menu] Main Menu");

		HideMenus();
		mainMenu.SetActive(true);
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			continueBtn.Select();
		}

		SetAdditionalObjects(true);
	}

	/// <summary>
	/// Sets the load target on Game and flags a load, then fades out. Finish_Enter acts on the
	/// finishAction already stored, which this method does not change.
	/// </summary>
	public	void	DayBtnHandler(int day)
	{
		Game.Instance.dayToLoad = day;
		Game.IsLoadGame = true;
		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	/// <summary>
	/// Finds the furthest day reached from the newest auto-save and the newest saved day. Without
	/// the full game, a day at or past Debrief.PayWallDay opens the purchase instead. Otherwise it
	/// fades out to continue, or after a game over asks whether to restart the day or load a save.
	/// </summary>
	public	void	Continue()
	{
		Game.StopLogingToFile = true;

		var autoSaveFile	=	InGameSaveManager.GetLastAutoSave("NO");

		if(autoSaveFile != null)
		{
			var		lastContinueSave	=	InGameSaveManager.GetLastSavedDay("NO");
			bool	lastContinueFile	=	lastContinueSave == null ? true : false;

			// The two characters at offset 11 of the saved-day file name, and at offset 16 of the
			// auto-save name, are parsed as day numbers.
			string	lastDayString		=	lastContinueSave == null ? String.Empty : lastContinueSave.Name.Substring(11, 2);

			int lastDay = -1;

			// The larger day wins; ties and a missing saved-day file go to the auto-save. For
			// example, an auto-save "07" and a saved day "05" give 7, while a saved day "09" gives
			// 9.
			if (lastContinueFile || InGameSaveManager.GiveIntFromString(lastDayString) <= InGameSaveManager.GiveIntFromString(autoSaveFile.Name.Substring(16, 2)))
			{
				lastDay = InGameSaveManager.GiveIntFromString(autoSaveFile.Name.Substring(16, 2));
			}
			else
			{
				lastDay = InGameSaveManager.GiveIntFromString(lastDayString);
			}

			// Any exception from the purchase check is swallowed. The finally block logs the day
			// even on the early return.
			try
			{
				if (!TelteVel.GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
				{
					// Returning here leaves the state unchanged, so the menu stays up while the
					// purchase flow runs.
					if(lastDay >= Debrief.PayWallDay)
					{
						Debug.LogError("You should buy full game first");
						TelteVel.GamingPlatformManager.InAppPurchases.BuyDlc("FullGame");
						return;
					}
				}
			}
			catch
			{ }
			finally
			{
				Debug.LogError("Day: " + lastDay);
			}

		}

		if (!InGameSaveManager.profileStruct.GameOver)
		{
			Debug.Log("[Main Menu] Continue");

			finishAction			=	FinishActions.ContinueGame;

			CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
			Menus.Instance.ChangeState(InGameMenuState.Hidden);
		}
		else
		{
			// disableBlocker records that this method turned the blocker on. The confirmation
			// handlers turn off only a blocker marked this way.
			if (!Menus.Instance.blocker.enabled)
			{
				Menus.Instance.blocker.enabled = true;
				disableBlocker = true;
			}

			Menus.Instance.ChangeState(InGameMenuState.NewGame);
			Menus.Instance.confirmationWindow.Show("M_CONTINUE_AFTER_DEAD", false);
			Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.RestartDay, ChooseRestartDay);
			Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.LoadDay, ChooseLoadGame);
		}
	}
	/// <summary>
	/// Loads the day typed into dayField. The two flags are set before int.Parse, so text it
	/// rejects throws after they are set and before any fade starts.
	/// </summary>
	public	void	LoadSpecificDay()
	{
		Belt.Instance.isTicketVisible = true;
		Game.IsLoadSpecificDay = true;

		dayToLoad = int.Parse(dayField.text);

		Debug.Log("[Main Menu] Continue");

		finishAction = FinishActions.ContinueGame;

		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	public	void	RewindTime(int day)
	{
		Debug.Log("[Main Menu] Rewind day");

		Game.RewindTimeIndex	=	day;		

		finishAction			=	FinishActions.RewindDay;
		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	private	void	HideMenus()
	{
		mainMenu.SetActive(false);
		SetAdditionalObjects(false);
		LoadGameMenu.Instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// If any save exists, the player must confirm first. Otherwise the game-over flag is cleared
	/// and the new game starts at once.
	/// </summary>
	public	void	NewGame()
	{
		Game.StopLogingToFile = true;
		Debug.Log("[Main Menu] New Game");

		if (Globals.AnySaveGameExist() || InGameSaveManager.AreThereSavesToLoad())
		{
			Menus.Instance.ChangeState(InGameMenuState.NewGame);
			Menus.Instance.confirmationWindow.Show("M_NEWGAME_CONFIRMATION_NEW", true, "New Game",true);
			Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationAcceptHandler);
			Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationDenyHandler);

		}
		else
		{
			InGameSaveManager.SwitchGameOver(false);
			finishAction	=	FinishActions.NewGame;
			CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
		}
	}

	/// <summary>
	/// Continues after a game over. Finish_Enter finds GameOver still set, clears it and enters
	/// Briefing instead of loading an auto-save.
	/// </summary>
	public void ChooseRestartDay()
	{
		if (Menus.Instance.blocker.enabled && disableBlocker)
		{
			Menus.Instance.blocker.enabled = false;
			disableBlocker = false;
		}

		Menus.Instance.confirmationWindow.Hide();
		Debug.Log("[Main Menu] Continue");

		finishAction = FinishActions.ContinueGame;

		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
		Menus.Instance.ChangeState(InGameMenuState.Hidden);
	}

	public void ChooseLoadGame()
	{
		if (Menus.Instance.blocker.enabled && disableBlocker)
		{
			Menus.Instance.blocker.enabled = false;
			disableBlocker = false;
		}

		Menus.Instance.confirmationWindow.Hide();
		ShowLoadGame();
	}

	void ConfirmationAcceptHandler()
	{
		InGameSaveManager.SwitchGameOver(false);

		if (Menus.Instance.blocker.enabled && disableBlocker)
		{
			Menus.Instance.blocker.enabled = false;
			disableBlocker = false;
		}

		Menus.Instance.confirmationWindow.Hide();
		Menus.Instance.ChangeState(InGameMenuState.Hidden);

		finishAction = FinishActions.NewGame;

		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	void ConfirmationDenyHandler()
	{
		if (Menus.Instance.blocker.enabled && disableBlocker)
		{
			Menus.Instance.blocker.enabled = false;
			disableBlocker = false;
		}

		Menus.Instance.confirmationWindow.Hide();
	}

	public	void	Quit()
	{
		Debug.Log("[Main Menu] Quit");

		finishAction	=	FinishActions.Quit;
		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	/// <summary>
	/// Toggles only the Continue, New Game, Options and Credits buttons. The null check on
	/// continueBtn guards the whole group.
	/// </summary>
	public	void	EnableButtons(bool enabled)
	{
		Debug.Log(enabled);

		if (continueBtn != null)
		{
			if (enabled == false)
			{
				continueBtn.enabled = false;
				newGameBtn.enabled = false;
				optionsBtn.enabled = false;
				creditsBtn.enabled = false;
			}
			else
			{
				continueBtn.enabled = true;
				newGameBtn.enabled = true;
				optionsBtn.enabled = true;
				creditsBtn.enabled = true;
			}
		}
	}

	public	void	HideButtons()
	{
		SetButtonsVisibility(false);
	}

	public	void	ShowButtons()
	{
		SetButtonsVisibility(true);
	}

	/// <summary>
	/// Covers six buttons; profileBtn is not among them.
	/// </summary>
	private void SetButtonsVisibility(bool visible)
	{
		if (continueBtn != null)
		{
			continueBtn.gameObject.SetActive(visible);
			newGameBtn.gameObject.SetActive(visible);
			optionsBtn.gameObject.SetActive(visible);
			rewindBtn.gameObject.SetActive(visible);
			loadGameBtn.gameObject.SetActive(visible);
			creditsBtn.gameObject.SetActive(visible);
		}
	}
	#endregion

	//FINITE STATE

	//WAIT FOR FADE OUT

	private	void	WaitForFadeOut_Enter()
	{
		// Finish is entered only once the fader reports black, so the action runs off-screen.
		fader.FadeOut();
	}

	private	void	WaitForFadeOut_Tick()
	{
		if(fader.IsBlack())
		{
			CheckButtonsEveryState(MainMenuStates.Finish);
		}
	}

	//FINISH

	private void Finish_Enter()
	{
		// Carries out the stored action, then returns the machine to None.
		switch (finishAction)
		{
		case FinishActions.LoadGame:
			ShowButtons();
			SetAdditionalObjects(true);
			LoadGameMenu.Instance.ClearContent();

			// An empty saveName means no save was picked, so only the menu state is restored.
			if (LoadGameMenu.saveName != string.Empty)
			{
				gameObject.SetActive(false);

				// Both arguments are cut from the end of saveName: two characters starting 12 from
				// the end and four starting 9 from the end. For a 20-character name these are
				// indices 8–9 and 11–14.
				InGameSaveManager.RemoveUnneededSaves(LoadGameMenu.saveName.Substring(LoadGameMenu.saveName.Length - 12, 2), LoadGameMenu.saveName.Substring(LoadGameMenu.saveName.Length - 9, 4));
				InGameSaveManager.LoadGameOnDemand(LoadGameMenu.savePath);

				if (Game.Instance.cutsceneManager && CutsceneManager.IsActive) {
					Game.Instance.cutsceneManager.ForceQuit();
				}
			}
			Menus.Instance.ChangeState(InGameMenuState.Hidden);
			LoadGameMenu.Instance.confirmationWindow.Hide();

			break;
		case	FinishActions.Credits:
			Game.Instance.CurrentState					=	GameState.Credits;
			break;
		case FinishActions.NewGame:
			Game.IsNewGame								=	true;
			Game.Instance.CurrentState					=	GameState.Intro;
			break;

		case FinishActions.ContinueGame:
			if (!InGameSaveManager.profileStruct.GameOver)
			{
				var autoSaveFile	=	InGameSaveManager.GetLastAutoSave("NO");
				// A specific-day load skips the auto-save branch and falls through to Briefing
				// with IsContinueGame set.
				if (Game.IsLoadSpecificDay)
				{
				}
				else if(autoSaveFile != null)
				{
					var		lastContinueSave	=	InGameSaveManager.GetLastSavedDay("NO");
					bool	lastContinueFile	=	lastContinueSave == null ? true : false;

					string	lastDayString		=	lastContinueSave == null ? String.Empty : lastContinueSave.Name.Substring(11, 2);
					// The same comparison as in Continue. The auto-save is loaded only when no
					// saved-day file exists or its day is at least as high; the break then skips
					// the Briefing path below.
					if (lastContinueFile || InGameSaveManager.GiveIntFromString(lastDayString) <= InGameSaveManager.GiveIntFromString(autoSaveFile.Name.Substring(16, 2)))
					{
						InGameSaveManager.RemoveUnneededSaves(autoSaveFile.Name.Substring(16, 2), autoSaveFile.Name.Substring(autoSaveFile.Name.Length - 9, 4));
						InGameSaveManager.LoadGameOnDemand(autoSaveFile.FullName);
						break;
					}
				}

			}
			else
			{
				// After a game over, the flag is cleared and the game re-enters Briefing as a
				// continue.
				InGameSaveManager.SwitchGameOver(false);
			}

			Game.IsContinueGame		=	true;

			Game.Instance.CurrentState = GameState.Briefing;
			break;

		case FinishActions.RewindDay:
			Game.IsRewindDay		=	true;

			Game.Instance.CurrentState	=	GameState.Briefing;
			break;

		// Application.Quit has no effect in the Unity editor, so there the machine just returns to
		// None.
		case FinishActions.Quit:
			Application.Quit();
			Analytics.CustomEvent("App Exit");
	        break;

		}

		// No None_ methods are defined in this class, so the machine idles until a handler sets a
		// new state.
		CheckButtonsEveryState(MainMenuStates.None);
	}

	#region ElementsUsage
	/// <summary>
	/// Null entries in additionalObjects are skipped.
	/// </summary>
	public	void	SetAdditionalObjects(bool val)
	{
		foreach(GameObject o in additionalObjects)
		{
			if (o != null)		o.SetActive(val);
		}
	}

	//Triggerowane przez MenuButtonEvents, żeby załadować grę dużo później
	public	void	LoadForceChangeState()
	{
		// Unlike the other cases, the LoadGame case in Finish_Enter also restores the buttons and
		// extra objects that ShowLoadGame hid.
		finishAction		=	FinishActions.LoadGame;
		CheckButtonsEveryState(MainMenuStates.WaitForFadeOut);
	}

	/// <summary>
	/// Acts only on TV platforms and only for "New Game". A selection error is logged as a warning.
	/// </summary>
	public	void		ReselectButtons(string button)
	{
		if (Game.isTvOS || Game.IsAndroidTV)
		{
			try
			{
				if (button == "New Game")
				{
					newGameBtn.Select();
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning(e.Message);
			}
		}
	}

	/// <summary>
	/// Set only when Continue turned Menus.Instance.blocker on. Whichever confirmation handler
	/// turns the blocker back off clears it.
	/// </summary>
	bool	disableBlocker = false;

	#endregion

	//IN APP PURCHASE BUY BUTTON

	#region InAppPurchaseBtns

	public	GameObject		DemoCanvas;

	/// <summary>
	/// CheckButtonsEveryState applies these to the target graphics of Continue, Rewind and Load.
	/// </summary>
	public	Color			normalColor;
	public	Color			disabledColor;

	/// <summary>
	/// Decided in WaitForGooglePlayPurchas_Tick and read when the fade-in starts and ends.
	/// </summary>
	private bool			showDemoCanvas = false;

	/// <summary>
	/// Starts the purchase only when "FullGame" is not already owned.
	/// </summary>
	public void BuyFullGameBtnHandler()
	{
		Debug.Log("BUY DLC " + "FullGame");
		if (!TelteVel.GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
		{
			TelteVel.GamingPlatformManager.InAppPurchases.BuyDlc("FullGame");
		}
		else
		{
			Debug.Log("You had it");
		}
	}
	#endregion

	public	void	ClearCloud()
	{
		InGameSaveManager.ClearCloud();
	}

	/// <summary>
	/// base.Update runs the current state's _Tick each frame. Escape quits from any state; in Unity
	/// it also covers the Android back button.
	/// </summary>
	protected	override	void	Update()
	{
		base.Update();

		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Application.Quit();
		}
	}

}
