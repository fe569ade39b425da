/*
 * Drives the in-game menus in a started game: a helper clicks through the intro and declines the
 * sign-in prompt to reach the briefing, then the tests press keys or call the menu handlers
 * directly and check the menu state, pause flag, time scale and scene. The confirmation dialog and
 * the TV highlight component are tested on their own, the highlight on buttons built in code.
 */
using UnityEngine;
using Xunit;

// The top menu, the options, the confirmation dialog, the TV selection helpers.
public class MenuTests
{
	static GameState Scene { get { return Game.Instance.sceneManager.GetCurrentState(); } }

	// New game through the intro to the briefing; the in-game menu is switched on as PlayGame_Enter does, and the
	// top menu gets the Image that its Continue button carries in the scene (TopMenu_Tick clears its highlight).
	static Menus ToBriefing()
	{
		World.Start();
		Assert.True(World.RunUntil(() =>
		{
			// A mouse press every 50 frames moves through the intro screens; if the sign-in prompt
			// comes up it is cancelled so the menu carries on without the platform.
			if (Time.frameCount % 50 == 0) Engine.PressMouse(0);
			if (MainMenu.Instance != null && MainMenu.Instance.GetCurrentState() == MainMenuStates.SignToGamingPlatform) World.Live<ConfirmationWindow>().Cancel();
			return MainMenu.Instance != null && MainMenu.Instance.GetCurrentState() == MainMenuStates.ShowMenu;
		}));
		MainMenu.Instance.NewGame();
		// The same clicking carries the new game through its intro until the briefing is current.
		Assert.True(World.RunUntil(() => { if (Time.frameCount % 50 == 0) Engine.PressMouse(0); return Scene == GameState.Briefing; }));
		Engine.Frames(5);
		Menus.EnableInGameMenu(true);
		return Menus.Instance;
	}

	[Fact]
	public void TopMenuPausesTheClockAndItsButtonsTakeTheirBranches()
	{
		var menus = ToBriefing();
		var dialog = menus.confirmationWindow;
		// Kept so the unpause can be checked against the scale in use, not a fixed value.
		float scale = Time.timeScale;
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.Equal(InGameMenuState.TopMenu, menus.GetCurrentState());
		Assert.True(Game.IsPaused);
		Assert.Equal(0f, Time.timeScale);
		Assert.True(menus.topMenu.activeSelf && menus.blocker.enabled && menus.playButton.gameObject.activeSelf);
		Assert.False(menus.topMenu.GetComponent<TopMenu>().loadGameButton.interactable);
		Assert.NotEmpty(menus.topMenu.GetComponent<TopMenu>().continueText.text);
		// With timeScale at 0, Time.time does not move over ten frames.
		float clock = Time.time;
		Engine.Frames(10);
		Assert.Equal(clock, Time.time);

		// Play hides the menu, unpauses and restores the saved scale, so game time moves again
		// within one frame.
		menus.PlayButtonClicked();
		Engine.Frame();
		Assert.Equal(InGameMenuState.Hidden, menus.GetCurrentState());
		Assert.False(Game.IsPaused);
		Assert.Equal(scale, Time.timeScale);
		Assert.True(Time.time > clock);

		menus.PauseButtonClicked();
		// The options menu replaces the top menu under the same blocker; going back to TopMenu
		// hides it again.
		menus.OptionsBtnHandler();
		Assert.True(menus.mobileOptionsMenu.activeSelf && menus.blocker.enabled);
		Assert.False(menus.topMenu.activeSelf);
		menus.ChangeState(InGameMenuState.TopMenu);
		Assert.False(menus.mobileOptionsMenu.activeSelf);

		menus.RestartDayBtnHandler();
		Assert.True(dialog.gameObject.activeSelf);
		dialog.Cancel();
		Assert.False(dialog.gameObject.activeSelf);
		Assert.Equal(InGameMenuState.TopMenu, menus.GetCurrentState());
		// Split yields one more piece than there are matches, so comparing piece counts shows the
		// accepted restart entered the briefing exactly once more.
		int briefings = World.Log.Split("Briefing_Enter").Length;
		menus.RestartDayBtnHandler();
		dialog.Accept();
		Assert.Equal(briefings + 1, World.Log.Split("Briefing_Enter").Length);
		Assert.Equal(GameState.Briefing, Scene);
		Assert.Equal(InGameMenuState.Hidden, menus.GetCurrentState());
		Assert.False(Game.IsPaused);

		menus.PauseButtonClicked();
		// Cancelling keeps the briefing; accepting ends the day with the MainMenu reason, unpauses
		// and logs the analytics event.
		menus.BackToMainMenu();
		dialog.Cancel();
		Assert.Equal(GameState.Briefing, Scene);
		menus.BackToMainMenu();
		dialog.Accept();
		Assert.Equal(GameState.MainMenu, Scene);
		Assert.Equal(Game.EndDayReasons.MainMenu, Globals.EndDay);
		Assert.False(Game.IsPaused);
		Assert.Contains("[Analytics] Exit To Main Menu", World.Log);
	}

