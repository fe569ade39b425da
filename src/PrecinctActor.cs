using PathologicalGames;
using UnityEngine;

/// <summary>
/// Clickable briefing-room character that forwards clicks to the Precinct and shows its lines in
/// pooled speech bubbles.
/// </summary>
public class PrecinctActor : MonoBehaviour
{
  public Bubble.Placement placement;

  public Precinct precinct;

  private Transform bubbleHandle;
  private Transform bubbleAnchor;
  private Bubble bubble;
  private bool visible;
  private float timeout;
  private float deadZone;
  public GameObject highlight;
  public GameObject marker;
  public bool actorEnabled; // Indicates if this actor is enabled
  /// <summary>
  /// Set on the click frame so that the same click does not also skip the bubble it opened.
  /// </summary>
  private bool _justPressed;
    public bool BubbleVisible
    {
        get
        {
            return visible;
        }
    }

  void Awake()
  {
    bubbleAnchor = transform;
  }

  void Start()
  {
    visible = false;
    // The name is lowercased at Start, so any lookup by name has to use lowercase.
    name = name.ToLower();
  }

  void OnMouseEnter()
  {
    // Highlights only when enabled, not already shown and the game is not paused; exit always
    // clears it.
    if (actorEnabled && !highlight.activeSelf && !Game.IsPaused)
    {
      highlight.SetActive(true);
    }
  }

  void OnMouseExit()
  {
    highlight.SetActive(false);
  }

  void OnMouseDown()
  {
    if (actorEnabled)
    {
      if (precinct != null)
      {
        precinct.Act(this);
        _justPressed = true;
      }
      else
      {
        Debug.LogErrorFormat("[Brief Actor] No Brief attached to '{0}'", name);
      }
    }
  }

  public void Show(string message)
  {
    // Closes the current bubble first so that only one stays open per actor.
    if (visible) Hide();

      bubbleHandle = PoolManager.Pools["Bubbles"].Spawn("SpeechBubble");
      bubble = bubbleHandle.gameObject.GetComponent<Bubble>();
    bubble.AddText(message);
    bubble.Show(bubbleAnchor, placement);
    // The reading time depends on message length, plus 0.3 seconds.
    timeout = Game.TextVisibleTime(message.Length) + 0.3f;
    // The dead zone restarts with every message, so input in the first 0.3 seconds cannot skip it.
    deadZone = 0f;
    visible = true;
  }

  /// <summary>
  /// Needs a bubble from an earlier Show, or it throws on null.
  /// </summary>
  public void Hide()
  {
    bubble.CloseWindow();
    visible = false;
  }

  public void EnableButton(bool enable)
  {
      actorEnabled = enable;

      //-- We set marker true or false. Marker gameobject is the arrow pointing to the button, 
      //-- no matter if the button is enabled or disabled (has to be set false manually) we want 
      //-- the arrow to dissappear if we disable the button (keep track of the button)
      marker.SetActive(enable); 
  }

  // Update is called once per frame
  void Update()
    {
        // Global bug fix for outliners on Prime TV
        if (Game.isTvOS || Game.IsAndroidTV)
        {
            // On TV platforms hover is emulated: the actor counts as hovered while it is in the
            // emulator's outliner list.
            if (!MouseEmulatorScript.hideEmulatorCursor)
            {
                if (MouseEmulatorScript.instance.listOfOutliners.Contains(this))
                {
                    OnMouseEnter();
                }
                else
                {
                    OnMouseExit();
                }
            }
        }

        if (visible)
        {
            deadZone += Time.deltaTime;
            // Clamped at 0 so that the exact equality check below works.
            timeout = Mathf.Max(0f, timeout - Time.deltaTime);
            if (!_justPressed && deadZone >= 0.3f)
            {
                // Added gamepad inputs for detect advance on the text (Xbox)
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || GlobalInput.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2"))
                {
                    timeout = 0f;
                }
            }
            // FastBriefing closes each bubble on the first frame it is visible.
            if (timeout == 0f || GameSettings.FastBriefing)
            {
                Hide();
            }
            // Cleared only while a bubble is visible, so a click that shows nothing leaves the
            // flag set until the next bubble.
            if (_justPressed)
            {
                _justPressed = false;
            }
        }
    }
}
