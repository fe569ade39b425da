using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using PathologicalGames;
using Prime31.StateKitLite;
using Prime31.ZestKit;

/// <summary>
/// Fire truck sequence: drives in with the siren, drops three firemen with staggered delays, waits
/// until all have reported back, then leaves and reports the fire event as complete.
/// </summary>
public class FireTruck : StateKitLite<FireTruckState> {

	/// <summary> Params </summary>
	public Fire fireManager;
	private Car car;
	public Vector2 parkingPos;
	
	private bool siren;
	private float travelTime;
	private GameObject fireman1, fireman2, fireman3;
	private List<FiremanNPC> firemen;

	/// <summary> Initialize. </summary>
	protected override void Awake ()
	{
		base.Awake();
		
		initialState = FireTruckState.Inactive;
		car = GetComponent<Car>();
		firemen = new List<FiremanNPC>();
	}
	
	public void ChangeState( FireTruckState state )
	{
		// Applied immediately, with no pause check, unlike DumpTruck.
		currentState = state;
	}
	
	/// <summary> Before actual event occurs, used for init. </summary>
	private void Inactive_Enter()
	{
	}
	
	/// <summary> Approach the place where can be parked. </summary>
	private void Approach_Enter()
	{
		siren = true;
		// anim_Siren_loop
		car.SetAnimation( Car.Animations.Lights );
		// Start the siren
		HardwareFX.CarLightsOn( true );
		// Cached constaints
		const float border = 200;
		// Move the car to its initial position
		transform.position = new Vector3( TrafficManager.Instance.rightEdge + border, transform.position.y );
		// Estimate how long will it take to traverse the lane
		float pathRatio = Mathf.Abs( parkingPos.x - transform.position.x ) / ( TrafficManager.Instance.laneWidth + border );
		// Spawn the car
		gameObject.SetActive( true );
		// Flexible travel time
		travelTime = 5f;
		// Travel time is 5 s scaled by distance: a path of one lane width plus the 200 border
		// gives pathRatio 1 and 10 s.
		travelTime += pathRatio * travelTime;
		// Go to the assigned place
		Go.to( car.transform, travelTime, new GoTweenConfig()
			.position( new Vector2( parkingPos.x+25, transform.position.y+10 ), false )
			.onComplete( (c) => {
			ChangeState( FireTruckState.Wait );
			
			} )
			.setEaseType( GoEaseType.CubicInOut ) );
	}
	
	/// <summary> Firetruck is parked. A few seconds wait. </summary>
	// anim_Arms
	private void Wait_Enter()
	{
		car.SetAnimation( Car.Animations.Stop );
		
		// anim_Arms - 0.2s delay
		// anim_Doors - 0.4s
		// anim_Siren_loop - 0.6s second delay
		// 1. Send firemen
		// 2. Time to anim_Arms + some extra
		Invoke( "SpawnFireMan1", 0.2f );
		// 3. Time to anim_Arms + some extra
		Invoke( "SpawnFireMan2", 0.4f );
		// 4. Time to anim_Arms + some extra
		Invoke( "SpawnFireMan3", 0.6f );
	}
	
	private void SpawnFireMan1()
	{
		// Only the first fireman stops the siren; the flag keeps Done from killing a loop that was
		// already stopped.
		if( siren )
		{
			Sounds.PostEvent( "Stop_Siren_Loop", gameObject );
			siren =false;
		}
		
		car.OpenCloseAnimation( 0.4f );
		StartCoroutine( car.SetAnimationWithStartDelay( Car.Animations.Lights, 0.5f ) );
		// 2. Send firemen
		fireman1 = PoolManager.Pools["People"].Spawn("fireman").gameObject;
		// A FiremanNPC component is added to each pooled spawn, so a reused fireman object can end
		// up with more than one.
		FiremanNPC fm1 = fireman1.AddComponent<FiremanNPC>();
		fm1.firehose = fireman1.transform.Find("water_final").GetComponent<ParticleSystem>(); 
		fm1.puddle = fireman1.transform.Find("puddle").GetComponent<SpriteRenderer>();
		// The type tells each fireman which role and spot to take around the truck.
		fm1.Init( FiremanNPC.FiremanType.Fireman1, car );
		
		firemen.Add(fm1);
	}
	
