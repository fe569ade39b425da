/*
 * Drives one pigeon as a state machine over PigeonState. Behaviour is split into Enter, Tick and
 * Exit methods named after the states, and every transition is made by assigning currentState. A
 * pigeon idles, cleans and walks on its current ledge, and takes off when the pointer comes near
 * or by chance. It flies through one or two waypoints and lands on the nearest ledge, while nearby
 * grounded pigeons may follow the one taking off. Ledges hold the pigeons standing on them and an
 * optional cat that hunts them, and a dead pigeon revives after 15 seconds high above a ledge
 * without a cat.
 */
using System.Collections.Generic;
using PathologicalGames;
using UnityEngine;

public enum PigeonState {
    Dead,
    Dying,
    Idle,
    Cleaning,
    Walking,
    Flying,
    Landing,
    Following,
    None,
}

[RequireComponent(typeof(Animator))]
public class Pigeon : Animal<PigeonState> {
    private static readonly string[] IdleAnims = {"pigeon_idle1_L", "pigeon_idle1_R"};
    private static readonly string[] CleaningAnims = {"pigeon_idle2_L", "pigeon_idle2_R"};
    
    private Ledge _homeLedge;
    private Ledge _currentLedge;
    private Vector2 _destination;
    private Vector2 _velocity;
    private Pigeon _leader;
    private bool _startedFollowing;
    private int _flyingWaypointsLeft;

    /// <summary>
    /// The pigeon leaves the old ledge's list before joining the new one, so through this method it
    /// sits in only one ledge's list at a time.
    /// </summary>
    private void SetCurrentLedge(Ledge ledge) {
        if (_currentLedge != null) {
            _currentLedge.Pigeons.Remove(this);
        }

        _currentLedge = ledge;
        ledge.Pigeons.Add(this);
    }

    /// <summary>
    /// Dying and Dead count as grounded, so dead birds stay on the balcony sorting layer.
    /// </summary>
    public bool IsGrounded =>
        currentState == PigeonState.Idle || currentState == PigeonState.Walking || currentState == PigeonState.Cleaning ||
        currentState == PigeonState.Dying ||
        currentState == PigeonState.Dead;

    public bool IsDead => currentState == PigeonState.Dying || currentState == PigeonState.Dead;

    public void ChangeState(PigeonState state) {
        currentState = state;
    }

    protected override void Awake() {
        base.Awake();
        initialState = PigeonState.None;
    }

    protected override void Update() {
        base.Update();
        // Grounded pigeons sort with the balconies; flying ones use the "Aerial" layer.
        Sprite.sortingLayerName = IsGrounded ? "Buildings balconies" : "Aerial";
    }

    private void Start() {
        currentState = PigeonState.Idle;
        // The random first delay of 0–1 seconds spreads the pigeons' checks apart. Each pigeon
        // then runs once a second, with a 2.5% chance per second to poop, and a cat on its ledge
        // hunts it while it is grounded.
        InvokeRepeating(nameof(PoopLoop), Random.value, 1f);
    }

    private void PoopLoop() {
        if (!IsDead && Chance(0.025f)) {
            SpawnPoop();
        }

        if (IsGrounded && !IsDead && _currentLedge.Cat != null) {
            _currentLedge.Cat.Hunt(this);
        }
    }

    private bool TryScareByPointer() {
        // A per-frame probability of deltaTime × 4 gives about four checks a second at any frame
        // rate; e.g. at 60 fps each frame has about a 6.7% chance.
        if (Random.value < Time.deltaTime * 4) {
            var worldMousePosition = (Vector2) Camera.main.ScreenToWorldPoint(Input.mousePosition);
            var distance = Vector2.Distance(worldMousePosition, transform.position);
            if (distance < 10f) {
                currentState = PigeonState.Flying;
                return true;
            }
        }

        return false;
    }
    
    private void Idle_Enter() {
        SetCooldown(Random.Range(2f, 5f));
        Animator.Play(Globals.RandomElement(IdleAnims));
    }

    private void Idle_Tick() {
        if (TryScareByPointer()) {
            return;
        }
        
        if (!HasCooldownExpired()) {
            return;
        }

        // The roll splits as follows: below 0.1 flies (10%), 0.1–0.25 cleans (15%), 0.25–0.4 walks
        // (15%), and otherwise it waits another 2–5 seconds (60%).
        var dice = Random.value;
        if (dice < 0.1f) {
            currentState = PigeonState.Flying;
        }
        else if (dice < 0.25f) {
            currentState = PigeonState.Cleaning;
        }
        else if (dice < 0.4f) {
            currentState = PigeonState.Walking;
        }
        else {
            SetCooldown(2, 5);
        }
    }

