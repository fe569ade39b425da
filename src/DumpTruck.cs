/*
 * Runs a garbage truck through states: Move tweens it to parkPos, Work idles while a pooled
 * garbageman works, ChooseNextDump either parks it beside the next full container from
 * GarbageManager or sends it off, Leave drives it past the left edge, and Done clears the manager
 * flags and destroys it. InitGarbageMan, called from DumpTruckAnimHelper's stop animation event,
 * spawns the worker and enters Work. Every state request goes through ChangeState, which holds the
 * switch while SetPause has the truck paused.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using PathologicalGames;
using Prime31.StateKitLite;
using Prime31.ZestKit;

public class DumpTruck : StateKitLite<DumpTruckState> {
	
	public GameObject garbagemanSpawn;
	public GameObject garbageSpawn;	
	
	public bool isVisible { get; private set; } // Procured to the camera
	public GarbagemanNPC garbageManNPC;
	
	/// <summary> Params. </summary>
	private float travelTime = 3f;
	public Vector3 parkPos;
	private Vector3 speed = new Vector3( -225f, 0f, 0f );
	
	/// <summary> Components. </summary>
	[HideInInspector] public Car car;
	private float startingSpeed, accelerationFactor; // Exit
	private bool isPaused;
	private DumpTruckState nextState;
	
	private GoTween currentTween;
	
	/// <summary> Initialize. </summary>
	protected override void Awake () {
		base.Awake();

		initialState = DumpTruckState.Inactive;
		car = GetComponent<Car>();
    }
	
	#region Logic
	/// <summary> Pause checked state change. </summary>
	public void ChangeState( DumpTruckState state )
	{
		// nextState is one shared field, so when several requests arrive during a pause, every
		// waiting coroutine applies whichever state was requested last.
		nextState = state;
		StartCoroutine( ChangeState() );
	}
	
	/// <summary>
	/// When not paused the loop never yields, so StartCoroutine applies the state at once, inside
	/// the caller's frame.
	/// </summary>
	private IEnumerator ChangeState() {
		while( isPaused ) yield return null;
		
		currentState = nextState;
	}
	
	/// <summary> Support pausing when Table is open. </summary>
	public void SetPause( bool value )
	{
		isPaused = value;
		// Without a tween only the flag changes, but pending state switches still wait on it.
		if( currentTween == null ) return;
		
		if( value ) {
			currentTween.pause();
			if( car != null && car.isActiveAndEnabled ) car.StopAllCoroutines();
		
		} else {
			// A paused Move is restarted rather than resumed: the tween is dropped, and passing
			// through Inactive back to Move re-runs Move_Enter, which recomputes travel time from
			// the current position.
			if( currentState == DumpTruckState.Move ) currentTween.destroy();
			else currentTween.play();
		
			if( currentState == DumpTruckState.Move ) {
				ChangeState( DumpTruckState.Inactive );
				ChangeState( DumpTruckState.Move );
			}
		
		}
	}
	#endregion // Logic
	
	#region States	
	/// <summary> Approach its destinated TrafficSlot. </summary>	
	private void Move_Enter()
	{
		car.SetAnimation( Car.Animations.Go );
		
		travelTime = 5f;
        // Five seconds plus five per lane width of horizontal distance; half a lane width gives 5
        // + 0.5 × 5 = 7.5 seconds.
        travelTime += (Mathf.Abs(parkPos.x - transform.position.x) / TrafficManager.Instance.laneWidth) * travelTime;
		
		currentTween = Go.to(car.transform, travelTime, new GoTweenConfig()
			.position(new Vector2(parkPos.x, parkPos.y), false)
			.onComplete( (c) => Move_Complete() )
			.setEaseType( GoEaseType.CubicInOut ) );
		
		// The Stop animation begins half a second before arrival, 7 seconds in the example above.
		car.StartCoroutine( car.SetAnimationWithStartDelay( Car.Animations.Stop, travelTime - 0.5f ) );
    }
	
	private void Move_Complete () {
    }
	
	public void InitGarbageMan()
	{
		// Spawn GarbageMan
		var garbageman = PoolManager.Pools["People"].Spawn("garbageman").gameObject;
		garbageman.transform.position = this.garbagemanSpawn.transform.position;
		this.garbageManNPC = garbageman.GetComponent<GarbagemanNPC>();
		this.garbageManNPC.dumptruckCar = this.car;
		
		ChangeState( DumpTruckState.Work );
		
		this.garbageManNPC.ChangeState( GarbagemanNPCState.WaitForEmptyStreetApproach );
	}
	
	/// <summary> Works until getting all 3 containers. </summary>
	private void Work_Enter()
	{
		car.SetAnimation( Car.Animations.Idle );
	}
	/// <summary> Selects nearest container for drop. </summary>
	private void ChooseNextDump_Enter()
	{
        GarbageContainer container = GarbageManager.Instance.GetFullContainer(); // find next drop

        if (container != null)
		{
            GarbageManager.Instance.currentContainer = container;
            GameObject slot = TrafficManager.Instance.FindNearestMiddleSlot(container.transform.position);

            // The stop is offset left of the slot by half the truck's collider width, and the
            // current y keeps the truck in its lane.
            parkPos = new Vector2(slot.transform.position.x - GetComponent<Collider2D>().bounds.size.x / 2, transform.position.y);

            ChangeState( DumpTruckState.Move );

        }
        else
        {
            ChangeState( DumpTruckState.Leave );
		}
	}
	
	#endregion // States
	
	#region Going out

	private void Leave_Enter()
	{
		car.SetAnimation( Car.Animations.Start );
		startingSpeed = 0f;
		accelerationFactor = 0.004f;
	}
	
	/// <summary> The exit. </summary>
	private void Leave_Tick()
	{
		// The ramp grows per frame, not per second, so full speed comes after about 250 ticks at
		// any frame rate.
		if( startingSpeed < 1f ) startingSpeed += accelerationFactor;
		
		if( transform.position.x < TrafficManager.Instance.leftEdge ) ChangeState( DumpTruckState.Done );
		else
		{
			transform.Translate( speed * startingSpeed * Time.deltaTime );
			transform.position = new Vector3( transform.position.x, transform.position.y );
        }
	}
	
	/// <summary> Smooth despawn. </summary>
	private void Done_Enter()
	{
		GetComponent<TrafficCar>().isOnParkingLane = false;
		TrafficManager.Instance.IsParkingLaneStopped = false;

        GarbageManager.Instance.ResetContainerValue();
        GarbageManager.Instance.dumptruckCalled = false;
        GarbageManager.Instance.truck = null;
        isVisible = false;

        // Switching from Done to Inactive runs Done_Exit, which destroys the truck.
        ChangeState( DumpTruckState.Inactive );
	}
	
	/// <summary> Smooth despawn. </summary>
	private void Done_Exit()
	{
		Destroy( gameObject );
	}
	
	#endregion // Going out

	#region Messages

	/// <summary> Enter visibility. </summary>
	protected override void Update()
	{
		base.Update();
		
		// isVisible becomes true once the truck passes rightEdge and is cleared only in
		// Done_Enter.
		if( transform.position.x < TrafficManager.Instance.rightEdge ) {
			if( !isVisible ) isVisible = true;
		}
	}
	
	#endregion Messages
	
}
