/*
 * Gives sprite-based creatures a StateKitLite state machine over the state type T, plus one shared
 * cooldown timer and random-chance helpers. Update runs the state machine first and then drains
 * the cooldown by the frame time, so a state can call SetCooldown and poll HasCooldownExpired on
 * later frames.
 */
using UnityEngine;
using Prime31.StateKitLite;

[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(Animator))]
public class Animal<T> : StateKitLite<T>
	where T : struct, System.IConvertible, System.IComparable, System.IFormattable
{
	protected Animator Animator;
	protected SpriteRenderer Sprite;
	private float _cooldown;

	
	protected override void Awake()
	{
		base.Awake();
		Animator = GetComponent<Animator>();
		Sprite = GetComponent<SpriteRenderer>();
	}
	
	
	protected override void Update()
	{
		base.Update();
		DecreaseCooldown(Time.deltaTime);
	}
	
	
    protected void DecreaseCooldown (float value)
    {
		// Clamped at zero, so a long frame leaves 0 rather than a negative remainder, and
		// HasCooldownExpired stays true until the next SetCooldown.
		_cooldown = Mathf.Max(0, _cooldown - value);
	}
	
	protected void SetCooldown (float duration)
	{
		_cooldown = duration;
	}
	
	protected void SetCooldown (float minDuration, float maxDuration)
	{
		// Picks a random duration between the two bounds, so cooldowns of several animals do not
		// all expire on the same frame.
		_cooldown = Random.Range(minDuration, maxDuration);
	}
	
	protected bool HasCooldownExpired ()
	{
		return _cooldown <= 0;
	}
	
	
	protected bool Chance (float chance)
	{
		return Random.value < chance;
	}
	
	protected void PerChance (float chance, System.Action action)
	{
		if (Chance(chance))
		{
            action();
		}
	}
}
