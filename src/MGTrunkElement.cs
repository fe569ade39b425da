/*
 * Makes one piece of a sliding-block board draggable, either by pointer drag events or by a
 * remote-style submit button that moves the piece with an emulated cursor. Each drag locks onto
 * one axis once the pointer has moved more than offsetMargin from its start. Every drag step keeps
 * the piece inside the board, and reverts it to its last good position when it would overlap
 * another piece or jump 50 or more units. On release the piece snaps to the nearest snap point,
 * and only a snap to a different point than where the drag began counts a move and triggers the
 * end-of-game check. A static flag shared by all pieces lets only one of them be picked up by the
 * button at a time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

public class MGTrunkElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {	
	public MGTrunk parent;
	public string presetElementType;
	/// <summary>
	/// Axis lock for the current drag; both are cleared at begin and end, and at most one becomes
	/// true during a drag.
	/// </summary>
	private bool isMoveHorizontal = false;
	private bool isMoveVertical = false;
	/// <summary>
	/// Last anchored position at which the piece overlapped nothing; the drag falls back to it on
	/// overlap or on a large jump.
	/// </summary>
	private Vector2 lastPosition;
	/// <summary>
	/// Snap point held when the drag began; OnEndDrag compares against it to decide whether a move
	/// happened.
	/// </summary>
	private MGTrunk.SnapPoint lastSnapPoint;
	private Vector2 currentPos;
	public UnityEngine.UI.Image outlineImage;
	private bool isDraged = false;
	private PointerEventData mouseEmulatorPED;
	/// <summary>
	/// Static, so it is shared by every piece: while true, no other piece reacts to the submit
	/// button to start a drag.
	/// </summary>
	private static bool somethingIsDraged = false;
	

    public MoveDirection lastDirection { get; private set; }
    public int elementWidth { get; private set; }
    public int elementHeight { get; private set; }
    public int elementWidthInCells { get; private set; }
    public int elementHeightInCells { get; private set; }
    public BoxCollider2D coll { get; private set; }
    public RectTransform rect { get; private set; }
    public MGTrunk.SnapPoint currentSnapPoint { get; set; }
    public int id { get; set; }
	

	/// <summary>
	/// Piece position minus pointer position at drag start, added back each step so the piece keeps
	/// its grip point instead of jumping under the pointer.
	/// </summary>
	Vector2 offset = new Vector2();
	Vector2 beginDragPos = new Vector2();
	int offsetMargin = 5;

	private void Awake()
	{
		rect = GetComponent<RectTransform>();
		elementWidth = (int)rect.sizeDelta.x;
		elementHeight = (int)rect.sizeDelta.y;
		// Size in whole cells, used to stamp the grid; for example a 140-wide rect with cellSize
		// 70 gives 2 columns.
		elementWidthInCells = Mathf.RoundToInt(elementWidth / MGTrunk.Instance.cellSize);
		elementHeightInCells = Mathf.RoundToInt(elementHeight / MGTrunk.Instance.cellSize);
		coll = GetComponent<BoxCollider2D>();
		// Shrinks the collider by one unit on each axis, so its bounds end just inside the rect.
		coll.size = new Vector2(coll.size.x - 1f,coll.size.y - 1f);
    }

    public void OnBeginDrag(PointerEventData eventData)
	{
		// While the board is blocked, the drag is ignored from start to end.
		if (parent.isBlocked)
		{
			return;
		}
		
		isMoveHorizontal = false;
		isMoveVertical = false;

        offset = new Vector2(transform.position.x, transform.position.y) - eventData.position;
        beginDragPos = eventData.position;
		currentPos = offset + eventData.position;

        // The drag's reference position is the nearest snap point, not the raw position where the
        // piece was grabbed.
        lastSnapPoint = parent.FindNearestSnapPoint(rect.anchoredPosition);
        lastPosition = lastSnapPoint.position;
    }

    private void SetDirection(MoveDirection direction)
    {
        lastDirection = direction;
    }
		
	/// <summary>
	/// This method should move element and prevent overlapping
	/// </summary>
	public void OnDrag(PointerEventData eventData)
	{
		if (parent.isBlocked)
		{
			return;
		}
			
		// The axis is chosen once per drag: horizontal wins if x has moved past the margin; for
		// example, a start at (100,100) and a pointer at (106,102) locks horizontal, and vertical
		// is only tested while horizontal is still unset.
		if (!isMoveHorizontal && !isMoveVertical)
		{
			if (eventData.position.x < beginDragPos.x - offsetMargin || eventData.position.x > beginDragPos.x + offsetMargin)
			{
				isMoveHorizontal = true;
			}
		}
		
		if (!isMoveHorizontal)
		{
			if (eventData.position.y > beginDragPos.y + offsetMargin || eventData.position.y < beginDragPos.y - offsetMargin)
			{
				isMoveVertical = true;
			}
		}
		
		
		
		
		if (isMoveHorizontal)
		{
			// A zero mouse axis leaves lastDirection unchanged from the previous step.
			if (Input.GetAxis("Mouse X") < 0)
			{
				SetDirection(MoveDirection.Left);
			}
			else if (Input.GetAxis("Mouse X") > 0)
			{
				SetDirection(MoveDirection.Right);
			}
            // Only the locked coordinate follows the pointer; the other stays where the piece is.
            currentPos = new Vector2(eventData.position.x + offset.x, transform.position.y);
        }
		else if (isMoveVertical)
		{
			if (Input.GetAxis("Mouse Y") > 0)
			{
				SetDirection(MoveDirection.Up);
			}
			else if (Input.GetAxis("Mouse Y") < 0)
			{
				SetDirection(MoveDirection.Down);
			}
            currentPos = new Vector2(transform.position.x, eventData.position.y + offset.y);
		}
		
		// The position is set in world space and then clamped in anchored space: x stays in [0,
		// width*cellSize - elementWidth] and y in [-(height*cellSize) + elementHeight, 0]; for
		// example width 6, cellSize 70 and a 140-wide piece cap x at 280.
		transform.position = currentPos;
		
		
		if (rect.anchoredPosition.x > parent.width * parent.cellSize - elementWidth)
        {
            rect.anchoredPosition = new Vector2(parent.width * parent.cellSize - elementWidth, rect.anchoredPosition.y);
        }

        if (rect.anchoredPosition.y < -(parent.height * parent.cellSize) + elementHeight)
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -(parent.height * parent.cellSize) + elementHeight);
        }

        if (rect.anchoredPosition.x < 0)
        {
            rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
        }
        
        if (rect.anchoredPosition.y > 0)
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 0);
        }
        
		// The overlap test runs after clamping, so it sees the position the piece will actually
		// take.
		if (parent.IsElementIntersecting(coll))
        {
            // set last good position and not allow to overlap
            rect.anchoredPosition = lastPosition;

            // also snap element to closest snap point
            var nearestSP = parent.FindNearestSnapPoint(rect.anchoredPosition);
            rect.anchoredPosition = nearestSP.position;
        }
        else
        {
			// If no axis is locked yet, distance stays 0 and the current position becomes the new
			// last good one.
			float distance = 0f;
			if (isMoveHorizontal)
			{
				distance = Mathf.Abs(rect.anchoredPosition.x - lastPosition.x);
			}
			else if (isMoveVertical)
			{
                distance = Mathf.Abs(rect.anchoredPosition.y - lastPosition.y);
			}
			
			// if for only 50 pixels, preventing jerking
			// also this constant helps to avoid situation when game thinks that elements are overlaping
			// that may block some fancy big level, if the bloking piece goes throu other variations like: hugo memo - memo hugo
			// but we dont worry about this level, because this constant will never work this way with ~70 pixels element size
			if (distance >= 50f)
			{
				rect.anchoredPosition = lastPosition;
				var nearestSP = parent.FindNearestSnapPoint(rect.anchoredPosition);
				rect.anchoredPosition = nearestSP.position;
			}
			else
			{
                lastPosition = rect.anchoredPosition;
            }
        }
	}
	
	public void OnEndDrag(PointerEventData eventData)
	{
		if (parent.isBlocked)
		{
			return;
		}
			
		isMoveHorizontal = false;
		isMoveVertical = false;
		
        // Snapping happens before the comparison below, so even an unchanged drop ends exactly on
        // a snap point.
        var nearestSP = parent.FindNearestSnapPoint(rect.anchoredPosition);
        rect.anchoredPosition = nearestSP.position;

        // This piece have just snapped to the SnapPoint where its were before
        // No need to do anything
        if (nearestSP.position == lastSnapPoint.position)
        {
            return;
        }

        // Or just snap it to the new SnapPoint
        currentSnapPoint = nearestSP;

        // Counted first, so the end-of-game check runs after this move has been added.
        parent.IncrementMoves();
		parent.CheckEndGameConditions();
	}


	private void Update()
	{
		// Created once and reused; only its position is refreshed every frame from the emulated
		// cursor.
		if (mouseEmulatorPED == null)
		{
			mouseEmulatorPED = new PointerEventData(EventSystem.current);
		}
			
		mouseEmulatorPED.position = MouseEmulatorScript.instance.rTransform.position;
		
		if (isDraged)
		{
			// The shared flag is cleared only at end of frame, so other pieces running Update
			// later in this same frame still see a drag in progress and cannot grab the piece on
			// the same button press.
			if (Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2") || Input.GetKeyDown(KeyCode.L))
			{
				Debug.Log("YouTryToEndDrag");
				isDraged = false;
                StartCoroutine(SetFalseDragingFlagAtEndOfFrame());
                OnEndDrag(mouseEmulatorPED);
                outlineImage.enabled = false;
            }
			else
			{
				Debug.Log("YouDraging");
				OnTvDrag(mouseEmulatorPED);
			}
		}
		else if (!somethingIsDraged)
		{
			// A piece can be picked up only when no piece is being dragged.
			if (Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("IOSTV SUBMIT VOL 2") || Input.GetKeyDown(KeyCode.L))
			{
				Debug.Log("YouTryToStartDrag");
				var rt = GetComponent<RectTransform>();
				Vector2 localMousePosition;
				// A null camera maps the cursor's screen point into the piece's local space as for
				// a screen-space overlay canvas.
				RectTransformUtility.ScreenPointToLocalPointInRectangle(
					rt,
					MouseEmulatorScript.instance.rTransform.position,
					null,
					out localMousePosition);
					
				// Picks up the piece only if the cursor lies inside its rect.
				if (rt.rect.Contains(localMousePosition))
				{
					Debug.Log("ThisShouldworkforthisgameobject " + gameObject.name);
					isDraged = true;
					somethingIsDraged = true;
					OnBeginDrag(mouseEmulatorPED);
					outlineImage.enabled = true;
				}
			}
		}
	}

    /// <summary>
    /// Runs one frame-end later than the release, keeping other pieces from starting a drag in the
    /// same frame.
    /// </summary>
    IEnumerator SetFalseDragingFlagAtEndOfFrame()
    {
        yield return new WaitForEndOfFrame();
        somethingIsDraged = false;
    }

    /// <summary>
    /// Same steps as OnDrag, but directions come from the Horizontal and Vertical axes instead of
    /// mouse motion.
    /// </summary>
    private void OnTvDrag(PointerEventData eventData)
	{
		if (parent.isBlocked)
		{
			return;
		}
			
		// These just-started flags only decide whether the threshold values are logged on this
		// frame.
		bool horizontalJustStarted = false;
		if (!isMoveHorizontal && !isMoveVertical)
		{
			if (eventData.position.x < beginDragPos.x - offsetMargin || eventData.position.x > beginDragPos.x + offsetMargin)
			{
				isMoveHorizontal = true;
				horizontalJustStarted = true;
			}
		}
		
		if (!horizontalJustStarted)
		{
			Debug.Log(eventData.position.x + "<" + beginDragPos.x + "-" + offsetMargin + "(" + (beginDragPos.x - offsetMargin) + ")");
			Debug.Log(eventData.position.x + ">" + beginDragPos.x + "+" + offsetMargin + "(" + (beginDragPos.x + offsetMargin) + ")");
		}
		
		bool verticalJustStarted = false;
		if (!isMoveHorizontal)
		{
			if (eventData.position.y > beginDragPos.y + offsetMargin || eventData.position.y < beginDragPos.y - offsetMargin)
			{
				isMoveVertical = true;
				verticalJustStarted = true;
			}
		}
		
		if (!verticalJustStarted)
		{
			Debug.Log(eventData.position.y + ">" + beginDragPos.y + "+" + offsetMargin + "(" + (beginDragPos.y + offsetMargin) + ")");
			Debug.Log(eventData.position.y + "<" + beginDragPos.y + "-" + offsetMargin + "(" + (beginDragPos.y - offsetMargin) + ")");
		}
		
		
		
		
		if (isMoveHorizontal)
		{
			if (Input.GetAxis("Horizontal") < 0)
			{
				SetDirection(MoveDirection.Left);
			}
			else if (Input.GetAxis("Horizontal") > 0)
			{
				SetDirection(MoveDirection.Right);
			}
            currentPos = new Vector2(eventData.position.x + offset.x, transform.position.y);
        }
		else if (isMoveVertical)
		{
			if (Input.GetAxis("Vertical") > 0)
			{
				SetDirection(MoveDirection.Up);
			}
			else if (Input.GetAxis("Vertical") < 0)
			{
				SetDirection(MoveDirection.Down);
			}
            currentPos = new Vector2(transform.position.x, eventData.position.y + offset.y);
        }
		
		transform.position = currentPos;
		
		
		// Same board clamping as OnDrag.
		if (rect.anchoredPosition.x > parent.width * parent.cellSize - elementWidth)
        {
            rect.anchoredPosition = new Vector2(parent.width * parent.cellSize - elementWidth, rect.anchoredPosition.y);
        }

        if (rect.anchoredPosition.y < -(parent.height * parent.cellSize) + elementHeight)
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, -(parent.height * parent.cellSize) + elementHeight);
        }

        if (rect.anchoredPosition.x < 0)
        {
            rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);
        }
        
        if (rect.anchoredPosition.y > 0)
        {
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, 0);
        }
        
		if (parent.IsElementIntersecting(coll))
        {
            // set last good position and not allow to overlap
            rect.anchoredPosition = lastPosition;

            // also snap element to closest snap point
            var nearestSP = parent.FindNearestSnapPoint(rect.anchoredPosition);
            rect.anchoredPosition = nearestSP.position;
        }
        else
        {
			// Same revert-or-accept rule as OnDrag: a jump of 50 or more along the locked axis
			// returns the piece to its last good snap point.
			float distance = 0f;
			if (isMoveHorizontal)
			{
				distance = Mathf.Abs(rect.anchoredPosition.x - lastPosition.x);
			}
			else if (isMoveVertical)
			{
                distance = Mathf.Abs(rect.anchoredPosition.y - lastPosition.y);
			}
			
			// if for only 50 pixels, preventing jerking
			// also this constant helps to avoid situation when game thinks that elements are overlaping
			// that may block some fancy big level, if the bloking piece goes throu other variations like: hugo memo - memo hugo
			// but we dont worry about this level, because this constant will never work this way with ~70 pixels element size
			if (distance >= 50f)
			{
				rect.anchoredPosition = lastPosition;
				var nearestSP = parent.FindNearestSnapPoint(rect.anchoredPosition);
				rect.anchoredPosition = nearestSP.position;
			}
			else
			{
                lastPosition = rect.anchoredPosition;
            }
        }
		
	}


}
