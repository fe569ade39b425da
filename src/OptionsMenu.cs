using System;
using UnityEngine;

// Options panel of the menus. Its buttons subscribe to the static navigation delegates
// (RedirectMove); ShowAchievementButton is set by the main menu from the gaming-platform sign-in.
public class OptionsMenu : MonoBehaviour
{
	public static bool ShowAchievementButton;
	public static Action ResetButtonsNavigation;
	public static Action CheckButtonEnabled;

	public GameObject achievementsButton;

	// Shows the achievements button only when allowed, then lets the buttons re-route their
	// navigation around the hidden ones.
	public void Init()
	{
		if (achievementsButton != null)
		{
			achievementsButton.SetActive(ShowAchievementButton);
		}
		if (CheckButtonEnabled != null)
		{
			CheckButtonEnabled();
		}
	}
}
