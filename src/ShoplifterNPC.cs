using System.Collections.Generic;
using UnityEngine;
using Prime31.StateKitLite;
using SWS;
using BehaviorDesigner.Runtime;

// Shoplifter of a story "shoplifter" event: walks into a shop, steals, runs off with the shopkeeper
// shouting after it, and can be detained and led to a police car. An interior arrest gives any
// arrested person this component through Init() so it can be led away the same way.
public class ShoplifterNPC : StateKitLite<ShoplifterNPCState>, IArrestable
{
	private const float SHOP_DISTANCE_MIN = 100f;
	private const float SHOP_DISTANCE_MAX = 400f;
	private const float CHANGE_DIR_RANGE = 200f;
	private const float ACTOR_SPEED_MOD = 1.5f;

	public PolyNavAgent agent { get; private set; }
	public GameObject arrestableObject { get; set; }
	public int thiefNumber { get; set; }

	private Story.Event attachedEvent;
	private People.ActorDefinition actorDef;
	private Actor actor;
	private BoxCollider2D collider2d;
	private BehaviorTree tree;
	private Dictionary<string, ExternalBehaviorTree> trees;
	private Transform shop;
	private Transform spawn;
	private GameObject destination;
	private GameObject chaser;
	private PassingNPC chaserPassingNPC;
	private Car policeCar;
	private HandcuffsIcon handcuffsIcon;
	private float attackDuration;
	private float cooldown;
	private float maxActorSpeed;
	private bool isDetained;
	private bool isDirChanged;
	private short fleeDir;

	protected override void Awake()
	{
		base.Awake();
		initialState = ShoplifterNPCState.Initialized;
	}

	// Interior arrest: no event and no street behaviour, the person only waits to be detained.
	public void Init()
	{
		Setup();
		currentState = ShoplifterNPCState.None;
	}

	public void Init(Story.Event attachedEvent, People.ActorDefinition actorDef)
	{
		Setup();
		this.attachedEvent = attachedEvent;
		this.actorDef = actorDef;
		maxActorSpeed = actorDef.speed * ACTOR_SPEED_MOD;
		currentState = ShoplifterNPCState.Appear;
	}

	private void Setup()
	{
		agent = GetComponent<PolyNavAgent>();
		actor = GetComponent<Actor>();
		collider2d = GetComponent<BoxCollider2D>();
		tree = GetComponent<BehaviorTree>();
		trees = Game.Instance.trees.trees;
		arrestableObject = gameObject;
		destination = null;
		chaser = null;
		agent.enabled = true;
	}

