/*
 * Drives a tow truck that removes a parked car, as a state machine whose Enter, Tick and Exit
 * handlers run as currentState changes. Approach tweens the truck above the target slot. Lift
 * raises the target car to the truck's row while a tow driver NPC steps out, and Lift_Exit hitches
 * the car as a child. Leave accelerates the pair left off screen, and Done restores traffic flags
 * and disposes both cars. carForLift and park must be set before Approach, and saves stay blocked
 * from Approach until Done.
 */
using UnityEngine;
using DG.Tweening;
using Prime31.StateKitLite;

public class TowCar : StateKitLite<TowCarState>
{
    public TowCarState CurrentState
    {
        get { return currentState; }
        set { currentState = value; }
    }

    [HideInInspector]
    public Car carForLift;

    [HideInInspector]
    public Vector2 park;

    [HideInInspector]
    public Vector2 end;

    [HideInInspector]
    public Vector3 speed;
    private float towcarTravelTime;

    private Car car;
    private TowCarDriverNPC towDriver;

    float startingSpeed;
    float accelerationFactor;
    People people;

    /// <summary>
    /// Public get and set so the tween in Leave_Enter can animate it by property name.
    /// </summary>
    public float towCarY { get; set; }

    protected override void Awake()
    {
        base.Awake();

        car = GetComponent<Car>();

        initialState = TowCarState.None;

        people = FindObjectOfType<People>();
    }

    ParkingSlot currentSlot;
    float debugTime = -1f;

    #region Approach

    void Approach_Enter() {
        debugTime = Time.time;

        InGameSaveManager.blockSaves = true;
        this.gameObject.SetActive(true);
        car.SetAnimation(Car.Animations.Start);
        towcarTravelTime = 3f;
        // Time grows by the base 3 s for each lane width between the slot and the right edge.
        // Example: park.x 2, rightEdge 10, laneWidth 4 gives 3 + 8 / 4 * 3 = 9 s.
        towcarTravelTime += Mathf.Abs(park.x - TrafficManager.Instance.rightEdge) / TrafficManager.Instance.laneWidth * towcarTravelTime;
        HardwareFX.CarLightsOn(false);

        // The truck stops 12 units above the slot's y; on arrival ApproachOnComplete switches to
        // Lift.
        Go.to(car.transform, towcarTravelTime, new GoTweenConfig().position(new Vector2(park.x, park.y + 12)).onComplete(c => ApproachOnComplete()).setEaseType(GoEaseType.CubicOut));
    }

    public void ApproachOnComplete() {
        currentState = TowCarState.Lift;

        Game.Instance.trafficManager.RemoveCarWithTicket(carForLift.gameObject);
        carForLift.GetComponent<TrafficCar>().slot.IsFull = false;
    }

    #endregion Approach

    #region Lift

    void Lift_Enter() {
        car.SetAnimation(Car.Animations.Stop);
        car.ChangeLayer("Lane1");
        // After a 2 s pause the target car slides over 2 s to the truck's y, keeping its x, then
        // LiftOnComplete sends the tow driver back.
        Go.to(carForLift.transform, 2f, new GoTweenConfig().position(new Vector2(carForLift.transform.position.x, car.transform.position.y)).setDelay(2f).onComplete(c => LiftOnComplete()).setEaseType(GoEaseType.Linear));

        Exhaust trailFX = carForLift.GetComponentInChildren<Exhaust>();
        if (trailFX != null)
        {
            trailFX.isTowed = true;
        }

        // The driver appears half a second into Lift, so towDriver is set well before
        // LiftOnComplete fires at about 4 s.
        Invoke("AppearTowDriver", 0.5f);
    }

    private void AppearTowDriver()
    {
        car.SetAnimation(Car.Animations.Open);
        Sounds.PostEvent("Play_Car_Door_Open", gameObject);
        GameObject npcTow = people.GetPerson(people.GetActor("towdriver"), false);
        towDriver = npcTow.AddComponent<TowCarDriverNPC>();
        towDriver.enabled = true;
        towDriver.currentCar = car;
        towDriver.CurrentState = TowCarDriverNPCState.Approach;
    }

    private void LiftOnComplete()
    {
        towDriver.CurrentState = TowCarDriverNPCState.Return;
    }

    void Lift_Exit() {
        // Places the towed car flush with the truck's right side, half of each collider's width
        // apart: widths 4 and 3 put it 3.5 units right. Parenting then carries it along with every
        // Translate in Leave_Tick.
        carForLift.transform.position = new Vector2(this.transform.position.x + this.GetComponent<Collider2D>().bounds.size.x / 2 + carForLift.GetComponent<Collider2D>().bounds.size.x / 2, this.transform.position.y);
        carForLift.transform.SetParent(car.transform);
        carForLift.ChangeLayer("Lane1");
    }

    #endregion Lift

    #region Leave
    void Leave_Enter() {

        Destroy(towDriver.GetComponent<TowCarDriverNPC>());
        towDriver = null;

        car.SetAnimation(Car.Animations.StartTowing);

        TrafficCar c = carForLift.GetComponent<TrafficCar>();
        currentSlot = c.slot;
        c.CurrentState = TrafficCarState.Towed;
        if (c.slot.driver != null) {
            c.slot.driver.CurrentState = DriverNPCState.Done;
        }

        StartCoroutine(carForLift.ShowSparks(2f));

        // The speed multiplier rises by 0.004 per frame from 0 to 1, so full speed takes about 250
        // frames.
        startingSpeed = 0f;
        accelerationFactor = 0.004f;
        towCarY = transform.position.y;

        // The y value reaches the parking lane's end y over 3 s; Leave_Tick copies it into the
        // position each frame.
        Go.to(this, 3f, new GoTweenConfig()
                .floatProp("towCarY", TrafficManager.Instance.parkingLane.end.y));

        if (currentSlot != null) {
            currentSlot.IsFull = false;
            currentSlot.isCarComing = false;
            currentSlot.isTowCarComing = false;
            currentSlot = null;
        }
    }
    void Leave_Tick() {
        if (startingSpeed < 1f) {
            startingSpeed += accelerationFactor;
        }

        if (transform.position.x < TrafficManager.Instance.leftEdge) {
            currentState = TowCarState.Done;
            return;
        }
        transform.Translate(speed * startingSpeed * Time.deltaTime);
        // Replaces the y that Translate produced with the tweened value, so speed only drives x.
        transform.position = new Vector3(transform.position.x, towCarY);
    }
    #endregion Leave

    #region Done

    void Done_Enter() {
        // debugTime turns from the Approach start time into the length of the whole tow.
        debugTime = Time.time - debugTime;

        InGameSaveManager.blockSaves = false;
        Globals.Towed++;
        TrafficManager.Instance.IsTowing = false;
        HardwareFX.CarLightsOff();
        TrafficManager.Instance.IsParkingLaneStopped = false;

        CarManager.DisposeCar(carForLift.gameObject);
        CarManager.DisposeCar(this.gameObject);
    }

    #endregion Done
    
    /// <summary>
    /// Removing the component when the pooled object is despawned keeps tow state off its next use.
    /// </summary>
    void OnDespawned()
    {
        Destroy(this);
    }
}
