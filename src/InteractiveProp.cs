/*
 * Clickable prop that, once selected, checks each frame whether the player character is within
 * interactionDistance. When the player is close enough, it starts a random conversation chosen by
 * prefix, optionally with a day suffix, and locks itself until that conversation ends. Update
 * handles mouse-click highlighting and the distance polling. CheckFindDistance starts the talk,
 * and the WaitForConversationEnd coroutine then restores the idle state through MarkDone.
 * GetDestination supplies a walkable spot beside the prop to approach.
 */
using System.Collections;
using UnityEngine;

public class InteractiveProp : InterfaceBase, IClickable, ISelectable
{
	[Tooltip("Creates a table with all active conversations begining with this prefix. Chooses a random conversation unless the Daily Conversation checkbox is checked.")]
	public string conversationPrefix;

	[Tooltip("If checked, only conversations that end with '_DAY' will be chosen, where 'DAY' is the current day number ")]
	public bool dailyConversation;

	private float distanceSqrt;

	private float findDistanceSqrt;

	public float interactionDistance = 25f;

	private GameObject outline;

	private bool highlight;

	/// <summary>
	/// These are indices into approachVectors, tried in order. With the player on the right, the
	/// order is (14,0), (10,-6), (-10,-6), (-14,0), (-3,-8).
	/// </summary>
	private int[] approachRightSequence = new int[5] { 2, 3, 1, 0, 4 };

	/// <summary>
	/// With the player on the left, the order starts at (-14,0), then (-10,-6), (14,0), (10,-6) and
	/// (-3,-8), so the near side is tried first.
	/// </summary>
	private int[] approachLeftSequence = new int[5] { 0, 1, 2, 3, 4 };

	private Vector3[] approachVectors = new Vector3[5]
	{
		new Vector3(-14f, 0f, 0f),
		new Vector3(-10f, -6f, 0f),
		new Vector3(14f, 0f, 0f),
		new Vector3(10f, -6f, 0f),
		new Vector3(-3f, -8f, 0f)
	};

	[HideInInspector]
	public bool IsClickable { get; private set; }

	[HideInInspector]
	public bool IsSelected { get; set; }

	private void Awake()
	{
		IsClickable = true;
		// Takes the first child, inactive ones included, whose name contains "outline". That
		// object's active state is the visible highlight.
		Transform[] componentsInChildren = GetComponentsInChildren<Transform>(includeInactive: true);
		foreach (Transform transform in componentsInChildren)
		{
			if (transform.gameObject.name.Contains("outline"))
			{
				outline = transform.gameObject;
				break;
			}
		}
	}

	private void Start()
	{
	}

	/// <summary>
	/// Returns the first offset point the walkmesh accepts, or the prop's own position if none is
	/// valid.
	/// </summary>
	public Vector3 GetDestination(PolyNav2D walkmesh)
	{
		Vector3 position = base.transform.position;
		Vector3 playerPosition = Game.PlayerTransform.position;
		Vector3 result = position;
		int[] sequence = ((!(playerPosition.x >= position.x)) ? approachLeftSequence : approachRightSequence);
		for (int i = 0; i < sequence.Length; i++)
		{
			result = position + approachVectors[sequence[i]];
			if (walkmesh.PointIsValid(result))
			{
				return result;
			}
		}
		return position;
	}

	private void CheckFindDistance()
	{
		string text = string.Empty;
		if (dailyConversation)
		{
			// On day 3, for example, the suffix is "_3".
			text = "_" + Globals.CurrentDay;
		}
		// Squared distances avoid a square root. A distance of 25 gives 625, so a player 20 units
		// away (400) starts the interaction.
		findDistanceSqrt = interactionDistance * interactionDistance;
		distanceSqrt = Vector3.SqrMagnitude(Game.Instance.PC.transform.position - base.transform.position);
		if (!(distanceSqrt <= findDistanceSqrt))
		{
			return;
		}
		// Unselecting here stops Update from calling this again on the next frame. MarkDone
		// restores IsClickable but not the selection.
		IsClickable = false;
		UnSelect();
		string randomConversationID = Conversations.Instance.GetRandomConversationID(conversationPrefix, text);
		if (!string.IsNullOrEmpty(randomConversationID))
		{
			Debug.Log("Trying to start InteractiveProp conversations:" + randomConversationID);
			Game.Instance.PC.ChangeState(PlayerState.Item);
			Game.Instance.conversations.Talk(Game.Instance.PC.AvatarTransform.gameObject, null, randomConversationID);
			StartCoroutine(WaitForConversationEnd());
		}
		else
		{
			// No matching conversation: the player returns to idle at once.
			MarkDone();
		}
	}

	private void MarkDone()
	{
		Game.Instance.PC.ChangeState(PlayerState.Idle);
		IsClickable = true;
	}

	private IEnumerator WaitForConversationEnd()
	{
		// Polls once per frame until the conversation system reports no talk in progress.
		while (Game.Instance.conversations.TalkInProgress)
		{
			yield return null;
		}
		MarkDone();
	}

	public PlayerState GetState()
	{
		return PlayerState.Item;
	}

	public void IOSTVOnMouseOver()
	{
		// TV builds drive highlighting through these focus callbacks instead of mouse clicks.
		if ((Game.isTvOS || Game.IsAndroidTV) && base.enabled && Game.Instance.PC.CurrentState != PlayerState.Interior && IsClickable)
		{
			Highlight();
		}
	}

	public void IOSTVOnMouseExit()
	{
		if ((Game.isTvOS || Game.IsAndroidTV) && base.enabled)
		{
			UnHighlight();
		}
	}

	private void OnMouseDown()
	{
		// Unity runs OnMouseDown before Update in the same frame. Update therefore sees this flag
		// on the same press and highlights this prop, while a press elsewhere removes the
		// highlight.
		highlight = true;
	}

	private void Highlight()
	{
		if (!Game.IsPaused && outline != null && !outline.activeSelf)
		{
			outline.SetActive(value: true);
		}
	}

	private void UnHighlight()
	{
		if (outline != null && outline.activeSelf)
		{
			outline.SetActive(value: false);
		}
	}

	public void Select()
	{
		if (!IsSelected)
		{
			IsSelected = true;
		}
	}

	public void UnSelect()
	{
		if (IsSelected)
		{
			IsSelected = false;
		}
	}

	private void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			if (highlight)
			{
				// Returning here leaves highlight set, so it is consumed on a later press.
				if (!base.enabled || Game.Instance.PC.CurrentState == PlayerState.Interior)
				{
					return;
				}
				if (IsClickable)
				{
					Highlight();
				}
				highlight = false;
			}
			else
			{
				if (!base.enabled)
				{
					return;
				}
				UnHighlight();
			}
		}
		if (IsSelected)
		{
			CheckFindDistance();
		}
	}
}