    private void Cleaning_Enter() {
        SetCooldown(2.5f);
        Animator.Play(Globals.RandomElement(CleaningAnims));
    }

    private void Cleaning_Tick() {
        if (TryScareByPointer()) {
            return;
        }
        
        if (HasCooldownExpired()) {
            currentState = PigeonState.Idle;
        }
    }

    private void Walking_Enter() {
        // Picks a point on the current ledge; the walk moves 5 units a second and ends within 0.5
        // units of it.
        _destination = _currentLedge.Bounds.GetRandomPoint();
        Animator.Play(_destination.x > transform.position.x ? "pigeon_walk_R" : "pigeon_walk_L");
    }

    private void Walking_Tick() {
        if (TryScareByPointer()) {
            return;
        }

        transform.position = Vector2.MoveTowards(transform.position, _destination, Time.deltaTime * 5f);

        var distance = Vector2.Distance(transform.position, _destination);
        if (distance <= 0.5f) {
            currentState = PigeonState.Idle;
        }
    }

    private void Flying_Enter() {
        // Integer Random.Range excludes its maximum, so this gives 1 or 2 further waypoints after
        // the first destination.
        _flyingWaypointsLeft = Random.Range(1, 3);
        SetRandomFlyingActiveDestination();
        StartFlight();

        // Each grounded, living pigeon within 60 units follows with a 60% chance.
        var nearbyPigeons = AnimalManager.Instance.GetNearbyPigeons(transform.position, 60);
        foreach (var pigeon in nearbyPigeons) {
            if (pigeon.IsGrounded && !pigeon.IsDead && Chance(0.6f)) {
                // Lemming principle!
                pigeon.Follow(this);
            }
        }
    }

    private void Flying_Tick() {
        Fly();

        var distance = Vector2.Distance(transform.position, _destination);
        if (HasCooldownExpired() || distance < 50) {
            // This is a post-decrement. With 1 left, the first arrival leaves 0 and picks a new
            // destination whose step is then 0 × 250 or 0 × 150, so the destination is the current
            // position and the following tick lands.
            if (_flyingWaypointsLeft-- > 0) {
                SetRandomFlyingActiveDestination();
            }
            else {
                currentState = PigeonState.Landing;
            }
        }
    }
    
    private void Following_Enter() {
        _startedFollowing = false;
        // The follower waits a random 0.1–0.4 seconds before taking off.
        SetCooldown(0.1f, 0.4f);
    }

    private void Following_Tick() {
        if (_leader == null || _leader.IsDead) {
            currentState = PigeonState.Flying;
            return;
        }
        
        // Fly with an offset to the leader.
        _destination = _leader.transform.position + new Vector3(_leader._velocity.x, _leader._velocity.y);
        
        if (HasCooldownExpired()) {
            if (!_startedFollowing) { // Perform only once to continue the inertia of the previous flight!
                StartFlight();
                _startedFollowing = true;
            }
            else {
                Fly();
            }
        }

        if (_leader.IsGrounded) {
            // Lead the Pigeon has landed - land too.
            currentState = PigeonState.Landing;
        }
    }

    private void Following_Exit() {
        _leader = null;
    }

    private void Landing_Enter() {
        // The pigeon has ten seconds to reach the ledge; if that runs out it flies again.
        SetCooldown(10f);
        var toAnotherBuilding = Chance(0.1f);
        SetCurrentLedge(AnimalManager.Instance.GetNearestLedge(transform.position, toAnotherBuilding));
        _destination = _currentLedge.Bounds.GetRandomPoint();
    }

    private void Landing_Tick() {
        if (HasCooldownExpired()) {
            // Something went wrong and Pigeon could not land somewhere.
            currentState = PigeonState.Flying;
            return;
        }

        Fly();
        
        var distance = Vector2.Distance(transform.position, _destination);
        // Within 2 units the pigeon snaps onto the landing point.
        if (distance < 2) {
            transform.position = _destination;
            currentState = PigeonState.Idle;
        }
    }

    private void Landing_Exit() {
        _velocity = Vector2.zero;
        
        // A cat on the new ledge starts hunting as the pigeon leaves Landing.
        if (_currentLedge.Cat != null) {
            _currentLedge.Cat.Hunt(this);
        }
    }

    private void StartFlight() {
        PerChance(0.08f, SpawnPoop);
        
        // An angle in −π…0 has a non-positive sine, so takeoff starts at speed 30 heading sideways
        // or downward.
        var angle = Random.Range(-Mathf.PI, 0f);
        _velocity = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 30;
    }
    
