/*
 * Sweeps a gunpoint linearly between x = -5 and x = 5 at a fixed height of 4.5, taking 0.5 s per
 * leg. It scores the point where it is stopped by its distance from the centre. Each completed leg
 * flips isDirLeft and starts the next one. Show also restarts the sweep.
 */
using UnityEngine;

public class Sight : MonoBehaviour
{
	public GameObject gunpoint;

	public GameObject elements;

	private bool isEnabled;

	private bool isDirLeft;

	private bool isinitialized;

	private float moveDistance = 5f;

	private float moveSpeed = 0.5f;

	private float gunPointPosY = 4.5f;

	private void Update()
	{
		if (!this.isinitialized)
		{
			return;
		}
	}

	public void Init()
	{
		this.gunpoint.transform.localPosition = new Vector2(-this.moveDistance, this.gunPointPosY);
		this.MoveSight();
		this.isinitialized = true;
	}

	public void Show()
	{
		this.elements.SetActive(true);
		this.MoveSight();
	}

	public void Hide()
	{
		this.elements.SetActive(false);
	}

	/// <summary>
	/// Acts only when the state changes. Disabling freezes the gunpoint and discards its score.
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
			this.StopSight();
			this.isEnabled = false;
		}
	}

	public float StopSight()
	{
		// Killing the tween freezes the gunpoint at the position being scored.
		Go.killAllTweensWithTarget(this.gunpoint.transform);
		return this.ConvertPositionToScore();
	}

	private float ConvertPositionToScore()
	{
		// Only x counts: the score is 100 at x = 0 and falls linearly to 0 at either end. For
		// example, x = -2 gives 100 - 0.4 × 100 = 60.
		return 100f - Mathf.Abs(this.gunpoint.transform.localPosition.x / this.moveDistance) * 100f;
	}

	private void MoveSight()
	{
		Go.killAllTweensWithTarget(this.gunpoint.transform);
		float x = (!this.isDirLeft) ? this.moveDistance : (-this.moveDistance);
		Go.to(this.gunpoint.transform, this.moveSpeed, new GoTweenConfig().localPosition(new Vector2(x, this.gunPointPosY), false).onComplete(delegate(AbstractGoTween c)
		{
			this.isDirLeft = !this.isDirLeft;
			this.MoveSight();
		}).setEaseType(GoEaseType.Linear));
	}
}
