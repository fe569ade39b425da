using UnityEngine;

/// <summary>
/// A cat living on a ledge: it dozes, and when a pigeon lands on its ledge while it is awake it
/// creeps up and catches it, then licks itself clean.
/// </summary>
public class Cat : Animal<CatState>
{
	public Ledge ledge;
	public float huntSpeed = 20f;

	private Pigeon prey;

	protected override void Awake()
	{
		base.Awake();
		initialState = CatState.None;
	}

	private void Start()
	{
		if (ledge != null)
		{
			ledge.Cat = this;
		}
		currentState = CatState.LedgeIdle;
	}

	public void Hunt(Pigeon pigeon)
	{
		if (currentState != CatState.LedgeIdle || pigeon == null || pigeon.IsDead)
		{
			return;
		}
		prey = pigeon;
		currentState = CatState.LedgeHunting;
	}

	private void LedgeIdle_Enter()
	{
		SetCooldown(10f, 20f);
		Animator.Play("cat_idle");
	}

	private void LedgeIdle_Tick()
	{
		if (HasCooldownExpired())
		{
			currentState = CatState.LedgeSleeping;
		}
	}

	private void LedgeSleeping_Enter()
	{
		SetCooldown(15f, 30f);
		Animator.Play("cat_sleep");
	}

	private void LedgeSleeping_Tick()
	{
		if (HasCooldownExpired())
		{
			currentState = CatState.LedgeIdle;
		}
	}

	private void LedgeHunting_Enter()
	{
		Animator.Play(prey.transform.position.x > transform.position.x ? "cat_walk_R" : "cat_walk_L");
	}

	private void LedgeHunting_Tick()
	{
		// The prey is lost once it dies of something else or leaves the ledge.
		if (prey == null || prey.IsDead || !prey.IsGrounded || (ledge != null && !ledge.Pigeons.Contains(prey)))
		{
			currentState = CatState.LedgeIdle;
			return;
		}
		Vector2 target = prey.transform.position;
		transform.position = Vector2.MoveTowards(transform.position, target, huntSpeed * Time.deltaTime);
		if (Vector2.Distance(transform.position, target) <= 2f)
		{
			prey.Die();
			currentState = CatState.LedgeLicking;
		}
	}

	private void LedgeHunting_Exit()
	{
		prey = null;
	}

	private void LedgeLicking_Enter()
	{
		SetCooldown(3f);
		Animator.Play("cat_lick");
	}

	private void LedgeLicking_Tick()
	{
		if (HasCooldownExpired())
		{
			currentState = CatState.LedgeIdle;
		}
	}
}
