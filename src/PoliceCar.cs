using UnityEngine;
using DG.Tweening;
using PathologicalGames;
using Prime31.StateKitLite;
using Prime31.ZestKit;

/// <summary>
/// Police arrest sequence: drives in, drops a policewoman, waits, then leaves and frees the lane.
/// </summary>
public class PoliceCar : StateKitLite<PoliceCarState>
{
	[HideInInspector] public Vector2 park, end;
	[HideInInspector] public Vector3 speed;
	
	private Car car;

    [HideInInspector] public bool siren;

    private const float DEFAULT_POLICE_TRAVEL_TIME = 3;
    private float policecarTravelTime = 4;


    public PoliceCarState CurrentState
    {
        get
        {
            return currentState;
        }
        set
        {
            currentState = value;
        }
    }

    /// <summary> Initializes global variables. </summary>
    protected override void Awake()
	{
		base.Awake();
		
		initialState = PoliceCarState.None;
		car = GetComponent<Car>();
	}

    #region for arrestCarWait
    void ArrestCarInit_Enter()
    {        
        siren = true;
        // anim_Siren_loop
        car.SetAnimation(Car.Animations.Lights);
        // Cached constaints
        const float border = 200;
        // Move the car to its initial position
        transform.position = new Vector3(TrafficManager.Instance.rightEdge + border, transform.position.y);
        // Estimate how long will it take to traverse the lane
        float pathRatio = Mathf.Abs(park.x - transform.position.x) / (TrafficManager.Instance.laneWidth + border);
        // Spawn the car
        gameObject.SetActive(true);
        // Flexible travel time
        policecarTravelTime = DEFAULT_POLICE_TRAVEL_TIME;
        // 3 s plus 3 s per unit of pathRatio; a path of lane width plus 200 gives 6 s.
        policecarTravelTime += pathRatio * policecarTravelTime;
        HardwareFX.CarLightsOn(true);
        // Go to the assigned place
        Go.to(car.transform, policecarTravelTime, new GoTweenConfig()
            .position(new Vector2(park.x, transform.position.y), false)
            .onComplete((c) =>
            {
                currentState = PoliceCarState.ArrestCarApproach;
            })
            .setEaseType(GoEaseType.CubicInOut));
    }

    void ArrestCarApproach_Enter()
    {
        car.SetAnimation(Car.Animations.Stop);
        // Moves the car into the Lane1 layer once it has parked.
        car.ChangeLayer("Lane1");
        // anim_Arms - 0.2s delay
        // anim_Doors - 0.4s
        // anim_Siren_loop - 0.6s second delay
        // 2. Time to anim_Arms + some extra
        Invoke("ArrestSpawnPoliceman", 0.2f);
    }

    /// <summary>
    /// The siren stops when the officer gets out; only a running siren is stopped.
    /// </summary>
    void ArrestSpawnPoliceman()
    {
        if (siren)
        {
            Sounds.PostEvent("Stop_Siren_Loop", gameObject);
            siren = false;
        }

        car.OpenCloseAnimation(0.4f);
        StartCoroutine(car.SetAnimationWithStartDelay(Car.Animations.Lights, 0.5f));
        // 2. Send policeman
        GameObject policeman = PoolManager.Pools["People"].Spawn("policewoman1").gameObject;
        // The pooled policewoman's StoryNPC is switched off so only the arrest behaviour drives
        // her.
        policeman.GetComponent<StoryNPC>().enabled = false;
        PolicemanNPC pm = policeman.GetComponent<PolicemanNPC>();
        pm.policeCar = car;
        pm.CurrentState = PolicemanNPCState.Approach;

        // The car waits in ArrestCarWait until some other object changes its state.
        CurrentState = PoliceCarState.ArrestCarWait;
    }

    void ArrestCarLeave_Enter()
    {
        car.SetAnimation(Car.Animations.Open);
        // anim_Siren_loop - 0.2s delay
        // anim_Doors - 0.4s second delay
        // anim_Arms - 0.6s third delay
        // 1. Start anim_Siren_loop
        // 2. Time to close doors
        Invoke("ArrestCarLeave", 0.2f);
    }

    void ArrestCarLeave()
    {
        Sounds.PostEvent("Restart_Siren_Loop", gameObject);
        Sounds.PostEvent("Play_Car_Door_Close", gameObject);
        siren = true;
        // SS PS play Close
        car.SetAnimation(Car.Animations.Start);
        StartCoroutine(car.SetAnimationWithStartDelay(Car.Animations.Lights, 0.5f));
        const float border = 200;
        // Estimate how long will it take to traverse the lane
        float pathRatio = Mathf.Abs((TrafficManager.Instance.leftEdge - border) - park.x) / (TrafficManager.Instance.laneWidth + border);
        // Flexible travel time
        policecarTravelTime = DEFAULT_POLICE_TRAVEL_TIME;
        policecarTravelTime += pathRatio * policecarTravelTime;
        // Go to the initial position
        Go.to(car.transform, policecarTravelTime, new GoTweenConfig()
            .position(new Vector2(TrafficManager.Instance.leftEdge - border, transform.position.y), false)
            .onComplete((c) =>
            {
                // Police car has done the job properly, leave
                currentState = PoliceCarState.ArrestDone;
            })
            .setEaseType(GoEaseType.CubicIn)
            .setDelay(0.2f));

    }

    void ArrestDone_Enter()
    {
        // Clears both traffic flags before disposal so traffic resumes.
        TrafficManager.Instance.IsArresting = false;
        TrafficManager.Instance.IsParkingLaneStopped = false;

        CurrentState = PoliceCarState.Done;
    }

    /// <summary> Smooth despawn. </summary>
    void Done_Enter()
    {
        if (siren)
        {
            Sounds.PostEvent("Kill_Siren_Loop", gameObject);
        }

        HardwareFX.CarLightsOff();
        // The component is removed before the pooled car is disposed, so a reused car no longer
        // acts as a police car.
        Destroy(this);
        CarManager.DisposeCar(gameObject);
    }
    #endregion
}
