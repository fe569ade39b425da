using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

// The hub: a persistent singleton on the start scene's root object, next to the other persistent
// components, which it finds with GetComponent. Scene-level managers are looked up again on every
// scene load. It also runs the game clock.
//
// Game clock: one game minute passes per second of scaled time (times TimeScale), so a clock
// "second" is a game minute and MilitaryTimeToSeconds(HHMM) = hours * 60 + minutes. The timer
// runs from midnight up to the day's end time (ResetTimer, HHMM from DaysDB TIME, e.g. 1800);
// GetTime() is the time left, and 0 ends the day.
public class Game : MonoBehaviour
{
	public enum EndDayReasons
	{
		None,
		Abort,
		AbortNoFadeOut,
		Restart,
		GameOver,
		MainMenu,
		DemoEnd
	}

	// Renderers drawn with the highlight outline.
	public class Outline
	{
		public List<Renderer> outlineRenderers = new List<Renderer>();
	}

	public static Game Instance { get; private set; }

	public static bool IsNewGame;
	public static bool IsContinueGame;
	public static bool IsLoadGame;
	public static bool IsLoadSpecificDay;
	public static bool IsRewindDay;
	public static bool IsGameOver;
	public static bool StopLogingToFile;
	public static int RewindTimeIndex;
	public static bool isTvOS = false;
	public static bool IsAndroidTV = false;
	public static int DisplayScale = 1;
	public static bool IsPaused { get; private set; }

	// Persistent components (same object)
	public GameScenesManager sceneManager;
	public ScreenFader screenFader;
	public GameCamera gameCamera;
	public Player PC;
	public Conversations conversations;
	public ExBTrees trees;
	public GUIHelpers guiHelpers;
	public ShadowEffect shadows;

	// Scene-level components, looked up on every scene load
	public StoryManager storyManager;
	public TrafficManager trafficManager;
	public People people;
	public CrowdGenerator crowdGenerator;
	public IntercomGUI intercomGUI;
	public CutsceneManager cutsceneManager;

	public GameObject[] gameCanvases;
	public List<Actor> highlightedActors = new List<Actor>();
	public Outline outline = new Outline();
	// Receives the virtual pointer's clicks on TV platforms when set; none here.
	public IPointerClickHandler VVLG;
	public bool beatCat;
	public int dayToLoad;
	public float lastTimeSave;

	private const float CLOCK_MINUTES_PER_SECOND = 1f;

	private float dayEnd;
	private float elapsed;
	private float timeScaleBeforePause = 1f;
	private readonly List<Behavior> disabledBehaviors = new List<Behavior>();

	public GameState CurrentState
	{
		get { return sceneManager.GetCurrentState(); }
		set { sceneManager.ChangeState(value); }
	}

	public float TimeScale { get; set; } = 1f;
	public bool TimePaused { get; private set; }

	// The clock itself, as the in-day save stores and restores it.
	public float GameTimeToSave
	{
		get { return dayEnd; }
		set { dayEnd = value; }
	}

	public float ElapsedTimeToSave
	{
		get { return elapsed; }
		set { elapsed = value; }
	}

	public static Transform PlayerTransform
	{
		get { return (Instance != null && Instance.PC != null) ? Instance.PC.transform : null; }
	}

