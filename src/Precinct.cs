/*
 * Runs the daily precinct briefing scene as a state machine. Awake registers the scene's actors by
 * name, and Start hides the UI and enters Initialize, which loads the day's briefing JSON into
 * per-actor queues of lines. Control then passes through SpeedUp, WaitForFadeIn and ShowStreet,
 * where a chain of Invoke calls plays the intro title before ShowInterior hands off to
 * ShowBriefing. ShowBriefing_Tick plays one queued line per speech bubble, applies that line's
 * rewards after the bubble closes, starts auto chains whose conditions hold, and sends touches on
 * enabled actors to Act. EndScene fades out, and Finish_Enter returns the game to its Game state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Prime31.StateKitLite;
using Newtonsoft.Json;

public class Precinct:StateKitLite<PrecinctStates>
{
	public Transform interior;
	public SpriteRenderer shade;
	public Button goToWork;
	public Animator patch;
	public TextMeshProUGUI texts;

	public PrecinctActor[]   sceneActors;
	private ScreenFader fader;
	private string motd;

	private static Precinct instance = null;
	public static Precinct Instance
	{
		get {return instance;}
		set {instance = value;}
	}

	private Dictionary<string,      PrecinctActor                      > actors  = new Dictionary<string,      PrecinctActor                      >();
	/// <summary>
	/// Each key is the actor named on a chain's FIRST row. Each queue is one conversation whose
	/// rows may be spoken by different actors. A chain is removed from its list as soon as it
	/// starts, so it plays at most once.
	/// </summary>
	private Dictionary<string, List<Queue<Entry>>> entries = new Dictionary<string, List<Queue<Entry>>>();
	private List<string> allowedActors = new List<string>();

	/// <summary>
	/// Mirrors one row of the briefing JSON. Property names match the file's uppercase keys.
	/// </summary>
	[Serializable] private class BriefingRow
	{
		public string       ACTOR      {get;set;}
		public bool         FIRST      {get;set;}
		public bool         AUTOSTART  {get;set;}
		public List<string> CONDITIONS {get;set;}
		public string       LINE       {get;set;}
		public List<string> REWARDS    {get;set;}
		public string       STRING_ID  {get;set;}
	};
	private List<BriefingRow> loadedBriefing;

	/// <summary>
	/// Runtime form of a row. auto only matters on the first entry of a queue, because follow-up
	/// rows are always stored with auto false.
	/// </summary>
	[Serializable] public class Entry
	{
		public string       actor;
		public bool         auto;
		public List<string> conditions;
		public string       line;
		public List<string> rewards;
		public string       stringID;
	};

	/// <summary>
	/// Keys come from GameObject names, but briefing rows are lowercased before lookup. A scene
	/// actor whose name has uppercase letters therefore never matches a row.
	/// </summary>
	protected override void Awake()
	{
		Instance = this;
		base.Awake();

		foreach(var actor in sceneActors)
		{
			allowedActors.Add(actor.name);
			actors[actor.name] = actor;
		}

		// Keeps the machine idle until Start has fetched the fader and switches to Initialize.
		initialState = PrecinctStates.None;
	}

	void         Start()
	{
		fader = Game.Instance.screenFader;
		fader.Black();

		// OnDestroy removes this handler, so a destroyed scene is not called by later rewards.
		Globals.RewardsHandlers += HandleBriefRewards;

		goToWork.gameObject.SetActive(false);
		goToWork.interactable = false;

		interior   .gameObject.SetActive(false);
		patch      .gameObject.SetActive(false);
		shade      .gameObject.SetActive(false);

		texts.text = string.Empty;

		UnityEngine.Analytics.Analytics.CustomEvent("Precinct Started",new Dictionary<string, object>{
			{"Day", Globals.CurrentDay}
		});

		DisableActors();
		currentState = PrecinctStates.Initialize;
	}

	/// <summary>
	/// Matches each argument exactly and case-sensitively; any other argument is ignored here.
	/// Every match in the list acts, in list order.
	/// </summary>
	private void HandleBriefRewards(List<string> arguments)
	{
		foreach(var argument in arguments)
		{
			if(argument == "shownotebook")
			{
				Debug.Log("[Brief] Showing notebook");
				BriefingNotebook.Show();
			}
			if(argument == "hidenotebook")
			{
				Debug.Log("[Brief] Hiding notebook");
				BriefingNotebook.Hide();
			}
			if(argument == "enablework")
			{
				Debug.Log("[Brief] Enabling go to work button");
				goToWork.gameObject.SetActive(true);
				goToWork.interactable = true;
			}
		}
	}

	void OnDestroy()
	{
		Globals.RewardsHandlers -= HandleBriefRewards;
	}

	/// <summary>
	/// An actor's button is enabled only if at least one of its chains opens with a non-auto entry.
	/// Actors with no chains, or with only auto chains, stay disabled. Peek is safe because every
	/// queue is created holding its opening entry.
	/// </summary>
	void         EnableActors()
	{
		Debug.Log("[Precinct] Enable active actors");
		foreach(var actorName in actors.Keys)
		{
			if(entries.ContainsKey(actorName))
			{
				if(entries[actorName].Count == 0)
				{
					actors[actorName].EnableButton(false);
				}
				else
				{
					foreach(var queue in entries[actorName])
					{
						if(queue.Peek().auto == false)
						{
							actors[actorName].EnableButton(true);
							actorsEnabled = true;
							break;
						}
					}
				}
			}
			else
			{
				actors[actorName].EnableButton(false);
			}
		}
	}
	void        DisableActors()
	{
		foreach(var actorName in actors.Keys)
		{
			actors[actorName].EnableButton(false);
		}
		actorsEnabled = false;
	}

	/// <summary>
	/// Finds the day index equal to Globals.CurrentDay and loads that day's resource. For example,
	/// an integer day value of 7 gives the path "Beat Cop Data Day 007/Briefing007".
	/// </summary>
	void Initialize_Enter()
	{
		fader.Black();

		var days = GameSettings.GetDaysList();
		for(int dayNum = 0; dayNum < days.Count; dayNum++)
		{
			if(dayNum == Globals.CurrentDay)
			{
				string testdesc = string.Format(@"Beat Cop Data Day {0:D3}/Briefing{0:D3}", days[dayNum]);

				TextAsset asset = Resources.Load(testdesc) as TextAsset;
				if(asset == null)
				{
					Debug.LogErrorFormat("No briefing data for day: {0} ({1})", dayNum, days[dayNum]);
				}

				Debug.Log ("[Brief] Loaded data from: " + testdesc);
				loadedBriefing = JsonConvert.DeserializeObject<List<BriefingRow>>(asset.text);

				// The index is advanced in the body, not the header. A FIRST row opens a queue,
				// and the following rows join it until the next FIRST row. Rows before any FIRST
				// row are skipped by the else branch. For example, rows A(first), B, C, D(first)
				// give a chain A,B,C filed under a and a chain D filed under d.
				for(int i = 0; i < loadedBriefing.Count; )
				{
					var row = loadedBriefing[i];
					var entry = new Entry();
					entry.actor      = row.ACTOR.ToLower()                 ;
					if(allowedActors.Contains(entry.actor) == false)
					{
						Debug.LogError("[Brief] Unknown actor: " + entry.actor);
					}
					entry.auto       = row.AUTOSTART                       ;
					entry.conditions = Globals.CleanData(row.CONDITIONS)   ;
					Globals.PrecompileConditions(entry.conditions);
					Globals.CheckConditions(entry.conditions)              ;
					entry.line       = row.LINE                            ;
					entry.rewards    = Globals.CleanData(row.REWARDS)      ;
					Globals.PrecompileRewards(entry.rewards);
					entry.stringID   = row.STRING_ID                       ;
					if(row.FIRST)
					{
						var queue = new Queue<Entry>();
						queue.Enqueue(entry);
						string mainActorName = entry.actor;
						for(i++; i < loadedBriefing.Count; i++)
						{
							row = loadedBriefing[i];
							if(row.FIRST) {break;}
							entry = new Entry();
							entry.actor      = row.ACTOR.ToLower()                 ;
							if(allowedActors.Contains(entry.actor) == false)
							{
								Debug.LogError("[Brief] Unknown actor: " + entry.actor);
							}
							entry.auto       = false                               ;
							entry.conditions = Globals.CleanData(row.CONDITIONS)   ;
							Globals.PrecompileConditions(entry.conditions);
							Globals.CheckConditions(entry.conditions)              ;
							entry.line       = row.LINE                            ;
							entry.rewards    = Globals.CleanData(row.REWARDS)      ;
							Globals.PrecompileRewards(entry.rewards);
							entry.stringID   = row.STRING_ID                       ;
							queue.Enqueue(entry);
						}
						if(entries.ContainsKey(mainActorName) == false)
						{
							entries[mainActorName] = new List<Queue<Entry>>();
						}
						entries[mainActorName].Add(queue);
					}
					else
					{
						i++;
					}
				}

				motd = DaysHandler.GetMOTD(0);
			}
		}
		currentState = PrecinctStates.SpeedUp;
	}

	/// <summary>
	/// SpeedUp runs game time at 25x for one real second. realtimeSinceStartup ignores timeScale,
	/// so about 25 seconds of game time pass while the screen is black.
	/// </summary>
	private const float SPEED_UP_TIME  = 1f;
	private const float SPEED_UP_SCALE = 25f;
	private float start;
	void SpeedUp_Enter()
	{
		Time.timeScale = SPEED_UP_SCALE;
		start = Time.realtimeSinceStartup;
	}
	void         SpeedUp_Tick ()
	{
		if(Time.realtimeSinceStartup >= (start + SPEED_UP_TIME))
		{
			Time.timeScale = 1;
			fader.FadeIn();
			currentState = PrecinctStates.WaitForFadeIn;

		}
	}

	void     WaitForFadeIn_Tick()
	{
		if(fader.IsClear())
		{
			currentState = PrecinctStates.ShowStreet;
		}
	}

	/// <summary>
	/// With FastBriefing set, the title sequence is skipped and the interior opens at once.
	/// </summary>
	void         ShowStreet_Enter ()
	{
		Menus.EnableInGameMenu(true);
		if(GameSettings.FastBriefing)
		{
			ShowInterior();
		}
		else
		{
			AnimIn();
		}
	}
	private const float PLACE_SHOW_TIME = 2f;
	private const float TITLE_SHOW_TIME = 4f;
	/// <summary>
	/// Invoke calls methods by name, so renaming any step breaks the chain without a compile error.
	/// Timings run 0.5s to ShowPlace, 2s to ShowPause, 0.5s to ShowTitle, 4s to AnimOut, 0.7s to
	/// ShowInterior and 0.4s to StartBriefing, about 8.1 seconds in all at timeScale 1.
	/// </summary>
	void AnimIn()
	{
		Sounds.PostEvent("Play_BriefingMusic", gameObject);
		patch.gameObject.SetActive(true);
		patch.Play("In");
		Invoke("ShowPlace", 0.5f);
	}
	void         ShowPlace()
	{
		texts.text = Strings.GetCodeString("M_PRECINCT");
		Invoke("ShowPause", PLACE_SHOW_TIME);
	}
	void         ShowPause()
	{
		texts.text = string.Empty;
		Invoke("ShowTitle", 0.5f);
	}
	void        ShowTitle()
	{
		texts.text = motd;
		Invoke("AnimOut", TITLE_SHOW_TIME);
	}
	void         AnimOut()
	{
		texts.text = string.Empty;
		patch.Play("Out");
		Invoke("ShowInterior", 0.7f);
	}
	/// <summary>
	/// Over 0.3s the interior grows from 1% scale, turns two full turns and the shade darkens to
	/// 70% black. StartBriefing fires 0.4s later, after these tweens have ended.
	/// </summary>
	void     ShowInterior()
	{
		interior.gameObject.SetActive(true);
		interior.localScale    = new Vector3(0.01f,0.01f,1f);
		interior.DOScale(new Vector3(1,1,1), 0.3f);
		shade.gameObject.SetActive(true);
		shade.color            = new Color(0,0,0,0);
		shade.DOColor(new Color(0,0,0,0.7f), 0.3f);
		interior.DORotate(new Vector3(0f,0f,720f), 0.3f, RotateMode.FastBeyond360);

		Sounds.PostEvent("Play_BriefingAmbient", gameObject);

		Invoke("StartBriefing", 0.4f);
	}
	void    StartBriefing()
	{
		Sounds.PostEvent("Set_State_Interior", gameObject);
		currentState = PrecinctStates.ShowBriefing;
	}

	/// <summary>
	/// activeActor is the speaker whose bubble is up, activeQueue the chain being played, and
	/// activeRewards the shown line's rewards still waiting to apply. actorsEnabled is static, so
	/// every instance shares it.
	/// </summary>
	PrecinctActor activeActor;
	Queue<Entry>  activeQueue;
	List<String> activeRewards;
	static bool actorsEnabled;

	/// <summary>
	/// Does nothing while a chain or bubble is active. It takes the actor's first chain that opens
	/// with a non-auto entry. The break right after Remove stops the foreach before it would
	/// advance over the changed list.
	/// </summary>
	public void Act(PrecinctActor actor)
	{
		if(activeActor == null && activeQueue == null)
		if(entries.ContainsKey(actor.name))
		{

			foreach(var queue in entries[actor.name])
			{
				if(queue.Peek().auto == false)
				{
					Debug.Log("[Brief] User activated actor: " + actor.name);
					activeQueue = queue;
					entries[actor.name].Remove(queue);
					DisableActors();
					break;
				}
			}
		}
	}

	/// <summary>
	/// Steps in each frame: wait for the bubble to close, apply its rewards, close an empty chain,
	/// show the next line, try auto chains, then read touch input.
	/// </summary>
	void   ShowBriefing_Tick()
	{
		if(activeActor != null)
		{
			if(activeActor.BubbleVisible == false)
			{
				activeActor = null;
			}
			else
			{
				return;
			}
		}

		// Rewards apply only after the line's bubble has closed. For example, enablework shows the
		// work button once the player has read the line that grants it.
		if(activeRewards != null)
		{
			Globals.Rewards(activeRewards);
			activeRewards = null;
		}

		// This runs before the dequeue below, so actors are re-enabled one frame after the last
		// line's bubble closes and its rewards are applied.
		if((activeQueue != null )&&
		   (activeQueue.Count == 0)
		  )
		{
			activeQueue = null;
			EnableActors();
		}

		if((activeQueue != null )&&
		   (activeQueue.Count  > 0)
		  )
		{
			var next = activeQueue.Dequeue();
			activeActor  = actors[next.actor];
			activeRewards = null;
			// A line whose conditions fail is skipped. No bubble is shown and its rewards are not
			// kept, so a later frame moves on to the next line.
			if(Globals.CheckConditions(next.conditions))
			{
				activeRewards = next.rewards;
				activeActor.Show(Strings.GetString(next.stringID, next.line));
			}
		}

		if(activeQueue == null)
		{
			// The outer loop stops once a chain has been taken, so only one auto chain starts per
			// frame and the others wait for a later frame.
			foreach(var c in entries)
			{
				if(activeQueue != null) {break;}
				var lines = c.Value;
				foreach(var e in lines)
				{
					var next = e.Peek();
					if(next.auto)
					if(Globals.CheckConditions(next.conditions))
					{
						Debug.Log("[Brief] Auto activated actor: " + next.actor);
						activeQueue = e;
						// Only the chain list is changed, not the dictionary, so the outer
						// enumeration can go on. The inner break avoids enumerating the changed
						// list.
						entries[c.Key].Remove(e);
						DisableActors();
						break;
					}
				}
			}
		}

		// LinecastAll from a point to itself returns the 2D colliders under the touch. Every
		// enabled actor hit gets Act and a highlight, but Act ignores later hits once a chain is
		// active.
		if(actorsEnabled)
		if(Input.touchCount > 0)
		{
			Touch touch = Input.GetTouch (0);
			if (touch.phase == TouchPhase.Began)
			{
				//hit is the touched point
				Vector3 hit = Camera.main.ScreenToWorldPoint(touch.position);
				RaycastHit2D[] hits = Physics2D.LinecastAll(hit,hit);
				for(int i = 0; i<hits.Length; i++)
				{
					if( (hits[i].transform.gameObject.GetComponent<PrecinctActor>() != null)&&
						(hits[i].transform.gameObject.GetComponent<PrecinctActor>().actorEnabled == true))
					{
						Act( hits[i].transform.gameObject.GetComponent<PrecinctActor>() );
						StartCoroutine (HighlightActorCoroutine (hits [i].transform.gameObject.GetComponent<PrecinctActor> ()));
					}
				}
			}
		}
	}

	/// <summary>
	/// Shows the highlight for one scaled second unless the game is paused. The highlight is hidden
	/// afterwards either way.
	/// </summary>
	private IEnumerator HighlightActorCoroutine(PrecinctActor actor)
	{
		if(actor.highlight.activeSelf == false && !Game.IsPaused)
		{
			actor.highlight.SetActive (true);
		}
		yield return new WaitForSeconds (1f);
		actor.highlight.SetActive (false);
	}

	/// <summary>
	/// Clears autosave data and prunes saves for the current day before fading out.
	/// </summary>
	public void EndScene()
	{
		Menus.EnableInGameMenu(false);
		InGameSaveManager.ClearAutoSaveData();
		InGameSaveManager.RemoveUnneededSaves(Globals.CurrentDay.ToString(), "700");
		currentState = PrecinctStates.WaitForFadeOut;
	}
	void     WaitForFadeOut_Enter()
	{
		Sounds.PostEvent("Stop_BriefingAmbient", gameObject);
		Sounds.PostEvent("Set_State_Exterior", gameObject);
		fader.FadeOut();
	}
	/// <summary>
	/// Posts the same stop events as WaitForFadeOut_Enter, so the ambient sound also stops when the
	/// object is disabled without fading out.
	/// </summary>
	void OnDisable()
	{
		Sounds.PostEvent("Stop_BriefingAmbient", gameObject);
		Sounds.PostEvent("Set_State_Exterior", gameObject);
	}
	void     WaitForFadeOut_Tick()
	{
		if(fader.IsBlack())
		{
			currentState = PrecinctStates.Finish;
		}
	}
	/// <summary>
	/// Setting the state to None leaves the machine idle after control returns to the game.
	/// </summary>
	void         Finish_Enter()
	{
		UnityEngine.Analytics.Analytics.CustomEvent("Precinct Ended",new Dictionary<string, object>{
			{"Day", Globals.CurrentDay}
		});
		Game.Instance.CurrentState = GameState.Game;
		currentState = PrecinctStates.None;
	}
}
