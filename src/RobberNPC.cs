using UnityEngine;
using Prime31.StateKitLite;

// One robber of a Robbery: leaves the car, hides in the robbed place, returns to the car when the
// Robbery calls it and gets in, unless the player draws on it (Shootout, through ArmedNPC) first.
public class RobberNPC : StateKitLite<RobberNPCState>
{
	private const float RUN_SPEED_MOD = 1.5f;
	private const float ENTER_CAR_TIME = 0.4f;

	public ArmedNPC armedNPC { get; private set; }

	public RobberNPCState CurrentState
	{
		get { return currentState; }
	}

	private Car car;
	private GameObject hideout;
	private Robbery robbery;
	private bool wasInShootout;
	private Vector3 carPoint;
	private PolyNavAgent agent;
	private Actor actor;
	private float enterCarTime;

	protected override void Awake()
	{
		base.Awake();
		initialState = RobberNPCState.Initialized;
	}

	public void ChangeState(RobberNPCState state)
	{
		currentState = state;
	}

	// The driver gets out at the first passenger spawn of the car, passengers at the second one.
	public void Init(Car car, GameObject hideout, Story.Event storyEvent, bool isDriver, Robbery robbery)
	{
		this.car = car;
		this.hideout = hideout;
		this.robbery = robbery;
		agent = GetComponent<PolyNavAgent>();
		actor = GetComponent<Actor>();
		agent.enabled = true;
		int exit = isDriver ? 0 : 1;
		if (car.passengerSpawns.Count > exit)
		{
			carPoint = car.passengerSpawns[exit].transform.position;
		}
		else if (car.passengerSpawns.Count > 0)
		{
			carPoint = car.passengerSpawns[0].transform.position;
		}
		else
		{
			carPoint = car.transform.position;
		}
		transform.position = carPoint;
		Debug.Log("[RobberNPC] " + (isDriver ? "Driver" : "Passenger") + " out of the car: " + name);
		currentState = RobberNPCState.Leave;
	}

	private void Leave_Enter()
	{
		agent.maxSpeed = actor.speed;
		if (!agent.SetDestination(hideout.transform.position, HideoutReached))
		{
			Debug.LogWarning("[RobberNPC] Destination is invalid");
		}
	}

	private void HideoutReached(bool isReached)
	{
		if (currentState == RobberNPCState.Leave)
		{
			currentState = RobberNPCState.Hide;
		}
	}

	// Inside the robbed place: hidden until the Robbery sends it back.
	private void Hide_Enter()
	{
		agent.Stop();
		actor.EnableRenderers(false);
	}

	private void Hide_Exit()
	{
		actor.EnableRenderers(true);
	}

	private void Return_Enter()
	{
		agent.enabled = true;
		agent.maxSpeed = actor.speed * RUN_SPEED_MOD;
		if (!agent.SetDestination(carPoint, CarReached))
		{
			Debug.LogWarning("[RobberNPC] Destination is invalid");
		}
		TryActivateRobbery();
	}

	// The revolver is offered while a returning robber is in sight; Robbery.CheckVisibility takes it
	// back when the scene leaves the view.
	private void Return_Tick()
	{
		TryActivateRobbery();
	}

	private void TryActivateRobbery()
	{
		if (!wasInShootout && !Robbery.IsActive && robbery.IsVisible())
		{
			robbery.SetRobberyActive(true);
		}
	}

	private void CarReached(bool isReached)
	{
		if (currentState == RobberNPCState.Return)
		{
			currentState = RobberNPCState.EnterCar;
		}
	}

	private void EnterCar_Enter()
	{
		agent.Stop();
		car.OpenCloseAnimation(ENTER_CAR_TIME);
		enterCarTime = ENTER_CAR_TIME;
	}

	private void EnterCar_Tick()
	{
		if (enterCarTime > 0f)
		{
			enterCarTime -= Time.deltaTime;
			return;
		}
		currentState = RobberNPCState.InCar;
	}

	// A robber that makes it into the car is a fugitive; the next robber may start.
	private void InCar_Enter()
	{
		Debug.Log("[RobberNPC] In the car: " + name);
		robbery.isRobberInside = true;
		robbery.Fugitives++;
		robbery.VisibleRobbers.Remove(this);
		robbery.SetRobberyActive(false);
		robbery.RobberDone();
		Dispose();
	}

	// ArmedNPC draws and fires at the player; it calls back with Dead or Return.
	private void Shootout_Enter()
	{
		wasInShootout = true;
		agent.Stop();
		if (GetComponent<Gun>() == null)
		{
			gameObject.AddComponent<Gun>();
		}
		armedNPC = GetComponent<ArmedNPC>();
		if (armedNPC == null)
		{
			armedNPC = gameObject.AddComponent<ArmedNPC>();
		}
		Debug.Log("[RobberNPC] Shootout: " + name);
		armedNPC.Init();
	}

	private void Dead_Enter()
	{
		Debug.Log("[RobberNPC] Killed: " + name);
		agent.Stop();
		robbery.Killed++;
		robbery.SetRobberyActive(false);
		robbery.RobberDone();
	}

	// Called by the Robbery cleanup for every robber still on the street (the dead ones).
	private void Done_Enter()
	{
		if (armedNPC != null)
		{
			Destroy(armedNPC);
		}
		Dispose();
	}

	private void Dispose()
	{
		actor.EnableRenderers(true);
		People.DisposePerson(gameObject);
		Destroy(this);
	}
}