	public static int TotalDays
	{
		get { return DaysHandler.GetTotalDays(); }
	}

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Debug.LogError("[Game] Singleton already set - destroying the copy");
			Destroy(gameObject);
			return;
		}
		Instance = this;
		DontDestroyOnLoad(gameObject);
		FindManagers();
		SceneManager.sceneLoaded += OnSceneLoaded;
	}

	private void Start()
	{
		// Components added after Game are there by now.
		FindManagers();
		ProfileChooser.SetStandardFolderStruct();
		Debug.Log("[Game] Managers set - initializing");
		// A custom launch starts on its own day (DaysHandler.SetupDay gives that day the start money), but never behind
		// the purchase wall: at the start nothing says the full game is owned.
		if (GameSettings.CustomLaunchSettings && GameSettings.CustomStartDay < Debrief.PayWallDay)
		{
			Globals.CurrentDay = GameSettings.CustomStartDay;
		}
		else if (GameSettings.CustomLaunchSettings)
		{
			Debug.LogError("[Game] Custom start day " + GameSettings.CustomStartDay + " is behind the purchase wall");
		}
		sceneManager.ChangeState(GameState.Initialization);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			SceneManager.sceneLoaded -= OnSceneLoaded;
			Instance = null;
		}
	}

	private void Update()
	{
		if (!TimePaused && elapsed < dayEnd)
		{
			elapsed = Mathf.Min(dayEnd, elapsed + Time.deltaTime * TimeScale * CLOCK_MINUTES_PER_SECOND);
		}

		// Globals.Sleep is a hold in milliseconds (conversations and interiors wait for 0).
		if (Globals.Sleep > 0)
		{
			Globals.Sleep = Mathf.Max(0, Globals.Sleep - Mathf.RoundToInt(Time.deltaTime * 1000f));
		}
	}

	private void FindManagers()
	{
		if (sceneManager == null) sceneManager = GetComponent<GameScenesManager>();
		if (screenFader == null) screenFader = GetComponent<ScreenFader>();
		if (gameCamera == null) gameCamera = GetComponent<GameCamera>();
		if (PC == null) PC = GetComponent<Player>();
		if (conversations == null) conversations = GetComponent<Conversations>();
		if (trees == null) trees = GetComponent<ExBTrees>();
		if (guiHelpers == null) guiHelpers = GetComponent<GUIHelpers>();
		if (shadows == null) shadows = GetComponent<ShadowEffect>();
		if (shadows == null) shadows = FindObjectOfType<ShadowEffect>();
		if (intercomGUI == null) intercomGUI = GetComponent<IntercomGUI>();
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Those of the previous scene are destroyed (null) by now.
		if (storyManager == null) storyManager = FindObjectOfType<StoryManager>();
		if (trafficManager == null) trafficManager = FindObjectOfType<TrafficManager>();
		if (people == null) people = FindObjectOfType<People>();
		if (crowdGenerator == null) crowdGenerator = FindObjectOfType<CrowdGenerator>();
		if (intercomGUI == null) intercomGUI = FindObjectOfType<IntercomGUI>();
		highlightedActors.Clear();
		outline.outlineRenderers.Clear();
		disabledBehaviors.Clear();
		Debug.Log("[Game] Scene loaded: " + scene.name);
	}

	public static int CurrentGameTime()
	{
		if (Instance == null)
		{
			return 0;
		}
		int minutes = Mathf.FloorToInt(Instance.elapsed);
		return (minutes / 60) * 100 + minutes % 60;
	}

	// A time that is not a valid HHMM once minutes of 60 and more are carried (or 0) is replaced by defaultTime.
	public static int MilitaryTimeToSeconds(int time, int defaultTime)
	{
		if (time <= 0 || !ValidateTime(CorrectMilitaryTime(time)))
		{
			time = defaultTime;
		}
		return ToSeconds(time);
	}

	private static int ToSeconds(int time)
	{
		return (time / 100) * 60 + time % 100;
	}

	public static bool ValidateTime(int time)
	{
		return time >= 0 && time / 100 < 24 && time % 100 < 60;
	}

	// Carries minutes of 60 and more into the hours, e.g. 1275 -> 1315 and 90 -> 130.
	public static int CorrectMilitaryTime(int time)
	{
		int hours = time / 100 + (time % 100) / 60;
		return hours * 100 + (time % 100) % 60;
	}

	// The game time (HHMM) after the given number of minutes from now.
	public static int AddTime(int minutes)
	{
		int total = ToSeconds(CurrentGameTime()) + minutes;
		return (total / 60) * 100 + total % 60;
	}

	// Clock seconds (game minutes) left until the given HHMM time; 0 once it has passed.
	public static int SubtractTime(int time)
	{
		return Mathf.Max(0, ToSeconds(time) - ToSeconds(CurrentGameTime()));
	}

	// Seconds a text of the given length stays readable.
	public static float TextVisibleTime(int length)
	{
		return Mathf.Max(1.5f, length / 15f);
	}

	public int GetTime()
	{
		return Mathf.Max(0, Mathf.CeilToInt(dayEnd - elapsed));
	}

	// Sets the end of the day (HHMM) and rewinds the clock to midnight; 0 clears the timer.
	public void ResetTimer(int endTime)
	{
		if (!ValidateTime(endTime))
		{
			Debug.LogError("[Game] Invalid day end time: " + endTime);
			endTime = 0;
		}
		dayEnd = ToSeconds(endTime);
		elapsed = 0f;
	}

	public void SkipToTime(int seconds)
	{
		elapsed = Mathf.Clamp(seconds, 0f, dayEnd);
		Debug.Log("[Game] Time set to: " + CurrentGameTime());
	}

	public void PauseTime(bool pause)
	{
		TimePaused = pause;
	}

	// Pauses the whole game (time scale 0), or with timeOnly just the clock.
	public void SetPause(bool pause, bool timeOnly)
	{
		if (timeOnly)
		{
			PauseTime(pause);
			return;
		}
		if (pause == IsPaused)
		{
			return;
		}
		IsPaused = pause;
		if (pause)
		{
			timeScaleBeforePause = Time.timeScale;
			Time.timeScale = 0f;
		}
		else
		{
			Time.timeScale = timeScaleBeforePause;
		}
		Debug.Log("[Game] Paused: " + pause);
	}

	// In-day autosave. Blocked saves, expo and custom launches save nothing. With waitForPlayer the
	// save waits until the player is free (no talk, no cutscene); otherwise it is taken on the next
	// frame. It is dropped if the day has ended by then.
	public IEnumerator TryToSave(bool waitForPlayer)
	{
		if (InGameSaveManager.blockSaves || GameSettings.ExpoMode || GameSettings.CustomLaunchSettings)
		{
			Debug.Log("[Game] Autosave skipped");
			yield break;
		}
		yield return null;
		while (waitForPlayer && (!PC.NotBusy || conversations.TalkInProgress || CutsceneManager.IsActive))
		{
			yield return null;
		}
		if (CurrentState != GameState.Game)
		{
			yield break;
		}
		Debug.Log("[Game] Autosave at " + CurrentGameTime());
		InGameSaveManager.SaveGameOnDemand(string.Empty, true);
		lastTimeSave = CurrentGameTime();
	}

	public void CreateCutscene(string cutsceneName)
	{
		if (cutsceneManager == null)
		{
			cutsceneManager = new GameObject("Cutscene Manager").AddComponent<CutsceneManager>();
		}
		cutsceneManager.Init(cutsceneName);
	}

	// Stops every running behaviour tree; EnableBehaviors restarts the same ones.
	public void DisableBehaviors()
	{
		foreach (Behavior behavior in FindObjectsOfType<Behavior>())
		{
			if (behavior.enabled && behavior.ExecutionStatus == BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
			{
				behavior.DisableBehavior();
				behavior.enabled = false;
				disabledBehaviors.Add(behavior);
			}
		}
	}

	public void EnableBehaviors()
	{
		foreach (Behavior behavior in disabledBehaviors)
		{
			if (behavior != null)
			{
				behavior.enabled = true;
				behavior.EnableBehavior();
			}
		}
		disabledBehaviors.Clear();
	}

	// True while something covers the street: the pause menu, the notebook or a mini-game.
	public bool IsOverlayElementActive()
	{
		return IsPaused
			|| (Notebook.Instance != null && Notebook.Instance.gameObject.activeInHierarchy)
			|| (MiniGamesManager.Instance != null && MiniGamesManager.Instance.currentMiniGame != null);
	}

	public static void EnableGUI(bool enable)
	{
		if (Instance == null || Instance.gameCanvases == null)
		{
			return;
		}
		foreach (GameObject canvas in Instance.gameCanvases)
		{
			if (canvas != null)
			{
				canvas.SetActive(enable);
			}
		}
	}

	public static void ShowColliders(bool show)
	{
		Debug.Log("[Game] Show colliders: " + show);
	}

	public static Transform GetClosest(Transform from, List<Transform> candidates)
	{
		Transform closest = null;
		float best = float.MaxValue;
		foreach (Transform candidate in candidates)
		{
			if (candidate == null)
			{
				continue;
			}
			float distance = (candidate.position - from.position).sqrMagnitude;
			if (distance < best)
			{
				best = distance;
				closest = candidate;
			}
		}
		return closest;
	}

	// A point offset from position by minX..rangeX and minY..rangeY, each to either side.
	public static Vector3 DrawRandomVectorNearToPosition(Vector3 position, float rangeX, float rangeY, float minX = 0f, float minY = 0f)
	{
		float x = Random.Range(minX, rangeX) * (Random.value < 0.5f ? -1f : 1f);
		float y = Random.Range(minY, rangeY) * (Random.value < 0.5f ? -1f : 1f);
		return new Vector3(position.x + x, position.y + y, position.z);
	}

}
