/*
 * Runs a cutscene as a StateKitLite state machine driven by Init. A first Init fades to black,
 * hides traffic, crowd and the player, and loads the prefab "Cutscenes/<name>" from Resources at
 * the player's x position. It then fades back in and marks the cutscene active. An Init while
 * active fades out and destroys the prefab, then either loads the newly named cutscene or, for
 * "end" and "endday", exits. Exit fast-forwards game time behind the black screen before restoring
 * everything and destroying this object. ForceQuit does the same restore at once, from any state.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31.StateKitLite;

public enum CutsceneManagerStates
{
	Idle,
	Initialized,
	PreSetupScene,
	SetupScene,
	PostSetupScene,
	BeginScene,
	PreEndScene,
	EndScene,
	Exit
}

public class CutsceneManager : StateKitLite<CutsceneManagerStates> {

	/// <summary>
	/// Set true once the screen is black during setup, and cleared in Exit_Exit and ForceQuit;
	/// being static, it can be read without an instance.
	/// </summary>
	public static bool ForcedLinePauseAsHell;
	/// <summary>
	/// True from BeginScene until exit or forced quit; Init reads it to choose between starting a
	/// sequence and ending the current scene.
	/// </summary>
	public static bool IsActive = false;

	private string cutsceneName = string.Empty;
	private GameObject cutscenePrefab;

	/// <summary>
	/// Real seconds Exit waits before restoring the world, measured with realtimeSinceStartup so
	/// the 15x timeScale does not shorten it.
	/// </summary>
	private float preFadeInCooldown = 2f;
	private float preFadeInRealtimeStart;

	/// <summary>
	/// Keeps the hide-and-disable work in PreSetupScene_Tick to a single run.
	/// </summary>
	private bool preSetupSceneReady;

	/// <summary>
	/// Set only when the "endday" cutscene ends; Exit_Exit then grants the "end" rewards.
	/// </summary>
	private bool isEndDay;

	public CutsceneManager () {
	}

	protected override void Awake () {
		base.Awake();
		// No handlers exist for Initialized, so the machine waits there until Init moves it on.
		this.initialState = CutsceneManagerStates.Initialized;
	}

	// public API

	public void Init(string cutsceneName) {
		Debug.Log(string.Format("[CutsceneManager] Initialized {0}", cutsceneName));
		this.cutsceneName = cutsceneName;
		// The belt stays off and game time stays paused for the whole cutscene; Exit_Tick,
		// Exit_Exit or ForceQuit turn them back on.
		Belt.Instance.IsActive = false;
		Game.Instance.PauseTime(true);

		// A later Init while active goes to PreEndScene; EndScene then loads the cutscene named
		// here unless it is "end" or "endday".
		if (!IsActive) {
			currentState = CutsceneManagerStates.PreSetupScene;
		} else {
			currentState = CutsceneManagerStates.PreEndScene;
		}
	}

	// PreSetupScene

	private void PreSetupScene_Enter () {
		Game.Instance.screenFader.FadeOut();
	}

	private void PreSetupScene_Tick () {
		// Waits for a fully black screen so cars, slots and crowd disappear unseen.
		if (Game.Instance.screenFader.IsBlack() && !preSetupSceneReady) {
			Debug.Log(string.Format("[CutsceneManager] PreSetupScene_Tick {0}", Game.Instance.trafficManager.IsParkingLaneStopped));
			Game.Instance.trafficManager.IsParkingLaneStopped = true;

			CutsceneManager.ForcedLinePauseAsHell = true;
			Game.Instance.DisableBehaviors();
			Game.Instance.trafficManager.HideRunningCars();
			Game.Instance.trafficManager.HideParkingSlots();
			StoryManager.ClearCrowd();
			Game.Instance.crowdGenerator.enabled = false;

			preSetupSceneReady = true;
			currentState = CutsceneManagerStates.SetupScene;
		}
	}

	// SetupScene

	private void SetupScene_Enter () {
		Debug.Log(string.Format("[CutsceneManager] SetupScene_Enter {0}", this.cutsceneName));

		// Read before the player goes inactive; the prefab is placed at this x with y and z set to
		// zero, so the cutscene appears where the player stood.
		var originX = Game.Instance.PC.transform.position.x;
		Game.Instance.PC.ChangeState(PlayerState.Inactive);
		Game.Instance.PC.actor.EnableBlobShadow(false);
		Game.Instance.PC.runIndicator.gameObject.SetActive(false);
		Game.Instance.PC.avatar.GetComponent<SpriteRenderer>().enabled = false;

		this.cutscenePrefab = (GameObject)Instantiate(Resources.Load("Cutscenes/" + this.cutsceneName));
		this.cutscenePrefab.transform.localScale = Vector3.one;
		cutscenePrefab.transform.position = new Vector3(originX, 0f, 0f);

		// Only "1_1" and "1_2" are told to enter Setup here; any other prefab is just placed.
		switch (this.cutsceneName) {
		case "1_1":
			this.cutscenePrefab.GetComponent<Cutscene_1_1>().ChangeState(Cutscene_1_1_States.Setup);
			break;
		case "1_2":
			this.cutscenePrefab.GetComponent<Cutscene_1_2>().ChangeState(Cutscene_1_2_States.Setup);
			break;
		}

		// Moves on right away, so SetupScene lasts a single transition.
		currentState = CutsceneManagerStates.PostSetupScene;
	}

	// PostSetupScene

	private void PostSetupScene_Enter () {
		Debug.Log("[CutsceneManager] PostSetupScene_Enter");
		Game.Instance.screenFader.FadeIn();
	}

	private void PostSetupScene_Tick () {
		if (Game.Instance.screenFader.IsClear()) {
			Debug.Log("[CutsceneManager] PostSetupScene_Tick Clear");
			currentState = CutsceneManagerStates.BeginScene;
		}
	}

	// BeginScene

	private void BeginScene_Enter () {
		Debug.Log("[CutsceneManager] BeginScene_Enter");
		// Set only after the fade-in finishes.
		IsActive = true;
	}

	// PreEndScene

	private void PreEndScene_Enter () {
		Debug.Log("[CutsceneManager] PreEndScene_Enter");
		Game.Instance.screenFader.FadeOut();
	}

	private void PreEndScene_Tick () {
		if (Game.Instance.screenFader.IsBlack()) {
			currentState = CutsceneManagerStates.EndScene;
		}
	}

	// EndScene

	private void EndScene_Enter () {
		Debug.Log("[CutsceneManager] EndScene_Enter");

		// The old prefab is removed before SetupScene loads the next one.
		Destroy(this.cutscenePrefab);

		// "end" and "endday" leave through Exit; any other name loops to SetupScene with the world
		// still hidden and paused from the first setup.
		if (this.cutsceneName == "end") {
			currentState = CutsceneManagerStates.Exit;
		} else if (this.cutsceneName == "endday") {
			this.isEndDay = true;
			currentState = CutsceneManagerStates.Exit;
		} else {
			currentState = CutsceneManagerStates.SetupScene;
		}
	}

	// Exit

	private void Exit_Enter () {
		Debug.Log("[CutsceneManager] Exit_Enter");
		this.preFadeInRealtimeStart = Time.realtimeSinceStartup;

		Game.Instance.PC.avatar.GetComponent<SpriteRenderer>().enabled = true;
		Game.Instance.PC.actor.EnableBlobShadow(true);
		Game.Instance.PC.ChangeState(PlayerState.Idle);
		Game.Instance.crowdGenerator.enabled = true;

		// With time at 15x, about 30 seconds of game time pass during the 2 real seconds of black
		// screen.
		Time.timeScale = 15f;
	}

	private void Exit_Tick () {
		// Example: if Exit_Enter ran at realtime 100.0, this passes on the first tick after 102.0.
		if (Time.realtimeSinceStartup > this.preFadeInRealtimeStart + this.preFadeInCooldown) {
			Game.Instance.trafficManager.ShowRunningCars();
			Game.Instance.trafficManager.ShowParkingSlots();
			Game.Instance.EnableBehaviors();
			Game.Instance.screenFader.FadeIn();
			Game.Instance.trafficManager.IsParkingLaneStopped = false;
			Game.Instance.PauseTime(false);

			Time.timeScale = 1f;
			// Leaving Exit runs Exit_Exit, which clears the flags and destroys this object.
			currentState = CutsceneManagerStates.Idle;
		}
	}

	// Forced quit

	public void ForceQuit () {
		// Does the restores of Exit_Enter, Exit_Tick and Exit_Exit in one call, without the timed
		// fast-forward and without granting end-of-day rewards.
		Debug.Log("CutsceneManager] Force Quit");
		Game.Instance.PC.avatar.GetComponent<SpriteRenderer>().enabled = true;
		Game.Instance.PC.actor.EnableBlobShadow(true);
		Game.Instance.PC.ChangeState(PlayerState.Idle);
		Game.Instance.crowdGenerator.enabled = true;

		Game.Instance.trafficManager.ShowRunningCars();
		Game.Instance.trafficManager.ShowParkingSlots();
		Game.Instance.EnableBehaviors();
		Game.Instance.trafficManager.IsParkingLaneStopped = false;
		Game.Instance.PauseTime(false);
		Game.Instance.screenFader.FadeIn();
		Belt.Instance.IsActive = true;
		// The prefab may not exist yet if the quit comes before SetupScene.
		if (this.cutscenePrefab != null) {
			Destroy(this.cutscenePrefab);
		}

		Time.timeScale = 1f;
		currentState = CutsceneManagerStates.Idle;
		IsActive = false;
		CutsceneManager.ForcedLinePauseAsHell = false;
		Destroy(gameObject);
	}

	// Exit

	private void Exit_Exit () {
		IsActive = false;
		Belt.Instance.IsActive = true;

		// Only the "endday" cutscene grants rewards, with the single outcome "end".
		if (this.isEndDay) {
			List<string> outcomes = new List<string>();
			outcomes.Add("end");
			Globals.Rewards(outcomes);
		}

		CutsceneManager.ForcedLinePauseAsHell = false;
		Destroy(gameObject);
	}

	public GameObject GetActor (string name) {
		Debug.LogFormat("[CutsceneManager] Get actor {0}", name);

		// Transform.Find searches the prefab's children by name or slash-separated path, so this
		// needs SetupScene to have created the prefab.
		var actorTransform = this.cutscenePrefab.transform.Find(name);

		if (actorTransform) {
			return actorTransform.gameObject;
		}

		Debug.LogFormat("[CutsceneManager] Cutscene doesn't contain actor like {0}", name);

		return null;
	}

	/// <summary>
	/// Base Update ticks the current state's _Tick method.
	/// </summary>
	protected override void Update () {
		base.Update();
	}
}
