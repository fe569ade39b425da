/// <summary>
/// State codes for the screen flows (intro, menus, briefing, debriefing, credits, time skip,
/// splash) and small shared types. Several flows repeat Initialize, WaitForFadeIn, a show step,
/// WaitForFadeOut and an end state. Where None is the last member, a fresh field's zero default is
/// Initialize, not None; where None is 0, the default is None.
/// </summary>
public enum CreditsStates : int
{
	Initialize = 0,
	WaitForFadeIn = 1,
	Show = 2,
	WaitForFadeOut = 3,
	Done = 4,
}

public enum DebrifingStates : int
{
	Initialize = 0,
	WaitForFadeIn = 1,
	ShowDebriefing = 2,
	WaitForFadeOut = 3,
	PayWall = 4,
	Finish = 5,
	None = 6,
}

public enum InGameMenuState : int
{
	None = 0,
	Initialized = 1,
	Hidden = 2,
	TopMenu = 3,
	Options = 4,
	Restart = 5,
	RewindTime = 6,
	LoadDay = 7,
	NewGame = 8,
	ExitToMainMenu = 9,
	LoadGame = 10,
}

public enum IntroStates : int
{
	Initialize = 0,
	WaitForFadeIn = 1,
	ShowDisclaimer = 2,
	WaitForFadeOut = 3,
	ShowIntro = 4,
	ShowNewspaper = 5,
	FinalFade = 6,
	Finish = 7,
	None = 8,
}

public enum LastPressedButton : int
{
	None = 0,
	Continue = 1,
	Options = 2,
	Restart = 3,
	LoadGame = 4,
	Achievements = 5,
	Menu = 6,
}

public enum MainMenuStates : int
{
	Initialize = 0,
	WaitForGooglePlayPurchas = 1,
	WaitForFadeIn = 2,
	ShowDemoPopUp = 3,
	ShowTapToContinueDemo = 4,
	SignToGamingPlatform = 5,
	Synchronize = 6,
	TapToContinue = 7,
	ChooseProfile = 8,
	ShowMenu = 9,
	WaitForFadeOut = 10,
	Finish = 11,
	None = 12,
}

public enum PrecinctStates : int
{
	Initialize = 0,
	SpeedUp = 1,
	WaitForFadeIn = 2,
	ShowStreet = 3,
	ShowBriefing = 4,
	WaitForFadeOut = 5,
	Finish = 6,
	None = 7,
}

public enum SkipTimeStates : int
{
	None = 0,
	FadeOut = 1,
	Wait = 2,
	FadeIn = 3,
}

public enum SplashStates : int
{
	None = 0,
	Cyberel = 1,
	LanleNo = 2,
	PrineFen = 3,
	Done = 4,
}

/// <summary>
/// Takes and returns nothing, so any parameterless void method fits.
/// </summary>
public delegate void StateCallback();

/// <summary>
/// Pairs an int named no with a float time; both default to zero.
/// </summary>
public struct NameTime
{
	public int no;
	public float time;
}
