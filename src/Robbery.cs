/*
 * Scripts a street robbery event. Init reads the story event, picks the spawn point and the
 * nearest middle slot, and starts InitRobbersCar, which waits for the parking lane, stops it and
 * drives the robbers' car to the slot. CarApproached spawns the driver and then each passenger as
 * RobberNPC components, after delays. Update sends the last robber in Robbers back once it hides,
 * its cooldown has run out and f_robbery_start is set; RobberDone rearms this step. When Robbers
 * is empty, the car flees or the robbery fails, the results go to globals, and the
 * f_robbery_cleanup flag triggers CleanRobberyScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using DG.Tweening;
using Prime31.StateKitLite;

public class Robbery : MonoBehaviour
{

	public const float ROBBERY_TIME = 3f;

	/// <summary>
	/// Static, so it is shared by all robberies.
	/// </summary>
	public static bool IsActive;

	float driverApproachDelay = 0.2f;
	/// <summary>
	/// Counted down with deltaTime in Update before each robber is sent back. RobberDone resets it
	/// to 2 seconds.
	/// </summary>
	float lastRobberCooldown  = 2f ;
	/// <summary>
	/// Drawn once per robbery between 1 and 2 seconds; every passenger waits this same delay.
	/// </summary>
	float passengerDelay;
	bool  isFirstRobber;

	public bool isLastRobberReady;
	public bool isRobberInside;
	bool isRobberyComplete;

	public List<RobberNPC> Robbers       {get;set;}
	public List<RobberNPC> VisibleRobbers{get;set;}
	public RobberNPC CurrentRobber {get;set;}
	public int Fugitives           {get;set;}
	public int Killed              {get;set;}

	GameObject spawn;
	Story.Event storyEvent;
	GameObject goal;
	TrafficManager tm;
	Car car;
	People people;
	RobberNPC driver;
	RobberNPC passenger;

	/// <summary>
	/// Missing goals or actor are logged but Init carries on. CheckVisibility starts running right
	/// away and repeats every second.
	/// </summary>
	public void Init(Story.Event storyEvent)
	{
		this.storyEvent = storyEvent;
		if (storyEvent.goals.Count == 0)
		{
			Debug.LogError("[Robbery] Require field 'goals' is undefined");
		}

		if (String.IsNullOrEmpty(storyEvent.actor))
		{
			Debug.LogError("[Robbery] Require field 'actor' is undefined");
		}
		tm = TrafficManager.Instance;
		people = Game.Instance.people;
		spawn =  SpawnPointsPool.GetSpawn(storyEvent.goals[0]).gameObject; 
		goal = TrafficManager.Instance.FindNearestMiddleSlot(spawn.transform.position);
		Robbers = new List<RobberNPC>();
		VisibleRobbers = new List<RobberNPC>();
		StartCoroutine(InitRobbersCar());
		InvokeRepeating("CheckVisibility", 0, 1.0f);
		isRobberyComplete = false;
		Killed = 0;
		Fugitives = 0;
	}

	/// <summary>
	/// Returns false when the goal slot is outside the camera viewport or more than 200 units from
	/// the player character.
	/// </summary>
	public bool IsVisible()
	{
		if ((!Game.Instance.gameCamera.IsVectorInsideViewport(goal.transform.position) || Game.Instance.PC.GetDistanceToPC(goal.transform.position) > 200))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// This check can only switch the robbery off, never on.
	/// </summary>
	public void CheckVisibility()
	{
		if (!IsVisible())
		{
			SetRobberyActive(false);
		}
	}

	public void EnterShootout()
	{
		if (CurrentRobber == null)
			return;
		
		CurrentRobber.ChangeState(RobberNPCState.Shootout);
	}

	//Spawn robbers' car and drive it to the goal
	IEnumerator InitRobbersCar()
	{
		passengerDelay = UnityEngine.Random.Range(1f, 2f);
		car = tm.carManager.GetCar(storyEvent.actor).GetComponent<Car>();
		car.ChangeLayer(tm.parkingLane.layer);
		car.transform.localScale = Vector3.one;
		float offscreenDistance = 0;
		car.transform.position = new Vector3(Game.Instance.crowdGenerator.right.position.x + offscreenDistance, tm.parkingLane.start.y);
		while (tm.IsParkingLaneStopped)
		{
			yield return new WaitForSeconds(1f);
		}
		tm.IsParkingLaneStopped = true;
		tm.DisposeUnseenCars();
		while (!tm.IsParkingLaneEmpty())
		{
			yield return new WaitForSeconds(1f);
		}
		car.transform.position = new Vector3(tm.rightEdge + offscreenDistance, tm.parkingLane.start.y);
		float distance = Mathf.Abs(goal.transform.position.x - car.transform.position.x);
		float travelTime = distance / 250.0f;
		Go.to(car.transform, travelTime, new GoTweenConfig()
		.position(new Vector2(goal.transform.position.x, tm.parkingLane.start.y))
		.onComplete(c =>
		{
			StartCoroutine(CarApproached());
		})
		.setEaseType(GoEaseType.Linear)
		);

	}

	/// <summary>
	/// For example, with two passengers and a 1.5s delay, the driver appears 0.2s after the stop
	/// and the passengers at 1.7s and 3.2s.
	/// </summary>
	IEnumerator CarApproached()
	{
		car.SetAnimation(Car.Animations.Stop, 0);

		yield return new WaitForSeconds(driverApproachDelay);

		InitDriver();

		int passengersAmount = car.info.passengers.Count;

		for(int i = 0; i < passengersAmount; i++)										
		{
			yield return new WaitForSeconds(passengerDelay);
			InitPassenger(i);
		}
		isLastRobberReady = true;
	}

	private void InitDriver()
	{
		car.OpenCloseAnimation(0.4f);
		GameObject person;
		if(Game.Instance.people.IsGroup(car.info.driver))
		{
			person = people.GetRandomGroupActor(car.info.driver);
		}
		else
		{
			var characterDefinition = people.GetActor(car.info.driver);
			person = people.GetPerson(characterDefinition);
		}
		driver = person.AddComponent<RobberNPC>();
		driver.Init(car, spawn, storyEvent, true, this);
		Robbers.Add(driver);
		VisibleRobbers.Add(driver);
		Globals.SetDailyFlag("robbery_start");
	}

	private void InitPassenger(int passengerNum)
	{
		string passengerType = car.info.passengers[passengerNum];

		GameObject person;
		if(Game.Instance.people.IsGroup(passengerType))
		{
			person = people.GetRandomGroupActor(passengerType);
		}
		else
		{
			var characterDefinition = people.GetActor(passengerType);
			person = people.GetPerson(characterDefinition);
		}

		passenger = person.AddComponent<RobberNPC>();
		passenger.Init(car, spawn, storyEvent, false, this);
		Robbers.Add(passenger);
		VisibleRobbers.Add(passenger);
	}

	/// <summary>
	/// Drives the car to the lane's end over distance / 200 seconds with a back-ease-in.
	/// RobberySucceeded runs when it arrives.
	/// </summary>
	public void Flee()
	{
		car.OpenCloseAnimation(0.5f);
		car.SetAnimation(Car.Animations.Start, 0);
		float distance = Mathf.Abs(tm.parkingLane.end.x - car.transform.position.x);
		float travelTime = distance / 200.0f;

		Go.to(car.transform, travelTime, new GoTweenConfig()
		.position(new Vector2(tm.parkingLane.end.x, tm.parkingLane.start.y))
		.onComplete(c =>
		{
			RobberySucceeded();
		})
		.setEaseType(GoEaseType.BackEaseIn)
		);
	}

	public void SetRobberyActive(bool isActive)
	{
		if (isActive)
		{
			IsActive = true;
			Belt.Instance.SetGlow(Belt.BeltElement.Revolver, true);
			Belt.Instance.revolver.GetComponent<Animator>().Play("Highlighted");
		}
		else
		{
			IsActive = false;
			Belt.Instance.SetGlow(Belt.BeltElement.Revolver, false);
			Belt.Instance.revolver.GetComponent<Animator>().Play("Normal");
		}
	}

	IEnumerator CallAmbulance()
	{
		yield return new WaitForSeconds(2.0f);
		Conversations.Instance.Say("Suspects neutralized. I need an ambulance");
		yield return new WaitForSeconds(2.0f);
		Conversations.Instance.Say("Ambulance on its way", true);
		yield return new WaitForSeconds(2.0f);
		Game.Instance.storyManager.SkipTime(5);
	}

	/// <summary>
	/// Moves every robber in VisibleRobbers to Done and releases the lane. It disposes the car only
	/// if it is still spawned in the Cars pool. Destroy(this) removes only this component, and
	/// OnDestroy then runs.
	/// </summary>
	private void CleanRobberyScene()
	{
		foreach(RobberNPC robber in VisibleRobbers)
		{
			robber.ChangeState(RobberNPCState.Done);
		}
		tm.IsParkingLaneStopped = false;
		if(car != null && PoolManager.Pools["Cars"].IsSpawned(car.transform))
		{
			CarManager.DisposeCar(car.gameObject);
		}
		SetRobberyActive(false);
		Destroy(this);
	}

	/// <summary>
	/// Save blocking is lifted only when no load is in progress.
	/// </summary>
	void OnDestroy()
	{
		CancelInvoke("CheckVisibility");
		if(InGameSaveManager.tryToLoad == false)
		{
			InGameSaveManager.blockSaves     = false;
			InGameSaveManager.blockSaveInfo  = false;
		}
	}

	/// <summary>
	/// The isRobberInside flag chooses between a successful escape and a failure.
	/// </summary>
	private void RobberyComplete()
	{
		CancelInvoke("CheckVisibility");
		if (isRobberInside)
		{
			Flee();
		}
		else
		{
			RobberyFailed();
		}
	}

	/// <summary>
	/// Unlike RobberyFailed, this also releases the lane and disposes the car. After a failure
	/// those steps are left to CleanRobberyScene.
	/// </summary>
	private void RobberySucceeded()
	{
		tm.IsParkingLaneStopped = false;
		CarManager.DisposeCar(car.gameObject);
		SetRobberyActive(false);
		this.isRobberyComplete = true;
		Globals.SetGlobalVariable("killed", Killed);
		Globals.SetGlobalVariable("fugitives", Fugitives);
		Globals.SetDailyFlag("robbery_complete");
	}

	private void RobberyFailed()
	{
		SetRobberyActive(false);
		this.isRobberyComplete = true;
		Globals.SetGlobalVariable("killed", Killed);
		Globals.SetGlobalVariable("fugitives", Fugitives);
		Globals.SetDailyFlag("robbery_complete");
	}
	
	/// <summary>
	/// After completion, Update only polls the cleanup flag and clears it once it has been handled.
	/// </summary>
	void Update()
	{
		if(isRobberyComplete)
		{
			if(Globals.FlagIsSet("f_robbery_cleanup"))
			{
				CleanRobberyScene();
				Globals.ClearFlag("f_robbery_cleanup");
			}
			return;
		}
		if (isLastRobberReady)
		{
			if (Robbers.Count == 0)
			{
				CurrentRobber = null;
				isLastRobberReady = false;
				RobberyComplete();
				return;
			}

			// The last robber in the list goes first. Because each one is removed after being sent
			// back, robbers return in reverse spawn order, with the driver last.
			CurrentRobber = Robbers[Robbers.Count - 1];
			if (CurrentRobber == null || CurrentRobber.CurrentState != RobberNPCState.Hide)
			{
				return;
			}

			if (lastRobberCooldown > 0)
			{
				lastRobberCooldown -= Time.deltaTime;
				return;
			}

			if (!Globals.FlagIsSet("f_robbery_start"))
				return;

			isLastRobberReady = false;

			if (CurrentRobber != null)
			{
				// The "pigs" line plays only for the first robber sent back.
				if(!isFirstRobber)
				{
					Conversations.Instance.Chat(CurrentRobber.gameObject, "pigs");
					isFirstRobber = true;
				}
				CurrentRobber.ChangeState(RobberNPCState.Return);
				Robbers.Remove(CurrentRobber);
			}
		}
	}

	/// <summary>
	/// Rearms Update with a fresh 2-second cooldown so the next robber waits before it is sent
	/// back.
	/// </summary>
	internal void RobberDone()
	{
		lastRobberCooldown = 2.0f;
		isLastRobberReady = true;
	}
}
