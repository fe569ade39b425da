using System.Collections;
using System.Collections.Generic;
using SWS;
using UnityEngine;

/// <summary>
/// Component on every car: its data record (info), the routes people walk around it, its
/// animations, outline, signals and the state flags the parking rules read.
/// </summary>
public class Car : MonoBehaviour
{
	public enum Animations
	{
		Idle,
		Go,
		Start,
		Stop,
		Open,
		Lights,
		StartTowing,
		Towed,
	}

	public CarInfo info;
	public string dbEntry;
	public string lightsSetName = "default";
	// Service cars (police, tow truck, dump truck, fire engine) are never ticketed, reported or towed.
	public bool isService;

	public GameObject ticket;
	public GameObject gang;
	public GameObject sparks;
	public SpriteRenderer body;
	public CarSignals signals;
	public CarAutosort autosort;
	public List<GameObject> passengerSpawns = new List<GameObject>();

	public PathManager driverPath;
	public PathManager towPath;
	public PathManager tiresPath;
	public PathManager platesPath;
	public PathManager lightsPath;
	public PathManager searchPath;
	public PathManager ticketPath;
	public PathManager arrestApproachPath;
	public PathManager arrestPrisonerPath;
	public PathManager arrestReturnPath;
	public PathManager firemanPath_1;
	public PathManager firemanPath_2;
	public PathManager firemanPath_3;
	public PathManager garbagemanApproach;
	public PathManager garbagemanThrow;
	public PathManager garbagemanNextBag;
	public PathManager garbagemanLeave;
	[HideInInspector]
	public PathManager tiresReturnPath;

	[HideInInspector] public bool isTowed;
	[HideInInspector] public bool isSearched;
	[HideInInspector] public bool isChecked;
	[HideInInspector] public bool isReported;
	[HideInInspector] public bool isThiefTarget;
	[HideInInspector] public bool isReadyForTow;
	[HideInInspector] public bool isReadyForTicket;

	public Animations currentAnimation { get; private set; }

	// Seconds after the Stop and Start clips begin at which their animation events fire.
	private const float CLIP_EVENT_TIME = 0.5f;
	// Horizontal distance within which a stopped police car keeps this car's driver away.
	private const float POLICE_BLOCK_DISTANCE = 300f;

	private Animator animator;
	private bool outlined;

	private void Awake()
	{
		animator = GetComponentInChildren<Animator>();
	}

	private void OnSpawned()
	{
		// Pooled cars come back with the flags of their previous life cleared.
		isTowed = isSearched = isChecked = isReported = isThiefTarget = isReadyForTow = isReadyForTicket = false;
		if (ticket != null)
		{
			ticket.SetActive(false);
		}
		HideSparks();
		SetSignals(false);
		SetOutline(false);
	}

	private void OnDespawned()
	{
		SetOutline(false);
	}

	public void SetAnimation(Animations anim, float normalizedTime = 0f)
	{
		currentAnimation = anim;
		if (animator != null)
		{
			animator.Play(anim.ToString(), 0, normalizedTime);
		}
		// The Stop and Start clips carry animation events (DumpTruckAnimHelper); with no clips to
		// play they are sent after the clip's event time.
		if (anim == Animations.Stop || anim == Animations.Start)
		{
			StartCoroutine(SendClipEvent(anim == Animations.Stop ? "StopAnimationEvent" : "StartAnimationEvent", anim));
		}
	}

	private IEnumerator SendClipEvent(string eventName, Animations anim)
	{
		yield return new WaitForSeconds(CLIP_EVENT_TIME);
		if (currentAnimation == anim)
		{
			BroadcastMessage(eventName, SendMessageOptions.DontRequireReceiver);
		}
	}

	public IEnumerator SetAnimationWithStartDelay(Animations anim, float delay)
	{
		yield return new WaitForSeconds(delay);
		SetAnimation(anim);
	}

	/// <summary>
	/// Doors open, then close again (back to the stopped pose) after the given time.
	/// </summary>
	public void OpenCloseAnimation(float closeAfter)
	{
		SetAnimation(Animations.Open);
		StartCoroutine(SetAnimationWithStartDelay(Animations.Stop, closeAfter));
	}

	public void ResetAnimation()
	{
		StopAllCoroutines();
		SetAnimation(Animations.Idle);
	}

	public void ChangeLayer(string layer)
	{
		foreach (SpriteRenderer r in GetComponentsInChildren<SpriteRenderer>(true))
		{
			r.sortingLayerName = layer;
		}
	}

	public void SetOutline(bool value)
	{
		if (outlined == value || body == null)
		{
			outlined = value;
			return;
		}
		outlined = value;
		if (Game.Instance == null || Game.Instance.outline == null)
		{
			return;
		}
		if (value)
		{
			Game.Instance.outline.outlineRenderers.Add(body);
		}
		else
		{
			Game.Instance.outline.outlineRenderers.Remove(body);
		}
	}

	public void SetSignals(bool value)
	{
		if (signals != null)
		{
			signals.SetBlinking(value);
		}
	}

	public IEnumerator ShowSparks(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (sparks != null && isTowed)
		{
			sparks.SetActive(true);
		}
	}

	public void HideSparks()
	{
		if (sparks != null)
		{
			sparks.SetActive(false);
		}
	}

	private bool IsParkedHere()
	{
		TrafficCar tc = GetComponent<TrafficCar>();
		return tc != null && tc.isParked && tc.slot != null && tc.slot.parkedCar == this;
	}

	// The place-ticket tree shows the ticket on the car; with no tree tasks the issued ticket (info.ticketed) counts too.
	private bool HasTicket()
	{
		return (ticket != null && ticket.activeSelf) || (info != null && info.ticketed);
	}

	public bool CanBeTicketed()
	{
		return !isService && !isTowed && info != null && !info.ticketed && !HasTicket() && IsParkedHere();
	}

	public bool CanBeReported()
	{
		return !isService && !isTowed && !isReported && IsParkedHere();
	}

	public bool CanBeTowed()
	{
		return !isService && !isTowed && HasTicket() && IsParkedHere();
	}

	/// <summary>
	/// A police car standing in the street next to this car keeps its driver from coming back.
	/// </summary>
	public bool IsBlockedByPoliceman()
	{
		foreach (PoliceCar pc in FindObjectsOfType<PoliceCar>())
		{
			if (pc.CurrentState != PoliceCarState.Done && Mathf.Abs(pc.transform.position.x - transform.position.x) < POLICE_BLOCK_DISTANCE)
			{
				return true;
			}
		}
		return false;
	}

	public void DumpInfo()
	{
		if (info == null)
		{
			Debug.Log("[Car] " + name + " has no info");
			return;
		}
		Debug.Log(string.Format("[Car] {0} ({1}) model: {2} plates: {3} tires: {4} ({5}) lights: {6} park: {7} paid: {8} driver: {9} contraband: {10} wanted: {11}",
			name, dbEntry, info.model, info.registration, info.tires, info.tireSet, info.lights, info.parkTime, info.paidTime, info.driver, info.contraband, info.wanted));
	}
}
