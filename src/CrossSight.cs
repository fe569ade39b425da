/*
 * Sweeps a gunpoint back and forth between x = -10 and x = 10 with chained Go tweens, picking a
 * new random y for each leg. When it is stopped, it tests the gunpoint's local position against a
 * hit rectangle. Init places the gunpoint at the left end and starts the loop. Each completed leg
 * flips isDirLeft and calls MoveSight again.
 */
using System;
using UnityEngine;

public class CrossSight : MonoBehaviour
{
	public GameObject gunpoint;

	public GameObject elements;

	private bool isEnabled;

	private bool isDirLeft;

	private float moveDistance = 10f;

	private float moveSpeed = 1.25f;

	/// <summary>
	/// Hit rectangle in local space is x in [-4, 1] and y in [-15, 10], with inclusive bounds.
	/// Every tween target's y is drawn from [-5, 10], so for positions this class sets, x alone
	/// decides the result.
	/// </summary>
	private float minHitPosX = -4f;

	private float maxHitPosX = 1f;

	private float maxHitPosY = 10f;

	private float minHitPosY = -15f;

	public Vector2 lastHitPos
	{
		get;
		private set;
	}

	public void Init()
	{
		this.gunpoint.transform.localPosition = new Vector2(-this.moveDistance, UnityEngine.Random.Range(-5f, 10f));
		this.MoveSight();
	}

	public void Show()
	{
		if (this.elements == null)
		{
			return;
		}
		this.elements.SetActive(true);
	}

	public void Hide()
	{
		if (this.elements == null)
		{
			return;
		}
		this.elements.SetActive(false);
	}

	/// <summary>
	/// Acts only when the state changes, so repeated calls with the same value do nothing.
	/// Disabling records lastHitPos and discards the bool result.
	/// </summary>
	public void EnableSight(bool value)
	{
		if (value && !this.isEnabled)
		{
			this.MoveSight();
			this.isEnabled = true;
		}
		else if (!value && this.isEnabled)
		{
			this.StopSightAndGetResult();
			this.isEnabled = false;
		}
	}

	public bool StopSightAndGetResult()
	{
		return this.ConvertPositionToResult();
	}

	private bool ConvertPositionToResult()
	{
		this.lastHitPos = this.gunpoint.transform.localPosition;
		return this.lastHitPos.x >= this.minHitPosX && this.lastHitPos.x <= this.maxHitPosX && this.lastHitPos.y >= this.minHitPosY && this.lastHitPos.y <= this.maxHitPosY;
	}

	private void MoveSight()
	{
		// Killing the running tween first keeps a second call, for example EnableSight after Init,
		// from stacking a competing loop.
		Go.killAllTweensWithTarget(this.gunpoint.transform);
		// With isDirLeft false the gunpoint heads to +10, otherwise to -10. The completion
		// callback flips the flag, so legs alternate, each lasting moveSpeed seconds with quad
		// easing.
		float x = (!this.isDirLeft) ? this.moveDistance : (-this.moveDistance);
		Go.to(this.gunpoint.transform, this.moveSpeed, new GoTweenConfig().localPosition(new Vector2(x, UnityEngine.Random.Range(-5f, 10f)), false).onComplete(delegate(AbstractGoTween c)
		{
			this.isDirLeft = !this.isDirLeft;
			this.MoveSight();
		}).setEaseType(GoEaseType.QuadInOut));
	}
}
