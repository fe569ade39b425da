/*
 * Posts engine start, stop and idle sound events that follow the parent MoveVector's speed, acting
 * only while audible is set. The running and idleRunning flags make each event fire once per
 * change between moving and stopped, and the idle loop is used only when the child ExhaustSpawner
 * is marked idle.
 */
using UnityEngine;

/// <summary> Engine Sound FX. </summary>
public class EngineSound : MonoBehaviour {

	public string startEvent;
	public string stopEvent;
	public string startIdleEvent;
	public string stopIdleEvent;
	private bool idle;
	
	private float currentSpeed;
	private MoveVector mv;
	private ExhaustSpawner exhaustSpawner;

	public bool audible; // Player specific

	// Use this for initialization
	void Start()
	{	
		exhaustSpawner = GetComponentInChildren<ExhaustSpawner>();
		idle = exhaustSpawner.idle;
		mv = GetComponentInParent<MoveVector>();
		
		if( idle )
		{
			Sounds.PostEvent( startIdleEvent, gameObject );
			idleRunning = true;
			running = false;
		}
    }

	void OnSpawned() {		
		// Each pool spawn silences the car until audible is set again.
		audible = false;
	}
	
	bool running;
	bool idleRunning;
	
	private bool IsTowed() {
		return (exhaustSpawner != null && exhaustSpawner.exhaust != null && exhaustSpawner.exhaust.isTowed);
	}

    // Update is called once per frame
    void Update()
    {
		if( !audible ) return;
		
		currentSpeed = mv.GetSpeed;
	
		if( currentSpeed > 0 ) // Driving on
		{
			if( !running )
			{
				running = true;
				// A towed car starts no engine sound, yet its stop event still fires when it
				// halts.
				if( !IsTowed() ) Sounds.PostEvent( startEvent, gameObject );
				if( idle )
				{
					Sounds.PostEvent( stopIdleEvent, gameObject );
					idleRunning = false;
				}
			}
		}
		else // Stopped
		{
			if( running )
			{
				running = false;
				Sounds.PostEvent( stopEvent, gameObject );
			}
			if( idle )
			{
				if( !idleRunning )
				{
					if( !IsTowed() ) Sounds.PostEvent( startIdleEvent, gameObject );
					idleRunning = true;
				}
			}
		}
	}

}