	// The shop is an event spawn, or a shop 100 to 400 units from the player; the shoplifter comes
	// from a random spawn near it.
	private void Appear_Enter()
	{
		if (attachedEvent.spawns.Count > 0)
		{
			shop = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.spawns));
		}
		else
		{
			shop = SpawnPointsPool.GetRandomShopAroundPosition(Game.Instance.PC.transform.position, SHOP_DISTANCE_MIN, SHOP_DISTANCE_MAX);
		}
		if (shop == null)
		{
			Debug.LogError("[ShoplifterNPC] No shop to rob");
			currentState = ShoplifterNPCState.Done;
			return;
		}
		spawn = SpawnPointsPool.GetRandomSpawnAroundPosition(shop.position, SHOP_DISTANCE_MIN, SHOP_DISTANCE_MAX);
		transform.position = spawn.position;
		Debug.Log("[ShoplifterNPC] Heading for shop: " + shop.name);
		currentState = ShoplifterNPCState.Hunt;
	}

	private void Hunt_Enter()
	{
		agent.maxSpeed = actorDef.speed;
		if (!agent.SetDestination(shop.position, ShopReached))
		{
			Debug.LogWarning("[ShoplifterNPC] Destination is invalid");
		}
	}

	private void ShopReached(bool isReached)
	{
		if (currentState == ShoplifterNPCState.Hunt)
		{
			currentState = ShoplifterNPCState.Attack;
		}
	}

	// Inside the shop for 10 to 20 seconds, out of sight.
	private void Attack_Enter()
	{
		agent.Stop();
		actor.EnableRenderers(false);
		attackDuration = Random.Range(10f, 20f);
	}

	// Out of the shop it runs for it, unless another arrestable is already being chased; then it
	// just walks away.
	private void Attack_Tick()
	{
		if (attackDuration > 0f)
		{
			attackDuration -= Time.deltaTime;
			return;
		}
		if (Game.Instance.storyManager.activeArrestableList.Count == 0)
		{
			currentState = ShoplifterNPCState.Flee;
		}
		else
		{
			currentState = ShoplifterNPCState.Leave;
		}
	}

	private void Attack_Exit()
	{
		actor.EnableRenderers(true);
	}

	private void Leave_Enter()
	{
		agent.enabled = true;
		agent.maxSpeed = actorDef.speed;
		agent.SetDestination(spawn.position, AreaLeft);
	}

	private void Flee_Enter()
	{
		Debug.Log("[ShoplifterNPC] Fleeing from: " + shop.name);
		agent.enabled = true;
		agent.maxSpeed = maxActorSpeed;
		collider2d.enabled = true;
		InvokeRepeating("TryChangeFleeDirection", 0f, 1f);
		SetHandcuffsIcon(true);
		SetHandcuffsIconState(HandcuffsIcon.HandcuffsType.Red);
		ArrestableSpawned();
		// The shopkeeper runs out after the thief one second later.
		Invoke("StartChaser", 1f);
	}

	private void Flee_Tick()
	{
		NotifyPublic();
	}

	private void StartChaser()
	{
		People.ActorDefinition chaserDef = Game.Instance.people.GetActor("m_chaser");
		chaser = Game.Instance.people.GetPerson(chaserDef);
		chaser.transform.position = shop.position;
		chaserPassingNPC = Game.Instance.crowdGenerator.GeneratePasserby(chaser, shop, destination.transform);
		chaserPassingNPC.agent.maxSpeed = chaserDef.speed;
	}

	// The shopkeeper walks back into the shop and is despawned there; a second call does nothing.
	private void ChaserBackToShop()
	{
		CancelInvoke("TryChangeFleeDirection");
		if (chaser == null)
		{
			CancelInvoke("StartChaser");
			return;
		}
		chaserPassingNPC.ChangeDestination(shop.position, ACTOR_SPEED_MOD, false);
		chaser = null;
	}

	public void TryChangeFleeDirection()
	{
		if (attachedEvent.despawns.Count > 0)
		{
			if (destination != null)
			{
				return;
			}
			destination = SpawnPointsPool.GetSpawn(Globals.RandomElement(attachedEvent.despawns)).gameObject;
			agent.maxSpeed = maxActorSpeed;
			if (!agent.SetDestination(destination.transform.position, AreaLeft))
			{
				Debug.LogWarning("[ShoplifterNPC] Destination is invalid");
			}
			if (chaserPassingNPC)
			{
				chaserPassingNPC.ChangeDestination(destination.transform.position, 1f, true);
			}
			return;
		}
		if (chaserPassingNPC)
		{
			chaserPassingNPC.ChangeDestination(transform.position, 1f, true);
		}
		float distanceToPC = Game.Instance.PC.GetDistanceToPC(transform.position);
		bool pcOnLeft = transform.position.x > Game.Instance.PC.transform.position.x;
		// Far away it turns toward the player's side once; close by it always runs away from him.
		if (distanceToPC > CHANGE_DIR_RANGE && !isDirChanged)
		{
			int dir = pcOnLeft ? -1 : 1;
			if (fleeDir != dir)
			{
				SetFleeDirection(dir);
				isDirChanged = true;
			}
		}
		else if (distanceToPC <= CHANGE_DIR_RANGE)
		{
			int dir = pcOnLeft ? 1 : -1;
			if (fleeDir != dir)
			{
				SetFleeDirection(dir);
			}
		}
	}

	private void SetFleeDirection(int dir)
	{
		destination = SpawnPointsPool.GetSpawn(dir == -1 ? "left" : "right").gameObject;
		fleeDir = (short)(dir == -1 ? -1 : 1);
		agent.SetDestination(destination.transform.position, AreaLeft);
	}

	private void NotifyPublic()
	{
		if (cooldown == 0f)
		{
			if (chaser != null && Game.Instance.conversations.CanChat)
			{
				Game.Instance.conversations.Chat(chaser, "m_shoplifter_a");
				cooldown = Random.Range(5f, 10f);
			}
		}
		else if (cooldown > 0f)
		{
			cooldown = Mathf.Max(0f, cooldown - Time.deltaTime);
		}
	}

	private void AreaLeft(bool value)
	{
		currentState = ShoplifterNPCState.Done;
	}

	private void WaitForPoliceman_Enter()
	{
		agent.Stop();
		ChaserBackToShop();
		SetHandcuffsIcon(false);
	}

	private void GoToPoliceCar_Enter()
	{
		agent.enabled = true;
		tree.enabled = true;
		tree.StartWhenEnabled = true;
		PathManager path = policeCar.arrestPrisonerPath;
		tree.ExternalBehavior = trees["prisoner_arrest_return"];
		tree.GetVariable("path").SetValue(path);
		tree.GetVariable("driver").SetValue(gameObject);
		tree.GetVariable("destination").SetValue(path.waypoints[0].position);
		tree.EnableBehavior();
	}

	private void GoToPoliceCar_Tick()
	{
		if (tree.ExecutionStatus != BehaviorDesigner.Runtime.Tasks.TaskStatus.Running)
		{
			currentState = ShoplifterNPCState.Done;
			Game.Instance.PC.ChangeState(PlayerState.Idle);
		}
	}

	// An escaped shoplifter counts as missed and gives the penalties, a detained one the rewards; an
	// interior arrest has no event to reward.
	private void Done_Enter()
	{
		if (attachedEvent != null)
		{
			if (!isDetained)
			{
				Globals.ThievesMissed++;
				Globals.Penalties(attachedEvent.penalties);
			}
			else
			{
				Globals.Rewards(attachedEvent.rewards);
			}
			Globals.Rewards(attachedEvent.done);
		}
		if (collider2d != null)
		{
			collider2d.enabled = false;
		}
		ArrestableDespawned();
		ChaserBackToShop();
		People.DisposePerson(gameObject);
		Destroy(this);
	}

	public void ArrestableSpawned()
	{
		Game.Instance.storyManager.AddActiveArrestable(gameObject);
		Globals.ThievesSpawned++;
	}

	public void ArrestableDespawned()
	{
		Game.Instance.storyManager.RemoveActiveArrestable(gameObject);
		SetHandcuffsIcon(false);
	}

	// Not while it is inside the shop.
	public bool CanBeArrested()
	{
		return gameObject.activeInHierarchy && isActiveAndEnabled && currentState != ShoplifterNPCState.Attack;
	}

	public void FleeFaster()
	{
		Game.Instance.conversations.Say(Strings.GetCodeString("M_PERP_FLED"), false);
	}

	public void ArrestableDetained()
	{
		isDetained = true;
		currentState = ShoplifterNPCState.WaitForPoliceman;
	}

	public void GoToPoliceCar(Car policeCar)
	{
		this.policeCar = policeCar;
		currentState = ShoplifterNPCState.GoToPoliceCar;
	}

	public void SetHandcuffsIcon(bool enabled)
	{
		if (enabled)
		{
			if (!handcuffsIcon)
			{
				GameObject go = (GameObject)Instantiate(Resources.Load("Gameplay/HandcuffsIcon"));
				handcuffsIcon = go.GetComponent<HandcuffsIcon>();
				handcuffsIcon.transform.SetParent(transform);
				handcuffsIcon.transform.localScale = Vector2.one;
				handcuffsIcon.transform.localPosition = Vector2.zero;
				handcuffsIcon.SetState(HandcuffsIcon.HandcuffsType.Hidden);
			}
		}
		else if (handcuffsIcon)
		{
			Destroy(handcuffsIcon.gameObject);
			handcuffsIcon = null;
		}
	}

	public void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state)
	{
		if (handcuffsIcon)
		{
			handcuffsIcon.SetState(state);
		}
	}
}
