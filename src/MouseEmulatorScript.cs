/*
 * An empty MonoBehaviour that declares no fields, methods or behavior of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Serializable name and sprite pair, so the sprites list can be filled in the Inspector;
/// NameToSprite matches entries by name.
/// </summary>
[Serializable]
public class NameSprite
{
    public string name;
    public Sprite sprite;
}

public class MouseEmulatorScript : MonoBehaviour
{
    /// <summary>
    /// Lookup table for SetCursor; its first entry is the fallback sprite when a name is not found.
    /// </summary>
    public List<NameSprite> sprites;

    private Image cursorImage;
    public RectTransform rTransform;
    /// <summary>
    /// Set in Start to the most recently started instance.
    /// </summary>
    public static MouseEmulatorScript instance = null;
    /// <summary>
    /// GraphicRaycasters of all canvases found, ordered by descending canvas sortingOrder, so UI
    /// raycast results from higher canvases come first.
    /// </summary>
    public List<GraphicRaycaster> canvasesRayCasters;
    /// <summary>
    /// Fresh event data, built on each submit press and positioned at the cursor.
    /// </summary>
    public PointerEventData pointerEventData;

    /// <summary>
    /// Scroll rate multiplier applied to the Vertical axis when the hover coroutine scrolls a
    /// ScrollRect.
    /// </summary>
    private float speed = 8;
    /// <summary>
    /// Button highlighted on the previous hover pass; it is unhighlighted at the start of the next
    /// pass.
    /// </summary>
    public HighlightButtonFromEmulator highlightedButton;
    /// <summary>
    /// Single PointerEventData reused by the hover coroutine for its raycasts and its enter and
    /// exit calls.
    /// </summary>
    private PointerEventData _PED;
    /// <summary>
    /// Last EventTrigger sent OnPointerEnter; the next pass sends it OnPointerExit before entering
    /// anything again.
    /// </summary>
    private EventTrigger lastET;

    /// <summary>
    /// Refilled on each visible frame by HighAndUnHighlight with the InteriorNPC and PrecinctActor
    /// components under the cursor.
    /// </summary>
    public List<Component> listOfOutliners = new List<Component>();
    /// <summary>
    /// True after a visible-cursor hover pass, so that once the cursor is hidden the coroutine
    /// clears leftover highlight state exactly once.
    /// </summary>
    private bool needToClear = false;

    /// <summary>
    /// ControllPinedItems under the cursor on the latest hover pass, or null; activeCPI marks
    /// whether one has been found during the pass in progress.
    /// </summary>
    private ControllPinedItems CPI;
    private bool activeCPI = false;

    /// <summary>
    /// True while a real mouse is in use; it hides the emulated cursor and pauses its movement,
    /// hover and click handling, and other scripts read it too.
    /// </summary>
    public static bool hideEmulatorCursor = false;
    /// <summary>
    /// Previous frame's mouse position, used to detect mouse movement.
    /// </summary>
    private Vector3 lastMousePosition;

    /// <summary>
    /// Half the parent's width and height, computed in Start and logged.
    /// </summary>
    private float minMaxY, minMaxX;

    // Start is called before the first frame update
    void Start()
    {
        cursorImage = GetComponent<Image>();
        minMaxY = transform.parent.GetComponent<RectTransform>().sizeDelta.y / 2f;
        minMaxX = transform.parent.GetComponent<RectTransform>().sizeDelta.x / 2f;
        Debug.Log(minMaxX + " " + minMaxY);

        // The hover coroutine runs on Game.Instance rather than on this component, so it keeps
        // running after this object is destroyed; the this != null checks inside it rely on
        // Unity's destroyed-object comparison.
        Game.Instance.StartCoroutine(HighlighCoroutine());

        if (!Game.IsAndroidTV)
        {
            // Outside Android TV the cursor's parent object is removed; Destroy is deferred, so
            // the rest of Start still runs.
            Destroy(transform.parent.gameObject);
        }

        instance = this;
        rTransform = GetComponent<RectTransform>();
        float timer = Time.time;
        Canvas[] canvases = FindObjectsOfType<Canvas>(); //Here I made an array so I can sort it
        canvases = SortCanvases(canvases);
        canvasesRayCasters = new List<GraphicRaycaster>();

        // Only canvases that carry a GraphicRaycaster take part in cursor raycasts, and the order
        // from the sort is kept.
        for (int i = 0; i < canvases.Length; i++)
        {
            if (canvases[i].GetComponent<GraphicRaycaster>())
            {
                canvasesRayCasters.Add(canvases[i].GetComponent<GraphicRaycaster>());
            }
        }
    }

    /// <summary>
    /// Bubble sort in place by descending sortingOrder, returning the same array. Example: orders
    /// 0, 5, 2 become 5, 0, 2 after the first swap and 5, 2, 0 after the second. Equal orders are
    /// never swapped, so their relative order from FindObjectsOfType is kept.
    /// </summary>
    private Canvas[] SortCanvases(Canvas[] canvases)
    {
        int n = canvases.Length;
        for (int i = n; i > 1; i--)
            for (int j = 0; j < n - 1; j++)
            {
                if (canvases[j].sortingOrder < canvases[j + 1].sortingOrder)
                {
                    Canvas temp = canvases[j];
                    canvases[j] = canvases[j + 1];
                    canvases[j + 1] = temp;
                }
            }

        return canvases;
    }

    /// <summary>
    /// Rebuilds listOfOutliners from the first 2D collider hit by a ray cast from the game camera
    /// through the cursor's screen position. An object carrying both InteriorNPC and PrecinctActor
    /// adds both, and hitting nothing leaves the list empty. Exceptions are logged as warnings
    /// rather than thrown.
    /// </summary>
    private void HighAndUnHighlight()
    {
        listOfOutliners.Clear();
        Ray ray = Game.Instance.gameCamera.Camera.ScreenPointToRay(new Vector3(rTransform.position.x, rTransform.position.y, rTransform.position.z));
        RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
        try
        {
            if (hit.collider != null && hit.collider.gameObject != null)
            {
                if (hit.collider.gameObject.GetComponent<InteriorNPC>())
                {
                    var p = hit.collider.gameObject.GetComponent<InteriorNPC>();
                    listOfOutliners.Add(p);
                }

                if (hit.collider.gameObject.GetComponent<PrecinctActor>())
                {
                    var p = hit.collider.gameObject.GetComponent<PrecinctActor>();
                    listOfOutliners.Add(p);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
    }

    /// <summary>
    /// Rebuilds canvasesRayCasters the same way Start does, every two seconds, until the coroutine
    /// is stopped, so canvases activated later are picked up.
    /// </summary>
    public IEnumerator ResetCanvases()
    {
        while (true)
        {
            Canvas[] canvases = FindObjectsOfType<Canvas>(); //Here I made an array so I can sort it
            canvases = SortCanvases(canvases);
            canvasesRayCasters = new List<GraphicRaycaster>();

            for (int i = 0; i < canvases.Length; i++)
            {
                if (canvases[i].GetComponent<GraphicRaycaster>())
                {
                    canvasesRayCasters.Add(canvases[i].GetComponent<GraphicRaycaster>());
                }
            }

            yield return new WaitForSeconds(2);
        }
    }

    /// <summary>
    /// Returns the ControllPinedItems found by the latest hover pass, or null when none was under
    /// the cursor.
    /// </summary>
    public ControllPinedItems getCPI()
    {
        return CPI;
    }


    /// <summary>
    /// Hover loop that runs every 0.1 seconds for as long as Game.Instance keeps it running. With
    /// the cursor visible, it clears the previous pass's highlight and pointer-enter, then applies
    /// new ones for everything the canvases report under the cursor. With the cursor hidden, it
    /// only clears, and only once after a visible pass.
    /// </summary>
    private IEnumerator HighlighCoroutine()
    {
        _PED = new PointerEventData(EventSystem.current);
        while (true)
        {
            if (hideEmulatorCursor)
            {
                // needToClear limits this cleanup to the first tick after the cursor becomes
                // hidden.
                if (needToClear && this != null)
                {
                    _PED.position = transform.position;
                    List<RaycastResult> results = new List<RaycastResult>();
                    foreach(GraphicRaycaster graphic in canvasesRayCasters)
                    {
                        List<RaycastResult> tempList = new List<RaycastResult>();
                        graphic.Raycast(_PED, tempList);
                        results.AddRange(tempList);
                    }
                    
                    if (highlightedButton != null)
                    {
                        highlightedButton.UnHighlight();
                        highlightedButton = null;
                    }

                    if (lastET != null)
                    {
                        lastET.OnPointerExit(_PED);
                        lastET = null;
                    }

                    needToClear = false;
                }
            }
            else
            {
                if (this != null)
                {
                    _PED.position = transform.position;

                    List<RaycastResult> results = new List<RaycastResult>();
                    foreach(GraphicRaycaster graphic in canvasesRayCasters)
                    {
                        List<RaycastResult> tempList = new List<RaycastResult>();
                        graphic.Raycast(_PED, tempList);
                        results.AddRange(tempList);
                    }

                    // The previous state is undone before new results are applied, so an element
                    // still under the cursor is unhighlighted and highlighted again within the
                    // same pass.
                    if (highlightedButton != null)
                    {
                        highlightedButton.UnHighlight();

                        highlightedButton = null;
                    }

                    if (lastET != null)
                    {
                        lastET.OnPointerExit(_PED);
                        lastET = null;
                    }

                    // Every result is handled, so when several EventTriggers or buttons lie under
                    // the cursor, each is entered or highlighted, but only the last one is
                    // remembered for clearing.
                    foreach (RaycastResult result in results)
                    {
                        if (result.gameObject.GetComponent<ControllPinedItems>())
                        {
                            var p = result.gameObject.GetComponent<ControllPinedItems>();
                            // Only the first ControllPinedItems of this pass is kept; activeCPI
                            // stops later results from replacing it.
                            if (activeCPI == false && p != null)
                            {
                                CPI = p;
                                activeCPI = true;
                            }
                        }

                        if (result.gameObject.GetComponent<EventTrigger>())
                        {
                            lastET = result.gameObject.GetComponent<EventTrigger>();
                            lastET.OnPointerEnter(_PED);
                        }

                        if (result.gameObject.GetComponent<HighlightButtonFromEmulator>())
                        {
                            highlightedButton = result.gameObject.GetComponent<HighlightButtonFromEmulator>();
                            highlightedButton.HighLight();
                        }

                        // A button on the hit object's parent is highlighted too, which covers
                        // hits on a button's child graphic.
                        if (result.gameObject.transform.parent.GetComponent<HighlightButtonFromEmulator>())
                        {
                            highlightedButton = result.gameObject.transform.parent.GetComponent<HighlightButtonFromEmulator>();
                            highlightedButton.HighLight();
                        }

                        // Example: with Vertical at 1, a frame time of 0.02 and speed 8, a
                        // position of 0.5 moves to 0.66; the clamp keeps it between 0 and 1.
                        if (result.gameObject.GetComponent<ScrollRect>() && Mathf.Abs(Input.GetAxis("Vertical")) >= 0.1f)
                        {
                            result.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = Mathf.Clamp(result.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition +
                                Input.GetAxis("Vertical") * Time.deltaTime * speed, 0, 1);
                        }
                    }

                    // If a ControllPinedItems was found this pass, it is kept and the flag is
                    // reset for the next pass; otherwise the old one is dropped.
                    if (activeCPI)
                    {
                        activeCPI = false;
                    }
                    else
                    {
                        CPI = null;
                    }
                }

                // Marks that highlight state may exist, for the hidden-cursor cleanup branch.
                needToClear = true;
            }

            yield return new WaitForSeconds(.1f);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Moving a real mouse hides the emulated cursor, and any axis input of at least 0.05,
        // submit or cancel shows it again. Without a mouse, the emulated cursor is always shown.
        if (Input.mousePresent)
        {
            if (Input.mousePosition != lastMousePosition && !hideEmulatorCursor)
            {
                hideEmulatorCursor = true;
            }

            if (Mathf.Abs(Input.GetAxis("Horizontal")) >= 0.05f || Mathf.Abs(Input.GetAxis("Vertical")) >= 0.05f ||
                Input.GetButtonDown("IOSTV SUBMIT") || Input.GetButtonDown("Cancel"))
            {
                if (hideEmulatorCursor)
                {
                    hideEmulatorCursor = false;
                }
            }
        }
        else
        {
            hideEmulatorCursor = false;
        }

        // Stored after the checks, so the next frame compares against this frame's position.
        lastMousePosition = Input.mousePosition;

        // While the cursor is hidden, no movement, outline raycast or click handling happens, and
        // the static highlight flags below keep their last values.
        if (hideEmulatorCursor)
        {
            GetComponent<Image>().enabled = false;
            return;
        }
        else
        {
            GetComponent<Image>().enabled = true;
        }

        if (Input.GetKeyDown(KeyCode.U)) //Here I ask you to hit U and then it will sort the new canvases you have acivated
        {
            Canvas[] canvases = FindObjectsOfType<Canvas>(); //Here I made an array so I can sort it
            canvases = SortCanvases(canvases);
            canvasesRayCasters = new List<GraphicRaycaster>();

            for (int i = 0; i < canvases.Length; i++)
            {
                if (canvases[i].GetComponent<GraphicRaycaster>())
                {
                    canvasesRayCasters.Add(canvases[i].GetComponent<GraphicRaycaster>());
                }
            }
        }

        // While the menu container is open, the cursor is hidden and parked at the screen center,
        // so it starts there when the menu closes.
        if (Menus.Instance.menuContainer.activeSelf)
        {
            gameObject.GetComponent<Image>().enabled = false;
            gameObject.transform.position = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            return;
        }
        else
        {
            gameObject.GetComponent<Image>().enabled = true;
        }

        HighAndUnHighlight();

        // Speed tiers by stick deflection: the speed in units per second is the axis value times
        // 225, 440, 725 or 1080 for magnitudes under 0.3, under 0.6, under 0.9, and above.
        // Example: an axis value of 0.5 with a frame time of 0.02 moves 440 × 0.5 × 0.02 = 4.4
        // units.
        if (Mathf.Abs(Input.GetAxis("Horizontal")) < 0.3f)
        {
            rTransform.Translate(Vector3.right * 15f * Input.GetAxis("Horizontal") * Time.deltaTime * 15f);
        }
        else if (Mathf.Abs(Input.GetAxis("Horizontal")) < 0.6f)
        {
            rTransform.Translate(Vector3.right * 20f * Input.GetAxis("Horizontal") * Time.deltaTime * 22f);
        }
        else if (Mathf.Abs(Input.GetAxis("Horizontal")) < 0.9f)
        {
            rTransform.Translate(Vector3.right * 25f * Input.GetAxis("Horizontal") * Time.deltaTime * 29f);
        }
        else
        {
            rTransform.Translate(Vector3.right * 30f * Input.GetAxis("Horizontal") * Time.deltaTime * 36f);
        }

        // Same tiers, applied to the vertical axis.
        if (Mathf.Abs(Input.GetAxis("Vertical")) < 0.3f)
        {
            rTransform.Translate(Vector3.up * 15f * Input.GetAxis("Vertical") * Time.deltaTime * 15f);
        }
        else if (Mathf.Abs(Input.GetAxis("Vertical")) < 0.6f)
        {
            rTransform.Translate(Vector3.up * 20f * Input.GetAxis("Vertical") * Time.deltaTime * 22f);
        }
        else if (Mathf.Abs(Input.GetAxis("Vertical")) < 0.9f)
        {
            rTransform.Translate(Vector3.up * 25f * Input.GetAxis("Vertical") * Time.deltaTime * 29f);
        }
        else
        {
            rTransform.Translate(Vector3.up * 30f * Input.GetAxis("Vertical") * Time.deltaTime * 36f);
        }

        // Local position is held within ±950 horizontally and ±530 vertically.
        var x = Mathf.Clamp(rTransform.localPosition.x, -950f, 950f);
        var y = Mathf.Clamp(rTransform.localPosition.y, -530f, 530f);

        rTransform.localPosition = new Vector3(x, y, rTransform.position.z);

        // Both flags are cleared on each visible frame and set again only when a submit lands on
        // their component, so they read true until this point is next reached.
        HLTimerOnTvs.highlightTimer = false;
        PressButtonOnMobile.highlightRadio = false;
        // Submit comes from either TV submit button or the L key.
        if (Input.GetButtonDown("IOSTV SUBMIT") ||
            Input.GetButtonDown("IOSTV SUBMIT VOL 2") ||
            Input.GetKeyDown(KeyCode.L))
        {
            // In the Briefing state, every PrecinctActor along the ray gets Act, not just the
            // nearest, and the UI click handling below still runs.
            if (Game.Instance.CurrentState == GameState.Briefing)
            {
                Ray ray = Game.Instance.gameCamera.Camera.ScreenPointToRay(new Vector3(
                    rTransform.position.x,
                    rTransform.position.y,
                    rTransform.position.z));
                RaycastHit2D[] hits = Physics2D.RaycastAll(ray.origin, ray.direction);

                foreach (RaycastHit2D hit in hits)
                {
                    if (hit.collider.gameObject.GetComponent<PrecinctActor>())
                    {
                        Precinct.Instance.Act(hit.collider.gameObject.GetComponent<PrecinctActor>());
                    }
                }
            }

            // Results are gathered canvas by canvas in the sorted raycaster order, so elements on
            // higher-order canvases come first.
            pointerEventData = new PointerEventData(EventSystem.current);
            pointerEventData.position = transform.position;
            List<RaycastResult> results = new List<RaycastResult>();

            foreach (var graphic in canvasesRayCasters)
            {
                List<RaycastResult> tempList = new List<RaycastResult>();
                graphic.Raycast(pointerEventData, tempList);
                results.AddRange(tempList);
            }

            List<Button> buttonArrayRaycasted = new List<Button>();
            List<Toggle> toggleArrayRaycasted = new List<Toggle>();

            foreach (RaycastResult result in results)
            {
                // An object named Blocker ends the scan; results after it are neither collected
                // nor flagged, but those before it remain.
                if (result.gameObject.name == "Blocker")
                {
                    break;
                }

                // When VVLG is set, it receives a click for each scanned result, and no Buttons or
                // Toggles are collected.
                if (Game.Instance.VVLG != null)
                {
                    Game.Instance.VVLG.OnPointerClick(pointerEventData);
                }
                else
                {
                    // A Button on the object or its parent wins over a Toggle, and Contains keeps
                    // each control once even if several of its graphics were hit.
                    if (result.gameObject.GetComponent<Button>())
                    {
                        if (!buttonArrayRaycasted.Contains(result.gameObject.GetComponent<Button>()))
                        {
                            buttonArrayRaycasted.Add(result.gameObject.GetComponent<Button>());
                        }
                    }
                    else if (result.gameObject.transform.parent.GetComponent<Button>())
                    {
                        if (!buttonArrayRaycasted.Contains(result.gameObject.transform.parent.GetComponent<Button>()))
                        {
                            buttonArrayRaycasted.Add(result.gameObject.transform.parent.GetComponent<Button>());
                        }
                    }
                    else if (result.gameObject.GetComponent<Toggle>())
                    {
                        if (!toggleArrayRaycasted.Contains(result.gameObject.GetComponent<Toggle>()))
                        {
                            toggleArrayRaycasted.Add(result.gameObject.GetComponent<Toggle>());
                        }
                    }
                    else if (result.gameObject.transform.parent.GetComponent<Toggle>())
                    {
                        if (!toggleArrayRaycasted.Contains(result.gameObject.transform.parent.GetComponent<Toggle>()))
                        {
                            toggleArrayRaycasted.Add(result.gameObject.transform.parent.GetComponent<Toggle>());
                        }
                    }
                }

                if (result.gameObject.GetComponent<HLTimerOnTvs>())
                {
                    HLTimerOnTvs.highlightTimer = true;
                }

                if (result.gameObject.GetComponent<PressButtonOnMobile>())
                {
                    PressButtonOnMobile.highlightRadio = true;
                }
            }

            // Only the first active and interactable Button is clicked, and returning here skips
            // the toggles; activeSelf checks the button's own object, not its parents.
            foreach (Button button in buttonArrayRaycasted)
            {
                if (button.gameObject.activeSelf && button.interactable)
                {
                    button.onClick.Invoke();
                    return;
                }
                else
                {
                    Debug.Log("But is inactive or uninteractable");
                }
            }

            // Reached only when no Button was clicked; the first usable Toggle is flipped.
            foreach (Toggle toggle in toggleArrayRaycasted)
            {
                if (toggle.gameObject.activeSelf && toggle.interactable)
                {
                    toggle.isOn = !toggle.isOn;
                    break;
                }
                else
                {
                    Debug.Log("But is inactive or uninteractable");
                }
            }
        }
    }

    /// <summary>
    /// Switches the cursor image to the sprite registered under arrowTextureName; when no name
    /// matches, it logs an error and uses the first entry of sprites.
    /// </summary>
    public void SetCursor(string arrowTextureName, Vector2 vec)
    {
        Sprite st = NameToSprite(arrowTextureName);
        if (st != null)
        {
            cursorImage.sprite = st;
        }
        else
        {
            Debug.LogError("wrong cursor name");
            cursorImage.sprite = sprites[0].sprite;
        }
    }

    /// <summary>
    /// Linear search: with duplicate names the first entry wins, and null means no match.
    /// </summary>
    private Sprite NameToSprite(string _name)
    {
        foreach (NameSprite sp in sprites)
        {
            if (sp.name == _name)
            {
                return sp.sprite;
            }
        }

        return null;
    }
}
