using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PathologicalGames;

// Speech bubble from the "Bubbles" pool: a text (or two options to pick from) shown beside a
// speaker and following it until closed.
public class Bubble : MonoBehaviour
{
	public enum Placement
	{
		Bottom,
		Left,
		Right,
		BottomRight,
		BottomLeft
	}

	private const float SIDE_OFFSET = 40f;
	private const float HEIGHT_OFFSET = 20f;

	public TextMeshProUGUI text;
	public TextMeshProUGUI firstOption;
	public TextMeshProUGUI secondOption;
	public Slider slider;

	private string message;
	private string[] options;
	private int choice;
	private Transform target;
	private Placement placement;

	public void AddText(string message)
	{
		this.message = message;
		options = null;
		choice = 0;
		if (text != null)
		{
			text.text = message;
		}
	}

	public void AddOptions(string first, string second)
	{
		message = null;
		options = new string[] { first, second };
		choice = 0;
		if (firstOption != null)
		{
			firstOption.text = first;
		}
		if (secondOption != null)
		{
			secondOption.text = second;
		}
	}

	public void Show(Transform target, Placement placement)
	{
		this.target = target;
		this.placement = placement;
		gameObject.SetActive(true);
		Follow();
		if (options != null)
		{
			Debug.Log("[Bubble] 1) " + options[0] + " | 2) " + options[1]);
		}
		else
		{
			Debug.Log("[Bubble] " + message);
		}
	}

	// 0 until an option is picked, then 1 or 2.
	public int GetChoice()
	{
		return choice;
	}

	// The option buttons: 1 for the first option, 2 for the second.
	public void SelectOption(int option)
	{
		if (options != null && (option == 1 || option == 2))
		{
			choice = option;
		}
	}

	public void CloseWindow()
	{
		target = null;
		if (PoolManager.Pools["Bubbles"].IsSpawned(transform))
		{
			PoolManager.Pools["Bubbles"].Despawn(transform);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void LateUpdate()
	{
		Follow();
	}

	// Anchored at the speaker's bubble anchor (or its position): Bottom puts the bubble straight
	// above it, Left/Right beside it, BottomRight/BottomLeft above and to that side.
	private void Follow()
	{
		if (target == null)
		{
			return;
		}
		Actor actor = target.GetComponent<Actor>();
		Vector3 anchor = actor != null ? target.position + actor.GetBubbleAnchor() : target.position;
		Vector3 offset = Vector3.zero;
		switch (placement)
		{
			case Placement.Bottom:
				offset = new Vector3(0f, HEIGHT_OFFSET, 0f);
				break;
			case Placement.Left:
				offset = new Vector3(-SIDE_OFFSET, 0f, 0f);
				break;
			case Placement.Right:
				offset = new Vector3(SIDE_OFFSET, 0f, 0f);
				break;
			case Placement.BottomRight:
				offset = new Vector3(SIDE_OFFSET, HEIGHT_OFFSET, 0f);
				break;
			case Placement.BottomLeft:
				offset = new Vector3(-SIDE_OFFSET, HEIGHT_OFFSET, 0f);
				break;
		}
		transform.position = anchor + offset;
	}

	private void OnDespawned()
	{
		target = null;
		message = null;
		options = null;
		choice = 0;
	}
}
