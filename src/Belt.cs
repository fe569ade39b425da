using System.Collections.Generic;
using UnityEngine;

// The HUD equipment belt (notebook, handcuffs, revolver, mobile radio, watch), one for the whole run:
// it lives on the persistent start object beside Game.
public class Belt : MonoBehaviour
{
	public enum BeltElement
	{
		Notebook,
		Handcuffs,
		Revolver,
		MobileRadio,
		Watch
	}

	private const float BLINK_TIME = 3f;

	public static Belt Instance { get; private set; }

	public GameObject revolver;
	public GameObject mobileRadioMenu;

	[HideInInspector] public bool HideElementDontMove;
	[HideInInspector] public bool isTicketVisible = true;
	[HideInInspector] public bool isReportCarBtnEnabled = true;

	private bool isActive = true;
	private Dictionary<BeltElement, bool> glows = new Dictionary<BeltElement, bool>();
	private Dictionary<BeltElement, float> blinks = new Dictionary<BeltElement, float>();

	// An inactive belt takes no input; turning it off also closes the radio menu.
	public bool IsActive
	{
		get { return isActive; }
		set
		{
			isActive = value;
			if (!value)
			{
				CloseMobileRadioMenu();
			}
		}
	}

	private void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Debug.LogWarning("[Belt] A second belt is ignored");
			Destroy(this);
			return;
		}
		Instance = this;
		if (transform.parent == null)
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	// The revolver button shows its state through an Animator (Disabled, Normal, Highlighted).
	private void Start()
	{
		if (revolver != null && revolver.GetComponent<Animator>() == null)
		{
			revolver.AddComponent<Animator>();
		}
		CloseMobileRadioMenu();
	}

	private void Update()
	{
		if (blinks.Count == 0)
		{
			return;
		}
		List<BeltElement> elements = new List<BeltElement>(blinks.Keys);
		foreach (BeltElement element in elements)
		{
			blinks[element] -= Time.unscaledDeltaTime;
			if (blinks[element] <= 0f)
			{
				blinks.Remove(element);
			}
		}
	}

	public void SetGlow(BeltElement element, bool glow)
	{
		glows[element] = glow;
	}

	public bool IsGlowing(BeltElement element)
	{
		bool glow;
		return glows.TryGetValue(element, out glow) && glow;
	}

	public bool IsBlinking(BeltElement element)
	{
		return blinks.ContainsKey(element);
	}

	// Draws attention to an element for a few seconds; a new blink restarts the time.
	public void Blink(BeltElement element)
	{
		blinks[element] = BLINK_TIME;
	}

	public void ToggleMobileRadioMenu()
	{
		if (mobileRadioMenu == null)
		{
			return;
		}
		if (mobileRadioMenu.activeSelf)
		{
			CloseMobileRadioMenu();
		}
		else if (isActive && !Game.IsPaused)
		{
			mobileRadioMenu.SetActive(true);
		}
	}

	public void CloseMobileRadioMenu()
	{
		if (mobileRadioMenu != null && mobileRadioMenu.activeSelf)
		{
			mobileRadioMenu.SetActive(false);
		}
	}

	// Brings the elements in line with the game: the radio menu closes on an inactive belt and the
	// revolver is unavailable outside a robbery.
	public void CheckElementAvailability()
	{
		if (!isActive)
		{
			CloseMobileRadioMenu();
		}
		if (!Robbery.IsActive)
		{
			glows[BeltElement.Revolver] = false;
			if (revolver != null && revolver.GetComponent<Animator>() != null)
			{
				revolver.GetComponent<Animator>().Play("Disabled");
			}
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
