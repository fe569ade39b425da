/*
 * Moves a person along a one-way errand as a state machine. In Leave it walks to target; on
 * arrival it switches to Hide and turns invisible. From Return it walks back to where Leave
 * started, then switches to Done, is disposed to the pool and removes this component. Callers set
 * target and speed before switching to Leave, and this class never enters Return itself.
 */
using UnityEngine;

public class PassengerNPC : Prime31.StateKitLite.StateKitLite<PassengerNPCState>
{
	[HideInInspector] public Vector3 target;
	[HideInInspector] public float speed;

	private PolyNavAgent agent;
	private Vector3 startPoint;
	private Actor actor;

	public PassengerNPCState CurrentState
	{
		get { return currentState; }
		set { currentState = value; }
	}

	protected override void Awake()
	{
		base.Awake();

		initialState = PassengerNPCState.None;
		agent = GetComponent<PolyNavAgent>();
		actor = GetComponent<Actor>();
	}

	private void Leave_Enter()
	{
		startPoint = transform.position;

		agent.enabled = true;
		// Leaving is 1.25 to 1.5 times speed: speed 2 gives 2.5 to 3.
		agent.maxSpeed = speed * Random.Range(1.25f, 1.5f);
		// An invalid target is only logged; the path is still requested.
		if (!Game.Instance.PC.walkmesh.PointIsValid(target))
		{
			Debug.LogWarning("[PassengerNPC] Destination is invalid: " + target);
		}
		agent.SetDestination(target, LeaveReached);
	}

	private void LeaveReached(bool reached)
	{
		// Hides whether or not the destination was reached.
		CurrentState = PassengerNPCState.Hide;
	}
	
	private void Hide_Enter()
	{
		agent.enabled = false;
		actor.EnableRenderers(false);
	}

	private void Return_Enter()
	{
		actor.EnableRenderers(true);
		
		agent.enabled = true;
		agent.maxSpeed = speed * Random.Range(1.4f, 1.5f);
		agent.SetDestination(startPoint, ReturnReached);
	}

	private void ReturnReached(bool reached)
	{
		agent.enabled = false;
		CurrentState = PassengerNPCState.Done;
	}
	
	private void Done_Enter()
	{
		People.DisposePerson(gameObject);

		// Destroys only this component; the object itself goes back to the pool through
		// DisposePerson.
		Destroy(this);
	}
}
