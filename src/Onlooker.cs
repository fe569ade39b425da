/*
 * Shows and hides a sprite a limited number of times. frequency sets how many show/hide cycles
 * occur, with random delays scaled from the day length. With showHideOffScreen, each switch waits
 * until the sprite is more than 50 units outside the viewport. Start hides the sprite, gates on
 * startConditions, and may poll overrideConditions every second. While an override holds, the
 * sprite is forced visible and Show and Hide do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Onlooker : MonoBehaviour
{
	[Range(0f, 10f)]
	public int frequency;

	public string startConditions;

	public string overrideConditions;

	public string showEvent;

	public string hideEvent;

	public bool showHideOffScreen;

	private SpriteRenderer _renderer;

	private Transform _transform;

	private List<string> conditions;

	private int counter;

	private bool overrideInEffect;

	private float startTime;

	private float showTime;

	private Color color;

	private Color invisible;

	private void SetupTimes()
	{
		// Example: a day length of 600 with frequency 2 gives a start delay drawn from 20 to 200
		// and a show time from 75 to 150.
		startTime = DaysHandler.GetDayTime() / (float)(frequency + 1);
		startTime = Random.Range(startTime / 10f, startTime);
		// Only reached with frequency above zero, so frequency * 2 is never zero.
		showTime = DaysHandler.GetDayTime() / (float)(frequency * 2);
		showTime = Random.Range(showTime / 2f, showTime);
	}

	private void Start()
	{
		_transform = base.transform;
		_renderer = GetComponent<SpriteRenderer>();
		color = _renderer.color;
		invisible = new Color(color.r, color.g, color.b, 0f);
		_renderer.color = invisible;
		overrideInEffect = false;
		if (!string.IsNullOrEmpty(startConditions))
		{
			conditions = new List<string>(startConditions.Split('|'));
			if (!Globals.CheckConditions(conditions))
			{
				// Failing the start conditions returns before any scheduling, so the sprite stays
				// invisible.
				return;
			}
		}
		if (!string.IsNullOrEmpty(overrideConditions))
		{
			conditions = new List<string>(overrideConditions.Split('|'));
			InvokeRepeating("CheckConditions", 0f, 1f);
		}
		else
		{
			conditions = new List<string>();
		}
		if (frequency > 0)
		{
			// counter holds the remaining cycles. Hide decrements it and schedules another cycle
			// only while it stays above zero.
			counter = frequency;
			SetupTimes();
			if (showHideOffScreen)
			{
				Invoke("AttemptToShow", startTime);
			}
			else
			{
				Invoke("Show", startTime);
			}
		}
	}

	private bool offScreen()
	{
		// Counts as off screen when x is more than 50 units left of viewportLeft or right of
		// viewportRight.
		if (!(_transform.position.x < Game.Instance.gameCamera.viewportLeft - 50f))
		{
			return _transform.position.x > Game.Instance.gameCamera.viewportRight + 50f;
		}
		return true;
	}

	private void AttemptToShow()
	{
		StartCoroutine(ShowOffScreen());
	}

	private IEnumerator ShowOffScreen()
	{
		while (true)
		{
			if (offScreen())
			{
				Show();
				yield break;
			}
			yield return null;
		}
	}

	private void AttemptToHide()
	{
		StartCoroutine(HideOffScreen());
	}

	private IEnumerator HideOffScreen()
	{
		while (true)
		{
			if (offScreen())
			{
				Hide();
				yield break;
			}
			yield return null;
		}
	}

	private void Show()
	{
		// A Show or Hide that fires during an override does nothing and schedules nothing, so the
		// cycle chain ends there.
		if (!overrideInEffect)
		{
			_renderer.color = color;
			if (!string.IsNullOrEmpty(showEvent))
			{
				Sounds.PostEvent(showEvent, base.gameObject);
			}
			if (showHideOffScreen)
			{
				Invoke("AttemptToHide", showTime);
			}
			else
			{
				Invoke("Hide", showTime);
			}
		}
	}

	private void Hide()
	{
		if (!overrideInEffect)
		{
			_renderer.color = invisible;
			if (!string.IsNullOrEmpty(hideEvent))
			{
				Sounds.PostEvent(hideEvent, base.gameObject);
			}
			counter--;
			if (counter > 0)
			{
				SetupTimes();
				if (showHideOffScreen)
				{
					Invoke("AttemptToShow", startTime);
				}
				else
				{
					Invoke("Show", startTime);
				}
			}
		}
	}

	private void CheckConditions()
	{
		if (Globals.CheckConditions(conditions))
		{
			// The override takes hold only if the sprite is currently invisible. A sprite already
			// shown by the schedule is not flagged, so its scheduled Hide still applies.
			if (_renderer.color == invisible)
			{
				overrideInEffect = true;
				_renderer.color = color;
			}
		}
		else if (overrideInEffect)
		{
			_renderer.color = invisible;
			overrideInEffect = false;
		}
	}
}
