using UnityEngine;
using Prime31.StateKitLite;

// Wanted person of a story "wanted" event: walks to a goal, stays a while and leaves. While the player
// sees it close enough it can be reported over the radio (Player.ReportPersonBtnHandler).
public class WantedNPC : StateKitLite<WantedNPCStates>
{
	public enum WantedIcon
	{
		Hidden,
		Red,
		Green
	}

	private const float REPORT_RANGE = 300f;

	public static WantedNPC Instance { get; private set; }
	public static bool IsActive;
	public static bool IsReported;

	[HideInInspector]
	public Story.Event attachedEvent;

	private People.ActorDefinition actorDef;
	private PolyNavAgent agent;
	private float stayDuration;
	private bool isNoticed;
	private WantedIcon icon;

	public float SD
	{
		get { return stayDuration; }
		set { stayDuration = value; }
	}

	public bool IN
	{
		get { return isNoticed; }
		set { isNoticed = value; }
	}

	public WantedNPCStates WantedState
	{
		get { return currentState; }
		set { currentState = value; }
	}

	protected override void Awake()
	{
		base.Awake();
		initialState = WantedNPCStates.Initialized;
	}

	public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
	{
		Instance = this;
		IsActive = true;
		IsReported = false;
		this.attachedEvent = attachedEvent;
		this.actorDef = actorDef;
		agent = GetComponent<PolyNavAgent>();
		agent.enabled = true;
		stayDuration = 0f;
		isNoticed = false;
		SetIcon(WantedIcon.Hidden);
		if (attachedEvent.spawns.Count > 0)
		{
			transform.position = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns)).position;
		}
		else
		{
			transform.position = SpawnPointsPool.GetRandomSpawn().position;
		}
		InvokeRepeating("CheckReportRange", 1f, 1f);
		InvokeRepeating("CheckTimeout", 1f, 1f);
		Debug.Log("[WantedNPC] Wanted person on the street: " + name);
		currentState = WantedNPCStates.Walk;
	}

	// Succeeds only while the player has the wanted person in sight and in range; a success gives the
	// event rewards once and stops the range check.
	public bool TryReport()
	{
		if (IsReported || !isNoticed)
		{
			Debug.Log("[WantedNPC] Nobody to report in sight");
			return false;
		}
		IsReported = true;
		SetIcon(WantedIcon.Green);
		CancelInvoke("CheckReportRange");
		Debug.Log("[WantedNPC] Reported: " + name);
		Globals.Rewards(attachedEvent.rewards);
		return true;
	}

	public void SetIcon(WantedIcon icon)
	{
		if (this.icon != icon)
		{
			this.icon = icon;
			Debug.Log("[WantedNPC] Icon: " + icon);
		}
	}

	private void CheckReportRange()
	{
		bool inSight = Game.Instance.gameCamera.IsVectorInsideViewport(transform.position) && Game.Instance.PC.GetDistanceToPC(transform.position) <= REPORT_RANGE;
		if (inSight != isNoticed)
		{
			isNoticed = inSight;
			SetIcon(inSight ? WantedIcon.Red : WantedIcon.Hidden);
		}
	}

	private void CheckTimeout()
	{
		if (currentState != WantedNPCStates.Leave && currentState != WantedNPCStates.Done && Globals.CheckFailConditions(attachedEvent.conditionsFail))
		{
			currentState = WantedNPCStates.Leave;
		}
	}

	private void Walk_Enter()
	{
		if (attachedEvent.goals.Count == 0)
		{
			currentState = WantedNPCStates.Leave;
			return;
		}
		agent.maxSpeed = actorDef.speed;
		Vector3 goal = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.goals)).position;
		if (!agent.SetDestination(goal, WalkDestinationReached))
		{
			Debug.LogWarning("[WantedNPC] Destination is invalid");
		}
	}

	private void WalkDestinationReached(bool isReached)
	{
		currentState = WantedNPCStates.Stay;
	}

	// A time left from a save is kept; otherwise aux gives the stay bounds (two values) or it lasts
	// 30 to 60 seconds.
	private void Stay_Enter()
	{
		agent.Stop();
		if (stayDuration > 0f)
		{
			return;
		}
		if (attachedEvent.aux.Count == 2)
		{
			stayDuration = Random.Range((float)attachedEvent.aux[0], (float)attachedEvent.aux[1]);
		}
		else
		{
			stayDuration = Random.Range(30f, 60f);
		}
	}

	private void Stay_Tick()
	{
		if (stayDuration > 0f)
		{
			stayDuration -= Time.deltaTime;
		}
		else
		{
			currentState = WantedNPCStates.Leave;
		}
	}

	private void Leave_Enter()
	{
		agent.maxSpeed = actorDef.speed;
		Transform despawn = attachedEvent.despawns.Count > 0 ? SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)) : SpawnPointsPool.GetRandomSpawn();
		if (!agent.SetDestination(despawn.position, LeaveDestinationReached))
		{
			Debug.LogWarning("[WantedNPC] Destination is invalid");
		}
	}

	private void LeaveDestinationReached(bool isReached)
	{
		currentState = WantedNPCStates.Done;
	}

	// A wanted person that leaves unreported gives the penalties; the done rewards apply either way.
	private void Done_Enter()
	{
		CancelInvoke("CheckReportRange");
		CancelInvoke("CheckTimeout");
		if (!IsReported)
		{
			Debug.Log("[WantedNPC] Left unreported: " + name);
			Globals.Penalties(attachedEvent.penalties);
		}
		Globals.Rewards(attachedEvent.done);
		IsActive = false;
		IsReported = false;
		if (Game.Instance.PC.wanted == this)
		{
			Game.Instance.PC.wanted = null;
		}
		People.DisposePerson(gameObject);
		Destroy(this);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