	private void SpawnFireMan2()
	{
		// 2. Send firemen
		car.OpenCloseAnimation( 0.4f );
		StartCoroutine( car.SetAnimationWithStartDelay( Car.Animations.Lights, 0.5f ) );
		fireman2 = PoolManager.Pools["People"].Spawn("fireman").gameObject;
		FiremanNPC fm2 = fireman2.AddComponent<FiremanNPC>();
		fm2.firehose = fireman2.transform.Find("water_final").GetComponent<ParticleSystem>(); 
		fm2.puddle = fireman2.transform.Find("puddle").GetComponent<SpriteRenderer>();
		fm2.Init( FiremanNPC.FiremanType.Fireman2, car );
		
		firemen.Add(fm2);
	}
	
	private void SpawnFireMan3()
	{
		car.OpenCloseAnimation( 0.4f );
		StartCoroutine( car.SetAnimationWithStartDelay( Car.Animations.Lights, 0.5f ) );
		fireman3 = PoolManager.Pools["People"].Spawn("fireman").gameObject;
		FiremanNPC fm3 = fireman3.AddComponent<FiremanNPC>();
		fm3.firehose = fireman3.transform.Find("water_final").GetComponent<ParticleSystem>(); 
		fm3.puddle = fireman3.transform.Find("puddle").GetComponent<SpriteRenderer>();
		fm3.Init( FiremanNPC.FiremanType.Fireman3, car );
		
		firemen.Add(fm3);
	}
	
	public void ReadyToReturn()
	{
	}

	public void ReadyToLeave()
	{
		// Each fireman reports once and one entry is removed per report; the truck leaves when the
		// list is empty and only the first time.
		firemen.RemoveAt(0);
		fireman1 = null;
		fireman2 = null;
		fireman3 = null;
		
		if( currentState != FireTruckState.Leave && firemen.Count == 0 ) currentState = FireTruckState.Leave;
	}

	private void Leave_Enter()
	{
		// Doors open first; the departure is delayed 0.2 s so the door close sound follows them.
		car.SetAnimation( Car.Animations.Open );
		// anim_Siren_loop - 0.2s delay
		// anim_Doors - 0.4s second delay
		// anim_Arms - 0.6s third delay
		// 1. Start anim_Siren_loop
		// 2. Time to close doors
		Invoke( "FireTruckLeave", 0.2f );
	}
	
	private void FireTruckLeave()
	{
		Sounds.PostEvent( "Restart_Siren_Loop", gameObject );
		Sounds.PostEvent( "Play_Car_Door_Close", gameObject );
		// Marks the siren as restarted so Done_Enter kills the loop.
		siren = true;
		// SS PS play Close
		car.SetAnimation( Car.Animations.Start );
		StartCoroutine( car.SetAnimationWithStartDelay( Car.Animations.Lights, 0.5f ) );
		const float border = 200;
		// Estimate how long will it take to traverse the lane
		float pathRatio = Mathf.Abs( (TrafficManager.Instance.leftEdge-border) - transform.position.x ) / ( TrafficManager.Instance.laneWidth + border );
		// Flexible travel time
		travelTime = 4f;
		// Base time is 4 s here instead of 5 s, so the exit is quicker than the approach over the
		// same distance.
		travelTime += pathRatio * travelTime;
        // Go to the initial position
		Go.to( car.transform, travelTime, new GoTweenConfig()
			.position( new Vector2( TrafficManager.Instance.leftEdge-border, transform.position.y-8 ), false )
			.onComplete( (c) => {
					currentState = FireTruckState.Done;
				} )
			.setEaseType( GoEaseType.CubicIn )
			.setDelay( 0.2f ) );
		
	}
		
	/// <summary> Smooth despawn. </summary>
	private void Done_Enter()
	{
		HardwareFX.CarLightsOff();
		TrafficManager.Instance.IsParkingLaneStopped = false;
		
		if( siren )
		{
			Sounds.PostEvent( "Kill_Siren_Loop", gameObject );
		}
		
		// The component is removed before the car object is handed back, so a reused car does not
		// carry the fire truck logic.
		Destroy( this );
		CarManager.DisposeCar( gameObject );
		
		// Reported last, after the lane is free and the car disposed.
		fireManager.CompleteFireEvent();
	}
	
}