    private void SpawnPoop() {
        var gameCamera = Game.Instance.gameCamera;
        var pigeonPositionX = transform.position.x;
        // Only the horizontal extent of the viewport is checked.
        if (pigeonPositionX >= gameCamera.viewportLeft && pigeonPositionX <= gameCamera.viewportRight) {
            // There is no point to generate poop pool item if the pigeon is outside of the camera's viewport!
            var poopItem = PoolManager.Pools["Animals"].Spawn("pigeonpoop");
            poopItem.transform.position = transform.position;
            if (!IsGrounded) {
                var pigeonPoop = poopItem.GetComponent<PigeonPoop>();
                // An airborne pigeon's dropping inherits its velocity and splashes at a random
                // height between −50 and −5.
                pigeonPoop.SendFlying(_velocity, Random.Range(-50f, -5f));
            }
        }
    }

    public void Follow(Pigeon leader) {
        _leader = leader;
        currentState = PigeonState.Following;
    }

    private void Fly() {
        var delta = _destination - new Vector2(transform.position.x, transform.position.y);
        var direction = delta.normalized;
        // Steers toward the destination at 80 units per second squared.
        _velocity += direction * 80 * Time.deltaTime;

        var distance = delta.magnitude;
        // The speed cap grows with distance, and Lerp clamps t: at 5 units or less the cap is 10,
        // at 25 units it is 55, and from 45 units on it is 100.
        var t = (distance - 5) / 40;
        var velocityLimit = Mathf.Lerp(10, 100, t);
        if (_velocity.magnitude > velocityLimit) {
            _velocity = _velocity.normalized * velocityLimit;
        }
        
        transform.position += new Vector3(_velocity.x, _velocity.y, 0) * Time.deltaTime;

        Animator.Play(_velocity.x > 0 ? "pigeon_fly_R" : "pigeon_fly_L");
    }

    public void SetHomeLedge(Ledge ledge) {
        SetCurrentLedge(ledge);
        _homeLedge = ledge;
    }

    private void SetRandomFlyingDestination() {
        Vector2 point;
        if (Chance(0.5f)) {
            point = _homeLedge.Bounds.GetRandomPoint();
            _destination = Vector2.MoveTowards(transform.position, point, _flyingWaypointsLeft * 250);
        }
        else {
            point = AnimalManager.Instance.GetRandomPoint();
            _destination = Vector2.MoveTowards(transform.position, point, _flyingWaypointsLeft * 150);
        }
        SetCooldown(3f, 6f);
    }
    
    private void SetRandomFlyingActiveDestination() {
        Vector2 point;
        // Half the time the home ledge is chosen, but only while its collider is enabled;
        // otherwise a random active ledge is used. MoveTowards limits the step to waypoints × 250
        // toward home or × 150 elsewhere, e.g. 500 or 300 units with 2 left.
        if (Chance(0.5f) && _homeLedge.Collider.enabled) {
            point = _homeLedge.Bounds.GetRandomPoint();
            _destination = Vector2.MoveTowards(transform.position, point, _flyingWaypointsLeft * 250);
        }
        else {
            point = AnimalManager.Instance.GetRandomActiveLedge().Bounds.GetRandomPoint();
            _destination = Vector2.MoveTowards(transform.position, point, _flyingWaypointsLeft * 150);
        }
        SetCooldown(3f, 6f);
    }

    public void Die() {
        currentState = PigeonState.Dying;
    }

    private void Dying_Enter() {
        // Every living pigeon on the same ledge is sent flying.
        foreach (var pigeonOnLedge in _currentLedge.Pigeons) {
            if (!pigeonOnLedge.IsDead) {
                pigeonOnLedge.currentState = PigeonState.Flying;
            }
        }
        
        Animator.Play("pigeon_die");
        SetCooldown(0.45f);
    }

    private void Dying_Tick() {
        if (HasCooldownExpired()) {
            currentState = PigeonState.Dead;
        }
    }

    private void Dead_Enter() {
        Animator.Play("pigeon_dead");
        SetCooldown(15f);
    }

    private void Dead_Tick() {
        if (HasCooldownExpired()) {
            // SetHomeLedge also moves the pigeon's ledge membership to the new ledge.
            var ledge = AnimalManager.Instance.GetRandomLedgeWithoutCat();
            SetHomeLedge(ledge);

            // Spawn the "immortal" pigeon far away.
            var spawnPosition = ledge.Bounds.GetRandomPoint();
            // Keeps the point's x but places the pigeon 200–250 units up, so it flies in and
            // lands.
            spawnPosition.y = Random.Range(200f, 250f);
            transform.position = spawnPosition;
            currentState = PigeonState.Flying;
        }
    }
}