	[Fact]
	public void ShiftRQuitsToTheMenuAndEscapeClosesAnOpenMenu()
	{
		var menus = ToBriefing();
		// LeftShift and R pressed in the same frame act as one chord.
		Engine.PressKey(KeyCode.LeftShift);
		Engine.PressKey(KeyCode.R);
		Engine.Frame();
		Assert.Equal(GameState.MainMenu, Scene);
		Assert.Equal(InGameMenuState.Hidden, menus.GetCurrentState());

		menus = ToBriefing();
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.False(Engine.QuitRequested);
		Assert.Equal(InGameMenuState.TopMenu, menus.GetCurrentState());
		// A frame between the two Escape presses keeps them separate: the first opens the top
		// menu, the second closes it, and neither asks to quit.
		Engine.Frame();
		Engine.PressKey(KeyCode.Escape);
		Engine.Frame();
		Assert.False(Engine.QuitRequested);
		Assert.Equal(InGameMenuState.Hidden, menus.GetCurrentState());
		Assert.False(Game.IsPaused);
	}

	[Fact]
	public void ConfirmationRunsOnlyTheHandlersOfAShownButton()
	{
		World.Start();
		// Waits only for Menus to exist, with a limit of 10, not for the main menu.
		Assert.True(World.RunUntil(() => Menus.Instance != null, 10));
		var dialog = Menus.Instance.confirmationWindow;
		int accepted = 0, cancelled = 0;
		// Shown with Accept but without Cancel, so Cancel below runs no handler while Accept runs
		// one.
		dialog.Show("M_MAINMENU_RESTART_INFO", true, string.Empty, false);
		dialog.AddListener(ConfirmationWindow.ButtonType.Accept, () => accepted++);
		dialog.AddListener(ConfirmationWindow.ButtonType.Cancel, () => cancelled++);
		dialog.Cancel();
		Assert.Equal(0, cancelled);
		dialog.Accept();
		Assert.Equal(1, accepted);
		dialog.Hide();
		// Once hidden, Accept runs nothing and the count stays at 1.
		dialog.Accept();
		Assert.Equal(1, accepted);
		dialog.Show("M_MAINMENU_RESTART_INFO", false);
		dialog.AddListener(ConfirmationWindow.ButtonType.RestartDay, () => accepted += 10);
		// In this layout Accept adds nothing and RestartDay adds 10, taking the count from 1 to
		// 11.
		dialog.Accept();
		dialog.RestartDay();
		Assert.Equal(11, accepted);
	}

	[Fact]
	public void TvHighlightFollowsTheSelectedButton()
	{
		World.Start();
		Engine.Frame();
		// Three slot buttons under one parent, each highlight pointing at that parent and sharing
		// the two sprites.
		var slots = new GameObject("slots");
		var on = new Sprite { name = "on" };
		var off = new Sprite { name = "off" };
		var buttons = new UnityEngine.UI.Button[3];
		for (int i = 0; i < 3; i++)
		{
			var b = new GameObject("slot" + i);
			b.transform.SetParent(slots.transform);
			b.AddComponent<UnityEngine.UI.Image>();
			buttons[i] = b.AddComponent<UnityEngine.UI.Button>();
			buttons[i].image = b.GetComponent<UnityEngine.UI.Image>();
			var h = b.AddComponent<TVsButtonsHighlight>();
			h.selectedSprite = on;
			h.defaultSprite = off;
			h.SlotsTransform = slots.transform;
		}
		// Called on slot 0 with 2, the highlight lands on slot 2; called on slot 1 with -1, it
		// lands on slot 1. Sprites are read one frame after each call.
		buttons[0].GetComponent<TVsButtonsHighlight>().TVsSelectButton(2);
		Engine.Frame();
		Assert.Equal(new[] { "off", "off", "on" }, System.Array.ConvertAll(buttons, b => b.image.sprite.name));
		buttons[1].GetComponent<TVsButtonsHighlight>().TVsSelectButton(-1);
		Engine.Frame();
		Assert.Equal(new[] { "off", "on", "off" }, System.Array.ConvertAll(buttons, b => b.image.sprite.name));
	}
}
