/*
 * Runs a scripted drive-by as a small state machine. Setup places the scene at a spawn point,
 * despawns any pooled "mike", finds its child objects, queues a conversation and switches to
 * ArriveSuspectCar. That state waits arriveDelay seconds. FixedUpdate then drives the suspect car
 * left and brakes it near the policeman, and braking starts the Gunfight coroutine. Gunfight plays
 * animations and particles in a timed order and finally sets Exit, which grants a reward and
 * removes this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using Prime31.StateKitLite;

public enum Cutscene_1_1_States { Initialized, Setup, ArriveSuspectCar, Gunfight, Exit }

public class Cutscene_1_1 : StateKitLite<Cutscene_1_1_States> {
	Transform suspectCar;

	[Header("Car")]
	public float carMinSpeed = 100;
	public float carMaxSpeed = 230;
	public float distanceToSlowDown = 170;
	public float carAcceleration = 4;
	public float carBrakes = 4;
	public float carDistanceToPC = 800;

	float carCurrentSpeed;
	bool isGunfight;
	public float arriveDelay;
	bool isArriving;

	ParticleSystem ricochets;
	TrafficManager tm;

	Transform policeman;
	Transform player;

	[Header("Cutscene order")]
	public float showBanditsAfter = 0.25f;
	public float showRicochetsAfter = 0.75f;
	public float kellyHidesAfter = 0.25f;
	public float mikeDiesAfter = 2;
	public float hideRicochetsAfter = 2;
	public float kellyShootsAfter = 1;

	[Header("Cutscene")]
	public float cutsceneEndsAfter = 4;

	// Use this for initialization
	protected override void Awake () {
		base.Awake();

		// No Initialized_ methods are defined here, so the component idles until ChangeState moves
		// it on.
		initialState = Cutscene_1_1_States.Initialized;
	}

	public void ChangeState(Cutscene_1_1_States state) {
		currentState = state;
	}


	void Setup_Enter() {
		Transform spawn = SpawnPointsPool.GetSpawn("cutscene_mike"); //Mike starts here
		this.transform.position = new Vector3(spawn.position.x, spawn.position.y, 0);

		//Despawn mike if he's really here
		GameObject mike = GameObject.Find("mike");
		// GameObject.Find returns null when no active object has that name. The pool check keeps
		// Despawn from being given an object the People pool did not spawn.
		if (mike != null && PoolManager.Pools["People"].IsSpawned(mike.transform)) {
			PoolManager.Pools["People"].Despawn(mike.transform);
		}

		ricochets = transform.Find("ricochets").GetComponent<ParticleSystem>();

		tm = Game.Instance.trafficManager;
		suspectCar = transform.Find("suspect_car");
		// The car starts at an absolute x of carDistanceToPC, on the parking lane's y.
		suspectCar.transform.position = new Vector3(carDistanceToPC, tm.parkingLane.start.y);

		policeman = transform.Find("policeman");
		player = transform.Find("player/PlayerAvatar");

		currentState = Cutscene_1_1_States.ArriveSuspectCar;

		StartCoroutine("StartDialog");

		// Replaces any inspector value with 4 each time Setup runs, and ArriveSuspectCar_Tick
		// counts down from it.
		arriveDelay = 4;
	}

	IEnumerator StartDialog() {
		yield return new WaitForSecondsUnscaled(1);

		Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, "e_01_mike_4pm");
	}


	void ArriveSuspectCar_Enter() {
		carCurrentSpeed = carMaxSpeed;
	}

	void FixedUpdate() {
		if (isArriving) {
			// Far from the point 50 units right of the policeman, the car speeds up toward
			// carMaxSpeed. Within distanceToSlowDown, it brakes by carBrakes each fixed step while
			// above carMinSpeed. With the defaults, 230 drops to 98 in 33 steps and stays there,
			// and the car keeps moving.
			if (Vector2.Distance(suspectCar.transform.position, policeman.position + Vector3.right * 50) > distanceToSlowDown) {
				if (carCurrentSpeed < carMaxSpeed) {
					carCurrentSpeed += carAcceleration;
				}
			}
			else {
				if(carCurrentSpeed > carMinSpeed) {
					carCurrentSpeed -= carBrakes;
					// This runs on every braking step, and the isGunfight check makes each call
					// after the first return at once.
					StartCoroutine(Gunfight());
				}
			}

			suspectCar.transform.Translate(new Vector3(-carCurrentSpeed, 0, 0) * Time.fixedDeltaTime);
		}
	}

	void ArriveSuspectCar_Tick() {
		// Counts down in scaled time. The sound is posted and movement enabled only once, guarded
		// by isArriving.
		if(arriveDelay > 0) arriveDelay -= Time.deltaTime;
		else {
			if (!isArriving) {
				Sounds.PostEvent("Play_DriveBy", player.gameObject);
				isArriving = true;
			}
		}
	}

	void ArriveSuspectCar_Exit() {
		// Stops FixedUpdate from moving the car once the state ends.
		isArriving = false;
	}

	IEnumerator Gunfight() {
		if (isGunfight) yield break;
		isGunfight = true;

		Animator policemanAnimator = policeman.GetComponent<Animator>();
		Animator playerAnimator = player.GetComponent<Animator>();

		// Each wait starts when the previous step ends, so the delays add up. With the defaults,
		// Mike dies 3 seconds after the gang animation starts (0.75 + 0.25 + 2).
		yield return new WaitForSecondsUnscaled(showBanditsAfter);
		suspectCar.GetComponent<Car>().gang.GetComponent<Animator>().Play("gang_driveby");

		yield return new WaitForSecondsUnscaled(showRicochetsAfter);
		ricochets.Play();

		yield return new WaitForSecondsUnscaled(kellyHidesAfter);
		playerAnimator.Play("player_hiding");

		yield return new WaitForSecondsUnscaled(mikeDiesAfter);
		policemanAnimator.Play("Dying");

		yield return new WaitForSeconds(hideRicochetsAfter);

		ricochets.Stop();

		yield return new WaitForSecondsUnscaled(kellyShootsAfter);
		playerAnimator.Play("player_hide_shoot");

		yield return new WaitForSecondsUnscaled(cutsceneEndsAfter);

		currentState = Cutscene_1_1_States.Exit;
	}

	void Exit_Enter() {
		var l = new List<string>();
		l.Add("cutscene:1_2");
		Globals.Rewards(l);
		// Destroy(this) removes only this component and leaves its GameObject and children in the
		// scene.
		Destroy(this);
	}
}
